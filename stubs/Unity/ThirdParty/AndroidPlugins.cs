// Stand-in for the Android plugins reached through AndroidJavaObject: the gallery/camera picker
// (com.evdelix.unityutils.UnityUtils) and Baidu push (com.evdelix.unityutils.BaiduPush). They answer the
// way the Java side does, by a message to a named game object on a later frame.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string m_className;
        static string s_pickerObject, s_pickerMode, s_pickerFolder;
        static bool s_pushEnabled;

        public AndroidJavaObject(string className, params object[] args) { m_className = className; }

        /// <summary>The do-not-disturb window last set: start hour, start minute, end hour, end minute.</summary>
        public static int[] NoDisturbMode { get; private set; }

        /// <summary>Whether a picker waits for the host's pick or cancel.</summary>
        public static bool PickerOpen { get { return s_pickerObject != null; } }

        public void Call(string methodName, params object[] args)
        {
            if (m_className != "com.evdelix.unityutils.UnityUtils" || (methodName != "OpenGallery" && methodName != "OpenCamera"))
                throw new InvalidOperationException("No Java method " + m_className + "." + methodName);
            s_pickerObject = (string)args[0];
            s_pickerMode = methodName;
            s_pickerFolder = (string)args[2];
        }

        /// <summary>The host: the user picks a photo (gallery) or takes one (camera, saved into the app's folder).</summary>
        public static void Pick(string file)
        {
            var target = s_pickerObject;
            var path = Path.GetFullPath(file);
            if (s_pickerMode == "OpenCamera")
            {
                var photo = Path.Combine(s_pickerFolder, "camera_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(file));
                File.Copy(path, photo, true);
                path = photo;
            }
            s_pickerObject = null;
            if (!File.Exists(path)) { Answer(target, "onError", "File not found: " + file); return; }
            Answer(target, "onGalleryResult", path);
        }

        /// <summary>The host: the user leaves the picker without a photo.</summary>
        public static void Cancel()
        {
            var target = s_pickerObject;
            s_pickerObject = null;
            Answer(target, "onGalleryCancel", string.Empty);
        }

        static void Answer(string objectName, string method, string arg)
        {
            Engine.Post(() =>
            {
                var go = GameObject.Find(objectName);
                if (go != null) go.SendMessage(method, arg);
            });
        }

        public void CallStatic(string methodName, params object[] args) { CallStatic<object>(methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (m_className != "com.evdelix.unityutils.BaiduPush") throw new InvalidOperationException("No Java class " + m_className);
            switch (methodName)
            {
                case "startPush":
                    s_pushEnabled = true;
                    Answer((string)args[0], "onRegisteredDataReceived", Registration((string)args[1]));
                    return default(T);
                case "stopPush": s_pushEnabled = false; return default(T);
                case "resumePush": s_pushEnabled = true; return default(T);
                case "isPushEnabled": return (T)(object)s_pushEnabled;
                case "setNoDisturbMode": NoDisturbMode = Array.ConvertAll(args, a => (int)a); return default(T);
            }
            throw new InvalidOperationException("No Java method " + m_className + "." + methodName);
        }

        /// <summary>The bind answer of the push service: ids derived from the app id and this device.</summary>
        static string Registration(string appId)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(appId + "/" + SystemInfo.deviceUniqueIdentifier));
            var hex = Convert.ToHexString(hash).ToLowerInvariant();
            return JsonSerializer.Serialize(new { errorCode = 0, appid = appId, userId = hex.Substring(0, 18), channelId = hex.Substring(18, 19), requestId = hex.Substring(40, 12) });
        }
    }
}
