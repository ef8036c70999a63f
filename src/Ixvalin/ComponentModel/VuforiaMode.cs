/*
 * Lists three modes, Local, Remote and Cloud, with Local at 0 as the default.
 */
namespace Ixvalin.ComponentModel
{
	public enum VuforiaMode
	{
		Local,
		
		Remote,

		Cloud
	}
}
