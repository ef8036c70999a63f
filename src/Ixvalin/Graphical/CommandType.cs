/*
 * Two command kinds: None at 0, which is the default, and OpenUrl.
 */
namespace Ixvalin.Graphical
{
	public enum CommandType
	{
		None,

		OpenUrl
	}	
}
