/*
 * Drives the overlay shown while a recognised target is on screen by reacting to property changes
 * on its TrackedViewModel context. Each PropertyChangedCallback method maps one model property to
 * view changes. Vuforia, application and preview state decide Show and Hide. Target and recording
 * state slide the header, sub-header, reset menu, footer, album menu and image list in or out.
 * Searches rebuilds the album entries from a prefab loaded once. Public command methods forward
 * button presses as application commands. The two toggles are set from the model with their
 * persistent listeners muted, so a model change does not echo back as a command.
 */
using FlexiFramework.Tween;
using static FlexiFramework.Tween.EasingCurve;
using static FlexiFramework.Tween.FlexiTween;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using Ixvalin.WebApi;
using Ixvalin.ComponentModel;

namespace Ixvalin.ComponentModel.View
{
	#region TYPE_DEFINITIONS
	using setting_TargetTracked = TargetTracked;
	#endregion


	/// <summary>
	/// Unity guarantees a TrackedViewModel on the same GameObject whenever this view is added.
	/// </summary>
	[RequireComponent( typeof( TrackedViewModel ) )]
    public sealed class TargetTracked : UIView<TrackedViewModel>
    {
        #region MEMBER_VARIABLES

        [SerializeField]            Text                _albumTitle;
        [SerializeField]            Toggle              _bookmarkToggle;
		[SerializeField]			Image				_fill;
		[SerializeField]			RectTransform		_footer;
        [SerializeField]            LayoutGroup         _group;
        [SerializeField]            RectTransform       _header;
        [SerializeField]            Image               _hint;
        [SerializeField]            RectTransform       _list;
        [SerializeField]            RectTransform       _menu;
        [SerializeField]            CanvasGroup         _panel;
        /// <summary>
        /// Its interactable flag follows IsRecordingSupported and its isOn follows IsRecording.
        /// </summary>
        [SerializeField]            Toggle              _recodingToggle;
		[SerializeField]			RectTransform		_resetMenu;
		[SerializeField]			RectTransform		_subHeader;
		[SerializeField]			RawImage			_thumb;
		/// <summary>
		/// Active only in VuforiaMode.Cloud; Local and Remote hide it.
		/// </summary>
		[SerializeField]			GameObject			_thumbMenu;

        /// <summary>
        /// Album entry prefab, loaded from Resources on the first non-empty Searches change and
        /// reused afterwards. It stays null if the load finds nothing, so the next such change
        /// tries the load again.
        /// </summary>
        GameObject              _prefab;

		#endregion

        #region PROPERTY_CALLBACKS

