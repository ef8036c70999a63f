using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// Base for view models sharing the current target. Like the Vuforia state, the backing fields
	/// are static: a setter changes the value at once and queues an event, and every instance raises
	/// its own property change when the event arrives.
	/// </summary>
	public abstract class TargetViewModel : VuforiaViewModel
	{
		private static TrackableViewModel _currentTrackable;
		private static TargetState _targetState;

		/// <summary>
		/// The trackable whose content is shown, or null.
		/// </summary>
		public TrackableViewModel CurrentTrackable {
			get { return _currentTrackable; }
			protected set {
				if (ReferenceEquals(_currentTrackable, value)) {
					return;
				}

				_currentTrackable = value;
				EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.CurrentTrackableChanged, value);
			}
		}

		/// <summary>
		/// Loading state of the current target's content.
		/// </summary>
		public TargetState TargetState {
			get { return _targetState; }
			protected set {
				if (_targetState == value) {
					return;
				}

				_targetState = value;
				EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.TargetStateChanged, value);
			}
		}

		[EventCallback(ApplicationEvent.CurrentTrackableChanged)]
		protected virtual void OnCurrentTrackableChanged(TrackableViewModel trackable) {
			OnPropertyChanged("CurrentTrackable");
		}

		[EventCallback(ApplicationEvent.TargetStateChanged)]
		protected virtual void OnTargetStateChanged(TargetState state) {
			OnPropertyChanged("TargetState");
		}
	}
}
