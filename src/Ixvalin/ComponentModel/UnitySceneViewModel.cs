/*
 * Scene view model for Unity content whose overlay animation and interaction switches come from
 * overlay.unity and interaction.unity configuration keys, held in public fields that can also be
 * edited on the component. On pause, resume, reset, loss and tracking it runs the base handling
 * first. Then it can mute or unmute child audio and, with broadcast set, forward the event by name
 * to scripts on this object and its children.
 */
using Ixvalin.ComponentModel.Configuration;
using static FlexiFramework.Tween.EasingCurve;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
	public class UnitySceneViewModel : ThreeDSceneViewModel
	{
		#region Visual

		[Configurable( "overlay.unity.position" )]
		public Vector3 overlayPosition;
		[Configurable( "overlay.unity.rotation" )]
		public Vector3 overlayRotation;
		[Configurable( "overlay.unity.duration" )]
		public float overlayDuration;
		[Configurable( "overlay.unity.ease" )]
		public EaseType overlayEase;

		#endregion

		#region MessageSystem

		/// <summary>
		/// When true, lifecycle changes are sent with BroadcastMessage as OnPaused, OnResumed,
		/// OnReset, OnLost and OnTracked; DontRequireReceiver means there is no error if nothing
		/// handles them.
		/// </summary>
		public bool broadcast;

		#endregion
		
		#region State

		[Configurable( "interaction.unity.enabled" )]
		public bool interaction = true;
		public override bool Interactable { get { return interaction; } }

		[Configurable( "interaction.unity.translate" )]
		public bool translate = true;
		public override bool Translatable { get { return translate; } }

		[Configurable( "interaction.unity.zoom" )]
		public bool zoom = true;
		public override bool Zoomable { get { return zoom; } }

		[Configurable( "interaction.unity.rotate" )]
		public bool rotate = true;
		public override bool Rotatable { get { return rotate; } }

		[Configurable( "overlay.unity.enabled" )]
		public bool overlay = true;
		protected override bool EnableOverlay { get { return overlay; } }

		public bool autoMute = true;

		#endregion

		#region MessageSystem

		protected override void OnPausedInternal()
		{
			base.OnPausedInternal();

			// With autoMute, child AudioSources are muted, not paused, so playback keeps running
			// silently.
			if (autoMute) {
				// GetComponentsInChildren without arguments skips inactive objects, so sources
				// under disabled children keep their mute setting.
				foreach (var source in GetComponentsInChildren<AudioSource>()) {
					source.mute = true;
				}
			}

			if (broadcast) {
				BroadcastMessage("OnPaused", SendMessageOptions.DontRequireReceiver);
			}
		}

		protected override void OnResumedInternal()
		{
			base.OnResumedInternal();

			// With autoMute, resume unmutes every child source, whatever its state before the pause.
			if (autoMute) {
				foreach (var source in GetComponentsInChildren<AudioSource>()) {
					source.mute = false;
				}
			}

			if (broadcast) {
				BroadcastMessage("OnResumed", SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// Reset, lost and tracked only forward the broadcast and leave audio alone.
		/// </summary>
		protected override void OnResetInternal()
		{
			base.OnResetInternal();
			if (broadcast) {
				BroadcastMessage("OnReset", SendMessageOptions.DontRequireReceiver);
			}
		}

		protected override void OnLostInternal()
		{
			base.OnLostInternal();
			
			if (broadcast) {
				BroadcastMessage("OnLost", SendMessageOptions.DontRequireReceiver);
			}
		}

		protected override void OnTrackedInternal()
		{
			base.OnTrackedInternal();
			
			if (broadcast) {
				BroadcastMessage("OnTracked", SendMessageOptions.DontRequireReceiver);
			}
		}

		#endregion

		protected override Vector3 OverlayPosition { get { return overlayPosition; } }
		protected override Vector3 OverlayRotation { get { return overlayRotation; } }
		protected override float OverlayDuration { get { return overlayDuration; } }
		protected override EaseType OverlayEase { get { return overlayEase; } }
	}
}
