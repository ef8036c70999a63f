namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// One target of a downloaded collection: its id, display name and cover url.
	/// </summary>
	public sealed class RemoteImageVewModel : ViewModel
	{
		private string _name;
		private string _image;

		public string ID { get; set; }

		public string Name {
			get { return _name; }
			set {
				if (_name == value) {
					return;
				}

				_name = value;
				OnPropertyChanged("Name");
			}
		}

		public string Image {
			get { return _image; }
			set {
				if (_image == value) {
					return;
				}

				_image = value;
				OnPropertyChanged("Image");
			}
		}
	}
}
