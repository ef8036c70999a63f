/*
 * Adapts a MediaPlayerCtrl on the same object to the MediaPlayerViewModel base and the
 * IVideoPlayer interface. The base's play, pause, stop and close hooks call the player, and Update
 * copies its seek position into Progress while playing. A double tap sends PlayInFullScreen with
 * this player. Each instance receiving that command pauses itself if it is playing and is not the
 * sender.
 */
using System;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
	[RequireComponent(typeof(MediaPlayerCtrl))]
	public sealed class VideoPlayerViewModel : MediaPlayerViewModel, IVideoPlayer, EventSystem.ICommander<ApplicationCommand>
	{
		[SerializeField]
		bool _supportFullscreen = true;
		
		public Texture Texture {
			get { return GetComponent<MediaPlayerCtrl>().GetVideoTexture(); }
		}

		public override bool AutoPlay
		{
			get { return GetComponent<MediaPlayerCtrl>().m_bAutoPlay; }
		}

		public override bool Loop
		{
			get { return GetComponent<MediaPlayerCtrl>().m_bLoop; }
		}

		protected override bool SupportDoubleTap
		{
			get { return _supportFullscreen; }
		}

		protected override void OnPlay()
		{
			GetComponent<MediaPlayerCtrl>().Play();
		}

		protected override void OnPause()
		{
			GetComponent<MediaPlayerCtrl>().Pause();
		}

		protected override void OnStop()
		{
			GetComponent<MediaPlayerCtrl>().Stop();
		}

		protected override void OnClose()
		{
			// Close stops playback before unloading, whereas Unload only unloads.
			GetComponent<MediaPlayerCtrl>().Stop();
			GetComponent<MediaPlayerCtrl>().UnLoad();
		}

		protected override void OnDoubleTapped(object sender, EventArgs e)
		{
			EventSystem.EventDispatcher.SendCommand<ApplicationCommand>(this, ApplicationCommand.PlayInFullScreen, this);
		}

		public void Unload()
		{
			GetComponent<MediaPlayerCtrl>().UnLoad();
		}

		private void Update()
		{
			if (IsPlaying) {
				var player = GetComponent<MediaPlayerCtrl>();
				// 1f forces float division, so at 3000 of 12000 the progress is 0.25.
				Progress = 1f * player.GetSeekPosition() / player.GetDuration();
			}
		}

		public void Load(string url, bool autoplay, bool loop)
		{
			var player = GetComponent<MediaPlayerCtrl>();

			// File name, autoplay and loop are written to the player before Load, and fullscreen
			// is always turned off.
			player.m_strFileName = url;
			player.m_bAutoPlay = autoplay;
			player.m_bLoop = loop;
			player.m_bFullScreen = false;
			player.Load(url);
		}

		[EventSystem.EventCallback(ApplicationCommand.PlayInFullScreen)]
		void OnPlayInFullScreen(IVideoPlayer player)
		{
			if (ReferenceEquals(player, this) || !IsPlaying) {
				return;
			}

			Pause();
		}

		#region IVideoPlayer

		void IVideoPlayer.Play()
		{
			Play();
		}

		void IVideoPlayer.Pause()
		{
			Pause();
		}

		bool IVideoPlayer.IsPlaying {
			get { return IsPlaying; }
		}

		event Action<float> IVideoPlayer.ProgressChanged
		{
			add { ProgressChanged += value; }
			remove { ProgressChanged -= value; }
		}

		#endregion
	}
}
