/*
 * Enumerates the commands the application can be asked to run, as int values counted from 0 in
 * declaration order, so CaptureScreen is 0 and ShowToast is 38.
 */
namespace Ixvalin.ComponentModel
{
    public enum ApplicationCommand : int
    {
		CaptureScreen,
		
		ToggleRecording,
		
		SaveScreenshotOrRecording,

		DiscardScreenshotOrRecording,
		
		ShareToWeibo,
		
		ShareToWeChatTimeline,

		ShareToWeChatSession,

		OpenUrl,
		
		CloseWebBrowser,
		
		SwitchCamera,
		
		StartTracking,

		StopTracking,
		
		CloseTarget,
		
		AddBookmark,

		RemoveBookmark,

		PreviewBookmark,
		
		/// <summary>
		/// The true argument makes any use of SyncBookmarks a compile error, yet it still takes
		/// slot 16, so GetBookmarks stays at 17; removing it would shift GetBookmarks and every
		/// later value down by one.
		/// </summary>
		[System.Obsolete("SyncBookmarks has been deprecated", true)]
		SyncBookmarks,

		GetBookmarks,
		
		ResetTarget,
		
		SwitchSearchResult,
		
		UserSignIn,
		
		UserSignUp,
		
		UserSignOut,

		ResetPassword,
		
		PauseCamera,
		
		ResumeCamera,

		PlayInFullScreen,

		ToggleFullScreenPlayer,

		QuitFullScreenPlayer,
		
		TriggerFocus,
		
		CheckRemote,
		
		OpenCollection,
		
		PreviewCollectionImage,
		
		SubmitComment,
		
		DownloadCollection,

		AddAnalyticsEvent,

		AddAnalyticsEventWithData, 

		ShowPopup,
		
		ShowToast
	}
}
