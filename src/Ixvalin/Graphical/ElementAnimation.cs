/*
 * Holds a single member, Default, which is also the enum's zero value.
 */
namespace Ixvalin.Graphical
{
	public enum ElementAnimation
	{
		Default
	}
}
