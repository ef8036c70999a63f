/*
 * Runs the object tracker as a module. OnEnter subscribes to string events and announces the
 * start, and OnExecute starts the tracker and then yields every frame, so it never finishes by
 * itself. OnExit unsubscribes, stops and drops the tracker, and announces the finish. While
 * subscribed, Invoke stops or restarts that same tracker on the pause and resume events.
 */
using System.Collections;
using IxvaLin.Core.Event;
using IxvaLin.Core.Module;
using Vuforia;

namespace IxvaLin.App
{
    /// <summary>
    /// Tracks the loaded targets: starts the object tracker and runs until it is stopped, answering the user's
    /// "UserActions/Pause Tracking" and "UserActions/Resume Tracking". The targets' found/lost events come from
    /// their <see cref="TargetHandler"/>s.
    /// </summary>
    public class TargetTracker : MonoModule<TargetTracker>, IEventListener<string>
    {
        private ObjectTracker _tracker;

        protected override void OnEnter()
        {
            base.OnEnter();
            EventCenter.RegisterListener(this);
            EventCenter.RaiseEvent(this, "TargetTracker/Started");
        }

        protected override IEnumerator OnExecute()
        {
            _tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            // The null check comes first, so Start is never called on a missing tracker; either
            // failure yields ModuleState.Failure.
            if (_tracker == null || !_tracker.Start())
            {
                Debug.LogError("The object tracker could not be started");
                yield return ModuleState.Failure;
            }

            // This loop has no exit, so the coroutine only ends when something outside it stops
            // the module.
            while (true)
            {
                yield return null;
            }
        }

        protected override void OnExit()
        {
            base.OnExit();
            EventCenter.UnRegisterListener(this);
            // The field is null before OnExecute and after exit, so later pause or resume events
            // skip the tracker.
            if (_tracker != null)
            {
                _tracker.Stop();
                _tracker = null;
            }

            EventCenter.RaiseEvent(this, "TargetTracker/Finished");
        }

        /// <summary>
        /// Event names other than the two handled here are ignored.
        /// </summary>
        public void Invoke(Event<string> @event)
        {
            switch (@event.Name)
            {
                case "UserActions/Pause Tracking":
                    if (_tracker != null) _tracker.Stop();
                    break;

                case "UserActions/Resume Tracking":
                    if (_tracker != null) _tracker.Start();
                    break;
            }
        }
    }
}
