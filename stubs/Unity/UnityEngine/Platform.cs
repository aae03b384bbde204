// Stand-in for the Unity engine: application, time, input, screen, logging, preferences and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { Android = 11 }
    public enum SystemLanguage { ChineseSimplified = 40 }
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Application
    {
        static string s_dataPath;

        /// <summary>APP_PERSISTENT_DATA_PATH picks the folder, so a run can start clean or reuse one.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_dataPath == null)
                {
                    s_dataPath = Environment.GetEnvironmentVariable("APP_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(s_dataPath)) s_dataPath = Path.Combine(Path.GetTempPath(), "app-data-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(s_dataPath);
                }
                return s_dataPath;
            }
        }

        internal static void UseDataPath(string path)
        {
            s_dataPath = path;
            if (path != null) Directory.CreateDirectory(path);
        }

        public static string streamingAssetsPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("APP_STREAMING_ASSETS");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "StreamingAssets") : path;
            }
        }

        /// <summary>Set by the host (the Player's network command).</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Always Android in this stub; Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Always ChineseSimplified here; Unity reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.ChineseSimplified; } }
        public static bool isQuitting { get; internal set; }
        /// <summary>
        /// Only sets isQuitting; Unity's Quit ends the player, but this stub keeps running.
        /// </summary>
        public static void Quit() { isQuitting = true; }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        internal static void Advance(float dt) { deltaTime = dt; time += dt; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static bool s_mouseDown;
        public static Vector3 mousePosition { get; private set; }
        public static bool GetKeyDown(KeyCode key) { return s_keys.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_mouseDown; }

        /// <summary>The host presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key) { s_keys.Add(key); }

        /// <summary>The host taps the screen at a point for the next frame.</summary>
        public static void Tap(Vector3 screenPoint) { mousePosition = screenPoint; s_mouseDown = true; }

        internal static void EndFrame() { s_keys.Clear(); s_mouseDown = false; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 in this stub; Unity gives the real screen size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        /// <summary>Stable for one machine and data folder, like a device's own id.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + Application.persistentDataPath));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        class Logger : ILogger { public bool logEnabled { get; set; } = true; }
        static readonly Logger s_logger = new Logger();
        public static ILogger logger { get { return s_logger; } }
        public static ILogger unityLogger { get { return s_logger; } }

        static void Write(string level, object message)
        {
            if (s_logger.logEnabled) Engine.Write(level + message);
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
    }

    /// <summary>Preferences kept in one JSON file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                    s_values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                return s_values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        /// <summary>
        /// SetString and DeleteKey write the file at once here; Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        internal static void Reload() { s_values = null; }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            try { return JsonSerializer.Deserialize<T>(json, s_options); }
            catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message, ex); }
        }

        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), s_options); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed class SpaceAttribute : PropertyAttribute { }
    public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
