using UnityEngine;
using UnityEngine.UI;
using FlexiFramework.Tween.Components;
using static FlexiFramework.Tween.EasingCurve;
using FlexiFramework.Tween;
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.Configuration;

namespace Ixvalin.ComponentModel.View
{
	#region TYPE_DEFINITIONS
	using setting_SlideShow = SlideShow;
	#endregion

	/// <summary>
	/// Home slideshow; images sit side by side one view width apart, and every slide shifts them
	/// all by one width.
	/// </summary>
	public sealed class SlideShow : UIView 
    {
        #region MEMBER_VARIABLES

		[SerializeField]			TweenComponent 	_text;
        [SerializeField]            RectTransform[] _images;
        [SerializeField]            Toggle[]        _toggles;

		[Configurable ("interface.homeview.slideshow.loop"          )]			bool			_loop;
		[Configurable ("interface.homeview.slideshow.tansition.duration")]		float			_duration;
		[Configurable ("interface.homeview.slideshow.tansition.ease"    )]		EaseType		_ease;
		[Configurable ("interface.homeview.slideshow.auto.enabled"      )]		bool			_auto;
		[Configurable ("interface.homeview.slideshow.auto.direction"    )]		string			_direction;
		[Configurable ("interface.homeview.slideshow.auto.length"       )]		float			_length;

        int _index;

        #endregion

        #region METHODS

        protected override BlockRaycastType BlockRaycasts { get { return BlockRaycastType.Ignore; } }

		protected override void Start()
		{
			base.Start();
            // Lays out image i with its x at width * (i + 0.5); with a width of 100 that gives 50,
            // 150, 250.
            for ( int i = 0; i < _images.Length; i++ )
            { 
                Vector3 pos = _images[i].localPosition;
                pos.x = Rect.width * ( i + 0.5f );
                _images[i].localPosition = pos;
            }
		}
        protected override void OnShow( float duration, EasingCurve.EaseType easeType )
        {
            base.OnShow( duration, easeType );
			_text.Tween();
            // The IsInvoking check stops a second timer from being queued when the view is shown
            // again before the first one fires.
            if ( _auto && !IsInvoking( "SlideLeft" ) )
            {
                Invoke( "SlideLeft", _length );
            }
        }
        protected override void OnHide( float duration, EasingCurve.EaseType easeType )
        {
			_text.Stop();
            // Cancels every pending Invoke on this component, including the automatic advance.
            CancelInvoke();
        }
        public void SlideLeft()
        {
            // What a move still in flight has left to go: the image showing ends it at half a width.
            float rest = Rect.width * 0.5f - _images[_index].localPosition.x;
            _index++;
            // Wraps from the last image back to the first.
            if ( _index > _images.Length - 1 ) _index = 0;            

            // Stopping any move still in flight and putting every image where it would have
            // ended keeps each shift starting from a settled position.
            StopAllCoroutines();

            foreach ( RectTransform image in _images )
            {
                image.localPosition += new Vector3( rest, 0, 0 );

                // An image that has already left on the left is moved to 2.5 widths so that it
                // comes in from the right; with a width of 100, an image at -50 jumps to 250 and
                // then tweens to 150.
                if ( image.localPosition.x < 0 )
                {
                    Vector3 pos = image.localPosition;
                    pos.x = Rect.width * 2.5f;
                    image.localPosition = pos;
                }

                image .TweenPositionAdd( new Vector3( -Rect.width, 0, 0 ) )
                      .SetSpace( Space.Self )
                      .SetDuration( _duration )
                      .SetEase( _ease )
                      .StartWith( this );
            }

            // Keeps the indicator toggle in step with the image now showing.
            _toggles[_index].isOn = true;

            // Every slide schedules the next one in place of any still pending, so the advance
            // only stops when the view is hidden.
            CancelInvoke( "SlideLeft" );
            if ( _auto ) Invoke( "SlideLeft", _length );
        }
        public void SlideRight()
        {
            float rest = Rect.width * 0.5f - _images[_index].localPosition.x;
            _index--;
            // Wraps from the first image to the last.
            if ( _index < 0 ) _index = _images.Length - 1;            

            StopAllCoroutines();

            foreach ( RectTransform image in _images )
            {
                image.localPosition += new Vector3( rest, 0, 0 );

                // The mirror of SlideLeft: an image at 2.5 widths (as Start or a slide right
                // leaves one) is moved to -0.5 widths so it enters from the left.
                if ( image.localPosition.x > 2f * Rect.width )
                {
                    Vector3 pos = image.localPosition;
                    pos.x = -Rect.width * 0.5f;
                    image.localPosition = pos;
                }

                image .TweenPositionAdd( new Vector3( Rect.width, 0, 0 ) )
                      .SetSpace( Space.Self )
                      .SetDuration( _duration )
                      .SetEase( _ease )
                      .StartWith( this );
            }

            _toggles[_index].isOn = true;

            // Even after a slide to the right, the automatic timer goes on advancing leftward.
            CancelInvoke( "SlideLeft" );
            if ( _auto ) Invoke( "SlideLeft", _length );
        }

        #endregion
    }
}
