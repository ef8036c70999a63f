// Stand-in for Vuforia 6 (Unity extension): tracker manager, object tracker, data sets (read from the dataset XML),
// trackables (image/object targets) and the state manager that owns the trackable behaviours. The tracking itself
// is the stand-in's: each Vuforia update compares the active trackables with what StubCamera shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace Vuforia
{
    public interface Trackable
    {
        string Name { get; }
        int ID { get; }
    }

    public interface ObjectTarget : Trackable
    {
        bool SetSize(Vector3 size);
        Vector3 GetSize();
    }

    public interface ImageTarget : ObjectTarget
    {
    }

    /// <summary>A target read from a data set file (or found by cloud recognition).</summary>
    internal sealed class TargetImpl : ImageTarget
    {
        private static int s_NextId;
        private Vector3 _size;

        internal TargetImpl(string name, bool isImage, Vector3 size)
        {
            Name = name;
            IsImage = isImage;
            _size = size;
            ID = ++s_NextId;
        }

        public string Name { get; }
        public int ID { get; }
        internal bool IsImage { get; }

        public bool SetSize(Vector3 size)
        {
            if (size.x <= 0 || size.y <= 0 || (!IsImage && size.z <= 0)) return false;
            _size = size;
            return true;
        }

        public Vector3 GetSize() => _size;
    }

    public abstract partial class Tracker
    {
        public bool IsActive { get; private set; }

        public virtual bool Start()
        {
            IsActive = true;
            return true;
        }

        public virtual void Stop() => IsActive = false;
    }

    public partial class TrackerManager
    {
        private static TrackerManager s_Instance;
        private readonly Dictionary<Type, Tracker> _trackers = new Dictionary<Type, Tracker>();
        private readonly StateManager _stateManager = new StateManager();

        public static TrackerManager Instance
        {
            get
            {
                UnityStub.PluginState.Check();
                return s_Instance ?? (s_Instance = new TrackerManager());
            }
        }

        /// <summary>The tracker of this type, or null until it is initialised.</summary>
        public T GetTracker<T>() where T : Tracker => _trackers.TryGetValue(typeof(T), out Tracker t) ? (T)t : null;

        public T InitTracker<T>() where T : Tracker
        {
            if (!_trackers.ContainsKey(typeof(T)))
            {
                if (typeof(T) != typeof(ObjectTracker)) return null;
                _trackers[typeof(T)] = new ObjectTracker();
            }
            return (T)_trackers[typeof(T)];
        }

        public StateManager GetStateManager() => _stateManager;

        internal static void Reset() => s_Instance = null;

        /// <summary>
        /// One Vuforia update (run by the enabled VuforiaBehaviour each frame): while the camera and the object
        /// tracker run, every enabled trackable behaviour of an active data set (or enabled by cloud reco) becomes
        /// TRACKED when its target is shown and NOT_FOUND when it is not.
        /// </summary>
        internal void Update()
        {
            var tracker = GetTracker<ObjectTracker>();
            if (tracker == null || !tracker.IsActive || !CameraDevice.Instance.IsActive()) return;
            foreach (TrackableBehaviour b in _stateManager.GetTrackableBehaviours().ToArray())
            {
                if (!b || !b.isActiveAndEnabled || !tracker.IsTracked(b.Trackable)) continue;
                b.SetStatus(StubCamera.IsVisible(b.TrackableName) ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NOT_FOUND);
            }
        }
    }

    public partial class ObjectTracker : Tracker
    {
        private readonly List<DataSet> _dataSets = new List<DataSet>();
        private readonly List<DataSet> _active = new List<DataSet>();

        internal ObjectTracker()
        {
            TargetFinder = new TargetFinder(this);
        }

        public TargetFinder TargetFinder { get; }

        public DataSet CreateDataSet()
        {
            var ds = new DataSet();
            _dataSets.Add(ds);
            return ds;
        }

        /// <summary>Activating makes a trackable behaviour for each trackable that has none yet.</summary>
        public bool ActivateDataSet(DataSet dataSet)
        {
            if (dataSet == null || !_dataSets.Contains(dataSet) || !dataSet.Loaded) return false;
            if (!_active.Contains(dataSet)) _active.Add(dataSet);
            foreach (TargetImpl t in dataSet.Targets) TrackerManager.Instance.GetStateManager().EnsureBehaviour(t);
            return true;
        }

        public bool DeactivateDataSet(DataSet dataSet) => _active.Remove(dataSet);

        public IEnumerable<DataSet> GetActiveDataSets() => _active.ToArray();

        public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables)
        {
            if (dataSet == null || !_dataSets.Remove(dataSet)) return false;
            _active.Remove(dataSet);
            if (destroyTrackables)
                foreach (TargetImpl t in dataSet.Targets)
                    TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(t, true);
            return true;
        }

        public void DestroyAllDataSets(bool destroyTrackables)
        {
            foreach (DataSet ds in _dataSets.ToArray()) DestroyDataSet(ds, destroyTrackables);
        }

        internal bool IsTracked(Trackable t) =>
            t != null && (_active.Any(ds => ds.Contains(t)) || TargetFinder.IsEnabled(t));

        internal bool IsLocalTarget(string name) => _dataSets.Any(ds => ds.Targets.Any(t => t.Name == name));
    }

    public partial class DataSet
    {
        internal readonly List<TargetImpl> Targets = new List<TargetImpl>();

        internal DataSet() { }

        public string Path { get; private set; } = "";
        internal bool Loaded { get; private set; }

        public static bool Exists(string path, VuforiaUnity.StorageType storageType) => File.Exists(Resolve(path, storageType));

        /// <summary>
        /// Reads the dataset XML: every element whose name ends in "Target" and that has a name attribute is one
        /// trackable (ImageTarget: an image target; the others: object targets), with its size attribute.
        /// </summary>
        public bool Load(string path, VuforiaUnity.StorageType storageType)
        {
            if (Loaded) return false;
            string file = Resolve(path, storageType);
            if (!File.Exists(file))
            {
                Debug.LogError("Dataset " + file + " could not be loaded");
                return false;
            }
            var doc = new XmlDocument { XmlResolver = null };
            try
            {
                doc.Load(file);
            }
            catch (XmlException e)
            {
                Debug.LogError("Dataset " + file + " could not be loaded: " + e.Message);
                return false;
            }
            foreach (XmlElement e in doc.GetElementsByTagName("*"))
            {
                if (!e.LocalName.EndsWith("Target", StringComparison.Ordinal) || !e.HasAttribute("name")) continue;
                Targets.Add(new TargetImpl(e.GetAttribute("name"), e.LocalName == "ImageTarget", ParseSize(e.GetAttribute("size"))));
            }
            Path = file;
            Loaded = true;
            return true;
        }

        public IEnumerable<Trackable> GetTrackables() => Targets.ToArray();

        public bool Contains(Trackable trackable) => Targets.Contains(trackable as TargetImpl);

        private static string Resolve(string path, VuforiaUnity.StorageType storageType) =>
            storageType == VuforiaUnity.StorageType.STORAGE_ABSOLUTE
                ? path
                : System.IO.Path.Combine(Application.streamingAssetsPath, storageType == VuforiaUnity.StorageType.STORAGE_APP ? path : "QCAR/" + path);

        private static Vector3 ParseSize(string text)
        {
            float[] v = (text ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : 0f)
                .ToArray();
            return new Vector3(v.Length > 0 ? v[0] : 0, v.Length > 1 ? v[1] : 0, v.Length > 2 ? v[2] : 0);
        }
    }

    public partial class StateManager
    {
        private readonly List<TrackableBehaviour> _behaviours = new List<TrackableBehaviour>();

        internal StateManager() { }

        public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
        {
            _behaviours.RemoveAll(b => !b);
            return _behaviours.ToArray();
        }

        public void DestroyTrackableBehavioursForTrackable(Trackable trackable, bool destroyGameObject = true)
        {
            foreach (TrackableBehaviour b in GetTrackableBehaviours())
            {
                if (!ReferenceEquals(b.Trackable, trackable)) continue;
                _behaviours.Remove(b);
                if (destroyGameObject) UnityEngine.Object.Destroy(b.gameObject);
                else UnityEngine.Object.Destroy(b);
            }
        }

        /// <summary>
        /// Binds the trackable to a scene behaviour waiting for its name, or makes a new GameObject (Unity's default
        /// name "New Game Object") with an ImageTargetBehaviour or ObjectTargetBehaviour for it.
        /// </summary>
        internal TrackableBehaviour EnsureBehaviour(TargetImpl target, GameObject on = null)
        {
            TrackableBehaviour b = GetTrackableBehaviours().FirstOrDefault(x => ReferenceEquals(x.Trackable, target));
            if (b) return b;
            b = on ? on.GetComponent<DataSetTrackableBehaviour>() : null;
            if (!b && !on)
                b = UnityEngine.Object.FindObjectsOfType<DataSetTrackableBehaviour>()
                    .FirstOrDefault(x => x.Trackable == null && x.TrackableName == target.Name);
            if (!b)
            {
                GameObject go = on ? on : new GameObject();
                b = target.IsImage ? (TrackableBehaviour)go.AddComponent<ImageTargetBehaviour>() : go.AddComponent<ObjectTargetBehaviour>();
            }
            b.Bind(target);
            _behaviours.Add(b);
            return b;
        }
    }
}
