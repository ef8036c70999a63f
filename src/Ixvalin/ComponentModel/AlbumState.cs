/*
 * Enumerates album states: None, Downloadable, Updatable, Downloading and UpToDate, with None at
 * 0.
 */
namespace Ixvalin.ComponentModel
{
	public enum AlbumState
	{
		None,
		
		Downloadable,

		Updatable,

		Downloading,

		UpToDate
	}
}
