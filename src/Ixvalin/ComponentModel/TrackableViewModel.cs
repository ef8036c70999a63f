/*
 * Bridges Vuforia tracking callbacks for the ImageTargetBehaviour on the same object into
 * application events and the shared Vuforia state. Awake registers this object as the handler. On
 * TRACKED the object becomes the current trackable; on loss, a persistent target reports
 * TargetLost while a non-persistent one queues TargetDisposing.
 */
using Vuforia;

namespace Ixvalin.ComponentModel
{
	[UnityEngine.RequireComponent(typeof(ImageTargetBehaviour))]
	public abstract class TrackableViewModel : TargetViewModel, ITrackableEventHandler
	{
		public int uid = -999;
		public bool persistent = true;

		#region Tracking Event Handler

		void ITrackableEventHandler.OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
		{
			switch (newStatus)
			{
				case TrackableBehaviour.Status.TRACKED:
				{
					// TargetTracked is triggered, not queued, and this happens before
					// CurrentTrackable and VuforiaState change.
					EventSystem.EventDispatcher.TriggerEvent<ApplicationEvent>(this, ApplicationEvent.TargetTracked);
					CurrentTrackable = this;
					VuforiaState = VuforiaState.Tracked;
				}
					break;
				case TrackableBehaviour.Status.UNKNOWN:
					break;
				case TrackableBehaviour.Status.UNDEFINED:
					break;
				case TrackableBehaviour.Status.DETECTED:
					break;
				case TrackableBehaviour.Status.EXTENDED_TRACKED:
					break;
				case TrackableBehaviour.Status.NOT_FOUND:
					// A NOT_FOUND that comes straight from UNKNOWN is skipped, so a target that
					// was never seen raises no loss events.
					if (previousStatus != TrackableBehaviour.Status.UNKNOWN)
					{
						if (persistent)
						{
							EventSystem.EventDispatcher.TriggerEvent<ApplicationEvent>(this, ApplicationEvent.TargetLost);
							VuforiaState = VuforiaState.Lost;
						}
						else
						{
							EventSystem.EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.TargetDisposing);
						}
					}
					break;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			GetComponent<ImageTargetBehaviour>().RegisterTrackableEventHandler(this);
		}

		#endregion

		protected override void OnDestroy()
		{
			base.OnDestroy();
			TargetState = TargetState.Destroyed;
		}
	}
}
