using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// Opens the sign-in popup when something needs a signed-in user, and closes it once the
	/// user has signed in.
	/// </summary>
	public sealed class SignInPopupViewModel : ApplicationViewModel
	{
		private bool _signingIn;

		public bool SigningIn {
			get { return _signingIn; }
			set {
				if (_signingIn == value) {
					return;
				}

				_signingIn = value;
				OnPropertyChanged("SigningIn");
			}
		}

		[EventCallback(ApplicationEvent.PromptSigin)]
		private void OnPromptSignIn()
		{
			SigningIn = true;
		}

		protected override void OnUserStateChanged(PrivateUserData user)
		{
			base.OnUserStateChanged(user);
			if (user != null) {
				SigningIn = false;
			}
		}
	}
}
