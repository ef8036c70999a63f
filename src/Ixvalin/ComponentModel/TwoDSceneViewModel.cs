/*
 * Supplies the overlay animation settings and interaction switches of a 2D canvas-based scene from
 * configuration keys under overlay.2d and interaction.2d. The base scene class reads these values
 * through the overridden properties.
 */
using Ixvalin.ComponentModel.Configuration;
using static FlexiFramework.Tween.EasingCurve;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
	[RequireComponent(typeof(Canvas))]
	public sealed class TwoDSceneViewModel : InteractableSceneViewModel
	{
		#region Visual

		/// <summary>
		/// The fields are private, so position, rotation, duration and easing come only from
		/// configuration, not from the Inspector.
		/// </summary>
		[Configurable( "overlay.2d.position" )]
		Vector3 _overlayPosition;
		[Configurable( "overlay.2d.rotation" )]
		Vector3 _overlayRotation;
		[Configurable( "overlay.2d.duration" )]
		float _overlayDuration;
		[Configurable( "overlay.2d.ease" )]
		EaseType _overlayEase;
		
		protected override Vector3 OverlayPosition { get { return _overlayPosition; } }
		protected override Vector3 OverlayRotation { get { return _overlayRotation; } }
		protected override float OverlayDuration { get { return _overlayDuration; } }
		protected override EaseType OverlayEase { get { return _overlayEase; } }

		#endregion

		#region State

		/// <summary>
		/// Each switch starts as true and keeps that value unless the configuration assigns
		/// another.
		/// </summary>
		[Configurable( "interaction.2d.enabled" )]
		bool _interaction = true;
		public override bool Interactable { get { return _interaction; } }

		[Configurable( "interaction.2d.translate" )]
		bool _translate = true;
		public override bool Translatable { get { return _translate; } }

		[Configurable( "interaction.2d.zoom" )]
		bool _zoom = true;
		public override bool Zoomable { get { return _zoom; } }

		[Configurable( "interaction.2d.rotate" )]
		bool _rotate = true;
		public override bool Rotatable { get { return _rotate; } }

		[Configurable( "overlay.2d.enabled" )]
		bool _overlay = true;
		protected override bool EnableOverlay { get { return _overlay; } }

		#endregion
	}
}
