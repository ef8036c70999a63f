/*
 * Shows a short message banner. Setting Content updates the text and slides the header in with the
 * configured fade-in timing. When that slide ends, a one-shot delayed run calls Hide after the
 * configured length. Colours are applied from configuration in Start. The duration and ease passed
 * to OnShow and OnHide are replaced by the configured values.
 */
using UnityEngine;
using UnityEngine.UI;
using FlexiFramework.Tween;
using static FlexiFramework.Tween.EasingCurve;
using static FlexiFramework.Tween.FlexiTween;
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.Observable;

namespace Ixvalin.ComponentModel.View
{
	#region TYPE_DEFINITIONS
	using setting_Toast = Toast;
	#endregion


	[RequireComponent( typeof( ToastViewModel ) )]
    public sealed class Toast : UIView<ToastViewModel>
    {
        #region MEMBER_VARIABLES

        [SerializeField]          RectTransform   _header;
        [SerializeField]          Text            _text;
		[SerializeField]          Image			  _image;

		[Configurable( "interface.toast.transition.in.duration" )] 			float       _fadeinDuration;
		[Configurable( "interface.toast.transition.in.ease" )] 				EasingCurve.EaseType       _fadeinEase;
		[Configurable( "interface.toast.transition.out.duration" )] 		float       _fadeoutDuration;
		[Configurable( "interface.toast.transition.out.ease" )] 			EasingCurve.EaseType       _fadeoutEase;
		[Configurable( "interface.toast.length" )] 							float       _length;
		[Configurable( "interface.toast.background" )] 						Color       _background;
		[Configurable( "interface.toast.foreground" )] 						Color       _foreground;

		#endregion


		#region UNITY
		protected override void Start()
		{
			base.Start();
			_text.color = _foreground;
			_image.color = _background;
		}
		#endregion


        #region UIVIEW

        protected override void OnShow(float duration, EasingCurve.EaseType easeType)
        {
            base.OnShow( _fadeinDuration, _fadeinEase );
            
            // The timer starts only when the slide-in ends, so the banner stays fully in place for
            // _length seconds. For example, 0.3 s in plus a 2 s length calls Hide 2.3 s after the
            // show begins.
            _header.TweenAlignmentTo(VerticalAlignment.TopOnTop).SetDuration( _fadeinDuration ).SetEase( _fadeinEase ).AddEnd( ( tweenable ) =>  
            { 
                // SetCallCounter(1) limits the run to one call, so Hide fires once per show.
                FlexiTween.Run( ( time ) =>
                {
                    Hide();
                } )
                .SetFrameTick( 1 )
                .SetCallCounter( 1 )
                .SetDelay( _length )
                .StartWith( this ) ;
            } ).StartWith( this );
        }

        protected override void OnHide(float duration, EasingCurve.EaseType easeType)
        {
            // The configured fade-out values replace the ones passed in, for both the base
            // transition and the header slide.
            base.OnHide( _fadeoutDuration, _fadeoutEase );
            _header.TweenAlignmentTo(VerticalAlignment.BottomOnTop).SetDuration( _fadeoutDuration ).SetEase( _fadeoutEase ).StartWith(this);
        }

        #endregion

        #region PROPERTY_CALLBACKS

        [PropertyChangedCallback("Content")]
        void OnContentChanged()
        {
			_text.text = Context.Content;
            // Show() alone does nothing while visible; OnShow restarts the slide-in and the hide timer.
            if (IsVisible) OnShow(showDuration, showEase); else Show();
        }
            
        #endregion
    }
}
