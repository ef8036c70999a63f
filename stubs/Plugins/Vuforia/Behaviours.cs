// Stand-in for Vuforia 6 (Unity extension): the Vuforia behaviours — the AR camera's VuforiaAbstractBehaviour
// (starts the camera and the object tracker, runs the tracking update each frame), trackable behaviours with their
// status and event handlers, and the package scripts the app uses (DefaultTrackableEventHandler, TurnOffBehaviour,
// WireframeBehaviour, ComponentFactoryStarterBehaviour) plus the abstract bases of the package scripts in src/Vuforia.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public abstract partial class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NOT_FOUND = -1, UNKNOWN = 0, UNDEFINED = 1, DETECTED = 2, TRACKED = 3, EXTENDED_TRACKED = 4 }

        [SerializeField] protected string mTrackableName = "";
        private readonly List<ITrackableEventHandler> _handlers = new List<ITrackableEventHandler>();

        public Trackable Trackable { get; private set; }
        public string TrackableName => mTrackableName;
        public Status CurrentStatus { get; private set; } = Status.UNKNOWN;

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            if (handler != null && !_handlers.Contains(handler)) _handlers.Add(handler);
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler) => _handlers.Remove(handler);

        internal void Bind(Trackable trackable)
        {
            Trackable = trackable;
            mTrackableName = trackable.Name;
        }

        internal void SetStatus(Status status)
        {
            if (status == CurrentStatus) return;
            Status previous = CurrentStatus;
            CurrentStatus = status;
            if (status == Status.TRACKED) HoldBeforeCamera();
            foreach (ITrackableEventHandler h in _handlers.ToArray())
            {
                if (h is Object o && !o) continue;
                h.OnTrackableStateChanged(previous, status);
            }
        }

        /// <summary>
        /// The pose of a target found: held before the AR camera face on (its plane, local XZ, faces the camera), at
        /// the distance where its width fills the width of the camera picture.
        /// </summary>
        private void HoldBeforeCamera()
        {
            Camera cam = FindObjectOfType<VuforiaAbstractBehaviour>()?.PrimaryCamera;
            float width = Trackable is ObjectTarget t && t.GetSize().x > 0 ? t.GetSize().x : 1;
            if (cam == null) return;
            float d = width / 2 / ((float)System.Math.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2) * cam.aspect);
            transform.position = cam.transform.TransformPoint(new Vector3(0, 0, d));
            transform.rotation = cam.transform.rotation * Quaternion.Euler(-90, 0, 0);
        }
    }

    public abstract partial class DataSetTrackableBehaviour : TrackableBehaviour { }
    public abstract partial class ImageTargetAbstractBehaviour : DataSetTrackableBehaviour { }
    public partial class ImageTargetBehaviour : ImageTargetAbstractBehaviour { }
    public abstract partial class ObjectTargetAbstractBehaviour : DataSetTrackableBehaviour { }
    public partial class ObjectTargetBehaviour : ObjectTargetAbstractBehaviour { }

    /// <summary>Shows the children's renderers and colliders while the target is found, hides them otherwise.</summary>
    public partial class DefaultTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {
        protected TrackableBehaviour mTrackableBehaviour;

        protected virtual void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            if (mTrackableBehaviour) mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }

        protected virtual void OnDestroy()
        {
            if (mTrackableBehaviour) mTrackableBehaviour.UnregisterTrackableEventHandler(this);
        }

        public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
        {
            bool found = newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED
                         || newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED;
            if (found) OnTrackingFound();
            else OnTrackingLost();
        }

        protected virtual void OnTrackingFound() => SetShown(true);

        protected virtual void OnTrackingLost() => SetShown(false);

        private void SetShown(bool shown)
        {
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) r.enabled = shown;
            foreach (Collider c in GetComponentsInChildren<Collider>(true)) c.enabled = shown;
            Debug.Log("Trackable " + (mTrackableBehaviour ? mTrackableBehaviour.TrackableName : name) + (shown ? " found" : " lost"));
        }
    }

    /// <summary>Removes the target's editor preview mesh (renderer and filter on its own object) at run time.</summary>
    public partial class TurnOffBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
            MeshRenderer r = GetComponent<MeshRenderer>();
            if (r) Destroy(r);
            MeshFilter f = GetComponent<MeshFilter>();
            if (f) Destroy(f);
        }
    }

    /// <summary>Draws a target's mesh as lines; here only its on/off state (enabled, ShowLines, colour) is kept.</summary>
    public partial class WireframeBehaviour : MonoBehaviour
    {
        public bool ShowLines = true;
        public Color LineColor = Color.green;
    }

    /// <summary>
    /// Sets up the factory through which Vuforia makes its behaviours; the stand-in's data sets always make
    /// ImageTargetBehaviour / ObjectTargetBehaviour, so this only marks that the AR camera was set up.
    /// </summary>
    public partial class ComponentFactoryStarterBehaviour : MonoBehaviour { }

    public interface IUnityPlayer { }
    public partial class NullUnityPlayer : IUnityPlayer { }
    public partial class AndroidUnityPlayer : IUnityPlayer { }
    public partial class IOSUnityPlayer : IUnityPlayer { }
    public partial class PlayModeUnityPlayer : IUnityPlayer { }
    public partial class WSAUnityPlayer : IUnityPlayer { }

    /// <summary>
    /// The AR camera's Vuforia component. Start starts Vuforia as configured in the app: the default camera is
    /// initialised and started, the object tracker initialised and started. Each Update (while enabled) is one
    /// Vuforia update of the trackables. Destroying it stops the tracker and the camera.
    /// </summary>
    public abstract partial class VuforiaAbstractBehaviour : MonoBehaviour
    {
        private IUnityPlayer _unityPlayer;

        public Camera PrimaryCamera => GetComponentInChildren<Camera>(true);

        internal IUnityPlayer UnityPlayer => _unityPlayer;

        public void SetUnityPlayerImplementation(IUnityPlayer implementation)
        {
            if (_unityPlayer == null) _unityPlayer = implementation;
        }

        protected virtual void Awake()
        {
            if (_unityPlayer == null) _unityPlayer = new NullUnityPlayer();
        }

        protected virtual void Start()
        {
            CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
            CameraDevice.Instance.Start();
            ObjectTracker tracker = TrackerManager.Instance.InitTracker<ObjectTracker>();
            if (!tracker.IsActive) tracker.Start();
        }

        protected virtual void Update()
        {
            TrackerManager.Instance.Update();
        }

        protected virtual void OnDestroy()
        {
            TrackerManager.Instance.GetTracker<ObjectTracker>()?.Stop();
            CameraDevice.Instance.Deinit();
        }
    }

    public abstract partial class VideoBackgroundAbstractBehaviour : MonoBehaviour { }
    public abstract partial class VideoBackgroundManagerAbstractBehaviour : MonoBehaviour { }
    public abstract partial class VirtualButtonAbstractBehaviour : MonoBehaviour { }
    public abstract partial class VuMarkAbstractBehaviour : TrackableBehaviour { }
    public abstract partial class WebCamAbstractBehaviour : MonoBehaviour { }
    public abstract partial class WordAbstractBehaviour : TrackableBehaviour { }
}
