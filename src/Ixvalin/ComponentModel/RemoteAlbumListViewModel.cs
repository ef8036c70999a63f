/*
 * Keeps the albums from the latest remote check and the album last opened. Each setter raises its
 * property change, even when the value is unchanged.
 */
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// The collections of the last remote check, and the one opened.
	/// </summary>
	public sealed class RemoteAlbumListViewModel : VuforiaViewModel
	{
		private RemoteMap.Album[] _items;
		private RemoteMap.Album _selectedItem;

		public RemoteMap.Album[] Items {
			get { return _items; }
			private set {
				_items = value;
				OnPropertyChanged("Items");
			}
		}

		public RemoteMap.Album SelectedItem {
			get { return _selectedItem; }
			private set {
				_selectedItem = value;
				OnPropertyChanged("SelectedItem");
			}
		}

		[EventCallback(ApplicationEvent.RemoteCheckComplete)]
		private void OnCheckComplete(RemoteMap map)
		{
			// A later check replaces the whole array rather than merging into it.
			Items = map.Albums;
		}

		[EventCallback(ApplicationCommand.OpenCollection)]
		private void OnOpenCollection(RemoteMap.Album item)
		{
			SelectedItem = item;
		}
	}
}
