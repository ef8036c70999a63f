using System.Collections;
using System.IO;
using IxvaLin.Core;
using IxvaLin.Core.ScreenShot;
using IxvaLin.Core.WeChat;
using IxvaLin.Core.Weibo;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.Localization;
using Ixvalin.WebApi;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// The screenshot or the finished recording of the tracked screen, held until it is saved, shared or
	/// discarded. A recording keeps the still taken when it finished, and is uploaded once before it is shared.
	/// </summary>
	public sealed class CaptureViewModel : ApplicationViewModel
	{
		private Texture2D _screenshot;
		private string _recording;
		private string _url;

		/// <summary>
		/// The captured screen (for a recording, its last picture); null when nothing is held.
		/// </summary>
		public Texture2D Screenshot
		{
			get { return _screenshot; }
			private set
			{
				if (_screenshot == value) {
					return;
				}

				_screenshot = value;
				OnPropertyChanged("Screenshot");
			}
		}

		/// <summary>
		/// The file of the recording; null for a screenshot.
		/// </summary>
		public string Recording
		{
			get { return _recording; }
			private set
			{
				_recording = value;
				OnPropertyChanged("Recording");
			}
		}

		[EventCallback(ApplicationCommand.CaptureScreen)]
		private IEnumerator OnCaptureScreen()
		{
			// The screen is read once the frame is drawn.
			yield return new WaitForEndOfFrame();
			Hold(SingleInstance<ScreenShotWrapper>.Instance.CaptureScreen(), null);
		}

		[EventCallback(ApplicationEvent.RecordingComplete)]
		private void OnRecordingComplete(string file)
		{
			Hold(SingleInstance<ScreenShotWrapper>.Instance.CaptureScreen(), file);
		}

		[EventCallback(ApplicationCommand.SaveScreenshotOrRecording)]
		private void OnSave()
		{
			if (!Screenshot) {
				return;
			}

			EventDispatcher.QueueEvent(this, ApplicationEvent.SaveScreenshotOrRecordingBegin);
			try {
				string file = Recording == null
					? SingleInstance<ScreenShotWrapper>.Instance.SaveTexture(Screenshot, ScreenShotWrapper.Format.JPG)
					: SingleInstance<ScreenShotWrapper>.Instance.SaveVideo(Recording);
				EventDispatcher.QueueEvent(this, ApplicationEvent.SaveScreenshotOrRecordingComplete, file);
			}
			catch (IOException e) {
				Debug.LogException(e);
				RaiseError(Recording == null ? ApplicationError.SaveScreenshotFailed : ApplicationError.SaveRecordingFailed, e.Message);
			}
		}

		[EventCallback(ApplicationCommand.DiscardScreenshotOrRecording)]
		private void OnDiscard()
		{
			if (Recording != null && File.Exists(Recording)) {
				File.Delete(Recording);
			}
			Hold(null, null);
		}

		[EventCallback(ApplicationCommand.ShareToWeibo)]
		private IEnumerator OnShareToWeibo()
		{
			return Share(null);
		}

		[EventCallback(ApplicationCommand.ShareToWeChatTimeline)]
		private IEnumerator OnShareToWeChatTimeline()
		{
			return Share(WeChatWrapper.Scene.Timeline);
		}

		[EventCallback(ApplicationCommand.ShareToWeChatSession)]
		private IEnumerator OnShareToWeChatSession()
		{
			return Share(WeChatWrapper.Scene.Contact);
		}

		private void Hold(Texture2D screenshot, string recording)
		{
			if (Screenshot) {
				Destroy(Screenshot);
			}
			_url = null;
			Recording = recording;
			Screenshot = screenshot;
		}

		/// <summary>
		/// Shares to WeChat in the given scene, or to Weibo without one. A recording goes as the link of its
		/// upload (signed in: under the user's account).
		/// </summary>
		private IEnumerator Share(WeChatWrapper.Scene? scene)
		{
			if (!Screenshot) {
				yield break;
			}

			if (Recording != null && _url == null) {
				using (UploadVideo request = UserData != null ? new UploadVideo(Recording, true, UserData.token) : new UploadVideo(Recording, true)) {
					EventDispatcher.QueueEvent(this, ApplicationEvent.UploadVideoBegin);

					yield return request;

					if (!request.Complete || request.Error != UploadVideo.ErrorCode.None) {
						Debug.LogError(request.ErrorString);
						RaiseError(ApplicationError.UploadVideoFailed, request.ErrorString);
						yield break;
					}

					_url = request.Url;
					EventDispatcher.QueueEvent(this, ApplicationEvent.UploadVideoComplete, _url);
				}
			}

			string title = Localizer.Default["Shared from IxvaLin"], description = Localizer.Default["Get IxvaLin now"];
			bool sent;
			if (scene.HasValue) {
				sent = Recording == null
					? SingleInstance<WeChatWrapper>.Instance.SendImage(Screenshot, title, description, scene.Value, null)
					: SingleInstance<WeChatWrapper>.Instance.SendVideo(_url, title, description, scene.Value, null);
			}
			else {
				sent = SingleInstance<WeiboWrapper>.Instance.SendImage(Screenshot, title, Recording == null ? description : description + " " + _url, null);
			}

			if (!sent) {
				RaiseError(ApplicationError.ShareFailed);
			}
		}
	}
}