        [PropertyChangedCallback( "ApplicationState" )]
        void OnApplicationStateChanged()
        {
            // Only None and Loading hide the view; every other application state leaves it as it
            // is.
            switch ( Context.ApplicationState )
            {
            case ApplicationState.None:
            case ApplicationState.Loading:
                Hide();
                break;
            }
        }
		[PropertyChangedCallback( "VuforiaMode" )]
		void OnVuforiaModeChanged()
		{
			switch ( Context.VuforiaMode )
			{
			case VuforiaMode.Local:
			case VuforiaMode.Remote:
				_thumbMenu.gameObject.SetActive( false );
				break;
			case VuforiaMode.Cloud:
				_thumbMenu.gameObject.SetActive( true );
				break;
			}
		}
        [PropertyChangedCallback("VuforiaState")]
            void OnVuforiaStateChanged()
        {
            switch ( Context.VuforiaState )
            {
            case VuforiaState.None:
            case VuforiaState.Initialized:
            case VuforiaState.Started:
            case VuforiaState.Idle:
                Hide();
                break;
            // In Tracking the view stays only in preview mode; outside preview it is hidden.
            case VuforiaState.Tracking:
                if ( !Context.IsPreview )               
                    Hide();
                break;
            // Tracked shows the whole view, except when it directly follows Lost. In that case
            // Show is skipped, the header returns to the top with show timing, and the sub-header
            // slides up out of sight with hide timing.
            case VuforiaState.Tracked:
                if ( Context.LastVuforiaState != VuforiaState.Lost )               
                    Show();
                else 
                {
                    StopAllCoroutines();
						( _header    .TweenAlignmentTo( VerticalAlignment.TopOnTop       ).SetDuration( showDuration ).SetEase( showEase ) *
						  _subHeader .TweenAlignmentTo( VerticalAlignment.BottomOnTop    ).SetDuration( hideDuration ).SetEase( hideEase ) 
                      ).StartWith( this );
                }
                break;
            case VuforiaState.Lost:
                // The sub-header drops back into view only on a loss straight after Tracked, and
                // not while recording. During recording, OnRecordingStateChanged moves it instead.
                if ( Context.LastVuforiaState == VuforiaState.Tracked )
                {
                    StopAllCoroutines();
                    if ( !Context.IsRecording )
                        _subHeader.TweenAlignmentTo( VerticalAlignment.TopOnTop ).SetDuration( showDuration ).SetEase( showEase ).StartWith( this );
                }
                break;
            }
        }
        [PropertyChangedCallback( "TargetState" )]
        void OnTargetStateChanged()
        {
            switch ( Context.TargetState )
            {
            // Loading a new target closes the image list and the album menu. The panel stops
            // blocking raycasts at once rather than when its fade ends.
            case TargetState.Loading:
                _list.TweenAlignmentTo( HorizontalAlignment.LeftOnRight ).SetDuration( hideDuration ).SetEase( hideEase ).StartWith( this );
				_panel.blocksRaycasts = false;
				( _panel.TweenAlphaTo( 0f 							   ).SetDuration( hideDuration ).SetEase( hideEase ) *
				  _menu.TweenAlignmentTo( VerticalAlignment.TopOnBottom ).SetDuration( hideDuration ).SetEase( hideEase ) 
				  ).StartWith( this );
                break;
            case TargetState.Loaded:
                // StopAllCoroutines cuts off any Loading tweens still running on this view before
                // the reset menu and footer slide in.
                StopAllCoroutines();
					(
						_resetMenu 	. TweenAlignmentTo( VerticalAlignment.TopOnTop	   ).SetDuration( showDuration ).SetEase( showEase ) *
						_footer 	. TweenAlignmentTo( VerticalAlignment.BottomOnBottom ).SetDuration( showDuration ).SetEase( showEase )
					).StartWith( this );
                break;
            }
        }
        [PropertyChangedCallback("IsPreview")]
        void OnPreviewStateChanged()
        {            
            if ( Context.IsPreview ) Show();
        }
		[PropertyChangedCallback("ThumbTexture")]
		void OnThumbTextureChanged()
		{
			_thumb.texture = Context.ThumbTexture;
		}
		[PropertyChangedCallback("IsRecordingSupported")]
		void OnRecordingSupportChanged()
		{
			_recodingToggle.interactable = Context.IsRecordingSupported;
		}
        [PropertyChangedCallback("IsRecording")]
        void OnRecordingStateChanged()
        {
			// Disable active event listener temporarily
			var eventDispatcher = _recodingToggle.onValueChanged;
			// Persistent listeners are switched off while isOn is set, so a change coming from the
			// model does not run the toggle's inspector-wired handlers. Afterwards they are
			// restored to EditorAndRuntime. Listeners added from code are not touched by
			// SetPersistentListenerState.
			for ( int i = 0; i < eventDispatcher.GetPersistentEventCount(); i++ )
				eventDispatcher.SetPersistentListenerState( i, UnityEngine.Events.UnityEventCallState.Off );
			
			// Set toggle state
			_recodingToggle.isOn = Context.IsRecording;

			// Reset event listener states
			for ( int i = 0; i < eventDispatcher.GetPersistentEventCount(); i++ )
				eventDispatcher.SetPersistentListenerState( i, UnityEngine.Events.UnityEventCallState.EditorAndRuntime );

            // This applies only while the target is lost: starting to record hides the sub-header,
            // and stopping shows it again.
            if ( Context.VuforiaState == VuforiaState.Lost )
                if ( Context.IsRecording )
                    _subHeader.TweenAlignmentTo( VerticalAlignment.BottomOnTop ).SetDuration( hideDuration ).SetEase( hideEase ).StartWith( this );
                else
                    _subHeader.TweenAlignmentTo( VerticalAlignment.TopOnTop    ).SetDuration( showDuration ).SetEase( showEase ).StartWith( this );
        }
        [PropertyChangedCallback("RecordingProgress")]
        void OnRecordingProgressChanged()
        {
            // Image.fillAmount clamps to 0..1, so RecordingProgress acts as a fraction of the
            // fill.
            _fill.fillAmount = Context.RecordingProgress;
        }
        
