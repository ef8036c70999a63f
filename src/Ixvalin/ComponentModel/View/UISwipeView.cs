/*
 * Base view that turns horizontal flicks into OnSwipe calls. If a subclass has not set
 * GestureArea, Start creates an invisible Image stretched over the view to catch touches. Start
 * then adds a flick and a press gesture to the area's GameObject. The press handler records
 * whether the touch began near the left edge of the screen, and the flick handler reports that
 * flag together with the direction. The generic variant also binds property callbacks to its view
 * model.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TouchScript.Gestures;
using Ixvalin.ComponentModel.Observable;

namespace Ixvalin.ComponentModel.View
{
    public abstract class UISwipeView : UIView
    {
        #region Interface

        protected virtual Graphic GestureArea { get; private set; }

        protected virtual float BoundaryDelta
        {
            // Compared with the normalized screen x, so by default the leftmost 10% of the screen
            // counts as the boundary.
            get { return .1f; }
        }

        #endregion

        private bool _startAtBoundary;

        protected override void Start()
        {
            base.Start();

            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (!GestureArea)
            {
                // The area is transparent but keeps raycastTarget on, so it receives touches
                // without being drawn.
                GestureArea = new GameObject("GestureArea", typeof (RectTransform), typeof (CanvasRenderer))
                    .AddComponent<Image>();
                GestureArea.color = Color.clear;
                GestureArea.raycastTarget = true;
                GestureArea.transform.SetParent(transform, false);
                // As the first sibling it sits behind the view's other children, which are hit
                // first by raycasts.
                GestureArea.transform.SetAsFirstSibling();
                // Anchors from (0,0) to (1,1) with a zero sizeDelta make the area fill its
                // parent's rect exactly.
                GestureArea.rectTransform.anchorMin = Vector2.zero;
                GestureArea.rectTransform.anchorMax = Vector2.one;
                GestureArea.rectTransform.sizeDelta = Vector2.zero;
            }
            // ReSharper restore ConditionIsAlwaysTrueOrFalse

            var flick = GestureArea.gameObject.AddComponent<FlickGesture>();
            // Only horizontal flicks are recognized; the thresholds here are in the gesture
            // library's own units.
            flick.Direction = FlickGesture.GestureDirection.Horizontal;
            flick.MovementThreshold = .2f;
            flick.FlickTime = .1f;
            flick.MinDistance = .1f;
            flick.Flicked += OnFlicked;

            var press = GestureArea.gameObject.AddComponent<PressGesture>();
            press.Pressed += OnPressed;
        }

        protected abstract void OnSwipe(bool inBoundary, bool right);

        #region Touch Callback

        private void OnFlicked(object sender, EventArgs eventArgs)
        {
            var flick = (FlickGesture)sender;
            // A positive x in the flick vector means a rightward swipe.
            OnSwipe(_startAtBoundary, flick.ScreenFlickVector.x > 0);
        }

        private void OnPressed(object sender, EventArgs eventArgs)
        {
            var press = (PressGesture) sender;
            // The value set here is read by the next OnFlicked call. For example, a press at x
            // 0.05 gives true and one at x 0.5 gives false.
            _startAtBoundary = press.NormalizedScreenPosition.x < BoundaryDelta;
        }

        #endregion
    }

    /// <summary>
    /// RequireComponent guarantees some ViewModel exists, but GetComponent&lt;TViewModel&gt;
    /// returns null if it is a different subtype.
    /// </summary>
    [RequireComponent(typeof (ViewModel))]
    public abstract class UISwipeView<TViewModel> : UISwipeView, IContextProvider<TViewModel> where TViewModel : ViewModel
    {
        #region Interface

        public TViewModel Context { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            Context = GetComponent<TViewModel>();
            // Without a matching view model, no property callbacks are bound.
            if (!Context) return;

            PropertyDispatcher.BindProperties(this,
                BindingLevel.DynamicInvoke | BindingLevel.Coroutine);
        }

        #endregion
    }
}
