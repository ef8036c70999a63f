namespace Ixvalin.ComponentModel.View
{
	#region TYPE_DEFINITIONS
	using setting_SignUpComplete = SignUpComplete;
	#endregion


    /// <summary>
    /// This view is used for when our users completed the signup process.
    /// </summary>
    public sealed class SignUpComplete : UIView 
    {
		/// <summary>
		/// The view appears and disappears at once rather than fading.
		/// </summary>
		protected override AlphaType AlphaTransition {
			get { return AlphaType.DirectBeforeShowDirectAfterHide; }
		}
    }
}
