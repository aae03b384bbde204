// Stand-in for WanzyeeStudio's WwwLoader, WwwOption and Coroutiner: loads over the engine stand-in's WWW,
// answers on a later frame and keeps each download from a server in a cache folder until DeleteCache.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace WanzyeeStudio
{
    public class WwwOption
    {
        public readonly string url;
        public readonly WWWForm form;
        public readonly float timeout;

        public WwwOption(string url, WWWForm form = null, float timeout = 0f)
        {
            this.url = url;
            this.form = form;
            this.timeout = timeout;
        }
    }

    public class WwwLoader
    {
        Coroutiner m_routine;
        WWW m_www;
        bool m_done;

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return m_done; } }
        public float progress { get { return m_done ? 1f : m_www != null ? m_www.progress : 0f; } }

        public static string cacheFolder
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "WwwCache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        static string CachePath(WwwOption option)
        {
            var hash = SHA1.HashData(Encoding.UTF8.GetBytes(option.url));
            return Path.Combine(cacheFolder, Convert.ToHexString(hash).ToLowerInvariant());
        }

        public static FileInfo RetrieveCache(WwwOption option)
        {
            var file = new FileInfo(CachePath(option));
            return file.Exists ? file : null;
        }

        public static void DeleteCache(WwwOption option)
        {
            var path = CachePath(option);
            if (File.Exists(path)) File.Delete(path);
        }

        static WwwLoader Load(WwwOption option, Action<WwwLoader, byte[]> onDone)
        {
            var loader = new WwwLoader { url = option.url };
            loader.m_routine = Coroutiner.Start(loader.Run(option, onDone));
            return loader;
        }

        IEnumerator Run(WwwOption option, Action<WwwLoader, byte[]> onDone)
        {
            m_www = new WWW(option.url, option.form);
            yield return m_www;
            byte[] data = m_www.bytes;
            error = m_www.error;
            if (error == null && option.url.StartsWith("http")) File.WriteAllBytes(CachePath(option), data);
            m_done = true;
            onDone(this, data);
        }

        static string FileName(string url)
        {
            return Path.GetFileNameWithoutExtension(new Uri(new Uri("file:///"), url).AbsolutePath);
        }

        public static WwwLoader LoadBytes(WwwOption option, Action<WwwLoader, byte[]> callback)
        {
            return Load(option, callback);
        }

        public static WwwLoader LoadText(WwwOption option, Action<WwwLoader, string> callback)
        {
            return Load(option, (loader, data) => callback(loader, Encoding.UTF8.GetString(data)));
        }

        public static WwwLoader LoadImage(WwwOption option, Texture2D texture, Action<WwwLoader, Texture2D> callback)
        {
            return Load(option, (loader, data) =>
            {
                var tex = texture ?? new Texture2D(2, 2);
                if (loader.error == null && !tex.LoadImage(data)) loader.error = "Failed to decode image: " + option.url;
                tex.name = FileName(option.url);
                callback(loader, tex);
            });
        }

        public static WwwLoader LoadAudio(WwwOption option, Action<WwwLoader, AudioClip> callback)
        {
            return Load(option, (loader, data) =>
            {
                AudioClip clip = null;
                if (loader.error == null)
                {
                    try { clip = AudioClip.FromBytes(FileName(option.url), data); }
                    catch (Exception ex) { loader.error = "Failed to decode audio: " + ex.Message; }
                }
                callback(loader, clip);
            });
        }

        /// <summary>Stops the load; its callback never runs.</summary>
        public void Cancel()
        {
            if (m_routine != null) m_routine.Stop();
        }
    }

    /// <summary>Runs coroutines on a hidden object that survives scene loads.</summary>
    public class Coroutiner
    {
        class Runner : MonoBehaviour { }
        static Runner s_runner;
        Coroutine m_coroutine;

        public static Coroutiner Start(IEnumerator routine)
        {
            if (s_runner == null)
            {
                var go = new GameObject("Coroutiner");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<Runner>();
            }
            return new Coroutiner { m_coroutine = s_runner.StartCoroutine(routine) };
        }

        public void Stop() { s_runner.StopCoroutine(m_coroutine); }
    }
}
