/*
 * Moves an ARObject's transform between a world pose and a pose fixed in front of the main camera
 * (the overlay), either instantly or by interpolation in a coroutine. Start reparents the object
 * according to ARObject.parent, records the resulting pose as the world pose, raises an
 * initialized event, then snaps to overlay or world based on IsTracked. Later changes to IsTracked
 * start animated transitions. Only one overlay coroutine runs at a time, and each finished
 * transition resets the zoom, rotate and move flags and sets zoom back to 1.
 */
using IxvaLin.Core;
using IxvaLin.Core.Event;
using IxvaLin.Core.Utilities;
using UnityEngine;

namespace IxvaLin.App
{
    [RequireComponent(typeof(ARObject))]
    public class ARObjectController : MonoBehaviour
    {
        #region Fields

        private const int TouchSense = 100;

        protected ARObject arObject;
        /// <summary>
        /// World pose captured by SetParent after reparenting; returning to world lerps back to
        /// these values, and the overlay pose reuses originalScale.
        /// </summary>
        protected Vector3 originalPosition;
        protected Quaternion originalRotation;
        protected Vector3 originalScale;

        protected Coroutine overlayCoroutine;
        /// <summary>
        /// Set when a transition is requested, not when it ends, so the guards in the To/Force
        /// methods already see the target side and ignore repeated requests.
        /// </summary>
        protected bool isOverlayed;

        // Rotation
        protected bool isRotating;
        protected bool isZooming;
        protected Coroutine bounceCoroutine;

        /// <summary>
        /// These flags and zoom are reset to false and 1 at the end of every transition and bounce.
        /// </summary>
        protected bool isRotated;
        protected bool isZoomed;
        protected bool isMoving;
        protected bool isMoved;
        protected float zoom = 1;

        private bool _isTracked;
        /// <summary>
        /// Viewport point that ToOriginalCoroutine starts from when isMoved is set.
        /// </summary>
        private Vector3 _viewPortPosition;

        #endregion

        /// <summary>
        /// Acts only on a real change, and only once arObject is known and the object is active; a
        /// value set before Start is stored and then applied by SetOverlay.
        /// </summary>
        public bool IsTracked
        {
            get { return _isTracked; }
            set
            {
                if (_isTracked == value)
                    return;
                _isTracked = value;
                if (arObject && gameObject.activeSelf)
                {
                    if (_isTracked)
						ToWorld();
					else
						ToOverlay();
                }
            }
        }

        #region Unity Methods
        protected virtual void Start()
        {
            arObject = GetComponent<ARObject>();

            // Without an ARObject the controller removes itself and does nothing further.
            if (!arObject)
            {
                Destroy(this);
                return;
            }

            // SetParent must run first because it records the world pose that SetOverlay and later
            // transitions rely on.
            SetParent();
            SetOverlay();
        }
        #endregion

        #region Protected Methods

        protected void SetOverlay()
        {
            // On screens above 260 dpi the overlay depth is pushed to 550 in camera space; this
            // writes into the shared ARObject settings.
            if (Screen.dpi > 260)
            {
                arObject.overlayPosition.z = 550;
            }

            if (IsTracked)
                ForceWorld();
            else
                ForceOverlay();
        }

        protected void ToOverlay()
        {
            if (arObject.enableOverlay && !isOverlayed)
            {
                // Stops any running transition so two coroutines never drive the transform at
                // once.
                if (overlayCoroutine != null) StopCoroutine(overlayCoroutine);
                overlayCoroutine = StartCoroutine(ToOverlayCoroutine(arObject.overlayDuration));
                isOverlayed = true;
            }
        }

        protected void ForceOverlay()
        {
            if (arObject.enableOverlay && !isOverlayed)
            {
                if (overlayCoroutine != null) StopCoroutine(overlayCoroutine);
                // The overlay pose is overlayPosition and overlayRotation taken in the main
                // camera's local space, so it follows wherever the camera is at that moment.
                transform.position = Camera.main.transform.TransformPoint(arObject.overlayPosition);
                transform.rotation = Camera.main.transform.rotation * Quaternion.Euler(arObject.overlayRotation);
                transform.localScale = originalScale;
                isOverlayed = true;
            }
        }

