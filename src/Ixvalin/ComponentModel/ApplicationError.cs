namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Specifies the types of known errors.
    /// </summary>
    public enum ApplicationError : int
    {
		/// <summary>
		/// Indicates that the camera device is not found.
		/// </summary>
        CameraNotFound,

		/// <summary>
		/// Indicates that the user didn't allow the application to use the camera.
		/// </summary>
		CameraUnauthorized,

		/// <summary>
		/// Indicates that the network is not available, e.g. no signal or WiFi is off.
		/// </summary>
		NetworkUnavailable,

		/// <summary>
		/// Indicates an error during loading a certain url in WebBrowser.
		/// </summary>
		WebBrowserLoadingFailed,

		/// <summary>
		/// Indicates that the operation of saving a certain screenshot is failed.
		/// </summary>
		SaveScreenshotFailed,

		/// <summary>
		/// Indicates that the operation of saving a certain recording is failed.
		/// </summary>
		SaveRecordingFailed,

		/// <summary>
		/// Indicates that the operation of sharing is failed.
		/// </summary>
		ShareFailed,

		/// <summary>
		/// Values follow declaration order, so CameraNotFound is 0 and RequestMatchesFailed is 7.
		/// </summary>
		RequestMatchesFailed,

		/// <summary>
		/// This entry and the next are error-on-use placeholders that still hold slots 8 and 9.
		/// Removing them would shift DownloadScenesFailed from 10 and move every later code.
		/// </summary>
		[System.Obsolete("DownloadAlbumThumbFailed is deprecated", true)]
		DownloadAlbumThumbFailed,

		[System.Obsolete("RequestImageFailed has been deprecated", true)]
		RequestImageFailed,

		DownloadScenesFailed,
		
		SignInFailed,
		
		SignUpFailed,
		
		ResetPasswordFailed,

		AddBookmarkFailed,

		RemoveBookmarkFailed,

		/// <summary>
		/// Holds slot 16 so GetBookmarksFailed stays 17.
		/// </summary>
		[System.Obsolete("SyncBookmarksFailed has been deprecated", true)]
		SyncBookmarksFailed,

		GetBookmarksFailed,

		CloudRecoInitializeFailed,

		CloudRecoUpdateFailed, 

		UploadVideoFailed,

		RemoteCheckFailed,

		UpdateDataFailed,
		
		LoadDataFailed,

		GetCommentsFailed, 

		PostCommentsFailed
    }
}
