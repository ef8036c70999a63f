using System;
using FlexiFramework.Tween;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// Content that, when its target is lost and overlay is enabled, moves in front of the camera
	/// to the overlay pose, and goes back onto the target when it is tracked again. A target reset
	/// brings the content back to the pose it started with. While Interactable, the content is moved,
	/// scaled and turned by a transform gesture, as Translatable, Zoomable and Rotatable allow.
	/// </summary>
	public abstract class InteractableSceneViewModel : SceneViewModel
	{
		protected abstract Vector3 OverlayPosition { get; }
		protected abstract Vector3 OverlayRotation { get; }
		protected abstract float OverlayDuration { get; }
		protected abstract EasingCurve.EaseType OverlayEase { get; }
		protected abstract bool EnableOverlay { get; }

		public abstract bool Interactable { get; }
		public abstract bool Translatable { get; }
		public abstract bool Zoomable { get; }
		public abstract bool Rotatable { get; }

		private Transform _parent;
		private Vector3 _position;
		private Quaternion _rotation;
		private Vector3 _scale;
		private bool _posed;
		private TransformGesture _gesture;

		/// <summary>
		/// True while the content is shown in front of the camera.
		/// </summary>
		public bool IsOverlaid { get; private set; }

		protected virtual void Start()
		{
			_gesture = gameObject.AddComponent<TransformGesture>();
			_gesture.TransformStarted += OnTransformStarted;
			_gesture.Transformed += OnTransformed;
		}

		/// <summary>
		/// The switches are read as each gesture starts, so settings given after Start still apply.
		/// </summary>
		private void OnTransformStarted(object sender, EventArgs e)
		{
			var type = (TransformGesture.TransformType)0;
			if (Translatable) {
				type |= TransformGesture.TransformType.Translation;
			}
			if (Zoomable) {
				type |= TransformGesture.TransformType.Scaling;
			}
			if (Rotatable) {
				type |= TransformGesture.TransformType.Rotation;
			}
			_gesture.Type = type;
		}

		private void OnTransformed(object sender, EventArgs e)
		{
			if (!Interactable) {
				return;
			}

			KeepPose();
			((ITransformGesture)_gesture).ApplyTransform(transform);
		}

		protected override void OnVuforiaStateChanged(VuforiaState state)
		{
			base.OnVuforiaStateChanged(state);
			if (!IsCurrent) {
				return;
			}

			switch (state) {
				case VuforiaState.Lost:
					if (EnableOverlay && Camera.main) {
						Overlay();
					}
					break;
				case VuforiaState.Tracked:
					Restore();
					break;
			}
		}

		/// <summary>
		/// Content in front of the camera is no longer under its target: it goes when the target closes.
		/// </summary>
		protected override void OnCurrentTrackableChanged(TrackableViewModel trackable)
		{
			base.OnCurrentTrackableChanged(trackable);
			if (IsOverlaid && !IsCurrent) {
				Destroy(gameObject);
			}
		}

		[EventSystem.EventCallback(ApplicationCommand.ResetTarget)]
		protected void OnResetPose()
		{
			if (IsCurrent) {
				Restore();
			}
		}

		private void KeepPose()
		{
			if (_posed) {
				return;
			}

			_posed = true;
			_parent = transform.parent;
			_position = transform.localPosition;
			_rotation = transform.localRotation;
			_scale = transform.localScale;
		}

		private void Overlay()
		{
			KeepPose();
			StopAllCoroutines();
			IsOverlaid = true;
			transform.SetParent(Camera.main.transform, true);
			var fromPosition = transform.localPosition;
			var fromRotation = transform.localRotation;
			var toRotation = Quaternion.Euler(OverlayRotation);
			FlexiTween.TweenEase(t => {
				transform.localPosition = Vector3.Lerp(fromPosition, OverlayPosition, t);
				transform.localRotation = Quaternion.Slerp(fromRotation, toRotation, t);
			}).SetDuration(OverlayDuration).SetEase(OverlayEase).StartWith(this);
		}

		private void Restore()
		{
			if (!_posed) {
				return;
			}

			StopAllCoroutines();
			IsOverlaid = false;
			transform.SetParent(_parent, false);
			transform.localPosition = _position;
			transform.localRotation = _rotation;
			transform.localScale = _scale;
		}
	}
}
