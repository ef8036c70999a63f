/*
 * Shows a header-only overlay while the camera is tracking and not in preview. Every other Vuforia
 * state hides it, as do the None and Loading application states. When the focus mode becomes
 * trigger-auto, the view adds a transparent Image so it receives touches, plus a TapGesture whose
 * taps send a focus command. The two public methods forward button presses as stop-tracking and
 * camera-switch commands.
 */
using FlexiFramework.Tween;
using static FlexiFramework.Tween.EasingCurve;
using static FlexiFramework.Tween.FlexiTween;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;
using Ixvalin.ComponentModel;
using Vuforia;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;

namespace Ixvalin.ComponentModel.View
{
	#region TYPE_DEFINITIONS
	using setting_TargetTracking = TargetTracking;
	#endregion

	[RequireComponent( typeof( TrackingViewModel ) )]
    public sealed class TargetTracking : UIView<TrackingViewModel>
    {
        #region MEMBER_VARIABLES

        [SerializeField]            RectTransform   	_header;
        [SerializeField]            RectTransform       _content;

        #endregion

        #region UIVIEW

        protected override void OnShow(float duration, EasingCurve.EaseType easeType)
        {
            base.OnShow(duration, easeType);

            // Coming from Idle, the header jumps into place with zero duration instead of
            // animating; OnHide applies the same rule.
            _header.TweenAlignmentTo( VerticalAlignment.TopOnTop ).SetDuration( Context.LastVuforiaState == VuforiaState.Idle ? 0f : duration ).SetEase(easeType).StartWith(this);
        }

        protected override void OnHide(float duration, EasingCurve.EaseType easeType)
        {
            base.OnHide(duration, easeType);

            _header.TweenAlignmentTo( VerticalAlignment.BottomOnTop ).SetDuration( Context.LastVuforiaState == VuforiaState.Idle ? 0f : duration ).SetEase(easeType).StartWith(this);
        }

        #endregion

        #region PROPERTY_CALLBACKS

        [PropertyChangedCallback( "ApplicationState" )]
        void OnApplicationStateChanged()
        {
            switch( Context.ApplicationState ) 
            {
            case ApplicationState.None:
            case ApplicationState.Loading:
                Hide();
                break;
            }
        }
        /// <summary>
        /// Tracking is the only state that can show this view, and only outside preview.
        /// </summary>
        [PropertyChangedCallback( "VuforiaState" )]
        void OnVuforiaStateChanged()
        {
            switch ( Context.VuforiaState )
            {
            case VuforiaState.Tracking:
                if ( !Context.IsPreview )
                    Show();
                break;
            case VuforiaState.None:
            case VuforiaState.Initialized:
            case VuforiaState.Started:
            case VuforiaState.Idle:
            case VuforiaState.Tracked:
            case VuforiaState.Lost:
                Hide();
                break;
            }
        }
        [PropertyChangedCallback( "FocusMode" )]
        void OnFocusModeChanged()
        {
            switch ( Context.FocusMode )
            {
            case CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO:
                Debug.LogWarning( "Auto trigger focus mode enabled" );
                // The clear Image acts as a raycast target, so taps on empty areas reach the
                // gesture. Both checks stop repeated switches from adding duplicates or
                // subscribing OnTapped twice. Switching to continuous auto leaves both components
                // in place.
                if ( !GetComponent<Image>() )
                    gameObject.AddComponent<Image>().color = Color.clear;
                if ( !GetComponent<TapGesture>() )
                    gameObject.AddComponent<TapGesture>().Tapped += OnTapped;
                break;
            case CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO:
                Debug.Log( "Continuous auto focus enabled" );
                break;
            }
        }
            
        #endregion

        #region EVENT_HANDLER

        void OnTapped( object sender, System.EventArgs eventArgs )
        {
            this.SendCommand( ApplicationCommand.TriggerFocus );
        }

        #endregion

        #region COMMANDS

        public void StopTrack() { this.SendCommand( ApplicationCommand.StopTracking ); }
        public void SwitchCamera() { this.SendCommand( ApplicationCommand.SwitchCamera ); }

        #endregion
    }
}
