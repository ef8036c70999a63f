/*
 * Shows the signed-in user's name and email and sends the sign-out command. Both fields are
 * refreshed from the context whenever UserData changes.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;


using EasingCurve = FlexiFramework.Tween.EasingCurve;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(AccountInfoViewModel))]
    public sealed class AccountInfo : UIView<AccountInfoViewModel>
    {
        [SerializeField]
        private CanvasGroup _header;

        [SerializeField]
        private Text _userName;

        [SerializeField]
        private Text _email;

        protected override AlphaType AlphaTransition => AlphaType.DirectBeforeShowDirectAfterHide;

        protected override void OnShow(Single duration, EasingCurve.EaseType easeType)
        {
            base.OnShow(duration, easeType);

            // The header is made visible and clickable again on every show.
            _header.alpha = 1f;
            _header.blocksRaycasts = true;
        }

        [PropertyChangedCallback("UserData")]
        private void OnUserStateChanged()
        {
          if (Context.UserData != null)
          {
			  _userName.text = Context.UserData.name;
			  _email.text = Context.UserData.email;
          }
          else
          {
			  // Cleared when UserData becomes null, so the previous user's details do not stay on
			  // screen.
			  _userName.text = string.Empty;
			  _email.text = string.Empty;
          }
        }

        public void SignOut()
        {
            // Only sends the command; the fields change when the view model later reports a change
            // of UserData.
            this.SendCommand(ApplicationCommand.UserSignOut);
        }
    }
}
