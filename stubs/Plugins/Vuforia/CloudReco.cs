// Stand-in for Vuforia 6 (Unity extension): cloud recognition — TargetFinder, CloudRecoAbstractBehaviour /
// CloudRecoBehaviour and ICloudRecoEventHandler. A target name shown to the camera (StubCamera) that is no trackable
// of a local data set is a cloud target: while recognition runs it is answered as a search result (TargetName and
// UniqueTargetId are the shown name). Targets enabled for tracking are then tracked like data set targets.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Vuforia
{
    public interface ICloudRecoEventHandler
    {
        void OnInitialized();
        void OnInitError(TargetFinder.InitState initError);
        void OnUpdateError(TargetFinder.UpdateState updateError);
        void OnStateChanged(bool scanning);
        void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult);
    }

    public partial class TargetFinder
    {
        public enum InitState
        {
            INIT_DEFAULT = 0, INIT_RUNNING = 1, INIT_SUCCESS = 2, INIT_ERROR_NO_NETWORK_CONNECTION = -1,
            INIT_ERROR_SERVICE_NOT_AVAILABLE = -2
        }

        public enum UpdateState
        {
            UPDATE_NO_MATCH = 0, UPDATE_NO_REQUEST = 1, UPDATE_RESULTS_AVAILABLE = 2,
            UPDATE_ERROR_AUTHORIZATION_FAILED = -1, UPDATE_ERROR_PROJECT_SUSPENDED = -2,
            UPDATE_ERROR_NO_NETWORK_CONNECTION = -3, UPDATE_ERROR_SERVICE_NOT_AVAILABLE = -4,
            UPDATE_ERROR_BAD_FRAME_QUALITY = -5, UPDATE_ERROR_UPDATE_SDK = -6,
            UPDATE_ERROR_TIMESTAMP_OUT_OF_RANGE = -7, UPDATE_ERROR_REQUEST_TIMEOUT = -8
        }

        /// <summary>
        /// Only the name and id are carried, whereas Vuforia's search result also holds the
        /// target's metadata and tracking rating.
        /// </summary>
        public struct TargetSearchResult
        {
            public string TargetName;
            public string UniqueTargetId;
        }

        private readonly ObjectTracker _tracker;
        private readonly HashSet<string> _answered = new HashSet<string>();
        private readonly Dictionary<string, TargetImpl> _enabled = new Dictionary<string, TargetImpl>();

        internal TargetFinder(ObjectTracker tracker)
        {
            _tracker = tracker;
        }

        public bool IsRequesting() => Recognizing;
        internal bool Recognizing { get; private set; }
        internal InitState State { get; private set; } = InitState.INIT_DEFAULT;

        /// <summary>
        /// The keys are ignored and no service is contacted, so State never takes a negative error
        /// value here, whereas Vuforia checks the keys with its cloud service and can report a
        /// no-network or service-unavailable error.
        /// </summary>
        public bool StartInit(string userAuth, string secretAuth)
        {
            if (State == InitState.INIT_SUCCESS || State == InitState.INIT_RUNNING) return false;
            State = InitState.INIT_RUNNING;
            return true;
        }

        public InitState GetInitState()
        {
            // Initialisation completes on the first poll after it was started.
            if (State == InitState.INIT_RUNNING) State = InitState.INIT_SUCCESS;
            return State;
        }

        public bool StartRecognition()
        {
            Recognizing = true;
            return State == InitState.INIT_SUCCESS;
        }

        public bool Stop()
        {
            bool was = Recognizing;
            Recognizing = false;
            return was;
        }

        /// <summary>New search results: the cloud targets in front of the running camera not answered yet.</summary>
        internal List<TargetSearchResult> Update()
        {
            var results = new List<TargetSearchResult>();
            if (State != InitState.INIT_SUCCESS || !Recognizing || !CameraDevice.Instance.IsActive()) return results;
            foreach (string name in StubCamera.Visible.ToArray())
            {
                if (_tracker.IsLocalTarget(name) || _enabled.ContainsKey(name) || !_answered.Add(name)) continue;
                results.Add(new TargetSearchResult { TargetName = name, UniqueTargetId = name });
            }
            return results;
        }

        public ImageTargetAbstractBehaviour EnableTracking(TargetSearchResult result, string gameObjectName)
        {
            TrackableBehaviour tracked = _enabled.TryGetValue(result.TargetName ?? result.UniqueTargetId ?? "", out TargetImpl t)
                ? TrackerManager.Instance.GetStateManager().GetTrackableBehaviours().FirstOrDefault(b => ReferenceEquals(b.Trackable, t)) : null;
            return tracked ? (ImageTargetAbstractBehaviour)tracked : EnableTracking(result, new GameObject(gameObjectName));
        }

        public ImageTargetAbstractBehaviour EnableTracking(TargetSearchResult result, GameObject gameObject)
        {
            string key = result.TargetName ?? result.UniqueTargetId ?? "";
            if (!_enabled.TryGetValue(key, out TargetImpl target))
                _enabled[key] = target = new TargetImpl(key, true, Vector3.one);
            return (ImageTargetAbstractBehaviour)TrackerManager.Instance.GetStateManager().EnsureBehaviour(target, gameObject);
        }

        /// <summary>Stops tracking the targets found so far (and destroys their objects) so they can be found again.</summary>
        public void ClearTrackables(bool destroyGameObjects = true)
        {
            foreach (TargetImpl t in _enabled.Values)
                TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(t, destroyGameObjects);
            _enabled.Clear();
            _answered.Clear();
        }

        internal bool IsEnabled(Trackable t) => t is TargetImpl ti && _enabled.ContainsValue(ti);
    }

    /// <summary>
    /// While enabled: initialises the tracker's target finder with the access keys, reports the result, starts
    /// recognition once initialised, reports scanning changes and new search results to the registered handlers.
    /// </summary>
    public abstract partial class CloudRecoAbstractBehaviour : MonoBehaviour
    {
        public string AccessKey = "";
        public string SecretKey = "";

        private readonly List<ICloudRecoEventHandler> _handlers = new List<ICloudRecoEventHandler>();
        private bool _initStarted, _initialized, _scanning;

        public void RegisterEventHandler(ICloudRecoEventHandler handler)
        {
            if (handler != null && !_handlers.Contains(handler)) _handlers.Add(handler);
        }

        public bool UnregisterEventHandler(ICloudRecoEventHandler handler) => _handlers.Remove(handler);

        protected virtual void Update()
        {
            ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            if (tracker == null) return;
            TargetFinder finder = tracker.TargetFinder;
            if (!_initStarted)
            {
                _initStarted = true;
                finder.StartInit(AccessKey, SecretKey);
                return;
            }
            if (!_initialized)
            {
                TargetFinder.InitState state = finder.GetInitState();
                if (state == TargetFinder.InitState.INIT_SUCCESS)
                {
                    _initialized = true;
                    foreach (ICloudRecoEventHandler h in Handlers()) h.OnInitialized();
                    finder.StartRecognition();
                }
                else if (state < 0)
                {
                    _initStarted = false;
                    foreach (ICloudRecoEventHandler h in Handlers()) h.OnInitError(state);
                }
                return;
            }
            if (finder.IsRequesting() != _scanning)
            {
                _scanning = finder.IsRequesting();
                foreach (ICloudRecoEventHandler h in Handlers()) h.OnStateChanged(_scanning);
            }
            foreach (TargetFinder.TargetSearchResult r in finder.Update())
                foreach (ICloudRecoEventHandler h in Handlers()) h.OnNewSearchResult(r);
        }

        private ICloudRecoEventHandler[] Handlers() => _handlers.Where(h => !(h is Object o) || o).ToArray();
    }

    public partial class CloudRecoBehaviour : CloudRecoAbstractBehaviour { }
}
