/*
 * Holds one recognized or previewed target and loads its content. Start resolves the target id
 * when needed, searches for matching images, and queues SearchResultSelected. That event comes
 * back to OnSelectSearchResult, which unloads any old scenes and builds new ones from the image's
 * JSON. Add and remove bookmark commands call the web API with the signed-in user's token.
 * RequestMatchesFailed and DownloadScenesFailed move the target into the Error state. The
 * component owns _scenes and unloads them on each new selection and on destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.Graphical;
using Ixvalin.Networking;
using Ixvalin.Networking.Policy;
using Ixvalin.WebApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vuforia;


namespace Ixvalin.ComponentModel
{
	public sealed class CloudTrackableViewModel : TrackableViewModel
	{
		/// <summary>
		/// Set by CheckBookmarkStateComplete and read by OnRemoveBookmark.
		/// </summary>
		public BookmarkData currentBookmark;
		public PublicImageData currentImage;
		public TargetFinder.TargetSearchResult result;
		/// <summary>
		/// Scenes loaded for the current image; they stay loaded until another result is selected
		/// or the object is destroyed.
		/// </summary>
		readonly List<Scene> _scenes = new List<Scene> ();

		IEnumerator Start ()
		{
			// The target stays Loading until OnSelectSearchResult finishes or an error sets Error.
			TargetState = TargetState.Loading;
			#region Retreive image uid in case of preview
			if (result.UniqueTargetId == null) {
				// The user token is passed only when someone is signed in; otherwise the anonymous
				// constructor is used.
				using (GetImage request = UserData == null ? new GetImage (uid) : new GetImage (uid, UserData.token)) {
					yield return request;
					// Complete false means the request itself failed, while a non-None Error is an
					// API-level failure; both raise RequestMatchesFailed.
					if (!request.Complete) {
						Debug.LogError (request.ErrorString);
						RaiseError (ApplicationError.RequestMatchesFailed, request.ErrorString);
						yield break;
					}
					if (request.Error != GetImage.ErrorCode.None) {
						Debug.LogError (request.Error);
						Debug.LogError (request.ErrorString);
						RaiseError (ApplicationError.RequestMatchesFailed, request.ErrorString);
						yield break;
					}
					// The resolved id feeds the search below.
					result.UniqueTargetId = request.ImageData.vuid;
				}
			}
			#endregion
			using (SearchImages request = UserData == null ? new SearchImages (result.UniqueTargetId, true) : new SearchImages (result.UniqueTargetId, true, UserData.token)) {
				EventDispatcher.QueueEvent (this, ApplicationEvent.RequestMatchesBegin, result.UniqueTargetId);
				yield return request;
				if (!request.Complete) {
					Debug.LogError (request.ErrorString);
					RaiseError (ApplicationError.RequestMatchesFailed, request.ErrorString);
					yield break;
				}
				if (request.Error != SearchImages.ErrorCode.None) {
					Debug.LogError (request.Error);
					Debug.LogError (request.ErrorString);
					RaiseError (ApplicationError.RequestMatchesFailed, request.ErrorString);
					yield break;
				}
				// The full match list is published before one is chosen, so another match can be
				// picked later through SwitchSearchResult.
				EventDispatcher.QueueEvent (this, ApplicationEvent.RequestMatchesComplete, request.SearchDatas);
				// The result with the current image uid is chosen first; otherwise the first
				// result is used, and an empty list fails the request.
				ImageSearchData search = request.SearchDatas.FirstOrDefault (d => d.image.iuid == uid) ?? request.SearchDatas.FirstOrDefault ();
				if (search == null) {
					RaiseError (ApplicationError.RequestMatchesFailed);
					yield break;
				}
				// The selection goes through the dispatcher and is handled by OnSelectSearchResult
				// on this object.
				EventDispatcher.QueueEvent (this, ApplicationEvent.SearchResultSelected, search);
			}
		}

		[EventCallback (ApplicationEvent.CheckBookmarkStateComplete)]
		void OnCheckBookmarkStateComplete (BookmarkData bookmark)
		{
			currentBookmark = bookmark;
		}

		[EventCallback (ApplicationEvent.ApplicationErrorRaised)]
		void OnTargetError (ErrorContext context)
		{
			// Only matching and scene-download errors change the target state; bookmark errors
			// leave it as it is.
			switch (context.Error) {
			case ApplicationError.RequestMatchesFailed:
			case ApplicationError.DownloadScenesFailed:
				TargetState = TargetState.Error;
				break;
			}
		}

		[EventCallback (ApplicationCommand.AddBookmark)]
		IEnumerator OnAddBookmark ()
		{
			// A user who is not signed in gets a sign-in prompt and no request is sent.
			if (UserData == null) {
				EventDispatcher.QueueEvent (this, ApplicationEvent.PromptSigin);
				yield break;
			}
			// The current local scale is saved as meta, for example
			// {"scale":{"x":1.0,"y":1.0,"z":1.0}}.
			string meta = JsonConvert.SerializeObject (new {scale = new {x = transform.localScale.x, y = transform.localScale.y, z = transform.localScale.z}});
			using (AddBookmark request = new AddBookmark (UserData.token, currentImage.iuid, meta)) {
				EventDispatcher.QueueEvent (this, ApplicationEvent.AddBookmarkBegin);
				yield return request;
				if (!request.Complete) {
					Debug.LogError (request.ErrorString);
					RaiseError (ApplicationError.AddBookmarkFailed, request.ErrorString);
					yield break;
				}
				if (request.Error != AddBookmark.ErrorCode.None) {
					Debug.LogError (request.Error);
					Debug.LogError (request.ErrorString);
					RaiseError (ApplicationError.AddBookmarkFailed, request.ErrorString);
					yield break;
				}
				EventDispatcher.QueueEvent (this, ApplicationEvent.AddBookmarkComplete, request.Bookmark);
			}
		}

		[EventCallback (ApplicationCommand.RemoveBookmark)]
		IEnumerator OnRemoveBookmark ()
		{
			// Removal needs a bookmark reported earlier through CheckBookmarkStateComplete.
			if (currentBookmark == null) {
				Debug.LogWarning ("Nothing to remove");
				yield break;
			}
			if (UserData == null) {
				EventDispatcher.QueueEvent (this, ApplicationEvent.PromptSigin);
				yield break;
			}
			using (DeleteBookmark request = new DeleteBookmark (UserData.token, currentBookmark.buid)) {
				EventDispatcher.QueueEvent (this, ApplicationEvent.RemoveBookmarkBegin);
				yield return request;
				if (!request.Complete) {
					Debug.LogError (request.ErrorString);
					RaiseError (ApplicationError.RemoveBookmarkFailed, request.ErrorString);
					yield break;
				}
				if (request.Error != DeleteBookmark.ErrorCode.None) {
					Debug.LogError (request.Error);
					Debug.LogError (request.ErrorString);
					RaiseError (ApplicationError.RemoveBookmarkFailed, request.ErrorString);
					yield break;
				}
				// The deleted bookmark's id is the event payload; currentBookmark itself is not
				// cleared here.
				EventDispatcher.QueueEvent (this, ApplicationEvent.RemoveBookmarkComplete, currentBookmark.buid);
			}
		}

		[EventCallback (ApplicationEvent.SearchResultSelected)]
		[EventCallback (ApplicationCommand.SwitchSearchResult)]
		IEnumerator OnSelectSearchResult (EventArgs args)
		{
			// args.Data must be an ImageSearchData, or the cast throws.
			ImageSearchData data = (ImageSearchData) args.Data;
			uid = data.image.iuid;
			// Old scenes are unloaded before the new image is set, so two images never have scenes
			// loaded at once.
			_scenes.ForEach (scene => scene.Unload ());
			_scenes.Clear ();
			TargetState = TargetState.Loading;
			currentImage = data.image;
			EventDispatcher.QueueEvent (this, ApplicationEvent.CurrentImageChanged, currentImage);
			EventDispatcher.QueueEvent (this, ApplicationEvent.DownloadScenesBegin);
			JToken json = null;
			try {
				// The stored JSON is percent-escaped, so "%7B" becomes "{" before parsing.
				string jsonstr = System.Uri.UnescapeDataString (currentImage.json);
				Debug.Log (jsonstr);
				json = JToken.Parse (jsonstr);
			} catch (JsonException e) {
				Debug.LogException (e);
				RaiseError (ApplicationError.DownloadScenesFailed);
				yield break;
			}
			if (json == null) {
				RaiseError (ApplicationError.DownloadScenesFailed);
				yield break;
			}
			// An array builds its scenes one after another and stops at the first failure. Scenes
			// loaded before that failure stay in _scenes until the next selection or destroy.
			if (json.Type == JTokenType.Array) {
				foreach (JToken token in json) {
					Scene scene = SceneFactory.Build (token, this);
					scene.ProgressChanged += (float progress) => EventDispatcher.QueueEvent (this, ApplicationEvent.DownloadSceneProgressChanged, progress);
					// Each scene is yielded, so the coroutine waits for it before checking
					// Success.
					yield return scene;
					if (!scene.Success) {
						Debug.LogError ("Failed to load scene:\n" + token);
						RaiseError (ApplicationError.DownloadScenesFailed);
						yield break;
					}
					_scenes.Add (scene);
				}
			} else if (json.Type == JTokenType.Object) {
				Scene scene = SceneFactory.Build (json, this);
                scene.ProgressChanged += (float progress) => EventDispatcher.QueueEvent(this, ApplicationEvent.DownloadSceneProgressChanged, progress);
				yield return scene;
				if (!scene.Success) {
					Debug.LogError ("Failed to load scene:\n" + json);
					RaiseError (ApplicationError.DownloadScenesFailed);
					yield break;
				}
				_scenes.Add (scene);
			} else {
				RaiseError (ApplicationError.DownloadScenesFailed);
				yield break;
			}
			EventDispatcher.QueueEvent (this, ApplicationEvent.DownloadScenesComplete);
			// A 0.3 second pause follows DownloadScenesComplete before the state becomes Loaded.
			yield return new WaitForSeconds (.3f);
			TargetState = TargetState.Loaded;
		}

		#region Unity events
		protected override void OnDestroy ()
		{
			_scenes.ForEach (scene => scene.Unload ());
			_scenes.Clear ();
			base.OnDestroy ();
		}
		#endregion
	}
}
