using IxvaLin.Core.Event;
using IxvaLin.Core.Utilities;
using UnityEngine;
using Vuforia;

namespace IxvaLin.App
{
    /// <summary>
    /// Raises "TargetTracker/Target Found" with the target's image id (that of its <see cref="ARObjectManager"/>)
    /// when its trackable is found, and "TargetTracker/Target Lost" with the id when it is lost again.
    /// </summary>
    [RequireComponent(typeof(TrackableBehaviour))]
    public class TargetHandler : MonoBehaviour, ITrackableEventHandler
    {
        private TrackableBehaviour _trackable;
        private bool _found;

        private void Start()
        {
            _trackable = GetComponent<TrackableBehaviour>();
            _trackable.RegisterTrackableEventHandler(this);
        }

        private void OnDestroy()
        {
            if (_trackable)
            {
                _trackable.UnregisterTrackableEventHandler(this);
            }
        }

        public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
        {
            bool found = newStatus.IsTargetFound();
            if (found == _found)
            {
                return;
            }

            _found = found;
            ARObjectManager manager = GetComponent<ARObjectManager>();
            int id = manager ? manager.TrackableID : 0;
            EventCenter.RaiseEvent(this, found ? "TargetTracker/Target Found" : "TargetTracker/Target Lost", id);
        }
    }
}
