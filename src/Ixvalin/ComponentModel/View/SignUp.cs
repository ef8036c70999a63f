/*
 * A sign-up form screen: each time it is shown it clears its four input fields, a right swipe
 * inside the boundary acts like a press of its back button, and SendSignUp packs the field texts
 * into a string dictionary sent as the user sign-up command.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixvalin.ComponentModel.EventSystem;
using setting_SignUp = Ixvalin.ComponentModel.View.SignUp;
using FEasing = FlexiFramework.Tween.EasingCurve.EaseType;
using System.Collections.Generic;
using UnityEngine.EventSystems;
namespace Ixvalin.ComponentModel.View
{

	public class SignUp : UISwipeView 
	{
		#region MEMBER_VARIABLES
		[SerializeField] Button _back;
		[SerializeField] InputField _confirmPassword;
		[SerializeField] InputField _email;
		[SerializeField] InputField _password;
		[SerializeField] InputField _userName;
		#endregion

		#region METHODS
		protected override AlphaType AlphaTransition {
			get { return AlphaType.DirectBeforeShowDirectAfterHide; }
		}
		protected override void OnShow (float duration, FEasing easeType)
		{
			_userName.text = string.Empty;
			_password.text = string.Empty;
			_email.text = string.Empty;
			_confirmPassword.text = string.Empty;
			base.OnShow (duration, easeType);
		}
        /// <summary>
        /// A swipe counts only when it is both inside the boundary and to the right. Invoking
        /// onClick runs the same listeners a real tap on the back button would.
        /// </summary>
        protected override void OnSwipe( bool inBoundary, bool right )
        {
            if ( inBoundary && right )
            {
                _back.onClick.Invoke();
            }
        }
		#endregion
		#region COMMANDS
		public void SendSignUp()
		{
			// The texts go out as typed. No comparison of "pwd" with "repeat" and no emptiness
			// check happens here.
			this.SendCommand(ApplicationCommand.UserSignUp, new Dictionary<string,string>() { 
					{ "name", _userName.text},
					{ "email", _email.text },
					{ "pwd", _password.text }, 
					{ "repeat", _confirmPassword.text },
			});
		}
		#endregion
	}
}
