/*
 * Tracks one remote album's local state and downloads it on request. Setting Item recomputes State
 * from disk. On DownloadCollection, OnDownload runs as a coroutine: it fetches the package, writes
 * it to Path, replaces the unpacked folder and writes the version file. It queues begin, progress
 * and complete events, and raises UpdateDataFailed on a download or file error.
 */
using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Ixvalin.ComponentModel.EventSystem;
using UnityEngine;
using WWW = Ixvalin.Networking.Policy.WWW;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// One collection of the list. Its state comes from the files under the remote root: no
	/// unpacked folder is Downloadable, a folder of another version Updatable, else UpToDate.
	/// DownloadCollection for this item fetches the package, unpacks it beside itself and records
	/// its version.
	/// </summary>
	public sealed class RemoteAlbumViewModel : ApplicationViewModel
	{
		private RemoteMap.Album _item;
		private AlbumState _state;
		private float _progress;

		public RemoteMap.Album Item {
			get { return _item; }
			set {
				_item = value;
				OnPropertyChanged("Item");
				State = LocalState();
			}
		}

		public AlbumState State {
			get { return _state; }
			private set {
				if (_state == value) {
					return;
				}

				_state = value;
				OnPropertyChanged("State");
			}
		}

		public float Progress {
			get { return _progress; }
			private set {
				if (_progress == value) {
					return;
				}

				_progress = value;
				OnPropertyChanged("Progress");
			}
		}

		private string Folder {
			// For a Path of root/city.zip, Folder is root/city and VersionFile is
			// root/city.version.
			get { return Path.Combine(Path.GetDirectoryName(_item.Path), Path.GetFileNameWithoutExtension(_item.Path)); }
		}

		private string VersionFile {
			get { return Path.ChangeExtension(_item.Path, ".version"); }
		}

		private AlbumState LocalState()
		{
			if (_item == null || string.IsNullOrEmpty(_item.Path)) {
				return AlbumState.None;
			}
			if (!Directory.Exists(Folder)) {
				return AlbumState.Downloadable;
			}
			// A missing version file, or one whose text differs in any way from Item.Version,
			// gives Updatable.
			return File.Exists(VersionFile) && File.ReadAllText(VersionFile) == _item.Version
				? AlbumState.UpToDate : AlbumState.Updatable;
		}

		[EventCallback(ApplicationCommand.DownloadCollection)]
		private IEnumerator OnDownload(RemoteMap.Album item)
		{
			// Only the view model holding this same album instance acts, and a request made while
			// a download is running is ignored.
			if (!ReferenceEquals(item, _item) || State == AlbumState.Downloading) {
				yield break;
			}

			// The previous state is put back if the download itself fails.
			var last = State;
			State = AlbumState.Downloading;
			Progress = 0;
			EventDispatcher.QueueEvent(this, ApplicationEvent.UpdateDataBegin, item);
			using (var www = new WWW(item.Url, false)) {
				www.ProgressChanged += progress => {
					Progress = progress;
					EventDispatcher.QueueEvent(this, ApplicationEvent.UpdateDataProgressChanged, progress);
				};
				yield return www;
				if (!string.IsNullOrEmpty(www.error)) {
					Debug.LogError(www.error);
					State = last;
					RaiseError(ApplicationError.UpdateDataFailed, www.error);
					yield break;
				}
				try {
					Directory.CreateDirectory(Path.GetDirectoryName(item.Path));
					File.WriteAllBytes(item.Path, www.bytes);
					// The old unpacked contents are removed before extraction, so files dropped
					// from the new package do not linger.
					if (Directory.Exists(Folder)) {
						Directory.Delete(Folder, true);
					}
					new FastZip().ExtractZip(item.Path, Folder, null);
					File.WriteAllText(VersionFile, item.Version);
				} catch (Exception e) {
					Debug.LogException(e);
					// After a file error, the state is read again from disk, since the folder may
					// already be deleted or partly extracted.
					State = LocalState();
					RaiseError(ApplicationError.UpdateDataFailed, e.Message);
					yield break;
				}
			}
			State = AlbumState.UpToDate;
			EventDispatcher.QueueEvent(this, ApplicationEvent.UpdateDataComplete, item);
		}
	}
}
