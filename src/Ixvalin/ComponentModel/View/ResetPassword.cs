/*
 * A password-reset screen that sends the typed email as a ResetPassword command, plus a plain
 * confirmation view that follows it. A right swipe inside the boundary acts as a tap on the back
 * button.
 */
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using Ixvalin.ComponentModel.View;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    public class ResetPassword : UISwipeView
    {
        [SerializeField] private Button _back = null;
        [SerializeField] private InputField _email = null;

        protected override AlphaType AlphaTransition
        {
            get { return AlphaType.DirectBeforeShowDirectAfterHide; }
        }

        protected override void OnSwipe(bool inBoundary, bool right)
        {
            if (inBoundary && right)
            {
                // Invoking onClick runs whatever listeners the back button has, the same as a tap.
                _back.onClick.Invoke();
            }
        }

        public void SendResetPassword()
        {
            // The email text is sent as typed.
            EventDispatcher.SendCommand(this, ApplicationCommand.ResetPassword, _email.text);
        }
    }

    public sealed class ResetPasswordComplete : UIView
    {
        protected override AlphaType AlphaTransition
        {
            get { return AlphaType.DirectBeforeShowDirectAfterHide; }
        }
    }
}
