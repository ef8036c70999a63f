/*
 * Base for all views: one per GameObject, configurable, and able to send application commands.
 * Reset renames the GameObject after the concrete class when the component is added or reset in
 * the editor. The generic variant finds its view model on the same GameObject and binds property
 * callbacks.
 */
using UnityEngine;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using Ixvalin.ComponentModel.Configuration;

namespace Ixvalin.ComponentModel.View
{
    [DisallowMultipleComponent]
    public abstract class View : ConfigurableBehaviour, ICommander<ApplicationCommand>
    {
        protected virtual void Reset()
        {
            // A component's name is its GameObject's name, so this renames the GameObject, for
            // example to "WebBrowser".
            name = GetType().Name;
        }
    }

    [RequireComponent(typeof (ViewModel))]
    public abstract class View<TViewModel> : View, IContextProvider<TViewModel> where TViewModel : ViewModel
    {
        #region Interface

        public TViewModel Context { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            Context = GetComponent<TViewModel>();
            // Without a matching view model, Context stays null and no property callbacks are
            // bound.
            if (!Context) return;

            PropertyDispatcher.BindProperties(this,
                BindingLevel.DynamicInvoke | BindingLevel.Coroutine);
        }

        #endregion
    }
}
