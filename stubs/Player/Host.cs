// Host stand-in (the Unity runtime's part): starts the app at the Loader scene, runs frames and carries out
// the typed commands (show, click, type, choose, scroll, wait, see, lose, tap, pick, cancel, video end,
// network on|off, escape, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vuforia;

namespace Player
{
    public class Host
    {
        static bool s_prefabsBuilt;
        readonly StringBuilder m_output = new StringBuilder();

        /// <summary>Starts the app from the Loader scene with its data (PlayerPrefs, packs, caches) in dataPath.</summary>
        public Host(string dataPath = null)
        {
            Engine.Reset(dataPath);
            Engine.log -= Write;
            Engine.log += Write;
            Scenes.Register();
            if (!s_prefabsBuilt)
            {
                Prefabs.Build();
                s_prefabsBuilt = true;
            }
            SceneManager.LoadScene(Constraint.Scene.Loader);
        }

        void Write(string line) { lock (m_output) m_output.AppendLine(line); }

        /// <summary>What the app and the commands printed since the last call.</summary>
        public string TakeOutput()
        {
            lock (m_output)
            {
                var text = m_output.ToString();
                m_output.Clear();
                return text;
            }
        }

        public bool Quit { get { return Application.isQuitting; } }

        /// <summary>Carries out one command, runs one frame after it, and returns what was printed.</summary>
        public string Run(string line)
        {
            Execute(line, seconds => Engine.Run(seconds));
            if (!line.StartsWith("wait") && !line.StartsWith("show")) Engine.Frame();
            return TakeOutput();
        }

        /// <summary>Carries out one command; wait is handed to the caller, who runs frames for that long.</summary>
        public void Execute(string line, Action<float> wait)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            try
            {
                switch (parts[0])
                {
                    case "show": Write(Show()); break;
                    case "click": Click(arg); break;
                    case "type": Type(arg); break;
                    case "choose": Choose(arg); break;
                    case "scroll": Scroll(arg); break;
                    case "wait": wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                    case "see": Track(arg, true); break;
                    case "lose": Track(arg, false); break;
                    case "tap": Tap(arg); break;
                    case "pick": Picker(() => AndroidJavaObject.Pick(arg)); break;
                    case "cancel": Picker(AndroidJavaObject.Cancel); break;
                    case "video": VideoEnd(arg); break;
                    case "network": Network(arg); break;
                    case "escape": Input.PressKey(KeyCode.Escape); break;
                    case "quit": Application.Quit(); break;
                    default: Write("unknown command: " + parts[0]); break;
                }
            }
            catch (CommandException ex)
            {
                Write(ex.Message);
            }
        }

        class CommandException : Exception
        {
            public CommandException(string message) : base(message) { }
        }

        #region Finding objects

        /// <summary>Every active object in drawing order (later ones are drawn over earlier ones); a full-screen
        /// page (an object named ...Page) hides what is drawn before it.</summary>
        static List<GameObject> Drawn()
        {
            var list = new List<GameObject>();
            foreach (var root in Engine.Roots()) Collect(root, list);
            int page = list.FindLastIndex(g => g.name.EndsWith("Page"));
            if (page > 0) list.RemoveAll(g => list.IndexOf(g) < page && !list[page].transform.IsChildOf(g.transform));
            return list;
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            if (!go.activeInHierarchy || OffScreen(go)) return;
            list.Add(go);
            foreach (Transform child in go.transform) Collect(child.gameObject, list);
        }

        /// <summary>A panel slid out of the 1080x1920 screen is not seen.</summary>
        static bool OffScreen(GameObject go)
        {
            if (go.GetComponentInParent<TrackableBehaviour>() != null || go.GetComponent<Camera>() != null) return false;
            var p = go.transform.position;
            return Math.Abs(p.x) > Screen.width / 2f || Math.Abs(p.y) > Screen.height / 2f;
        }

        static string PathOf(GameObject go)
        {
            var names = new List<string>();
            for (var t = go.transform; t != null; t = t.parent) names.Insert(0, t.name);
            return string.Join("/", names);
        }

