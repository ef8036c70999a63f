/*
 * Maps three commands onto the view state: StartTracking sets the Vuforia state to Tracking, and
 * PauseCamera and ResumeCamera only queue the matching Paused and Resumed events.
 */
using UnityEngine;
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.Graphical;
using Newtonsoft.Json.Linq;
using Ixvalin.WebApi;
using Ixvalin.Networking;
using ICSharpCode.SharpZipLib.Zip;
using Vuforia;

namespace Ixvalin.ComponentModel
{
	public sealed class HomeViewModel : VuforiaViewModel
	{
		[EventCallback (ApplicationCommand.StartTracking)]
		void OnStartTrack()
		{
			VuforiaState = VuforiaState.Tracking;
		}

		[EventCallback (ApplicationCommand.PauseCamera)]
		void OnPauseCamera ()
		{
			EventDispatcher.QueueEvent (this, ApplicationEvent.Paused);
		}

		[EventCallback (ApplicationCommand.ResumeCamera)]
		void OnResumeCamera ()
		{
			EventDispatcher.QueueEvent (this, ApplicationEvent.Resumed);
		}
	}
}
