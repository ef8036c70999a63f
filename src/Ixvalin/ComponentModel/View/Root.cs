/*
 * Root view that runs the splash screen and switches the background and dock off while the camera
 * tracks. The splash is shown opaque on Loading and faded out on Loaded. Tracking hides the
 * background and dock at once, and Idle restores them after the configured fade-in time. Durations
 * and ease come from the Configurable keys on the fields.
 */
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;
using UnityEngine.UI;
using FlexiFramework.Tween;
using static FlexiFramework.Tween.EasingCurve;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(RootViewModel))]
    public sealed class Root : UIView<RootViewModel>
    {
        [SerializeField]
        private Image _background = null;
        [SerializeField]
        private CanvasGroup _dock = null;
        [SerializeField]
        private CanvasGroup _splash = null;

        /// <summary>
        /// Used as the delay before the dock and background return on Idle.
        /// </summary>
        [Configurable("interface.homeview.transition.in.duration")]
        private float _fadeinDuration;
        [Configurable("interface.homeview.transition.out.duration")]
        private float _fadeoutDuration;
        [Configurable("interface.homeview.transition.out.ease")]
        private EaseType _fadeoutEase;
        
        [PropertyChangedCallback("ApplicationState")]
        private void OnApplicationStateChanged()
        {
            switch (Context.ApplicationState)
            {
                case ApplicationState.Loading:            
                    // Opaque and blocking, the splash keeps input away from the UI beneath while
                    // loading.
                    _splash.alpha = 1;
                    _splash.blocksRaycasts = true;
                    break;
                case ApplicationState.Loaded:
                    StopAllCoroutines();
                    // Fades after a one-second delay; raycasts are released only when the fade
                    // ends, so the UI stays unreachable during the fade.
                    FlexiTween.TweenAlphaTo(_splash, 0)
                        .SetDuration(_fadeoutDuration)
                        .SetEase(_fadeoutEase)
                        .SetDelay(1)
                        .AddEnd(a => _splash.blocksRaycasts = false)
                        .StartWith(this);
                    break;
            }
        }

        [PropertyChangedCallback("VuforiaState")]
        private void OnVuforiaStateChanged()
        {
            switch (Context.VuforiaState)
            {
                case VuforiaState.Tracking:                    
                    _background.enabled = false;
                    if (_dock)
                    {
                        // The dock is null-checked and may be absent; the background is not.
                        _dock.alpha = 0;
                    }                    
                    break;
                case VuforiaState.Idle:
                    // The restore is delayed by _fadeinDuration instead of happening as soon as
                    // tracking stops.
                    FlexiTween.Run(a =>
                    {
                        if (_dock)
                        {
                            _dock.alpha = 1;
                        }                        
                        _background.enabled = true;
                    })
                    .SetFrameTick(1)
                    .SetCallCounter(1)
                    .SetDelay(_fadeinDuration)                    
                    .StartWith(this);
                    break;
            }          
        }
    }
}