        protected void ToWorld()
        {
            if (arObject.enableOverlay && isOverlayed)
            {
                if (overlayCoroutine != null) StopCoroutine(overlayCoroutine);
                overlayCoroutine = StartCoroutine(ToOriginalCoroutine(arObject.overlayDuration));
                isOverlayed = false;
            }
        }

        protected void ForceWorld()
        {
            if (arObject.enableOverlay && !isOverlayed)
            {
                if (overlayCoroutine != null) StopCoroutine(overlayCoroutine);
                transform.position = originalPosition;
                transform.rotation = originalRotation;
                transform.localScale = originalScale;
                isOverlayed = false;
            }
        }

        protected virtual System.Collections.IEnumerator ToOriginalCoroutine(float duration)
        {
            // Before lerping back, the start pose is reset to the overlay rotation unless the user
            // rotated the object.
            if (!isRotated)
                transform.rotation = Camera.main.transform.rotation * Quaternion.Euler(arObject.overlayRotation);
            else
            {
                // Inverse(camera) times current, then camera times that, gives back the current
                // rotation, so a rotated object starts from where it is.
                var relative = Quaternion.Inverse(Camera.main.transform.rotation) * transform.rotation;
                transform.rotation = Camera.main.transform.rotation * relative;
            }

            transform.position = isMoved ? Camera.main.ViewportToWorldPoint(_viewPortPosition) : Camera.main.transform.TransformPoint(arObject.overlayPosition);

            // Waits until the lerp to the world pose finishes before clearing state.
            yield return StartCoroutine(transform.LerpToTransform(originalPosition, originalRotation, originalScale, duration));

            // Clearing the handle lets later calls skip stopping a coroutine that has already
            // ended.
            overlayCoroutine = null;
            isZoomed = false;
            isRotated = false;
            isMoved = false;
            zoom = 1;
        }

        protected virtual System.Collections.IEnumerator ToOverlayCoroutine(float duration)
        {
            var position = Camera.main.transform.TransformPoint(arObject.overlayPosition);
            var rotation = Camera.main.transform.rotation * Quaternion.Euler(arObject.overlayRotation);

            yield return StartCoroutine(transform.LerpToTransform(position, rotation, originalScale, duration));

            overlayCoroutine = null;
            isZoomed = false;
            isRotated = false;
            isMoved = false;
            zoom = 1;
        }

        /// <summary>
        /// Animates back to whichever pose is current, overlay or world, using bounceDuration
        /// instead of overlayDuration.
        /// </summary>
        protected virtual System.Collections.IEnumerator BounceCoroutine()
        {
            if (isOverlayed)
            {
                yield return StartCoroutine(ToOverlayCoroutine(arObject.bounceDuration));
            }
            else
            {
                yield return StartCoroutine(transform.LerpToTransform(originalPosition, originalRotation, originalScale, arObject.bounceDuration));
            }
            bounceCoroutine = null;
            isRotated = false;
            isZoomed = false;
            isMoved = false;
            zoom = 1;
        }

        protected void SetParent()
        {
            // ImageTarget keeps the existing parent; MainCamera and None reparent while keeping
            // the local pose, since worldPositionStays is false.
            switch (arObject.parent)
            {
                case ARObject.ParentType.ImageTarget:
                    break;
                case ARObject.ParentType.MainCamera:
                    transform.SetParent(Camera.main.transform, false);
                    break;
                case ARObject.ParentType.None:
                    transform.SetParent(null, false);
                    break;
                default:
                    // Any other enum value is rejected with an exception before the pose is
                    // recorded.
                    throw new System.ArgumentOutOfRangeException();
            }

            originalPosition = transform.position;
            originalRotation = transform.rotation;
            originalScale = transform.localScale;

            // Announces the object with its tracking state at the time of setup.
            EventCenter.RaiseEvent(this, "TargetTracker/Asset Initialized", IsTracked);
        }

        #endregion
    }
}
