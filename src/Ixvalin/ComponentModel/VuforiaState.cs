/*
 * Lists eight states as int values 0 to 7, with None as the default and Error last.
 */
namespace Ixvalin.ComponentModel
{
    public enum VuforiaState : int
    {
        None,
        Initialized,
        Started,
        Idle,
        Tracking,
		Tracked,
        Lost,
		Error
    }
}