        [PropertyChangedCallback( "BookmarkState" )]
        void OnBookmarkStateChanged()
        {
			// Disable active event listener temporarily
			var eventDispatcher = _bookmarkToggle.onValueChanged;
			// The same muting as for the recording toggle keeps BookmarkTarget from running when
			// the model sets the toggle.
			for ( int i = 0; i < eventDispatcher.GetPersistentEventCount(); i++ )
				eventDispatcher.SetPersistentListenerState( i, UnityEngine.Events.UnityEventCallState.Off );
			
			// Set toggle state
			_bookmarkToggle.isOn = Context.BookmarkState;

			// Reset event listener states
			for ( int i = 0; i < eventDispatcher.GetPersistentEventCount(); i++ )
				eventDispatcher.SetPersistentListenerState( i, UnityEngine.Events.UnityEventCallState.EditorAndRuntime );
        }

        /// <summary>
        /// Returns IEnumerator so it can yield on the asynchronous Resources load.
        /// </summary>
        [PropertyChangedCallback( "Searches" )]
        IEnumerator OnAlbumsChanged()
        {
            // Old entries are cleared even when Searches is null or empty, which leaves the list
            // empty.
            foreach ( Transform child in _group.transform )
                Destroy( child.gameObject );

            if ( Context.Searches != null && Context.Searches.Length > 0 )
            {
                // The load happens only once; later changes reuse _prefab.
                if ( !_prefab )
                {
                    ResourceRequest request = Resources.LoadAsync<GameObject>( "Views/Album" );
                    yield return request;
                    _prefab = request.asset as GameObject;
                }

                // If no prefab was found, no entries are created, but selection is still applied
                // to whatever children remain.
                if ( _prefab )
                {
                    foreach ( ImageSearchData search in Context.Searches )
                    {
                        GameObject albumObject = Instantiate( _prefab );
                        albumObject.transform.SetParent( _group.transform, false );
                        albumObject.GetComponent<AlbumViewModel>().Search = search;
                    }
                }

                // Exactly the entries whose Search equals CurrentSearch end up selected; all
                // others are cleared.
                foreach ( AlbumViewModel album in _group.GetComponentsInChildren<AlbumViewModel>() )
                {
                    album.IsSelected = ( album.Search == Context.CurrentSearch );
                }
            }

            // The hint needs at least two searches. With one search, or none, it stays hidden.
            _hint.gameObject.SetActive( Context.Searches != null && Context.Searches.Length > 1 );
        }

        [PropertyChangedCallback( "CurrentSearch" )]
        void OnCurrentAlbumChanged()
        {
            // A null CurrentSearch blanks the title instead of reading album.name.
            _albumTitle.text = Context.CurrentSearch != null ? Context.CurrentSearch.album.name : string.Empty;

            foreach ( AlbumViewModel album in _group.GetComponentsInChildren<AlbumViewModel>() )
            {
                album.IsSelected = ( album.Search == Context.CurrentSearch );
            }
        }

        #endregion

        #region COMMANDS

        public void CloseTarget()
        {
            this.SendCommand( ApplicationCommand.CloseTarget );
        }
        public void ResetTarget()
        {
            this.SendCommand( ApplicationCommand.ResetTarget );
        }
        public void CaptureScreen()
        {
            this.SendCommand( ApplicationCommand.CaptureScreen );
        }
        public void ToggleRecordScreen()
        {
            this.SendCommand( ApplicationCommand.ToggleRecording );
        }
		/// <summary>
		/// With no user logged in, the toggle is put back to off without firing its handlers. The
		/// add or remove command below is still sent either way.
		/// </summary>
		public void BookmarkTarget( bool add )
		{
			// Check if user Logged in
			if (Context.UserData == null)
            {
				// if not then reset the toggle
				// disable active event listener temporarily
				var eventDispatcher = _bookmarkToggle.onValueChanged;
				for ( int i = 0; i < eventDispatcher.GetPersistentEventCount(); i++ )
					eventDispatcher.SetPersistentListenerState( i, UnityEngine.Events.UnityEventCallState.Off );
			
				// Set toggle state
                _bookmarkToggle.isOn = false;

				// Reset event listener states
				for ( int i = 0; i < eventDispatcher.GetPersistentEventCount(); i++ )
					eventDispatcher.SetPersistentListenerState( i, UnityEngine.Events.UnityEventCallState.EditorAndRuntime );
			}
			this.SendCommand( add ? ApplicationCommand.AddBookmark : ApplicationCommand.RemoveBookmark ); 
		}
        public void OpenAlbumMenu()
        {
			// Raycast blocking goes on before the fade-in, so the panel catches touches right
			// away. CloseAlbumMenu turns it off before fading out.
			_panel.blocksRaycasts = true;
			( _panel.TweenAlphaTo( 1f 								 ).SetDuration( showDuration ).SetEase( showEase ) *
			  _menu.TweenAlignmentTo( VerticalAlignment.BottomOnBottom ).SetDuration( showDuration ).SetEase( showEase ) )
				.StartWith( this );
        }
        public void CloseAlbumMenu()
        {
			_panel.blocksRaycasts = false;
			( _panel.TweenAlphaTo( 0f 							).SetDuration( hideDuration ).SetEase( hideEase ) * 
			  _menu.TweenAlignmentTo( VerticalAlignment.TopOnBottom ).SetDuration( hideDuration ).SetEase( hideEase ) ).StartWith( this );

        }