        /// <summary>An object named by its name, the end of its path, or the text it shows; "#k" picks the k-th match.</summary>
        static T Find<T>(string spec, string what) where T : Component
        {
            int index = 1;
            int hash = spec.LastIndexOf('#');
            if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out int k)) { index = k; spec = spec.Substring(0, hash); }
            var matches = Drawn().Select(g => g.GetComponent<T>()).Where(c => c != null && Matches(c.gameObject, spec)).ToList();
            if (matches.Count < index) throw new CommandException("no " + what + " named " + spec);
            return matches[index - 1];
        }

        static bool Matches(GameObject go, string spec)
        {
            if (go.name == spec || PathOf(go).EndsWith("/" + spec)) return true;
            var own = go.GetComponent<Text>();
            if (own != null && own.text == spec) return true;
            return go.transform.Cast<Transform>().Any(t => t.gameObject.activeInHierarchy && t.GetComponent<Text>() != null && t.GetComponent<Text>().text == spec);
        }

        static bool IsBlocker(GameObject go)
        {
            return go.name.EndsWith("Blocker") || go.GetComponent<LoadingHUD>() != null || go.GetComponent<SystemMessageDialogController>() != null;
        }

        /// <summary>A full-screen blocker, loading canvas or dialog drawn over the object takes its touches.</summary>
        static void CheckNotBlocked(GameObject go)
        {
            var drawn = Drawn();
            int at = drawn.IndexOf(go);
            var blocker = drawn.Skip(at + 1).FirstOrDefault(b => IsBlocker(b) && !go.transform.IsChildOf(b.transform));
            if (blocker != null) throw new CommandException(go.name + " is covered by " + blocker.name);
        }

        #endregion

        #region Commands

        void Click(string spec)
        {
            var button = Find<Button>(spec, "button");
            CheckNotBlocked(button.gameObject);
            if (!button.interactable || !button.enabled) throw new CommandException(button.name + " is not interactable");
            button.onClick.Invoke();
        }

        void Type(string arg)
        {
            var parts = arg.Split(new[] { ' ' }, 2);
            var input = Find<InputField>(parts[0], "input field");
            CheckNotBlocked(input.gameObject);
            input.text = parts.Length > 1 ? parts[1] : string.Empty;
        }

        void Choose(string arg)
        {
            var parts = arg.Split(' ');
            var dropdown = Find<Dropdown>(parts[0], "dropdown");
            CheckNotBlocked(dropdown.gameObject);
            dropdown.value = int.Parse(parts[1]);
        }

        /// <summary>Drags a picker row by whole options, then lets it come to rest so it snaps.</summary>
        void Scroll(string arg)
        {
            var parts = arg.Split(' ');
            int steps = int.Parse(parts[1]);
            var spec = parts[0];
            ScrollRect row;
            int hash = spec.LastIndexOf('#');
            var pickerName = hash > 0 ? spec.Substring(0, hash) : spec;
            var picker = Drawn().FirstOrDefault(g => g.GetComponent<global::Picker>() != null && Matches(g, pickerName));
            if (picker != null)
            {
                int k = hash > 0 ? int.Parse(spec.Substring(hash + 1)) : 1;
                var rows = picker.GetComponentsInChildren<ScrollRect>();
                if (rows.Length < k) throw new CommandException("no row " + k + " in " + pickerName);
                row = rows[k - 1];
            }
            else row = Find<ScrollRect>(spec, "picker row");
            CheckNotBlocked(row.gameObject);
            float cell = ((RectTransform)row.content.GetChild(0)).sizeDelta.y;
            var p = row.content.localPosition;
            row.content.localPosition = new Vector3(p.x, p.y + steps * cell, p.z);
            row.velocity = new Vector2(0, 1000);
            row.onValueChanged.Invoke(Vector2.zero);
            Engine.Frame();
            row.velocity = Vector2.zero;
            row.onValueChanged.Invoke(Vector2.zero);
            Engine.Run(0.3f);
        }

        static void Track(string name, bool seen)
        {
            if (!TrackerManager.Instance.GetStateManager().SetTargetSeen(name, seen))
                throw new CommandException("the camera cannot " + (seen ? "see " : "lose ") + name);
        }

        /// <summary>A touch on the screen where the target's picture is.</summary>
        static void Tap(string name)
        {
            var target = Drawn().Select(g => g.GetComponent<TrackableBehaviour>()).FirstOrDefault(t => t != null && t.TrackableName == name);
            var collider = target == null ? null : target.GetComponentInChildren<BoxCollider>();
            if (collider == null || Camera.main == null) throw new CommandException("no picture of " + name + " on the screen");
            Input.Tap(Camera.main.WorldToScreenPoint(collider.bounds.center));
        }

        static void Picker(Action answer)
        {
            if (!AndroidJavaObject.PickerOpen) throw new CommandException("no photo picker is open");
            answer();
        }

        static void VideoEnd(string arg)
        {
            var video = Drawn().Select(g => g.GetComponent<MediaPlayerCtrl>())
                .FirstOrDefault(v => v != null && v.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING);
            if (arg != "end" || video == null) throw new CommandException("no video is playing");
            video.End();
        }

        static void Network(string arg)
        {
            if (arg != "on" && arg != "off") throw new CommandException("network on|off");
            Application.internetReachability = arg == "on" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        }

        #endregion

        #region Show

        /// <summary>The screen: every object drawn that shows something, indented by depth.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            sb.AppendLine("== " + SceneManager.GetActiveScene().name + " ==");
            foreach (var go in Drawn())
            {
                var parts = Describe(go);
                if (parts.Count == 0) continue;
                int depth = 0;
                for (var t = go.transform.parent; t != null; t = t.parent) depth++;
                sb.Append(new string(' ', depth * 2)).Append(go.name).Append(": ").AppendLine(string.Join(" ", parts));
            }
            return sb.ToString().TrimEnd();
        }

        static List<string> Describe(GameObject go)
        {
            var parts = new List<string>();
            if (go.transform.parent != null && go.transform.parent.GetComponent<ScrollRect>() != null) return parts;
            foreach (var c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case Text t when !string.IsNullOrEmpty(t.text) && go.GetComponentInParent<ScrollRect>() == null: parts.Add("\"" + t.text + "\""); break;
                    case InputField i: parts.Add("[input \"" + i.text + "\"]"); break;
                    case Dropdown d: parts.Add("[dropdown " + d.value + " \"" + (d.options.Count > 0 ? d.options[d.value].text : "") + "\"]"); break;
                    case Button b: parts.Add(b.interactable && b.enabled ? "[button]" : "[button, disabled]"); break;
                    case Image im when im.sprite != null: parts.Add("<image " + im.sprite.name + ">"); break;
                    case Image im when im.fillAmount < 1: parts.Add("<bar " + Math.Round(im.fillAmount * 100) + "%>"); break;
                    case SpriteRenderer sr when sr.sprite != null && sr.enabled: parts.Add("<picture " + sr.sprite.name + ">"); break;
                    case AudioSource a when a.isPlaying: parts.Add("(playing " + a.clip.name + " " + a.time.ToString("0.0", CultureInfo.InvariantCulture) + "s)"); break;
                    case MediaPlayerCtrl v when v.LoadedFile != null: parts.Add("(video " + System.IO.Path.GetFileName(v.LoadedFile) + " " + v.GetCurrentState() + ")"); break;
                    case WebViewObject w when w.url != null: parts.Add("(web " + w.url + (w.title != null ? " \"" + w.title + "\"" : " not loaded") + ")"); break;
                    case TrackableBehaviour tb: parts.Add("(target " + tb.TrackableName + " " + tb.CurrentStatus + ")"); break;
                    case ScrollRect s: parts.Add("[row \"" + Selected(s) + "\"]"); break;
                    case RectTransform r when Math.Abs(r.localRotation.zAngle) > 0.5f: parts.Add("(turned " + Math.Round(r.localRotation.zAngle) + "°)"); break;
                }
            }
            return parts;
        }

        /// <summary>The option at the centre of a picker row's five-cell window.</summary>
        static string Selected(ScrollRect row)
        {
            if (row.content.childCount == 0) return string.Empty;
            float cell = ((RectTransform)row.content.GetChild(0)).sizeDelta.y;
            int index = (int)Math.Round(row.content.localPosition.y / cell) + 2;
            return index >= 0 && index < row.content.childCount ? row.content.GetChild(index).GetComponent<Text>().text : string.Empty;
        }

        #endregion
    }
}
