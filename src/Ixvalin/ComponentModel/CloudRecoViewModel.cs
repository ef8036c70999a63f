/*
 * Drives cloud image recognition through the CloudRecoBehaviour and its TargetFinder, and turns
 * each search result into a CloudTrackableViewModel that becomes the current trackable. Awake
 * registers this object as the event handler and leaves the behaviour disabled. The first Tracking
 * state enables it and fetches the TargetFinder, and OnInitialized then sets Initialized. Idle
 * stops the finder; each later Tracking state outside preview restarts recognition. Bookmark
 * previews take a separate path: a target object is built by hand with no recognition, and its
 * image id is resolved later by the trackable itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Vuforia;
using Ixvalin.WebApi;
using Ixvalin.Networking;
using Ixvalin.Networking.Policy;
using Ixvalin.Graphical;
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvalin.ComponentModel
{
	[RequireComponent (typeof (CloudRecoBehaviour))]
	public sealed class CloudRecoViewModel : RecognitionViewModel, ICloudRecoEventHandler
	{
		/// <summary>
		/// _targetFinder stays null until the first Tracking state, which is why several methods
		/// check it before use.
		/// </summary>
		CloudRecoBehaviour _cloudRecoBehaviour;
		TargetFinder _targetFinder;

		/// <summary>
		/// The access and secret keys are read from configuration and copied onto the behaviour in
		/// Awake.
		/// </summary>
		[Configurable ("vuforia.cloud.accesskey")]
		string _accesskey;

		[Configurable ("vuforia.cloud.secretkey")]
		string _secretkey;

		[Configurable ("interface.scanner.default.scanline")]
		Color _scanline;

		[Configurable ("interface.scanner.default.featurepoint")]
		Color _featurepoint;

		#region ICloudRecoEventHandler
		/// <summary>
		/// Initialized is the flag that OnSwitchCamera, the first Tracking state and the preview
		/// wait all depend on.
		/// </summary>
		void ICloudRecoEventHandler.OnInitialized ()
		{
			Initialized = true;
			EventDispatcher.QueueEvent (this, ApplicationEvent.RecognitionInitializeComplete);
		}

		void ICloudRecoEventHandler.OnInitError (TargetFinder.InitState initError)
		{
			// Default, running and success are not failures; any other init state raises
			// CloudRecoInitializeFailed with that state as the payload.
			switch (initError) {
			case TargetFinder.InitState.INIT_DEFAULT:
			case TargetFinder.InitState.INIT_RUNNING:
			case TargetFinder.InitState.INIT_SUCCESS:
				break;
			default:
				RaiseError (ApplicationError.CloudRecoInitializeFailed, initError);
				break;
			}
		}

		void ICloudRecoEventHandler.OnUpdateError (TargetFinder.UpdateState updateError)
		{
			// Only UPDATE_RESULTS_AVAILABLE is treated as no error; every other update state
			// raises CloudRecoUpdateFailed.
			switch (updateError) {
			case TargetFinder.UpdateState.UPDATE_RESULTS_AVAILABLE:
				break;
			default:
				RaiseError (ApplicationError.CloudRecoUpdateFailed, updateError);
				break;
			}
		}

		void ICloudRecoEventHandler.OnStateChanged (bool scanning)
		{
			// When scanning begins again, targets enabled earlier are cleared so a new result can
			// create a fresh trackable.
			if (scanning) {
				_targetFinder.ClearTrackables ();
			}
		}

		void ICloudRecoEventHandler.OnNewSearchResult (TargetFinder.TargetSearchResult targetSearchResult)
		{
			// trackable is null both when nothing is current and when the current trackable is not
			// a cloud one.
			CloudTrackableViewModel trackable = CurrentTrackable as CloudTrackableViewModel;

			if (!trackable) {
				// The trackable name joins the target id and name with a colon, so id "abc" and
				// name "Poster" give "abc:Poster".
				ImageTargetAbstractBehaviour trackableBehaviour = _targetFinder.EnableTracking (targetSearchResult, string.Format ("{0}:{1}", targetSearchResult.UniqueTargetId, targetSearchResult.TargetName));
				CloudTrackableViewModel target = trackableBehaviour.gameObject.AddComponent<CloudTrackableViewModel> ();
				target.result = targetSearchResult;
				target.persistent = persistent;
				CurrentTrackable = target;
				// A persistent target stops the finder, so no later search result can replace it.
				if (persistent) {
					_targetFinder.Stop ();
				}
			} else if (trackable.result.UniqueTargetId == targetSearchResult.UniqueTargetId) {
				trackable.result = targetSearchResult;
				_targetFinder.EnableTracking (targetSearchResult, trackable.gameObject);
			} else {
				Debug.LogWarning ("Mismatched vuforia target will be ignored");
			}
		}
		#endregion

		protected override void Awake ()
		{
			base.Awake ();
			// only the primary instance sets up cloud reco
			if (RecognitionViewModel.instance != this) {
				return;
			}
			// The behaviour is disabled here so cloud initialization only starts when
			// OnVuforiaStateChanged first sees Tracking.
			VuforiaMode = VuforiaMode.Cloud;
			_cloudRecoBehaviour = GetComponent<CloudRecoBehaviour> ();
			_cloudRecoBehaviour.RegisterEventHandler (this);
			_cloudRecoBehaviour.AccessKey = _accesskey;
			_cloudRecoBehaviour.SecretKey = _secretkey;
			_cloudRecoBehaviour.enabled = false;
		}

		protected override IEnumerator OnClose ()
		{
			// clear detetected targets if any
			if (_targetFinder != null) {
				_targetFinder.ClearTrackables ();
			}
			// clear detected target trackables to avoid duplication
			if (CurrentTrackable) {
				Destroy (CurrentTrackable.gameObject);
			}
			// In preview the view goes Idle and Paused is scheduled half a second later. IsPreview
			// is cleared one frame after that. Outside preview, closing returns to Tracking so
			// scanning resumes.
			if (IsPreview) {
				VuforiaState = VuforiaState.Idle;
				EventDispatcher.ScheduleEvent(this, ApplicationEvent.Paused, .5f);
				yield return null;
				IsPreview = false;
			} else {
				VuforiaState = VuforiaState.Tracking;
			}
		}

		protected override IEnumerator OnSwitchCamera ()
		{
			// skip if target finder has not even initialized
			if (!Initialized || _targetFinder == null) {
				yield break;
			}
			// keep vuforia play mode the same, stop recognition now, restart it once the camera is active
			_targetFinder.ClearTrackables ();
			_targetFinder.Stop ();
			// After the finder stops, the coroutine waits for the end of the frame and then polls
			// each frame until the camera reports active.
			yield return new WaitForEndOfFrame ();
			while (!CameraDevice.Instance.IsActive ()) {
				yield return null;
			}
			_targetFinder.StartRecognition ();
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			// unregister the cloud reco event handler
			if (_cloudRecoBehaviour) {
				_cloudRecoBehaviour.UnregisterEventHandler (this);
			}
		}

		protected override void OnVuforiaStateChanged (VuforiaState state)
		{
			base.OnVuforiaStateChanged (state);
			// Idle clears and stops the finder when it exists. The first Tracking state enables
			// the behaviour and fetches the finder. Recognition is started on each Tracking state
			// outside preview, even before OnInitialized has run.
			switch (state) {
			case VuforiaState.Idle:
				if (_targetFinder != null) {
					_targetFinder.ClearTrackables ();
					_targetFinder.Stop ();
				}
				break;
			case VuforiaState.Tracking:
				if (!Initialized) {
					_cloudRecoBehaviour.enabled = true;
					_targetFinder = TrackerManager.Instance.GetTracker<ObjectTracker> ().TargetFinder;
					EventDispatcher.QueueEvent (this, ApplicationEvent.RecognitionInitializeBegin);
				}
				if (!IsPreview) {
					_targetFinder.StartRecognition ();
				}
				break;
			}
		}

		/// <summary>
		/// Previews a bookmark without recognition. It waits for initialization, builds an image
		/// target object, applies the scale saved in the bookmark meta, and hands it to a
		/// CloudTrackableViewModel with a null target id. A second request while a preview is
		/// loading is ignored.
		/// </summary>
		[EventCallback (ApplicationCommand.PreviewBookmark)]
		IEnumerator OnPreviewBookmark (BookmarkData bookmark)
		{
			if (IsPreview) {
				Debug.LogWarning ("Bookmark preview is already being loaded");
				yield break;
			}
			EventDispatcher.QueueEvent (this, ApplicationEvent.Resumed);
			IsPreview = true;
			VuforiaState = VuforiaState.Tracking;
			// One frame is yielded so the Tracking state change runs before the initialization
			// wait begins.
			yield return null;
			if (!Initialized) {
				while (!Initialized) {
					yield return null;
				}
			}
			ImageTargetBehaviour trackableBehaviour = new GameObject (string.Format ("Preview_{0}_{1}", bookmark.iuid, bookmark.iuid)).AddComponent<ImageTargetBehaviour> ();
			try {
				JToken meta = JToken.Parse (bookmark.meta);
				if (meta != null) {
					JToken scale = meta ["scale"];
					if (scale != null) {
						// The meta shape read here, {"scale":{"x":..,"y":..,"z":..}}, is the one
						// written by OnAddBookmark.
						trackableBehaviour.transform.localScale = new Vector3 (scale ["x"].Value<float> (), scale ["y"].Value<float> (), scale ["z"].Value<float> ());
					}
				}
			} catch (JsonException e) {
				Debug.LogException (e);
			} catch (System.ArgumentException e) {
				// A null meta or a scale without an axis value.
				Debug.LogException (e);
			}
			CloudTrackableViewModel target = trackableBehaviour.gameObject.AddComponent<CloudTrackableViewModel> ();
			target.uid = bookmark.iuid;
			// A null target id tells CloudTrackableViewModel.Start to look up the image by uid
			// before searching.
			target.result.UniqueTargetId = null;
			target.persistent = true;
			CurrentTrackable = target;
			VuforiaState = VuforiaState.Lost;
		}

		[EventCallback (ApplicationEvent.RecognitionInitializeComplete)]
		IEnumerator OnInitialized ()
		{
			// Only during a preview is the finder stopped, at the end of the frame after
			// initialization, so it does not scan while a bookmark is shown.
			if (!IsPreview) {
				yield break;
			}
			yield return new WaitForEndOfFrame ();
			_targetFinder.Stop ();
		}
	}
}
