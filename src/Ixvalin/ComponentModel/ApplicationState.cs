/*
 * Lists four application states as int values 0 to 3, with None as the default.
 */
namespace Ixvalin.ComponentModel
{
    public enum ApplicationState : int
    {
        None,
		Loading,
		Loaded,
        Error
    }
}
