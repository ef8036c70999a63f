/*
 * Sign-in popup driven by the view model's SigningIn flag: true shows it and false hides it. On
 * show the fields are cleared and the panel tweens to the TopOnTop alignment. On hide it tweens to
 * TopOnBottom, each with the given duration and ease. The entered account and password go out as a
 * UserSignIn command.
 */
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using FlexiFramework.Tween;
using static FlexiFramework.Tween.EasingCurve;
using Ixvalin.ComponentModel.View;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(SignInPopupViewModel))]
    public sealed class SignInPopup : UIView<SignInPopupViewModel>
    {
        [SerializeField] private InputField _account = null;
        [SerializeField] private InputField _password = null;

        [PropertyChangedCallback("SigningIn")]
        private void OnSigningIn()
        {
            if (Context.SigningIn)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        public void Close()
        {
            // Hides only through OnSigningIn, when the view model reports this change.
            Context.SigningIn = false;
        }

        public void SendSignIn()
        {
            // Keys "name" and "pwd" match those SignIn sends.
            EventDispatcher.SendCommand(this, ApplicationCommand.UserSignIn, new Dictionary<string, string>()
            {
                {"name", _account.text}, {"pwd", _password.text}
            });
        }

        protected override AlphaType AlphaTransition
        {
            get { return AlphaType.DirectBeforeShowDirectAfterHide; }
        }

        protected override void OnShow(float duration, EaseType easeType)
        {
            // Cleared before the base show, so the popup opens with empty fields.
            _account.text = string.Empty;
            _password.text = string.Empty;
            base.OnShow(duration, easeType);
            FlexiTween.TweenAlignmentTo(RectTransform,
                    FlexiTween.VerticalAlignment.TopOnTop)
                    .SetDuration(duration)
                    .SetEase(easeType)
                    .StartWith(this);
        }

        protected override void OnHide(float duration, EaseType easeType)
        {
            // The base hide runs first, then the slide starts.
            base.OnHide(duration, easeType);
            FlexiTween.TweenAlignmentTo(RectTransform,
                    FlexiTween.VerticalAlignment.TopOnBottom)
                    .SetDuration(duration)
                    .SetEase(easeType)
                    .StartWith(this);
        }
    }
}
