/*
 * Lists four user states as int values 0 to 3, with None as the default.
 */
namespace Ixvalin.ComponentModel
{
    public enum UserState : int
    {
		None,

		SignedIn,

		SignedUp,

		Error
	}
}
