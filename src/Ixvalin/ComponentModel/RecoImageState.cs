/*
 * Two publication states as int values, with Unpublished at 0 as the default.
 */
namespace Ixvalin.ComponentModel
{
    public enum RecoImageState : int
    {
		Unpublished,

		Published
	}
}