        public void OpenRecoImageList()
        {
            // The camera stays paused while the list is open; CloseRecoImageList resumes it.
            this.SendCommand( ApplicationCommand.PauseCamera );
            _list.TweenAlignmentTo( HorizontalAlignment.RightOnRight ).SetDuration( showDuration ).SetEase( showEase ).StartWith( this );
        }
        public void CloseRecoImageList()
        {
            this.SendCommand(ApplicationCommand.ResumeCamera );
			_list.TweenAlignmentTo( HorizontalAlignment.LeftOnRight ).SetDuration( hideDuration ).SetEase( hideEase ).StartWith( this );
        }		

        #endregion

        /// <summary>
        /// Builds one combined tween from the given duration and ease. The header always enters.
        /// The sub-header is moved up out of view only outside preview. The reset menu and footer
        /// come in if the target has loaded, and are pushed out otherwise.
        /// </summary>
        protected override void OnShow(float duration, EasingCurve.EaseType easeType)
        {
            base.OnShow(duration, easeType);
                
            var tweenable = 
            _header.TweenAlignmentTo( VerticalAlignment.TopOnTop    ).SetDuration( duration ).SetEase( easeType );
            if ( !Context.IsPreview )
                tweenable *= 
                _subHeader.TweenAlignmentTo( VerticalAlignment.BottomOnTop ).SetDuration( duration ).SetEase( easeType );
            if ( Context.TargetState == TargetState.Loaded )
				tweenable *= 
					_resetMenu 	. TweenAlignmentTo( VerticalAlignment.TopOnTop ).SetDuration( duration ).SetEase( easeType ) * 
					_footer 	. TweenAlignmentTo( VerticalAlignment.BottomOnBottom ).SetDuration( duration ).SetEase( easeType );
            else
				tweenable *= 
					_footer  	. TweenAlignmentTo( VerticalAlignment.TopOnBottom 	 ).SetDuration( duration ).SetEase( easeType ) * 
					_resetMenu 	. TweenAlignmentTo( VerticalAlignment.BottomOnTop 	 ).SetDuration( duration ).SetEase( easeType );

			tweenable.StartWith( this );
        }
        /// <summary>
        /// Panel alpha and raycast blocking are reset instantly, not tweened. The sliding parts
        /// then leave together, while the sub-header is left where it is.
        /// </summary>
        protected override void OnHide(float duration, EasingCurve.EaseType easeType)
        {
            base.OnHide(duration, easeType);
			_panel.blocksRaycasts = false;
			_panel.alpha = 0f;
			(
				_header 	. TweenAlignmentTo( VerticalAlignment.BottomOnTop 			).SetDuration( duration ).SetEase( easeType ) *
				_footer 	. TweenAlignmentTo( VerticalAlignment.TopOnBottom 			).SetDuration( duration ).SetEase( easeType ) *
				_resetMenu 	. TweenAlignmentTo( VerticalAlignment.BottomOnTop 		 	).SetDuration( duration ).SetEase( easeType ) * 
				_menu 	 	. TweenAlignmentTo( VerticalAlignment.TopOnBottom 			).SetDuration( duration ).SetEase( easeType ) * 
				_list 	 	. TweenAlignmentTo( HorizontalAlignment.LeftOnRight 		).SetDuration( duration ).SetEase( easeType )
			).StartWith( this );
        }
    }
}
