/*
 * Base panel for canvas UI, shown and hidden through its CanvasGroup. Two overridable policies,
 * encoded as bit flags, decide when raycast blocking switches and whether alpha fades or jumps.
 * Show, Hide, Toggle and the four slide methods call OnShow or OnHide only on a real visibility
 * change, then set IsVisible. OnShow and OnHide apply the policies, using durations and eases from
 * configuration. Start applies the initial state with zero duration. The generic variant also
 * finds its view model and binds property callbacks.
 */
using UnityEngine;
using FlexiFramework.Tween;
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.Observable;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof (RectTransform), typeof (CanvasRenderer), typeof (CanvasGroup))]
    public abstract class UIView : View
    {
        /// <summary>
        /// Each named value joins one show bit and one hide bit from the constants below; for
        /// example, BeforeShowAfterHide is 0x02 | 0x10 = 0x12. Ignore has no bits, so raycast
        /// blocking is left untouched.
        /// </summary>
        protected enum BlockRaycastType
        {
            Ignore              = 0x00,
            BeforeShowBeforeHide= 0x0A,
            BeforeShowAfterHide = 0x12,
            AfterShowBeforeHide = 0x0C,
            AfterShowAfterHide  = 0x14,
        }

        /// <summary>
        /// Show bits are 0x02 (fade in), 0x04 (jump before show) and 0x08 (jump after show); hide
        /// bits are 0x10, 0x20 and 0x40 likewise. For example, DirectBeforeShowTransitionOut is
        /// 0x04 | 0x10 = 0x14.
        /// </summary>
        protected enum AlphaType
        {
            Ignore              = 0x00,
            TransitionInTransitionOut       = 0x12,
            TransitionInDirectBeforeHide    = 0x22,
            TransitionInDirectAfterHide     = 0x42,
            DirectBeforeShowTransitionOut   = 0x14,
            DirectBeforeShowDirectBeforeHide= 0x24,
            DirectBeforeShowDirectAfterHide = 0x44,
            DirectAfterShowTransitionOut    = 0x18,
            DirectAfterShowDirectBeforeHide = 0x28,
            DirectAfterShowDirectAfterHide  = 0x48,
        }

        private const BlockRaycastType RaycastBeforeShow = (BlockRaycastType) 0x02;
        private const BlockRaycastType RaycastAfterShow = (BlockRaycastType) 0x04;
        private const BlockRaycastType RaycastBeforeHide = (BlockRaycastType) 0x08;
        private const BlockRaycastType RaycastAfterHide = (BlockRaycastType) 0x10;

        private const AlphaType AlphaTransitionIn = (AlphaType) 0x02;
        private const AlphaType AlphaDirectBeforeShow = (AlphaType) 0x04;
        private const AlphaType AlphaDirectAfterShow = (AlphaType) 0x08;
        private const AlphaType AlphaTransitionOut = (AlphaType) 0x10;
        private const AlphaType AlphaDirectBeforeHide = (AlphaType) 0x20;
        private const AlphaType AlphaDirectAfterHide = (AlphaType) 0x40;

        #region Configurable
        /// <summary>
        /// Durations and eases are filled from these configuration keys and used by Show, Hide and
        /// the slide methods.
        /// </summary>
        [Configurable("interface.transition.in.duration")] protected float showDuration;
        [Configurable("interface.transition.in.ease")] protected EasingCurve.EaseType showEase;
        [Configurable("interface.transition.out.duration")] protected float hideDuration;
        [Configurable("interface.transition.out.ease")] protected EasingCurve.EaseType hideEase;
        #endregion

        #region Interface

        public bool IsVisible
        {
            // Both the flag and a nonzero group alpha are required; while alpha is 0 the view
            // counts as hidden, whatever the flag says.
            get { return _isVisible && Group.alpha > 0; }
            private set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                // Clearing the flag turns raycast blocking off at once. Because Hide and the Out
                // methods set this after OnHide, raycasts stop immediately on hide even under an
                // after-hide policy.
                if (!value)
                    Group.blocksRaycasts = false;
            }
        }

        protected CanvasGroup Group { get; private set; }

        protected Canvas Canvas { get; private set; }

        protected RectTransform RectTransform { get; private set; }

        protected Rect Rect
        {
            get { return RectTransform.rect; }
        }

        protected virtual BlockRaycastType BlockRaycasts
        {
            get { return BlockRaycastType.BeforeShowAfterHide; }
        }

        protected virtual AlphaType AlphaTransition
        {
            get { return AlphaType.TransitionInTransitionOut; }
        }

        #endregion

        private bool _isVisible;

        protected override void Awake()
        {
            base.Awake();
            Group = GetComponent<CanvasGroup>();
            RectTransform = GetComponent<RectTransform>();
            // Taken from the root of the hierarchy; it is null if the root has no Canvas.
            Canvas = RectTransform.root.GetComponent<Canvas>();
            // Initial visibility comes from the authored alpha: a group at alpha 0 starts hidden
            // and non-blocking.
            _isVisible = Group.alpha > 0f;
            if (!_isVisible)
                Group.blocksRaycasts = false;
        }

        protected virtual void Start()
        {
            // Zero duration applies the current state immediately rather than animating it on the
            // first frame.
            if (IsVisible)
                OnShow(0, showEase);
            else
                OnHide(0, hideEase);
        }

        #region Overrides

        protected virtual void OnShow(float duration, EasingCurve.EaseType easeType)
        {
            // Stops every coroutine on this behaviour, including subclass ones, before scheduling
            // new work.
            StopAllCoroutines();
            // With the default 0x12, 0x12 & 0x02 is 0x02, so blocking turns on at once; the
            // else-if makes a before bit win if both show bits were set.
            if ((BlockRaycasts & RaycastBeforeShow) == RaycastBeforeShow)
                Group.blocksRaycasts = true;
            else if ((BlockRaycasts & RaycastAfterShow) == RaycastAfterShow)
                FlexiTween.Run(_ => Group.blocksRaycasts = true)
                .SetFrameTick(1)
                .SetCallCounter(1)
                .SetDelay(duration)
                .StartWith(this);
            // Fades the group alpha to 1 over the given duration with the given ease; the else
            // branches either set alpha at once or schedule it after the duration.
            if ((AlphaTransition & AlphaTransitionIn) == AlphaTransitionIn)
                FlexiTween.TweenAlphaTo(Group, 1)
                .SetDuration(duration)
                .SetEase(easeType)
                .StartWith(this);
            else if ((AlphaTransition & AlphaDirectBeforeShow) == AlphaDirectBeforeShow)
                Group.alpha = 1;
            else if ((AlphaTransition & AlphaDirectAfterShow) == AlphaDirectAfterShow)
                FlexiTween.Run(_ => Group.alpha = 1)
                .SetFrameTick(1)
                .SetCallCounter(1)
                .SetDelay(duration)
                .StartWith(this);
        }

        protected virtual void OnHide(float duration, EasingCurve.EaseType easeType)
        {
            StopAllCoroutines();
            // With the default 0x12, the before-hide test fails (0x12 & 0x08 is 0), so the
            // after-hide branch schedules the switch-off after the duration.
            if ((BlockRaycasts & RaycastBeforeHide) == RaycastBeforeHide)
                Group.blocksRaycasts = false;
            else if ((BlockRaycasts & RaycastAfterHide) == RaycastAfterHide)
                FlexiTween.Run(_ => Group.blocksRaycasts = false)
                .SetFrameTick(1)
                .SetCallCounter(1)
                .SetDelay(duration)
                .StartWith(this);
            if ((AlphaTransition & AlphaTransitionOut) == AlphaTransitionOut)
                FlexiTween.TweenAlphaTo(Group, 0)
                .SetDuration(duration)
                .SetEase(easeType)
                .StartWith(this);
            else if ((AlphaTransition & AlphaDirectBeforeHide) == AlphaDirectBeforeHide)
                Group.alpha = 0;
            else if ((AlphaTransition & AlphaDirectAfterHide) == AlphaDirectAfterHide)
                FlexiTween.Run(_ => Group.alpha = 0)
                .SetFrameTick(1)
                .SetCallCounter(1)
                .SetDelay(duration)
                .StartWith(this);
        }

        #endregion

        #region Event

        public void Show()
        {
            // OnShow runs only on a hidden-to-visible change, but the flag is set either way.
            if (!IsVisible) OnShow(showDuration,showEase);
            IsVisible = true;
        }

        public void Hide()
        {
            if (IsVisible) OnHide(hideDuration,hideEase);
            IsVisible = false;
        }

        public void Toggle()
        {
            // Decides by IsVisible, so a view at alpha 0 is shown even if its flag is set.
            if (IsVisible) Hide(); else Show();
        }

        /// <summary>
        /// Does what Show does, plus a horizontal alignment tween over showDuration from
        /// RightOnLeft to LeftOnLeft; RightIn starts from LeftOnRight instead.
        /// </summary>
        public void LeftIn()
        {
            if (!IsVisible)
            {
                OnShow(showDuration, showEase);
                FlexiTween.TweenAlignment(RectTransform, 
                    FlexiTween.HorizontalAlignment.RightOnLeft,
                    FlexiTween.HorizontalAlignment.LeftOnLeft)
                .SetDuration(showDuration)
                .SetEase(showEase)
                .StartWith(this);
            }
            IsVisible = true;
        }

        public void RightIn()
        {
            if (!IsVisible)
            {
                OnShow(showDuration, showEase);
                FlexiTween.TweenAlignment(RectTransform, 
                    FlexiTween.HorizontalAlignment.LeftOnRight,
                    FlexiTween.HorizontalAlignment.LeftOnLeft)
                .SetDuration(showDuration)
                .SetEase(showEase)
                .StartWith(this);
            }
            IsVisible = true;
        }

        /// <summary>
        /// Tweens from the current alignment to RightOnLeft over hideDuration; RightOut tweens to
        /// LeftOnRight. Nothing moves if the view is already hidden.
        /// </summary>
        public void LeftOut()
        {
            if (IsVisible)
            {
                OnHide(hideDuration, hideEase);
                FlexiTween.TweenAlignmentTo(RectTransform,
                    FlexiTween.HorizontalAlignment.RightOnLeft)
                .SetDuration(hideDuration)
                .SetEase(hideEase)
                .StartWith(this);
            }
            IsVisible = false;
        }

        public void RightOut()
        {
            if (IsVisible)
            {
                OnHide(hideDuration, hideEase);
                FlexiTween.TweenAlignmentTo(RectTransform,
                    FlexiTween.HorizontalAlignment.LeftOnRight)
                .SetDuration(hideDuration)
                .SetEase(hideEase)
                .StartWith(this);
            }
            IsVisible = false;
        }

        #endregion
    }

    /// <summary>
    /// Same binding pattern as View&lt;TViewModel&gt;, on top of the panel behaviour.
    /// </summary>
    [RequireComponent(typeof (ViewModel))]
    public abstract class UIView<TViewModel> : UIView, IContextProvider<TViewModel> where TViewModel : ViewModel
    {
        #region Interface

        public TViewModel Context { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            Context = GetComponent<TViewModel>();
            // Without a matching view model, Context stays null and no binding happens.
            if (!Context) return;

            PropertyDispatcher.BindProperties(this,
                BindingLevel.DynamicInvoke | BindingLevel.Coroutine);
        }

        #endregion
    }
}
