using System.IO;
using System.Linq;
using Ixvalin.ComponentModel.EventSystem;
using WWW = Ixvalin.Networking.Policy.WWW;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// Settings: the size in bytes of the download cache, told again after each download of
	/// target content.
	/// </summary>
	public sealed class SettingsViewModel : ViewModel
	{
		public long CacheSize {
			get {
				var cache = new DirectoryInfo(WWW.CachePath);
				return cache.Exists ? cache.GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0;
			}
		}

		[EventCallback(ApplicationEvent.DownloadScenesComplete)]
		private void OnDownloadComplete()
		{
			OnPropertyChanged("CacheSize");
		}
	}
}
