/*
 * The account screen, which coordinates child panels for signing in, signing up and resetting a
 * password. It reacts to property-changed notifications from its AccountViewModel context. A
 * change of UserData swaps the sign-in and account-info panels, while SignedUp and PasswordReset
 * slide the form aside for its completion panel. On show, the panel it picks depends on whether
 * UserData is set.
 */
using System;

using UnityEngine;

using Ixvalin.ComponentModel.Observable;


using EasingCurve = FlexiFramework.Tween.EasingCurve;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(AccountViewModel))]
    public sealed class Account : UISwipeView<AccountViewModel>
    {
        [SerializeField]
        private AccountInfo _accountInfo;

        [SerializeField]
        private Content _content;

        [SerializeField]
        private ResetPassword _resetPassword;

        [SerializeField]
        private ResetPasswordComplete _resetPasswordComplete;

        [SerializeField]
        private SignIn _signIn;

        [SerializeField]
        private SignUp _signUp;

        [SerializeField]
        private SignUpComplete _signUpComplete;

        protected override void OnShow(Single duration, EasingCurve.EaseType easeType)
        {
            base.OnShow(duration, easeType);

            if (Context.UserData != null)
                _accountInfo.Show();
            else
                _signIn.Show();
        }

        protected override void OnSwipe(Boolean inBoundary, Boolean right)
        {
            // Only a right swipe within the boundary does anything; it hides the content panel.
            if (inBoundary)
            {
                if (right) _content.Hide();
            }
        }

        [PropertyChangedCallback("UserData")]
        private void OnUserStateChanged()
        {
            // Sign-in leaves to the right while account info comes in from the left, and the
            // reverse happens when UserData becomes null.
            if (Context.UserData != null)
            {
                _signIn.RightOut();
                _accountInfo.LeftIn();
            }
            else
            {
                _signIn.RightIn();
                _accountInfo.LeftOut();
            }
        }

        /// <summary>
        /// The new value of SignedUp is not read, so every notification for it runs the same
        /// transition; the same holds for PasswordReset below.
        /// </summary>
        [PropertyChangedCallback("SignedUp")]
        private void OnSignUpChanged()
        {
            _signUp.LeftOut();
            _signUpComplete.RightIn();
        }

        [PropertyChangedCallback("PasswordReset")]
        private void OnResetPasswordChanged()
        {
            _resetPassword.LeftOut();
            _resetPasswordComplete.RightIn();
        }
    }
}
