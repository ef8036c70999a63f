/*
 * Shows a video player's texture full screen. The play command stores the player, subscribes to
 * its progress and starts playback. The toggle command pauses or resumes it, and the quit command
 * unsubscribes and resets the view.
 */
using UnityEngine;
using System.Collections;
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
	public sealed class FullScreenPlayerViewModel : ViewModel
	{
		IVideoPlayer _player;
		Texture _videoTexture;
		float _progress;
		bool _isVisible;

		public FullScreenPlayerViewModel ()
		{

		}

		public Texture VideoTexture
		{
			get
			{
				return _videoTexture;
			}
			private set
			{
				if (_videoTexture == value)
				{
					return;
				}
				_videoTexture = value;
				OnPropertyChanged("VideoTexture");
			}
		}

		public float Progress
		{
			get
			{
				return _progress;
			}
			set
			{
				_progress = value;
				OnPropertyChanged("Progress");
			}
		}

		public bool IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				if (_isVisible == value)
				{
					return;
				}
				_isVisible = value;
				OnPropertyChanged("IsVisible");
			}
		}

		public bool IsPlaying
		{
			get
			{
				return _player.IsPlaying;
			}
		}

		[EventCallback (ApplicationCommand.PlayInFullScreen)]
		IEnumerator OnPlayInFullScreen (IVideoPlayer player)
		{
			_player = player;
			// The handler added here is removed in OnQuitFullScreen.
			player.ProgressChanged += OnProgressChanged;
			if (!_player.IsPlaying)
			{
				// A stopped player is started, and the texture is read half a second later.
				_player.Play ();
				yield return new WaitForSeconds (.5f);
			}
			VideoTexture = player.Texture;
			IsVisible = true;
		}

		void OnProgressChanged (float progress)
		{
			Progress = progress;
		}

		[EventCallback (ApplicationCommand.ToggleFullScreenPlayer)]
		void OnTogglePlay ()
		{
			// This relies on _player having been set by an earlier PlayInFullScreen command.
			if (_player.IsPlaying)
			{
				_player.Pause();
			}
			else
			{
				_player.Play();
			}
		}

		[EventCallback (ApplicationCommand.QuitFullScreenPlayer)]
		void OnQuitFullScreen ()
		{
			if (_player != null)
			{
				_player.ProgressChanged -= OnProgressChanged;
			}
			// Progress, texture and visibility are reset even when no player was attached.
			Progress = 0;
			VideoTexture = null;
			IsVisible = false;
		}
	}
}
