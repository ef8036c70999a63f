using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// The collection opened from the list, whose targets the view lists.
	/// </summary>
	public sealed class RemoteAlbumItemViewModel : VuforiaViewModel
	{
		private RemoteMap.Album _item;

		public RemoteMap.Album Item {
			get { return _item; }
			private set {
				_item = value;
				OnPropertyChanged("Item");
			}
		}

		[EventCallback(ApplicationCommand.OpenCollection)]
		private void OnOpenCollection(RemoteMap.Album item)
		{
			Item = item;
		}
	}
}
