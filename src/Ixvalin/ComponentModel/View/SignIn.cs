/*
 * Sign-in screen that clears its fields each time it is shown, sends the account and password as a
 * UserSignIn command, and hides its content on a right swipe within the boundary. A configured
 * social.signin flag decides, once at Start, whether the third-party sign-in controls appear.
 */
using Ixvalin.ComponentModel.Configuration;
using FlexiFramework.Tween;
using static FlexiFramework.Tween.EasingCurve;
using Ixvalin.ComponentModel.Observable;
using Ixvalin.ComponentModel.View;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel.View
{
    public class SignIn : UISwipeView
    {
        [SerializeField] private Content _content = null;
        [SerializeField] private CanvasGroup _header = null;
        [SerializeField] private InputField _account = null;
        [SerializeField] private InputField _password = null;
        [SerializeField] private GameObject _thridpartySignin = null;
        [Configurable("social.signin")] private bool _thridparty = false;

        protected override void Start()
        {
            base.Start();
            _thridpartySignin.SetActive(_thridparty);
        }

        protected override AlphaType AlphaTransition
        {
            get { return AlphaType.DirectBeforeShowDirectAfterHide; }
        }

        protected override void OnShow(float duration, EaseType easeType)
        {
            // Fields are cleared before the base show, so the screen opens with empty entries.
            _account.text = string.Empty;
            _password.text = string.Empty;
            base.OnShow(duration, easeType);
            // On show, the header is made invisible and stops taking input; nothing here restores
            // it.
            _header.alpha = 0;
            _header.blocksRaycasts = false;
        }

        protected override void OnSwipe(bool inBoundary, bool right)
        {
            if (inBoundary && right)
            {
                _content.Hide();
            }
        }
        
        public void SendSignIn()
        {
            // Uses the same "name" and "pwd" keys that SignInPopup sends.
            EventDispatcher.SendCommand(this, ApplicationCommand.UserSignIn, new Dictionary<string, string>()
            {
                {"name", _account.text}, {"pwd", _password.text}
            });
        }
    }
}
