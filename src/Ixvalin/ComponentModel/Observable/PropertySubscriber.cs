/*
 * Turns attributed methods on a target into subscribers and sends property notifications to them.
 * PropertySubscriberExtension reflects over the target's methods, checks each method that carries
 * the requested attribute, and wraps it in a PropertyCallbackSubscriber that holds a delegate. The
 * subscribers are gathered into an array-backed PropertySubscriberCollection. On each
 * notification, the collection calls every subscriber whose property name equals the event's.
 * Methods that return IEnumerator are started as coroutines on the target MonoBehaviour instead of
 * being called directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using UnityEngine;

namespace Ixvalin.ComponentModel.Observable
{
    [AttributeUsage(AttributeTargets.Method)]
    public abstract class PropertyCallbackAttribute : Attribute
    {
        private readonly String _property;

        protected PropertyCallbackAttribute(String property)
        {
            _property = property;
        }

        public String Property { get { return _property; } }
    }

    internal abstract class PropertySubscriber
    {
        protected PropertySubscriber(String property)
        {
            Property = property;
        }

        public String Property { get; protected set; }
        public abstract void Notify(PropertyEventArgs args);
    }

    internal sealed class PropertyCallbackSubscriber : PropertySubscriber
    {
        private readonly Action<PropertyEventArgs> _callback;

        public PropertyCallbackSubscriber(String property, Action<PropertyEventArgs> callback)
            : base(property)
        {
            _callback = callback;
        }

        /// <summary>
        /// Ignores the event args, for callbacks that take no parameters; Build uses this form for
        /// void methods.
        /// </summary>
        public PropertyCallbackSubscriber(String property, Action callback)
            : base(property)
        {
            _callback = (args) => callback();
        }

        /// <summary>
        /// Each notification calls the method again to get a new IEnumerator and starts it on the
        /// target. Two notifications in quick succession therefore run two coroutines side by side.
        /// </summary>
        public PropertyCallbackSubscriber(String property, Func<IEnumerator> coroutine, MonoBehaviour target)
            : base(property)
        {
            _callback = (args) => target.StartCoroutine(coroutine());
        }

        public override void Notify(PropertyEventArgs args)
        {
            _callback(args);
        }
    }

    internal sealed class PropertySubscriberCollection
    {
        private readonly PropertySubscriber[] _subscribers;

        public PropertySubscriberCollection(PropertySubscriber[] subscribers)
        {
            _subscribers = subscribers;
        }

        public Int32 Count { get { return _subscribers.Length; } }

        /// <summary>
        /// A linear scan over all subscribers. Several methods may share one property name, and all
        /// of them run, in the order reflection returned them. The comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        public void Notify(PropertyEventArgs args)
        {
            foreach (var subscriber in _subscribers)
            {
                if (subscriber.Property == args.PropertyName) subscriber.Notify(args);
            }
        }
    }

    internal static class PropertySubscriberExtension
    {
        /// <summary>
        /// Yields subscribers lazily, so the checks and any ArgumentException happen only when the
        /// caller enumerates, which here is through ToArray.
        /// </summary>
        private static IEnumerable<PropertySubscriber> Build<T, TAttribute>(T provider, BindingLevel level)
            where T : class
            where TAttribute : PropertyCallbackAttribute
        {
            // Scans public and non-public, instance and static methods. Inherited public and
            // protected methods are included, but private methods declared on base classes are not
            // returned.
            var methods = provider.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            foreach(var method in methods)
            {
                // Passing true for inherit also counts an attribute placed on the base declaration
                // of an overridden method.
                if (!method.IsDefined(typeof(TAttribute), true)) continue;

                // The second argument of ArgumentException is the parameter name; here it reports
                // Type.Method. typeof(T) is the static type, which can differ from the runtime
                // type being scanned.
                if (method.IsGenericMethod || method.IsAbstract) throw new ArgumentException("Generic/abstract method is not supported", String.Format("{0}.{1}", typeof(T).Name, method.Name));

                // A method that does not return void is treated as a coroutine. It must return
                // exactly IEnumerator, the Coroutine flag must be set in level, and the provider
                // must be a MonoBehaviour.
                if (method.ReturnType != typeof(void))
                {
                    if (method.ReturnType != typeof(IEnumerator)) throw new ArgumentException("Only method with return type of void or IEnumerator is supported", String.Format("{0}.{1}", typeof(T).Name, method.Name));
                    if ((level & BindingLevel.Coroutine) != BindingLevel.Coroutine) throw new ArgumentException("Coroutine support is not enabled", String.Format("{0}.{1}", typeof(T).Name, method.Name));
                    if (!(provider is MonoBehaviour)) throw new ArgumentException("Coroutine is supported on MonoBehaviour target only", String.Format("{0}.{1}", typeof(T).Name, method.Name));
                }

                // AttributeUsage leaves AllowMultiple false, so only one attribute of this type is
                // read per method, and a method cannot subscribe to two properties with the same
                // attribute type.
                var attribute = (TAttribute)Attribute.GetCustomAttribute(method, typeof(TAttribute), true);

                var parameters = method.GetParameters();
                // The parameter check comes after the return-type checks, so a method that fails
                // both reports the return-type error.
                if (parameters.Length != 0) throw new ArgumentException("Only method with no arguments is supported", String.Format("{0}.{1}", typeof(T).Name, method.Name));

                if (method.ReturnType == typeof(void))
                    yield return new PropertyCallbackSubscriber(attribute.Property, BuildDelegate<T, Action>(provider, method));
                else
                    yield return new PropertyCallbackSubscriber(attribute.Property, BuildDelegate<T, Func<IEnumerator>>(provider, method), provider as MonoBehaviour);
            }
        }

        private static TDelegate BuildDelegate<T, TDelegate>(T target, MethodInfo method)
            where T : class
            where TDelegate : class
        {
            // A static method gets a null target. CreateDelegate throws if the method's signature
            // does not fit TDelegate, and the as-cast then always succeeds, because the created
            // delegate has that type.
            return Delegate.CreateDelegate(typeof(TDelegate), method.IsStatic ? null : target, method) as TDelegate;
        }

        public static PropertySubscriberCollection GetPropertyChangedNotifications<T>(this T provider, BindingLevel level)
            where T : class
             => new PropertySubscriberCollection(Build<T, PropertyChangedCallbackAttribute>(provider, level).ToArray());

        public static PropertySubscriberCollection GetPropertyChangingNotifications<T>(this T provider, BindingLevel level)
            where T : class
             => new PropertySubscriberCollection(Build<T, PropertyChangingCallbackAttribute>(provider, level).ToArray());
    }
}
