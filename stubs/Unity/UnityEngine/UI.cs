// Stand-in for the Unity engine: UnityEngine.UI components, UnityEngine.Events and scene management.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text = string.Empty;
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : Events.UnityEvent<int> { }

        int m_value;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get { return m_value; }
            set
            {
                int v = Math.Max(0, Math.Min(value, options.Count - 1));
                if (v == m_value) return;
                m_value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : Events.UnityEvent<Vector2> { }
        public RectTransform content;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public void StopMovement() { velocity = Vector2.zero; }
    }

    public class CanvasScaler : MonoBehaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Persistent calls (set in a scene, remapped on Instantiate) and runtime listeners.</summary>
    public abstract class UnityEventBase
    {
        class Call
        {
            public Object target;
            public string method;
            public object argument;
        }

        readonly List<Call> m_persistent = new List<Call>();

        /// <summary>A call set in the scene: the target's method, with a fixed argument when one is given.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            m_persistent.Add(new Call { target = target, method = methodName, argument = argument });
        }

        public int GetPersistentEventCount() { return m_persistent.Count; }

        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_persistent.ToArray())
            {
                if (call.target == null) continue;
                var callArgs = call.argument != null ? new[] { call.argument } : args;
                var m = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(x => x.Name == call.method && x.GetParameters().Length == callArgs.Length);
                try { m.Invoke(call.target, callArgs); }
                catch (TargetInvocationException ex) { Engine.ReportException(ex.InnerException); }
            }
        }

        internal UnityEventBase CloneWith(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var call in m_persistent)
                copy.m_persistent.Add(new Call { target = map.TryGetValue(call.target, out var t) ? t : call.target, method = call.method, argument = call.argument });
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction call) { m_listeners.Remove(call); }
        public void RemoveAllListeners() { m_listeners.Clear(); }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var l in m_listeners.ToArray())
            {
                try { l(); }
                catch (Exception ex) { Engine.ReportException(ex); }
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_listeners.Remove(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in m_listeners.ToArray())
            {
                try { l(arg0); }
                catch (Exception ex) { Engine.ReportException(ex); }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>Scenes are built by the host: it registers one builder per scene name.</summary>
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        static string s_activeScene = string.Empty;
        static string s_pendingScene;
        static AsyncOperation s_pendingOperation;
        internal static string loadingScene;

        public static void Register(string sceneName, Action build) { s_builders[sceneName] = build; }

        public static Scene GetActiveScene() { return new Scene { name = s_activeScene }; }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            s_pendingScene = sceneName;
            s_pendingOperation = new AsyncOperation();
            return s_pendingOperation;
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName);
            // The load is done before this returns in this stub; Unity's LoadScene finishes it in
            // the next frame.
            PerformPendingLoad();
        }

        internal static void PerformPendingLoad()
        {
            if (s_pendingScene == null) return;
            var name = s_pendingScene;
            var op = s_pendingOperation;
            s_pendingScene = null;
            foreach (var root in Engine.Roots().Where(g => !g.persistent)) Object.Destroy(root);
            if (!s_builders.TryGetValue(name, out var build))
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            else
            {
                loadingScene = name;
                try { Engine.Build(build); }
                finally { loadingScene = null; }
                s_activeScene = name;
            }
            op.progress = 1f;
            op.isDone = true;
        }

        internal static void Clear() { s_pendingScene = null; s_activeScene = string.Empty; }

        internal static string CurrentSceneName { get { return loadingScene ?? s_activeScene; } }
    }
}
