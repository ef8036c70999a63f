/*
 * Passes a target's tracking state to the Unity inspector. When the state changes to Tracked or
 * Lost, the matching serialized UnityEvent fires, and other states fire nothing. The override is
 * sealed, so subclasses react through these events and cannot override the method.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Ixvalin.ComponentModel
{
    public abstract class ApplicationSubscriberViewModel : TargetViewModel
    {
        [SerializeField]
        private UnityEvent _onTracked;

        [SerializeField]
        private UnityEvent _onLost;

        public bool IsTracked
        {
            get { return this.VuforiaState == VuforiaState.Tracked; }
        }

        public Transform CenterTransform
        {
            // Always the main camera's transform, looked up again on each read.
            get { return Camera.main.transform; }
        }

        public Transform ParentTransform
        {
            get { return CurrentTrackable.transform; }
        }

        protected sealed override void OnVuforiaStateChanged(VuforiaState state)
        {
            switch (state)
            {
                case VuforiaState.Tracked:
                    _onTracked.Invoke();

                    break;
                case VuforiaState.Lost:
                    _onLost.Invoke();

                    break;
            }
        }
    }
}
