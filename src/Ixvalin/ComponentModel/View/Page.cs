/*
 * Page-to-page navigation for UIViews: each move hides this page and shows the target, either one
 * passed in or the previous/next view set in the inspector. Both classes are marked Obsolete with
 * error set to true, so any reference to them fails to compile. The generic variant only fetches
 * its view model in Awake and binds no properties.
 */
using JetBrains.Annotations;
using UnityEngine;
using Ixvalin.ComponentModel.Observable;

namespace Ixvalin.ComponentModel.View
{
    [System.Obsolete("Page is deprecated", true)]
    public abstract class Page : UIView
    {
        #region Inspector

        // ReSharper disable InconsistentNaming

        [CanBeNull,SerializeField] protected UIView previous;
        [SerializeField,CanBeNull] protected UIView next;

        // ReSharper restore InconsistentNaming

        #endregion

        #region Event

        public virtual void To<TView>(TView view) where TView : UIView
        {
            // A null target does nothing, and this page stays visible.
            if (view == null) return;
            Hide();
            view.Show();
        }

        public void ToPrevious()
        {
            // An unassigned inspector link makes the call a no-op; ToNext follows the same rule.
            if (previous == null) return;
            Hide();
            previous.Show();
        }

        public void ToNext()
        {
            if (next == null) return;
            Hide();
            next.Show();
        }

        #endregion
    }

    [System.Obsolete("Page is deprecated", true)]
    public abstract class Page<TViewModel> : Page, IContextProvider<TViewModel> where TViewModel : ViewModel
    {
        #region Interface

        public TViewModel Context { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // GetComponent returns null when no TViewModel is attached; Context is then null.
            Context = GetComponent<TViewModel>();
        }

        #endregion
    }
}
