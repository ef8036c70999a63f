/*
 * Keeps a static registry of binding groups, one per target object. Each group hooks a source's
 * PropertyChanging and PropertyChanged events to the target's attributed callback methods.
 * BindProperties builds a group by reflecting over the target, and the group's handlers pass each
 * event to the subscribers whose property name matches it. UnbindProperties removes the target's
 * group and unsubscribes it from the source; until then the static list keeps the group alive.
 */
using System;
using System.Collections.Generic;

namespace Ixvalin.ComponentModel.Observable
{
    public static class PropertyDispatcher
    {
        private static readonly List<PropertyBindingGroup> Bindings = new List<PropertyBindingGroup>();

        /// <summary>
        /// Uses the provider's own Context as the event source, so the provider binds to its view
        /// model.
        /// </summary>
        public static void BindProperties<T>(this IContextProvider<T> provider, BindingLevel level)
            where T : INotifyPropertyChanged, INotifyPropertyChanging
             => BindProperties(provider, provider.Context, level);

        public static void BindProperties<T>(T target, INotifyProperty source, BindingLevel level)
            where T : class
        {
            // A second bind for the same target instance is ignored, even with a different source
            // or level, because targets are compared by reference rather than by Equals.
            if (!Bindings.Exists(binding => Object.ReferenceEquals(binding.Target, target)))
                Bindings.Add(new PropertyBindingGroup(target, source, level));
        }

        public static void UnbindProperties<T>(this T target)
            where T : INotifyProperty
             => Bindings.RemoveAll(binding =>
             {
                 // Detach runs before the group is dropped from the list, so the source stops
                 // calling the group's handlers.
                 if (!Object.ReferenceEquals(binding.Target, target)) return false;
                 binding.Detach();
                 return true;
             });
    }

    internal sealed class PropertyBindingGroup
    {
        private readonly INotifyProperty _source;
        private readonly PropertySubscriberCollection _changing;
        private readonly PropertySubscriberCollection _changed;
        private readonly Object _target;

        /// <summary>
        /// The subscriber collections are built by reflection here. A callback method that fails
        /// the checks in PropertySubscriberExtension throws ArgumentException from this
        /// constructor, and BindProperties then never adds the group to the registry.
        /// </summary>
        public PropertyBindingGroup(Object target, INotifyProperty source, BindingLevel level)
        {
            _target = target;
            _source = source;

            // Each event is hooked only if the source implements its interface. Otherwise the
            // matching collection stays null, and its handler is never attached, so it is never
            // called.
            if (source is INotifyPropertyChanging)
            {
                _changing = target.GetPropertyChangingNotifications(level);
                (source as INotifyPropertyChanging).PropertyChanging += OnChanging;
            }

            if (source is INotifyPropertyChanged)
            {
                _changed = _target.GetPropertyChangedNotifications(level);
                (source as INotifyPropertyChanged).PropertyChanged += OnChanged;
            }
        }

        public Object Target { get { return _target; } }

        private void OnChanging(Object sender, PropertyEventArgs args)
        {
            _changing.Notify(args);
        }

        private void OnChanged(Object sender, PropertyEventArgs args)
        {
            _changed.Notify(args);
        }

        /// <summary>
        /// Detaches the handlers from the source, so the source no longer calls or keeps the group.
        /// </summary>
        internal void Detach()
        {
            if (_source is INotifyPropertyChanging) (_source as INotifyPropertyChanging).PropertyChanging -= OnChanging;
            if (_source is INotifyPropertyChanged) (_source as INotifyPropertyChanged).PropertyChanged -= OnChanged;
        }

        /// <summary>
        /// Detaches again if the group is ever collected. Repeating Detach does no harm, because
        /// removing a handler that is not attached does nothing.
        /// </summary>
        ~PropertyBindingGroup()
        {
            Detach();
        }
    }
}
