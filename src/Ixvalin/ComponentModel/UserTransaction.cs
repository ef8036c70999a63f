namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The type of transaction being performed.
    /// </summary>
    public enum UserTransaction : int
    {
		/// <summary>
		/// None transaction type.
		/// This is the default value.
		/// </summary>
		None,

		/// <summary>
		/// Signing in to a user account.
		/// </summary>
		SignIn,

		/// <summary>
		/// Creating a new user account.
		/// </summary>
		SignUp,

		/// <summary>
		/// Resetting the password of an existing user account.
		/// </summary>
		ResetPassword,

		/// <summary>
		/// Updating the password of an existing user account.
		/// </summary>
		ResetComplete
	}
}
