// Stand-in for the Unity engine: WWW and WWWForm over HttpClient (which honours http_proxy) and local files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static readonly List<Task> s_pending = new List<Task>();

        readonly Task m_task;
        readonly int m_frame;
        byte[] m_bytes = new byte[0];
        string m_error;
        Dictionary<string, string> m_headers = new Dictionary<string, string>();

        public string url { get; private set; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            m_frame = Engine.frameCount;
            m_task = Fetch(postData, headers ?? new Dictionary<string, string>());
            lock (s_pending) s_pending.Add(m_task);
        }

        async Task Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                {
                    var path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
                    m_bytes = await File.ReadAllBytesAsync(Uri.UnescapeDataString(path));
                    return;
                }
                // Unity never blocks requests by internetReachability; this stub fails every http
                // or https request while it is NotReachable.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    m_error = "Cannot resolve destination host";
                    return;
                }
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type",
                        headers.TryGetValue("Content-Type", out var type) ? type : "application/x-www-form-urlencoded");
                }
                foreach (var h in headers.Where(h => h.Key != "Content-Type" && h.Key != "Content-Length"))
                    request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var response = await s_client.SendAsync(request))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync();
                    m_headers["STATUS"] = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                        m_headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                m_error = ex is TaskCanceledException ? "Request timeout" : ex.Message;
                m_bytes = new byte[0];
            }
        }

        /// <summary>Network answers arrive between frames; the host waits for them before each frame.</summary>
        internal static void AwaitPending()
        {
            Task[] tasks;
            lock (s_pending) { tasks = s_pending.ToArray(); s_pending.Clear(); }
            Task.WaitAll(tasks, TimeSpan.FromSeconds(35));
        }

        public bool isDone { get { return m_task.IsCompleted && Engine.frameCount > m_frame; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public int bytesDownloaded { get { return isDone ? m_bytes.Length : 0; } }
        public string error { get { return isDone ? m_error : null; } }
        public byte[] bytes { get { return isDone ? m_bytes : new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(m_bytes) : string.Empty; } }
        public Dictionary<string, string> responseHeaders { get { return isDone ? m_headers : new Dictionary<string, string>(); } }

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(new Uri(new Uri("file:///"), url).AbsolutePath) };
                tex.LoadImage(bytes);
                return tex;
            }
        }

        public AudioClip GetAudioClip()
        {
            return AudioClip.FromBytes(Path.GetFileNameWithoutExtension(new Uri(new Uri("file:///"), url).AbsolutePath), bytes);
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose aborts a running request.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }

    public class WWWForm
    {
        readonly List<string> m_fields = new List<string>();

        public void AddField(string fieldName, string value)
        {
            m_fields.Add(WWW.EscapeURL(fieldName) + "=" + WWW.EscapeURL(value ?? string.Empty));
        }

        public byte[] data { get { return Encoding.ASCII.GetBytes(string.Join("&", m_fields)); } }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }
}
