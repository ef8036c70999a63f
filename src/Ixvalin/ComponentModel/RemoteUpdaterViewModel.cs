/*
 * Runs as a coroutine on each CheckRemote. It queues RemoteCheckBegin, then downloads and parses
 * the catalogue from the configured url. It gives every album a local Path under the configured
 * root, then queues RemoteCheckComplete with the map. A download or JSON error raises
 * RemoteCheckFailed instead.
 */
using System.Collections;
using System.IO;
using System.Text;
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Newtonsoft.Json;
using UnityEngine;
using WWW = Ixvalin.Networking.Policy.WWW;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// Fetches the remote catalogue on every CheckRemote, places each collection's package under
	/// the remote root, and announces the map.
	/// </summary>
	public sealed class RemoteUpdaterViewModel : ApplicationViewModel
	{
		[Configurable("vuforia.remote.root")]
		private string _root;

		[Configurable("vuforia.remote.map")]
		private string _url = "http://api.ixvalin.example/cydaria/collections";

		[EventCallback(ApplicationCommand.CheckRemote)]
		private IEnumerator Check()
		{
			EventDispatcher.QueueEvent(this, ApplicationEvent.RemoteCheckBegin);
			RemoteMap map;
			using (var www = new WWW(_url, false)) {
				yield return www;
				if (!string.IsNullOrEmpty(www.error)) {
					Debug.LogError(www.error);
					RaiseError(ApplicationError.RemoteCheckFailed, www.error);
					yield break;
				}
				try {
					map = RemoteMap.Parse(Encoding.UTF8.GetString(www.bytes));
				} catch (JsonException e) {
					Debug.LogException(e);
					RaiseError(ApplicationError.RemoteCheckFailed, e.Message);
					yield break;
				}
			}
			var root = Path.GetFullPath(WWW.ResolvePath(_root));
			foreach (var album in map.Albums) {
				// Only the file name of album.File is kept, so packs/a.zip lands at root/a.zip,
				// and two albums with the same file name share one path.
				album.Path = Path.Combine(root, Path.GetFileName(album.File));
			}
			EventDispatcher.QueueEvent(this, ApplicationEvent.RemoteCheckComplete, map);
		}
	}
}
