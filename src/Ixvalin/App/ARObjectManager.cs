/*
 * Manages the content attached to one Vuforia trackable by reacting to string-named events from
 * EventCenter: target found or lost, close target, open collection item and toggle collection
 * item. Loaded objects live in gameObjects and objects still loading live in tmpObjects. A single
 * coroutine handle covers loading and unloading, so at most one of them runs at a time. On
 * tracking changes it sets IsTracked on each object's ARObjectController and moves a progress
 * canvas between a point in front of the Vuforia camera and the target's pose. A target is
 * identified across events by TrackableID or by its "dataset/image" string.
 */
using System.Collections;
using System.Collections.Generic;
using IxvaLin.Core;
using IxvaLin.Core.Config;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.Utilities;
using Vuforia;
using UnityEngine;
using DataSet = IxvaLin.Core.Data.DataSet;
using Image = IxvaLin.Core.Data.Image;

namespace IxvaLin.App
{
    [RequireComponent(typeof(TrackableBehaviour))]
    public partial class ARObjectManager : MonoBehaviour, IEventListener<string>
    {
        #region Fields

        protected readonly List<GameObject> gameObjects = new List<GameObject>();
        /// <summary>
        /// Objects still being loaded; Close Target destroys these when it interrupts a running
        /// coroutine.
        /// </summary>
        protected readonly List<GameObject> tmpObjects = new List<GameObject>();
        /// <summary>
        /// The single load or unload coroutine; non-null means IsBusy.
        /// </summary>
        protected Coroutine coroutine;

        protected GameObject progressCanvas;
        protected Coroutine progressCanvasCoroutine;
        /// <summary>
        /// Seconds taken by progress-canvas lerps.
        /// </summary>
        protected float duration = 0.25f;

        #endregion

        #region Properties

        /// <summary>
        /// Compared with the int payload of tracking events to pick out this manager's target.
        /// </summary>
        public int TrackableID { get; set; }
        /// <summary>
        /// Dataset and Image keys form ToString, so both must be set before ToString or the
        /// collection events are used.
        /// </summary>
        public DataSet Dataset { get; set; }
        public Image Image { get; set; }

        public bool IsTracked
        {
            // Queries the TrackableBehaviour on every read rather than caching the status.
            get { return GetComponent<TrackableBehaviour>().CurrentStatus.IsTargetFound(); }
        }

        public bool HasContent
        {
            // True when anything is loaded or loading; HasContentOrBusy inherits
            // this.
            get { return gameObjects.Count > 0 || tmpObjects.Count > 0; }
        }

        public bool IsBusy
        {
            get { return coroutine != null; }
        }

        public bool HasContentOrBusy
        {
            get { return HasContent || IsBusy; }
        }

        public bool IsTrackedOrBusy
        {
            get { return IsTracked || IsBusy; }
        }

        #endregion

        #region Unity Methods

        protected virtual void Start()
        {
            EventCenter.RegisterListener(this);

            if (progressCanvas == null)
            {
                // The prefab is loaded from Resources only when no canvas was assigned beforehand.
                progressCanvas = Instantiate(Resources.Load<GameObject>("ProgressCanvas"));
            }
            
            // Parented to the target with its local pose kept, and hidden until needed.
            progressCanvas.transform.SetParent(transform, false);
            progressCanvas.SetActive(false);
        }

        protected virtual void OnDestroy()
        {
            // Unregistering stops EventCenter from calling into a destroyed manager.
            EventCenter.UnRegisterListener(this);
        }

        #endregion

        #region Public Methods

