/*
 * Enumerates the notifications the application can raise, as int values numbered from 0 in
 * declaration order and ending with ApplicationErrorRaised at 70. Many operations come as a Begin
 * and Complete pair, and some have a ProgressChanged member between the two.
 */
namespace Ixvalin.ComponentModel
{
    public enum ApplicationEvent : int
    {
		ApplicationStateChanged,

		UserStateChanged,

		VuforiaStateChanged,

		CameraDirectionChanged,

		VuforiaModeChanged,
		
		TargetStateChanged,

		CurrentTrackableChanged,

		PreviewStateChanged,
		
		RecognitionInitializeBegin,
		
		RecognitionInitializeComplete,
		
		/// <summary>
		/// Obsolete with error set to true, so code naming it no longer compiles, but it still
		/// holds value 10 and keeps SaveScreenshotOrRecordingBegin at 11.
		/// </summary>
		[System.Obsolete("ShareScreenshotOrRecordingComplete is deprecated", true)]
		ShareScreenshotOrRecordingComplete,
		
		SaveScreenshotOrRecordingBegin,
		
		SaveScreenshotOrRecordingComplete,
		
		UploadVideoBegin,
		
		UploadVideoComplete,
		
		Paused,
		
		Resumed,
		
		TargetTracked,
		
		TargetLost,
		
		TargetDisposing,
		
		RequestMatchesBegin,
		
		RequestMatchesComplete,
		
		SearchResultSelected,
		
		[System.Obsolete("DownloadAlbumThumbBegin is deprecated", true)]
		DownloadAlbumThumbBegin,

		[System.Obsolete("DownloadAlbumThumbComplete is deprecated", true)]
		DownloadAlbumThumbComplete,

		[System.Obsolete("RequestImageBegin has been deprecated", true)]
		RequestImageBegin,

		/// <summary>
		/// Its message points to CurrentImageChanged, the next member, which takes the following
		/// value, 27.
		/// </summary>
		[System.Obsolete("RequestImageComplete has been deprecated. Use CurrentImageChanged instead", true)]
		RequestImageComplete,

		CurrentImageChanged,
		
		DownloadScenesBegin,

		/// <summary>
		/// Sits between DownloadScenesBegin and DownloadScenesComplete, so the three values run 28,
		/// 29 and 30.
		/// </summary>
		DownloadSceneProgressChanged,

		DownloadScenesComplete,
		
		SignInBegin,
		
		SignInComplete,
		
		[System.Obsolete("SignInHistoryLoaded is deprecated", true)]
		SignInHistoryLoaded,

		SignOutComplete,
		
		SignUpBegin,
		
		SignUpComplete,
		
		ResetPasswordBegin,
		
		ResetPasswordComplete,

		AddBookmarkBegin,
		
		AddBookmarkComplete,
		
		RemoveBookmarkBegin,
		
		RemoveBookmarkComplete,

		[System.Obsolete("SyncBookmarksBegin has been deprecated", true)]
		SyncBookmarksBegin,

		[System.Obsolete("SyncBookmarksComplete has been deprecated", true)]
		SyncBookmarksComplete,

		GetBookmarksBegin,
		
		GetBookmarksComplete,

		[System.Obsolete("PreviewBookmarkBegin is deprecated", true)]
		PreviewBookmarkBegin,

		[System.Obsolete("PreviewBookmarkComplete is deprecated",true)]
		PreviewBookmarkComplete,

		/// <summary>
		/// Has no matching Begin member in this enumeration.
		/// </summary>
		CheckBookmarkStateComplete,
		
		RecordingBegin,
		
		RecordingProgressChanged,
		
		RecordingComplete,

		[System.Obsolete("RecordingThumbnailReady is no longer supported", true)]
		RecordingThumbnailReady,

		[System.Obsolete("Transformed is deprecated", true)]
		Transformed,
		
		RemoteCheckBegin,
		
		RemoteCheckComplete,

		UpdateDataBegin,

		UpdateDataProgressChanged,

		UpdateDataComplete, 

		LoadDataBegin,
		
		LoadDataComplete,

		[System.Obsolete("DownloadCollectionBegin is deprecated", true)]
		DownloadCollectionBegin,

		[System.Obsolete("DownloadCollectionComplete is deprecated", true)]
		DownloadCollectionComplete,
		
		PreviewImageComplete,
		
		GetCommentsBegin,
		
		GetCommentsComplete,
		
		PostCommentBegin,
		
		PostCommentComplete,
		
		PromptSigin,
		
		/// <summary>
		/// Last member, at value 70; members appended after it leave every earlier value unchanged.
		/// </summary>
		ApplicationErrorRaised
    }
}
