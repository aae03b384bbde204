// Stand-in for the Unity engine: transforms, MonoBehaviour messages, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform m_parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return m_parent; } set { SetParent(value); } }
        public Transform root { get { return m_parent == null ? this : m_parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Vector3 position
        {
            // The world position adds the parent's world position and its lossy scale times
            // localPosition but ignores the parent's rotation, which Unity applies; a parent at
            // (10,0,0) with scale 2 puts a child at local (1,1,0) at (12,2,0) here, whatever the
            // parent's rotation.
            get { return m_parent == null ? localPosition : m_parent.position + Vector3.Scale(m_parent.lossyScale, localPosition); }
            set { localPosition = m_parent == null ? value : Vector3.Scale(value - m_parent.position, Vector3.Inverse(m_parent.lossyScale)); }
        }
        public Vector3 lossyScale { get { return m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); } }
        public Quaternion rotation { get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; } }

        /// <summary>
        /// worldPositionStays is ignored. Local position, rotation and scale are always kept, so
        /// the world pose changes with the new parent. Unity, when the argument is true, recomputes
        /// the local values to keep the world pose.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            bool wasActive = gameObject.activeInHierarchy;
            AttachTo(newParent);
            gameObject.persistent = newParent != null && newParent.root.gameObject.persistent;
            if (newParent != null) gameObject.sceneName = newParent.gameObject.sceneName;
            if (Lifecycle.suspended) return;
            if (!wasActive && gameObject.activeInHierarchy) Lifecycle.Activated(gameObject);
            else if (wasActive && !gameObject.activeInHierarchy) Lifecycle.Deactivated(gameObject);
        }

        internal void AttachTo(Transform newParent)
        {
            if (m_parent != null) m_parent.children.Remove(this);
            m_parent = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_parent) if (t == parent) return true;
            return false;
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    /// <summary>Every transform of the stand-in is a RectTransform, as every UI transform is in Unity.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// This is just the x and y of localPosition, with no anchors or pivot, whereas Unity
        /// measures it from the pivot to the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get { return new Vector2(localPosition.x, localPosition.y); } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }

        internal void CopyTo(RectTransform t)
        {
            t.localPosition = localPosition;
            t.localRotation = localRotation;
            t.localScale = localScale;
            t.sizeDelta = sizeDelta;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Unity does not start a coroutine on an inactive object and logs an error. Here the
        /// coroutine is created anyway, and its first Step marks it done without running or logging
        /// anything.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(routine, this);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { foreach (var c in coroutines) c.done = true; }
        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        readonly MonoBehaviour m_owner;
        Func<bool> m_wait;
        int m_lastFrame = -1;
        internal bool done;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            m_stack.Push(routine);
            m_owner = owner;
        }

        /// <summary>Runs the routine up to its next yield; called once a frame while it waits.</summary>
        internal void Step()
        {
            if (done || m_lastFrame == Engine.frameCount) return;
            m_lastFrame = Engine.frameCount;
            if (m_owner != null && (m_owner.destroyed || !m_owner.gameObject.activeInHierarchy)) { done = true; return; }
            if (m_wait != null)
            {
                if (!m_wait()) return;
                m_wait = null;
            }
            while (m_stack.Count > 0)
            {
                var top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Engine.ReportException(ex); done = true; return; }
                if (!more)
                {
                    m_stack.Pop();
                    continue;
                }
                var y = top.Current;
                switch (y)
                {
                    case null: m_wait = () => true; return;
                    case WaitForSeconds w: { float until = Time.time + w.seconds; m_wait = () => Time.time >= until; return; }
                    case Coroutine c: m_wait = () => c.done; return;
                    case AsyncOperation op: m_wait = () => op.isDone; return;
                    case WWW www: m_wait = () => www.isDone; return;
                    case IEnumerator nested: m_stack.Push(nested); continue;
                    default: m_wait = () => true; return;
                }
            }
            done = true;
        }
    }

    /// <summary>Calls the messages Unity sends to MonoBehaviours.</summary>
    static class Lifecycle
    {
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static bool suspended;
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        internal static void Call(MonoBehaviour mb, string message, params object[] args)
        {
            var key = mb.GetType().FullName + "." + message + "/" + args.Length;
            if (!s_methods.TryGetValue(key, out var m))
                s_methods[key] = m = mb.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    args.Select(a => a.GetType()).ToArray(), null);
            if (m == null) return;
            object result;
            try { result = m.Invoke(mb, args); }
            catch (TargetInvocationException ex) { Engine.ReportException(ex.InnerException); return; }
            if (result is IEnumerator routine) mb.StartCoroutine(routine);
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Call(mb, "OnEnable");
            pendingStart.Add(mb);
        }

        internal static void Activated(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !go.activeInHierarchy) continue;
                if (!mb.awoken) Awaken(mb);
                else if (mb.enabled) Call(mb, "OnEnable");
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activated(child.gameObject);
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (var c in go.components.OfType<MonoBehaviour>().ToArray())
                if (c.awoken && c.enabled) Call(c, "OnDisable");
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivated(child.gameObject);
        }

        internal static void DestroyBehaviour(MonoBehaviour mb, bool active)
        {
            if (mb.awoken && active && mb.enabled) Call(mb, "OnDisable");
            if (mb.awoken) Call(mb, "OnDestroy");
            foreach (var co in mb.coroutines) co.done = true;
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            return GameObject.all.ToArray().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());
        }

        /// <summary>One frame: Start for new behaviours, Update, coroutines, LateUpdate, tweens.</summary>
        internal static void Frame()
        {
            while (pendingStart.Count > 0)
            {
                var batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var mb in batch)
                {
                    if (mb.destroyed || mb.started || !mb.isActiveAndEnabled) { if (!mb.destroyed && !mb.started) Later.Add(mb); continue; }
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            pendingStart.AddRange(Later);
            Later.Clear();
            foreach (var mb in LiveBehaviours().ToArray()) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "Update");
            foreach (var mb in GameObject.all.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
            {
                foreach (var co in mb.coroutines.ToArray()) co.Step();
                mb.coroutines.RemoveAll(c => c.done);
            }
            foreach (var mb in LiveBehaviours().ToArray()) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "LateUpdate");
            LeanTween.Tick();
        }

        static readonly List<MonoBehaviour> Later = new List<MonoBehaviour>();
    }

    /// <summary>The host's side of the engine: the Player drives frames through it.</summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;
        public static int frameCount { get; private set; }
        public static event Action<string> log;

        internal static void Write(string line) { if (log != null) log(line); else Console.WriteLine(line); }

        /// <summary>An exception thrown by a script: Unity logs it and goes on with the frame.</summary>
        public static void ReportException(Exception ex)
        {
            exceptions.Add(ex);
            Console.Error.WriteLine(ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
        }

        public static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>Runs one frame: network results arrive, a pending scene load happens, then the scripts run.</summary>
        public static void Frame()
        {
            WWW.AwaitPending();
            frameCount++;
            RunPosted();
            Time.Advance(FrameTime);
            SceneManagement.SceneManager.PerformPendingLoad();
            Lifecycle.Frame();
            Input.EndFrame();
        }

        /// <summary>Runs frames until the given seconds of game time have passed.</summary>
        public static void Run(float seconds)
        {
            float until = Time.time + seconds;
            do Frame(); while (Time.time < until);
        }

        static readonly List<Action> s_posted = new List<Action>();

        /// <summary>Runs an action at the start of the next frame, as a device's answer arrives.</summary>
        public static void Post(Action action) { lock (s_posted) s_posted.Add(action); }

        static void RunPosted()
        {
            Action[] actions;
            lock (s_posted) { actions = s_posted.ToArray(); s_posted.Clear(); }
            foreach (var a in actions)
            {
                try { a(); }
                catch (Exception ex) { ReportException(ex); }
            }
        }

        /// <summary>Builds objects with their fields set before Awake, as a scene or prefab is loaded.</summary>
        public static void Build(Action build)
        {
            var before = new HashSet<GameObject>(GameObject.all);
            Lifecycle.suspended = true;
            try { build(); }
            finally { Lifecycle.suspended = false; }
            foreach (var go in GameObject.all.ToArray())
                if (!before.Contains(go) && go.transform.parent == null && go.activeInHierarchy) Lifecycle.Activated(go);
        }

        /// <summary>Turns a built hierarchy into an asset (a prefab): out of every scene, cloned by Instantiate.</summary>
        public static T Asset<T>(T root) where T : Object
        {
            var go = root as GameObject ?? (root as Component).gameObject;
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) GameObject.all.Remove(t.gameObject);
            go.isAsset = true;
            return root;
        }

        /// <summary>Ends the running app and clears the engine, as a process exit would; the next start uses dataPath.</summary>
        public static void Reset(string dataPath)
        {
            foreach (var go in GameObject.all.ToArray()) if (go.transform.parent == null) go.DestroyNow();
            Lifecycle.pendingStart.Clear();
            LeanTween.cancelAll();
            WWW.AwaitPending();
            lock (s_posted) s_posted.Clear();
            SceneManagement.SceneManager.Clear();
            Vuforia.TrackerManager.Instance.Clear();
            Application.UseDataPath(dataPath);
            Application.isQuitting = false;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            PlayerPrefs.Reload();
            Debug.logger.logEnabled = true;
        }

        public static IEnumerable<GameObject> Roots()
        {
            return GameObject.all.Where(g => g.transform.parent == null).ToArray();
        }
    }
}
