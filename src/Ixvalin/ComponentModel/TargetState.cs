/*
 * Lists five target states as int values 0 to 4, with None as the default.
 */
namespace Ixvalin.ComponentModel
{
    public enum TargetState : int
    {
		None,

		Loading,

		Loaded,

		Destroyed,

		Error
	}
}