        public virtual void Invoke(Event<string> @event)
        {
            switch (@event.Name)
            {
                case "TargetTracker/Target Found":
                    // Ignores found events for other trackables.
                    if (@event.GetData<int>() == TrackableID)
                    {
						LerpProgressCanvasToWorld();

						// Content that is already loaded is returned to the world, and any running
						// coroutine, such as a delayed auto-dispose unload, is stopped so the
						// content stays.
						if (gameObjects.Count > 0)
                        {
                            foreach (var go in gameObjects)
                            {
                                ARObjectController controller = go.GetComponent<ARObjectController>();
                                if (controller)
                                {
                                    controller.IsTracked = true;
                                }
                            }

                            if (coroutine != null)
                            {
                                StopCoroutine(coroutine);
                                coroutine = null;
                            }
                        }
                        else if (coroutine == null)
                        {
                            // Loading starts only when idle; if a load is already running, nothing
                            // more is started.
                            coroutine = StartCoroutine(LoadCoroutine());
                        }
                    }
                    break;

                case "TargetTracker/Target Lost":
                    // Only this manager's own target, as for "Target Found".
                    // With auto-dispose on and nothing running, content is destroyed after
                    // DisposeDelay rather than floated; otherwise it floats.
                    if (@event.GetData<int>() != TrackableID)
                        break;
                    if (coroutine == null && Preference.EnableAutoDispose)
                    {
                        coroutine = StartCoroutine(UnLoadCoroutine(Configuration.Default.App.DisposeDelay));
                    }
                    else
                    {
						LerpProgressCanvasToOverlay();

						foreach (var go in gameObjects)
                        {
                            ARObjectController controller = go.GetComponent<ARObjectController>();
                            if (controller)
                            {
                                controller.IsTracked = false;
                            }
                        }
                    }
                    break;

                case "UserActions/Close Target":
                    if (coroutine == null)
                    {
                        // Unloads immediately when idle.
                        coroutine = StartCoroutine(UnLoadCoroutine(0f));
                    }
                    else
                    {
                        // Otherwise the running load or unload is cancelled, the canvas hidden and
                        // half-loaded objects destroyed before unloading right away.
                        StopCoroutine(coroutine);
						progressCanvas.SetActive(false);
                        foreach (var go in tmpObjects)
                        {
                            Destroy(go);
                        }
                        tmpObjects.Clear();
                        coroutine = StartCoroutine(UnLoadCoroutine(0));
                    }
                    break;

                case "UserActions/Open Collection Item":
                    // Matches when the payload equals this target's "dataset/image" string and
                    // nothing is running; the canvas goes to overlay because no target is in view.
                    if (@event.GetData<string>() == ToString() && coroutine == null)
                    {
						LerpProgressCanvasToOverlay();

						if (gameObjects.Count == 0)
                            coroutine = StartCoroutine(LoadCoroutine());
                    }
                    break;

                case "UserActions/Toggle Collection Item":
                    // Acts only when content is loaded; true adds this target once with the
                    // current time, and false removes every entry whose string matches; both save
                    // the collection.
                    if (gameObjects.Count > 0)
                    {
                        if (@event.GetData<bool>())
                        {
                            if (!SingleInstance<CollectionManager>.Instance.IsInCollection(ToString()))
                            {
                                SingleInstance<CollectionManager>.Instance.Add(new FavoriteItem(Dataset.key, Image.key, System.DateTime.Now));
                                SingleInstance<CollectionManager>.Instance.Save();
                            }
                        }
                        else
                        {
                            SingleInstance<CollectionManager>.Instance.RemoveAll(f => f.ToString() == ToString());
                            SingleInstance<CollectionManager>.Instance.Save();
                        }
                    }
                    break;
            }
        }

        public override string ToString()
        {
            // For example, Dataset.key "books" and Image.key "cover" give "books/cover".
            return string.Format("{0}/{1}", Dataset.key, Image.key);
        }
		#endregion
		#region Private Method

		void LerpProgressCanvasToWorld()
		{
			if (progressCanvasCoroutine != null) StopCoroutine(progressCanvasCoroutine);
			// The canvas is first snapped to 400 units in front of the Vuforia camera, then lerped
			// to the target origin tilted 90 degrees about X.
			progressCanvas.transform.position = VuforiaBehaviour.Instance.transform.TransformPoint(new Vector3(0,0,400));
			progressCanvas.transform.rotation = VuforiaBehaviour.Instance.transform.rotation * Quaternion.identity;
			progressCanvasCoroutine = StartCoroutine(progressCanvas.transform.LerpToTransform(
				transform.TransformPoint(Vector3.zero), transform.rotation * Quaternion.Euler(90f, 0f, 0f), duration)
			);
		}

		void LerpProgressCanvasToOverlay()
		{
			if (progressCanvasCoroutine != null) StopCoroutine(progressCanvasCoroutine);
			// Lerps from wherever the canvas is now to that same point in front of the camera,
			// facing it.
			var position = VuforiaBehaviour.Instance.transform.TransformPoint(new Vector3(0,0,400));
			var rotation = VuforiaBehaviour.Instance.transform.rotation * Quaternion.identity;
			progressCanvasCoroutine = StartCoroutine(progressCanvas.transform.LerpToTransform(
				position, rotation, duration)
			);
		}

		IEnumerator UnLoadCoroutine(float delay)
        {
            // The delay lets auto-dispose wait before content is destroyed; Close Target passes
            // zero.
            yield return new WaitForSeconds(delay);

            foreach (var go in gameObjects)
            {
                Destroy(go);
            }
            gameObjects.Clear();
            // The handle is freed before the event is raised, so the manager is already idle when
            // listeners react to the unload.
            coroutine = null;

            EventCenter.RaiseEvent(this, "TargetTracker/Asset Unloaded");
        }

        #endregion
    }
}
