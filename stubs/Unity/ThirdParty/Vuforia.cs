// Stand-in for the Vuforia AR engine: datasets read from StreamingAssets/Vuforia/<name>.xml become image
// targets whose tracking status the host changes (the Player's see/lose), calling the registered handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public interface ImageTarget
    {
        string Name { get; }
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NOT_FOUND = -1, UNKNOWN = 0, UNDEFINED = 1, DETECTED = 2, TRACKED = 3, EXTENDED_TRACKED = 4, NO_POSE = 5 }

        readonly List<ITrackableEventHandler> m_handlers = new List<ITrackableEventHandler>();
        public string TrackableName { get; internal set; }
        public Status CurrentStatus { get; private set; } = Status.NO_POSE;
        internal int foundAt;

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            if (!m_handlers.Contains(handler)) m_handlers.Add(handler);
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler) { return m_handlers.Remove(handler); }

        internal void SetStatus(Status status)
        {
            var previous = CurrentStatus;
            CurrentStatus = status;
            foreach (var h in m_handlers.ToArray()) h.OnTrackableStateChanged(previous, status);
        }

        internal bool IsTracked { get { return CurrentStatus == Status.DETECTED || CurrentStatus == Status.TRACKED || CurrentStatus == Status.EXTENDED_TRACKED; } }
    }

    public class ImageTargetBehaviour : TrackableBehaviour, ImageTarget
    {
        internal Vector2 size;
        public string Name { get { return TrackableName; } }
        public Vector2 GetSize() { return size; }
        public bool SetWidth(float width) { return Resize(width / size.x); }
        public bool SetHeight(float height) { return Resize(height / size.y); }

        bool Resize(float factor)
        {
            size = new Vector2(size.x * factor, size.y * factor);
            transform.localScale = transform.localScale * factor;
            return true;
        }
    }

    /// <summary>Shows the target's children (colliders and renderers) while it is tracked.</summary>
    public class DefaultTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {
        void Start()
        {
            var trackable = GetComponent<TrackableBehaviour>();
            if (trackable != null) trackable.RegisterTrackableEventHandler(this);
        }

        public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
        {
            bool found = newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED
                || newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED;
            foreach (var c in GetComponentsInChildren<Collider>(true)) c.enabled = found;
            foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = found;
        }
    }

    public class TurnOffBehaviour : MonoBehaviour { }

    public class VuforiaBehaviour : MonoBehaviour
    {
        static VuforiaBehaviour s_instance;
        public event Action StartEvent;
        public event Action UpdateEvent;
        bool m_started;

        public static VuforiaBehaviour Instance
        {
            get
            {
                if (s_instance == null) s_instance = FindObjectOfType<VuforiaBehaviour>();
                return s_instance;
            }
        }

        void Start()
        {
            m_started = true;
            if (StartEvent != null) StartEvent();
        }

        void Update()
        {
            if (m_started && UpdateEvent != null) UpdateEvent();
        }
    }

    public static class VuforiaUnity
    {
        public enum VuforiaHint { HINT_MAX_SIMULTANEOUS_IMAGE_TARGETS = 0, HINT_MAX_SIMULTANEOUS_OBJECT_TARGETS = 1 }
        internal static readonly Dictionary<VuforiaHint, int> hints = new Dictionary<VuforiaHint, int>();
        /// <summary>
        /// Stores the value and always returns true, whereas Vuforia passes the hint to the engine
        /// and returns whether it was accepted.
        /// </summary>
        public static bool SetHint(VuforiaHint hint, int value) { hints[hint] = value; return true; }
    }

    public static class VuforiaRuntimeUtilities
    {
        /// <summary>
        /// Always true here, while in Vuforia it reports whether Vuforia is enabled in the
        /// project's settings.
        /// </summary>
        public static bool IsVuforiaEnabled() { return true; }
    }

    public class CameraDevice
    {
        public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO, FOCUS_MODE_INFINITY, FOCUS_MODE_MACRO }
        public static CameraDevice Instance { get; } = new CameraDevice();
        public FocusMode CurrentFocusMode { get; private set; }

        /// <summary>The stand-in camera has fixed focus, so only normal focus is supported.</summary>
        public bool SetFocusMode(FocusMode mode)
        {
            if (mode != FocusMode.FOCUS_MODE_NORMAL) return false;
            CurrentFocusMode = mode;
            return true;
        }
    }

    public class DataSet
    {
        internal readonly List<KeyValuePair<string, Vector2>> targets = new List<KeyValuePair<string, Vector2>>();
        internal readonly List<TrackableBehaviour> behaviours = new List<TrackableBehaviour>();

        public bool Load(string name)
        {
            var path = Path.Combine(Application.streamingAssetsPath, "Vuforia", name + ".xml");
            if (!File.Exists(path)) return false;
            foreach (var el in XDocument.Load(path).Descendants("ImageTarget"))
            {
                var size = ((string)el.Attribute("size")).Split(' ').Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                targets.Add(new KeyValuePair<string, Vector2>((string)el.Attribute("name"), new Vector2(size[0], size[1])));
            }
            return true;
        }
    }

    public abstract class Tracker
    {
        public bool IsActive { get; private set; }
        public virtual bool Start() { IsActive = true; return true; }
        public virtual void Stop() { IsActive = false; }
    }

    public class ObjectTracker : Tracker
    {
        public TargetFinder TargetFinder { get; } = new TargetFinder();
        public DataSet CreateDataSet() { return new DataSet(); }

        /// <summary>Each target of the dataset becomes an image target object, laid out in a row 400 units apart.</summary>
        public bool ActivateDataSet(DataSet dataSet)
        {
            var state = TrackerManager.Instance.GetStateManager();
            foreach (var target in dataSet.targets)
            {
                var go = new GameObject();
                go.transform.localPosition = new Vector3(-400 + 400 * state.trackables.Count, 0, 1000);
                var itb = go.AddComponent<ImageTargetBehaviour>();
                itb.TrackableName = target.Key;
                itb.size = target.Value;
                state.trackables.Add(itb);
                dataSet.behaviours.Add(itb);
            }
            return dataSet.targets.Count > 0;
        }

        /// <summary>The dataset's targets are no longer tracked.</summary>
        public bool DeactivateDataSet(DataSet dataSet)
        {
            var state = TrackerManager.Instance.GetStateManager();
            return dataSet.behaviours.Count(b => state.trackables.Remove(b)) > 0;
        }

        public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables)
        {
            if (destroyTrackables) foreach (var b in dataSet.behaviours) UnityEngine.Object.Destroy(b.gameObject);
            dataSet.behaviours.Clear();
            dataSet.targets.Clear();
            return true;
        }
    }

    public class StateManager
    {
        internal readonly List<TrackableBehaviour> trackables = new List<TrackableBehaviour>();
        static int s_found;

        public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
        {
            trackables.RemoveAll(t => t == null);
            return trackables.ToArray();
        }

        /// <summary>In the order they were found, the earliest first.</summary>
        public IEnumerable<TrackableBehaviour> GetActiveTrackableBehaviours()
        {
            return GetTrackableBehaviours().Where(t => t.IsTracked).OrderBy(t => t.foundAt).ToArray();
        }

        /// <summary>The host's camera sees or loses a target; more than the hinted number are not tracked at once.</summary>
        public bool SetTargetSeen(string name, bool seen)
        {
            var target = GetTrackableBehaviours().FirstOrDefault(t => t.TrackableName == name && t.gameObject.activeInHierarchy);
            if (target == null || target.IsTracked == seen) return false;
            if (seen)
            {
                VuforiaUnity.hints.TryGetValue(VuforiaUnity.VuforiaHint.HINT_MAX_SIMULTANEOUS_IMAGE_TARGETS, out int max);
                if (max > 0 && GetActiveTrackableBehaviours().Count() >= max) return false;
                target.foundAt = ++s_found;
            }
            target.SetStatus(seen ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NO_POSE);
            return true;
        }
    }

    public class TrackerManager
    {
        public static TrackerManager Instance { get; } = new TrackerManager();
        readonly ObjectTracker m_objectTracker = new ObjectTracker();
        StateManager m_state = new StateManager();

        /// <summary>
        /// The object tracker is always present, with no InitTracker call; Vuforia gives null until
        /// that tracker has been initialized. Any other tracker type gives null here through the as
        /// cast.
        /// </summary>
        public T GetTracker<T>() where T : Tracker { return m_objectTracker as T; }
        internal void Clear() { m_state = new StateManager(); }

        public StateManager GetStateManager()
        {
            if (m_state.trackables.Count > 0 && m_state.trackables.All(t => t == null)) m_state = new StateManager();
            return m_state;
        }
    }

    public interface ICloudRecoEventHandler
    {
        void OnInitialized();
        void OnInitError(TargetFinder.InitState initError);
        void OnUpdateError(TargetFinder.UpdateState updateError);
        void OnStateChanged(bool scanning);
        void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult);
    }

    /// <summary>Cloud recognition answered from the loaded datasets: a search result names a target and carries its metadata.</summary>
    public class TargetFinder
    {
        public enum InitState { INIT_DEFAULT = 0, INIT_RUNNING = 1, INIT_SUCCESS = 2, INIT_ERROR_NO_NETWORK_CONNECTION = -1, INIT_ERROR_SERVICE_NOT_AVAILABLE = -2 }
        public enum UpdateState { UPDATE_NO_MATCH = 1, UPDATE_NO_REQUEST = 2, UPDATE_RESULTS_AVAILABLE = 3, UPDATE_ERROR_AUTHORIZATION_FAILED = -1, UPDATE_ERROR_PROJECT_SUSPENDED = -2, UPDATE_ERROR_NO_NETWORK_CONNECTION = -3, UPDATE_ERROR_SERVICE_NOT_AVAILABLE = -4, UPDATE_ERROR_BAD_FRAME_QUALITY = -5, UPDATE_ERROR_UPDATE_SDK = -6, UPDATE_ERROR_TIMESTAMP_OUT_OF_RANGE = -7, UPDATE_ERROR_REQUEST_TIMEOUT = -8 }

        public class TargetSearchResult
        {
            public string TargetName;
            public string UniqueTargetId;
            public string MetaData;
            public float TargetSize;
        }

        readonly List<ImageTargetBehaviour> m_enabled = new List<ImageTargetBehaviour>();

        /// <summary>Tracks the result on the given object: it gets (or keeps) an image target named after the result.</summary>
        public ImageTargetBehaviour EnableTracking(TargetSearchResult result, GameObject gameObject)
        {
            var itb = gameObject.GetComponent<ImageTargetBehaviour>() ?? gameObject.AddComponent<ImageTargetBehaviour>();
            itb.TrackableName = result.TargetName;
            itb.size = new Vector2(result.TargetSize, result.TargetSize);
            m_enabled.Add(itb);
            return itb;
        }

        public void ClearTrackables(bool destroyGameObjects)
        {
            foreach (var itb in m_enabled.Where(t => t != null))
            {
                if (destroyGameObjects) UnityEngine.Object.Destroy(itb.gameObject);
            }
            m_enabled.Clear();
        }
    }

    public class CloudRecoBehaviour : MonoBehaviour
    {
        readonly List<ICloudRecoEventHandler> m_handlers = new List<ICloudRecoEventHandler>();
        bool m_enabled = true;

        public bool CloudRecoEnabled
        {
            get { return m_enabled; }
            set
            {
                m_enabled = value;
                foreach (var h in m_handlers.ToArray()) h.OnStateChanged(value);
            }
        }

        public void RegisterEventHandler(ICloudRecoEventHandler handler)
        {
            m_handlers.Add(handler);
            handler.OnInitialized();
        }

        public bool UnregisterEventHandler(ICloudRecoEventHandler handler) { return m_handlers.Remove(handler); }

        /// <summary>A search result while scanning: offline it is an update error instead, as the service cannot be reached.</summary>
        public void Recognize(TargetFinder.TargetSearchResult result)
        {
            if (!m_enabled) return;
            foreach (var h in m_handlers.ToArray())
            {
                if (Application.internetReachability == NetworkReachability.NotReachable) h.OnUpdateError(TargetFinder.UpdateState.UPDATE_ERROR_NO_NETWORK_CONNECTION);
                else h.OnNewSearchResult(result);
            }
        }
    }
}
