/*
 * Shows or hides everything under its GameObject as a Vuforia trackable is found or lost. Start
 * looks up a TrackableBehaviour on the same object and registers this handler with it. After that,
 * each status change switches every Renderer, Collider and WireframeBehaviour in the children on
 * or off together and logs the trackable's name.
 */
using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// A custom handler that implements the ITrackableEventHandler interface.
    /// </summary>
    public class WireframeTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {
        #region PRIVATE_MEMBER_VARIABLES

        /// <summary>
        /// Set once in Start; if the GameObject has no TrackableBehaviour it stays null and no
        /// registration happens.
        /// </summary>
        private TrackableBehaviour mTrackableBehaviour;

        #endregion // PRIVATE_MEMBER_VARIABLES



        #region UNTIY_MONOBEHAVIOUR_METHODS

        void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            // Unity objects convert to bool, so this test is false both for a missing component
            // and for a destroyed one.
            if (mTrackableBehaviour)
            {
                // Once registered, the trackable calls OnTrackableStateChanged with the previous
                // and new status on each change.
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }

        #endregion // UNTIY_MONOBEHAVIOUR_METHODS



        #region PUBLIC_METHODS
        /// <summary>
        /// Implementation of the ITrackableEventHandler function called when the
        /// tracking state changes.
        /// </summary>
        public void OnTrackableStateChanged(
                                        TrackableBehaviour.Status previousStatus,
                                        TrackableBehaviour.Status newStatus)
        {
            // Only DETECTED, TRACKED and EXTENDED_TRACKED count as found. Every other status falls
            // through and hides the content.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED ||
                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                OnTrackingFound();
            }
            else
            {
                OnTrackingLost();
            }
        }

        #endregion // PUBLIC_METHODS



        #region PRIVATE_METHODS

        void OnTrackingFound()
        {
            // Passing true includes children on inactive GameObjects, and the search also covers
            // this GameObject itself.
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] wireframeBehaviourComponents = GetComponentsInChildren<WireframeBehaviour>(true);

            // Enable rendering:
            foreach (Renderer component in rendererComponents)
            {
                component.enabled = true;
            }

            // Enable colliders:
            foreach (Collider component in colliderComponents)
            {
                component.enabled = true;
            }

            // Enable wireframe:
            foreach (WireframeBehaviour component in wireframeBehaviourComponents)
            {
                component.enabled = true;
            }

            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        }


        void OnTrackingLost()
        {
            // Collects the same three component sets as OnTrackingFound, inactive children
            // included, so both paths touch the same objects.
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] wireframeBehaviourComponents = GetComponentsInChildren<WireframeBehaviour>(true);

            // Disable rendering:
            foreach (Renderer component in rendererComponents)
            {
                // Disabling Renderers only stops drawing; the GameObjects stay active, so scripts
                // on them keep running.
                component.enabled = false;
            }

            // Disable colliders:
            foreach (Collider component in colliderComponents)
            {
                // Disabled colliders stop taking part in physics and raycasts while the content is
                // hidden.
                component.enabled = false;
            }

            // Disable wireframe:
            foreach (WireframeBehaviour component in wireframeBehaviourComponents)
            {
                component.enabled = false;
            }

            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
        }

        #endregion // PRIVATE_METHODS
    }
}
