/*
 * Runs the sign-in, sign-up and password-reset commands as coroutines. Each one first checks its
 * required fields and raises the matching error without contacting the server. Otherwise it queues
 * a Begin event, yields on a web request, and then raises an error or queues a Complete event.
 * Only sign-in stores data: the returned UserData is kept and also sent with SignInComplete.
 * Sign-up and reset success are seen through this class's own handlers for their Complete events,
 * which set SignedUp and PasswordReset for views to observe.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixvalin.WebApi;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;

namespace Ixvalin.ComponentModel
{
    public sealed class AccountViewModel : ApplicationViewModel
    {
        /// <summary>
        /// Both flags only ever become true in this class; nothing here resets them.
        /// </summary>
        private bool _passwordReset;
        private bool _signedUp;

        #region Interface

        public bool SignedUp
        {
            get { return _signedUp; }
            // No equality check: every assignment raises a change notification, even when the
            // value is already true.
            private set
            {
                _signedUp = value;
                OnPropertyChanged("SignedUp");
            }
        }

        public bool PasswordReset
        {
            get { return _passwordReset; }
            private set
            {
                _passwordReset = value;
                OnPropertyChanged("PasswordReset");
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// The dictionary must hold "name" and "pwd"; the indexer throws KeyNotFoundException for a
        /// missing key, while a key with an empty value gets a SignInFailed error. If validation
        /// fails, the coroutine ends without ever yielding.
        /// </summary>
        [EventCallback(ApplicationCommand.UserSignIn)]
        private IEnumerator OnSignIn(Dictionary<string, string> credential)
        {
            if (string.IsNullOrEmpty(credential["name"]))
                RaiseError(ApplicationError.SignInFailed, "Username cannot be empty");
            else if (string.IsNullOrEmpty(credential["pwd"]))
                RaiseError(ApplicationError.SignInFailed, "Password cannot be empty");
            else using (var request = new SignIn(credential["name"], credential["pwd"]))
            {
                // Queued only after validation passes, so an empty field produces an error but no
                // SignInBegin.
                EventDispatcher.QueueEvent(this, ApplicationEvent.SignInBegin);
                // The coroutine suspends on the request object; the checks below run once it
                // resumes.
                yield return request;
                // Two failure cases are told apart: a request that never completed, and one that
                // completed with an error code. Both raise SignInFailed with the request's
                // ErrorString.
                if (!request.Complete)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.SignInFailed, request.ErrorString);
                }
                else if (request.Error != SignIn.ErrorCode.None)
                {
                    Debug.LogError(request.Error);
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.SignInFailed, request.ErrorString);
                }
                else
                {
                    // The user data is stored on the view model before SignInComplete is queued
                    // with the same object as payload.
                    UserData = request.UserData;
                    EventDispatcher.QueueEvent(this, ApplicationEvent.SignInComplete, request.UserData);
                }
            }
        }

        /// <summary>
        /// Needs the keys "name", "email" and "pwd"; the empty checks run in that order, so only
        /// the first empty field is reported.
        /// </summary>
        [EventCallback(ApplicationCommand.UserSignUp)]
        private IEnumerator OnSignUp(Dictionary<string, string> credential)
        {
            // Empty sign-up fields and request failures are both reported as SignUpFailed.
            if (string.IsNullOrEmpty(credential["name"]))
                RaiseError(ApplicationError.SignUpFailed, "Username cannot be empty");
            else if (string.IsNullOrEmpty(credential["email"]))
                RaiseError(ApplicationError.SignUpFailed, "E-mail address cannot be empty");
            else if (string.IsNullOrEmpty(credential["pwd"]))
                RaiseError(ApplicationError.SignUpFailed, "Password cannot be empty");
            else using (var request = new SignUp(credential["name"], credential["email"], credential["pwd"]))
            {
                // The using block disposes the request when the coroutine finishes, whichever
                // branch below runs.
                EventDispatcher.QueueEvent(this, ApplicationEvent.SignUpBegin);
                yield return request;
                if (!request.Complete)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.SignUpFailed, request.ErrorString);
                }
                else if (request.Error != SignUp.ErrorCode.None)
                {
                    Debug.LogError(request.Error);
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.SignUpFailed, request.ErrorString);
                }
                else
                {
                    // Sign-up success carries no user data; SignedUp changes only when the
                    // dispatcher delivers this event to OnSignUpComplete.
                    EventDispatcher.QueueEvent(this, ApplicationEvent.SignUpComplete);
                }
            }
        }

        [EventCallback(ApplicationCommand.ResetPassword)]
        private IEnumerator OnResetPassword(string email)
        {
            // An empty address is reported as ResetPasswordFailed.
            if (string.IsNullOrEmpty(email))
                RaiseError(ApplicationError.ResetPasswordFailed, "E-mail address cannot be empty");
            else using (var request = new ResetPassword(email))
            {
                // Validation is a single empty check on the address; the rest follows the same
                // request pattern as sign-in.
                EventDispatcher.QueueEvent(this, ApplicationEvent.ResetPasswordBegin);
                yield return request;
                if (!request.Complete)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.ResetPasswordFailed, request.ErrorString);
                }
                else if (request.Error != ResetPassword.ErrorCode.None)
                {
                    Debug.LogError(request.Error);
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.ResetPasswordFailed, request.ErrorString);
                }
                else
                {
                    EventDispatcher.QueueEvent(this, ApplicationEvent.ResetPasswordComplete);
                }
            }
        }

        /// <summary>
        /// Listens to the event this class queues itself, so the flag changes after dispatch, not
        /// inside the coroutine.
        /// </summary>
        [EventCallback(ApplicationEvent.SignUpComplete)]
        private void OnSignUpComplete()
        {
            SignedUp = true;
        }

        /// <summary>
        /// Same pattern as OnSignUpComplete, for the reset flow.
        /// </summary>
        [EventCallback(ApplicationEvent.ResetPasswordComplete)]
        private void OnResetPasswordComplete()
        {
            PasswordReset = true;
        }

        #endregion
    }
}
