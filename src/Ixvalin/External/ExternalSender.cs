/*
 * Component that turns one command chosen in the inspector into an ApplicationCommand and sends it
 * through EventDispatcher, with itself as the sender. Send maps the CommandType to
 * ApplicationCommand by name. It then sends the command alone or with a payload built from value's
 * string: the raw text, a key-value dictionary parsed from the text, or a PopupContext that wraps
 * it.
 */
using System;
using System.Linq;
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using UnityEngine;

namespace Ixvalin.External
{
    public sealed class ExternalSender : MonoBehaviour ,ICommander<ApplicationCommand>
	{
        /// <summary>
        /// Unity stores enum fields as integers, so reordering or inserting CommandType members
        /// changes which command existing components send.
        /// </summary>
        public CommandType message;
        public ExternalMethod method;
        /// <summary>
        /// Read only by commands that carry a payload: OpenUrl, SubmitComment, the two analytics
        /// commands, ShowPopup and ShowToast use its string.
        /// </summary>
        public ExternalMethod.ValueObject value;

		public void Send()
		{
		    // The conversion goes through the member name, so each CommandType name must also
		    // exist in ApplicationCommand with the same case; a name that is missing makes
		    // Enum.Parse throw ArgumentException. The numeric values of the two enums do not need
		    // to match.
		    switch (
                (ApplicationCommand)
                    Enum.Parse(typeof (ApplicationCommand), message.ToString()))
		    {
                // Most commands carry no payload and are sent as the bare command.
                case ApplicationCommand.CaptureScreen:
                    EventDispatcher.SendCommand(this,
                        ApplicationCommand.CaptureScreen);
		            break;

		        case ApplicationCommand.ToggleRecording:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.ToggleRecording);
		            break;

		        case ApplicationCommand.SaveScreenshotOrRecording:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.SaveScreenshotOrRecording);
		            break;

		        case ApplicationCommand.DiscardScreenshotOrRecording:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.DiscardScreenshotOrRecording);
		            break;

                case ApplicationCommand.ShareToWeibo:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.ShareToWeibo);
                    break;

                case ApplicationCommand.ShareToWeChatTimeline:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.ShareToWeChatTimeline);
                    break;

                case ApplicationCommand.ShareToWeChatSession:
		            EventDispatcher.SendCommand(this, 
                        ApplicationCommand.ShareToWeChatSession);
		            break;

                // One of the commands with a payload: value's raw string is sent as it is, without
                // checks or trimming.
                case ApplicationCommand.OpenUrl:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.OpenUrl, value.@string);
		            break;

                case ApplicationCommand.CloseWebBrowser:
		            EventDispatcher.SendCommand(this, 
                        ApplicationCommand.CloseWebBrowser);
		            break;

                case ApplicationCommand.SwitchCamera:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.SwitchCamera);
		            break;

                case ApplicationCommand.StartTracking:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.StartTracking);
		            break;

                case ApplicationCommand.StopTracking:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.StopTracking);
		            break;

		        case ApplicationCommand.CloseTarget:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.CloseTarget);
		            break;

		        case ApplicationCommand.AddBookmark:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.AddBookmark);
		            break;

		        case ApplicationCommand.RemoveBookmark:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.RemoveBookmark);
		            break;

                case ApplicationCommand.GetBookmarks:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.GetBookmarks);
		            break;

		        case ApplicationCommand.ResetTarget:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.ResetTarget);
		            break;

                case ApplicationCommand.PauseCamera:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.PauseCamera);
		            break;

                case ApplicationCommand.ResumeCamera:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.ResumeCamera);
		            break;

                case ApplicationCommand.ToggleFullScreenPlayer:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.ToggleFullScreenPlayer);
		            break;

                case ApplicationCommand.QuitFullScreenPlayer:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.QuitFullScreenPlayer);
		            break;
                    
                case ApplicationCommand.TriggerFocus:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.TriggerFocus);
		            break;

		        case ApplicationCommand.CheckRemote:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.CheckRemote);
		            break;

		        case ApplicationCommand.SubmitComment:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.SubmitComment, value.@string);
		            break;

                case ApplicationCommand.AddAnalyticsEvent:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.AddAnalyticsEvent, value.@string);
		            break;

		        // Parses key:value pairs separated by semicolons. Example: "screen:home;;level:3"
		        // splits into "screen:home" and "level:3", with the empty entry dropped, and gives
		        // {screen=home, level=3}. A pair with no colon leaves kv[1] out of range and
		        // throws, a repeated key makes ToDictionary throw, and "a:b:c" keeps only "b" as
		        // the value.
		        case ApplicationCommand.AddAnalyticsEventWithData:
		            var eventWithData =
		                value.@string.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
		                    .Select(p => p.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries))
		                    .ToDictionary(kv => kv[0], kv => kv[1]);

		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.AddAnalyticsEventWithData, eventWithData);
                    break;

		        // A new PopupContext is created on each call from value's text, and its second
		        // argument is always the literal "OK".
		        case ApplicationCommand.ShowPopup:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.ShowPopup, new PopupContext(value.@string, "OK"));
		            break;

		        case ApplicationCommand.ShowToast:
		            EventDispatcher.SendCommand(this,
		                ApplicationCommand.ShowToast, value.@string);
		            break;

		        // Reached for any ApplicationCommand that Send has no case for.
		        default:
		            throw new InvalidOperationException();
		    }
		}
        
        /// <summary>
        /// The list of commands shown in the inspector; dispatch uses only the names, because Send
        /// looks up each one by name in ApplicationCommand.
        /// </summary>
        public enum CommandType
        {
            CaptureScreen = 0,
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
            GetBookmarks,
            ResetTarget,
            PauseCamera,
            ResumeCamera,

			ToggleFullScreenPlayer,
			QuitFullScreenPlayer,
            TriggerFocus,

            CheckRemote,
            SubmitComment,

            AddAnalyticsEvent,
            AddAnalyticsEventWithData,

            ShowPopup,
			ShowToast,
        }
        
    }
}
