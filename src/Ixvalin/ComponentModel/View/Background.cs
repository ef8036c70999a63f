/*
 * A full-screen background that shows the video texture, with an optional blur on the main camera
 * while it is shown. Changes of VuforiaState drive it: Idle shows it, and every other listed state
 * hides it. The None and Loading application states also hide it. The configured fade durations
 * and easings replace the ones passed in when the state is Idle on show, or Tracking on hide. The
 * blur component is created on the first show and then reused: later shows enable it and tween it
 * in, and hides tween it out and then disable it.
 */
using System;

using FlexiFramework.Tween;

using UnityEngine;

using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;


using Ixvalin.Graphical.Effects;

using EasingCurve = FlexiFramework.Tween.EasingCurve;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(BackgroundViewModel))]
    public sealed class Background : UIView<BackgroundViewModel>
    {
        [SerializeField]
        private UnityEngine.UI.RawImage _background;

        [Configurable("interface.background.blur.blursize")]
        [Range(1, 5)]
        private float _blurSize = 3;

        [SerializeField]
        private Shader _blurShader;
        private BlurOptimized _blurOptimized;

        [Configurable("interface.background.blur.enabled")]
        private Boolean _enableBlur = true;

        [Configurable("interface.homeview.transition.in.duration")]
        private Single _fadeinDuration = 0.5f;

        [Configurable("interface.homeview.transition.in.ease")]
        private EasingCurve.EaseType _fadeinEase = EasingCurve.EaseType.EaseInQuint;

        [Configurable("interface.homeview.transition.out.duration")]
        private Single _fadeoutDuration = 0.5f;

        [Configurable("interface.homeview.transition.out.ease")]
        private EasingCurve.EaseType _fadeoutEase = EasingCurve.EaseType.EaseInQuint;

        protected override void OnShow(Single duration, EasingCurve.EaseType easeType)
        {
            // The override applies only if the state is already Idle when Show is called, which is
            // the case when OnVuforiaStateChanged shows the view.
            if (Context.VuforiaState == VuforiaState.Idle)
            {
                duration = _fadeinDuration;
                easeType = _fadeinEase;
            }

            base.OnShow(duration, easeType);

            // With blur disabled by configuration, nothing is created or tweened.
            if (!_enableBlur) return;

            // Unity's boolean test on a component is also false once the component has been
            // destroyed, so a blur removed from the camera is created again. The first show adds
            // the blur at full size with no tween.
            if (!_blurOptimized)
            {
                _blurOptimized = Camera.main.gameObject.AddComponent<BlurOptimized>();
                _blurOptimized.blurShader = _blurShader;
                _blurOptimized.blurSize = _blurSize;
            }
            else if (!_blurOptimized.enabled)
            {
                _blurOptimized.enabled = true;

                // The blur size is the tween value times _blurSize; for example, a value of 0.5
                // with _blurSize 3 gives 1.5.
                FlexiTween.TweenEase(value => _blurOptimized.blurSize = value * _blurSize)
                    .SetDuration(duration)
                    .SetEase(easeType)
                    .StartWith(this);
            }
        }

        protected override void OnHide(Single duration, EasingCurve.EaseType easeType)
        {
            if (Context.VuforiaState == VuforiaState.Tracking)
            {
                duration = _fadeoutDuration;
                easeType = _fadeoutEase;
            }

            base.OnHide(duration, easeType);

            if (!_enableBlur) return;

            // The inverse tween runs the same scaling backwards. The component is disabled only
            // when the tween ends, so the next show finds it disabled and fades it in again.
            if (_blurOptimized && _blurOptimized.enabled)
            {
                FlexiTween.TweenEase(value => _blurOptimized.blurSize = value * _blurSize)
                 .SetDuration(duration)
                 .SetEase(easeType)
                 .SetInversed(true)
                 .AddEnd(t =>
                 {
                     _blurOptimized.enabled = false;
                 })
                 .StartWith(this);
            }
        }

        [PropertyChangedCallback("VideoTexture")]
        private void SetBackGround()
        {
            _background.texture = Context.VideoTexture;
        }

        [PropertyChangedCallback("ApplicationState")]
        private void OnApplicationStateChanged()
        {
            switch (Context.ApplicationState)
            {
                case ApplicationState.None:
                // Other application states leave the background as it is.
                case ApplicationState.Loading: Hide(); break;
            }
        }

        [PropertyChangedCallback("VuforiaState")]
        private void OnVuforiaStateChanged()
        {
            switch (Context.VuforiaState)
            {
                case VuforiaState.None:
                case VuforiaState.Initialized:
                case VuforiaState.Started:
                case VuforiaState.Tracking:
                case VuforiaState.Tracked:
                // Every VuforiaState other than Idle hides the background; a state not listed in
                // the switch does nothing.
                case VuforiaState.Lost: Hide(); break;

                case VuforiaState.Idle: Show(); break;
            }
        }
    }
}
