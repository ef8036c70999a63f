/*
 * Turns application events, error reports and explicit toast commands into one localized message
 * string, exposed as Content for a bound view. Success events map to fixed phrases.
 * ApplicationErrorRaised unpacks an ErrorContext, and what its Data holds depends on the error
 * kind: a Vuforia init state, a Vuforia update state, or a ready-made message string. Every
 * assignment goes through the Content setter, which is the only place that raises the change
 * notification.
 */
using System;
using Ixvalin.Localization;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
	public sealed class ToastViewModel : ViewModel, EventSystem.ICommander<ApplicationCommand>
	{
		private string _content;
		
		public string Content
		{
			get { return _content; }
			// There is no equality check, so assigning the same text again still raises
			// PropertyChanged and a repeated message can be shown again.
			private set
			{
				_content = value;
				OnPropertyChanged("Content");
			}
		}

		#region MessageSystem Interfaces

		/// <summary>
		/// The callback is tied to the ApplicationEvent type as a whole, so the switch below picks
		/// the cases it handles; any other event leaves Content unchanged.
		/// </summary>
		[EventSystem.EventCallback(typeof(ApplicationEvent))]
		void OnApplicationEvent(EventSystem.EventArgs args)
		{
			switch (args.GetUnderlyingEvent<ApplicationEvent>())
			{
				case ApplicationEvent.SaveScreenshotOrRecordingComplete:
					Content = Localizer.Default["Successfully saved to your device"];
					break;
				case ApplicationEvent.SignUpComplete:
					Content = Localizer.Default["Successfully signed up"];
					break;
				case ApplicationEvent.SignInComplete:
					Content = Localizer.Default["Successfully signed in"];
					break;
				case ApplicationEvent.ApplicationErrorRaised:
					// Data is cast without a check, so an ApplicationErrorRaised event must carry
					// an ErrorContext.
					var context = (ErrorContext)args.Data;
					switch (context.Error)
					{
						case ApplicationError.CloudRecoInitializeFailed:
							// For this error, context.Data holds a TargetFinder.InitState. States
							// that are not errors are only logged, and errors other than the two
							// listed ones are logged without setting a message.
							switch ((Vuforia.TargetFinder.InitState)context.Data)
							{
								case Vuforia.TargetFinder.InitState.INIT_DEFAULT:
								case Vuforia.TargetFinder.InitState.INIT_RUNNING:
								case Vuforia.TargetFinder.InitState.INIT_SUCCESS:
									Debug.Log((Vuforia.TargetFinder.InitState)context.Data);
									break;
								case Vuforia.TargetFinder.InitState.INIT_ERROR_NO_NETWORK_CONNECTION:
									Content = Localizer.Default["No network connection"];
									Debug.LogError((Vuforia.TargetFinder.InitState)context.Data);
									break;
								case Vuforia.TargetFinder.InitState.INIT_ERROR_SERVICE_NOT_AVAILABLE:
									Content = Localizer.Default["Service not available"];
									Debug.LogError((Vuforia.TargetFinder.InitState)context.Data);
									break;
								default:
									Debug.LogError((Vuforia.TargetFinder.InitState)context.Data);
									break;
							}
							break;
						case ApplicationError.CloudRecoUpdateFailed:
							// Update states not listed below leave Content as it was, yet every
							// state reaching this branch is logged as an error after the switch.
							switch ((Vuforia.TargetFinder.UpdateState)context.Data)
							{
								case Vuforia.TargetFinder.UpdateState.UPDATE_NO_MATCH:
									Content = Localizer.Default["No match found"];
									break;
								case Vuforia.TargetFinder.UpdateState.UPDATE_NO_REQUEST:
									Content = Localizer.Default["No request"];
									break;
								case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_AUTHORIZATION_FAILED:
									Content = Localizer.Default["The cloud recognition service access keys are incorrect or have expired"];
									break;
								case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_PROJECT_SUSPENDED:
									Content = Localizer.Default["The cloud recognition service has been suspended"];
									break;
								case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_NO_NETWORK_CONNECTION:
									Content = Localizer.Default["Please check your internet connection and try again"];
									break;
								case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_SERVICE_NOT_AVAILABLE:
									Content = Localizer.Default["Service not available"];
									break;
								case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_BAD_FRAME_QUALITY:
									Content = Localizer.Default["Bad frame quality"];
									break;
								case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_UPDATE_SDK:
									Content = Localizer.Default["SDK outdated"];
									break;
								case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_TIMESTAMP_OUT_OF_RANGE:
									Content = Localizer.Default["Timestamp out of range"];
									break;
								case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_REQUEST_TIMEOUT:
									Content = Localizer.Default["Request timeout"];
									break;
							}
							Debug.LogError((Vuforia.TargetFinder.UpdateState)context.Data);
							break;
						case ApplicationError.RequestMatchesFailed:
						case ApplicationError.SignInFailed:
						case ApplicationError.SignUpFailed:
						case ApplicationError.ResetPasswordFailed:
						case ApplicationError.AddBookmarkFailed:
						case ApplicationError.RemoveBookmarkFailed:
						case ApplicationError.GetBookmarksFailed:
						case ApplicationError.UploadVideoFailed:
							// For these errors Data is a message string, and that string is itself
							// used as the lookup key, so the text passed in decides what is shown.
							Content = Localizer.Default[(string)context.Data];
							break;
						case ApplicationError.ShareFailed:
							Content = Localizer.Default["Failed to share content"];
							break;
						case ApplicationError.DownloadScenesFailed:
							Content = Localizer.Default["Failed to download resources"];
							break;
						default:
							// Any other error shows the name of its enum member, without
							// localization.
							Content = context.Error.ToString();
							break;
					}
					break;
			}
		}

		[EventSystem.EventCallback(ApplicationCommand.ShowToast)]
		void OnToast(string content)
		{
			// Text from ShowToast is shown as given, without a localization lookup.
			Content = content;
		}

		#endregion
	}
}
