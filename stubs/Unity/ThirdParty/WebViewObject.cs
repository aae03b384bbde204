// Stand-in for the native web view plugin: loads pages over HTTP (through http_proxy) and reports loaded or
// error through the callbacks given to Init, on a later frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    Action<string> m_onError, m_onLoaded;
    readonly List<string> m_history = new List<string>();
    int m_current = -1;

    public bool visibility { get; private set; }
    public string title { get; private set; }
    public string url { get { return m_current >= 0 ? m_history[m_current] : null; } }

    /// <summary>
    /// Only err and ld are kept. cb, transparent, ua and enableWKWebView are ignored, while the
    /// plugin uses cb for messages from page script and ua as the user agent.
    /// </summary>
    public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null,
        Action<string> ld = null, bool enableWKWebView = false)
    {
        m_onError = err;
        m_onLoaded = ld;
    }

    /// <summary>
    /// Empty, while the plugin places its native view by these margins.
    /// </summary>
    public void SetMargins(int left, int top, int right, int bottom) { }
    public void SetVisibility(bool v) { visibility = v; }

    public void LoadURL(string target)
    {
        m_history.RemoveRange(m_current + 1, m_history.Count - m_current - 1);
        m_history.Add(target);
        m_current = m_history.Count - 1;
        Fetch(target);
    }

    void Fetch(string target)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable && target.StartsWith("http"))
        {
            Engine.Post(() => Report(target, null, "net::ERR_INTERNET_DISCONNECTED"));
            return;
        }
        Task.Run(async () =>
        {
            try
            {
                string page = target.StartsWith("file://") ? System.IO.File.ReadAllText(new Uri(target).LocalPath)
                    : await s_client.GetStringAsync(target);
                Engine.Post(() => Report(target, page, null));
            }
            catch (Exception ex)
            {
                Engine.Post(() => Report(target, null, ex.Message));
            }
        }).Wait();
    }

    void Report(string target, string page, string error)
    {
        if (this == null || target != url) return;
        if (error != null)
        {
            title = null;
            if (m_onError != null) m_onError(error);
            return;
        }
        var m = Regex.Match(page, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        title = m.Success ? m.Groups[1].Value.Trim() : string.Empty;
        if (m_onLoaded != null) m_onLoaded(target);
    }

    public bool CanGoBack() { return m_current > 0; }
    public bool CanGoForward() { return m_current < m_history.Count - 1; }
    public void GoBack() { if (CanGoBack()) Fetch(m_history[--m_current]); }
    public void GoForward() { if (CanGoForward()) Fetch(m_history[++m_current]); }
    /// <summary>
    /// Empty, while the plugin clears the view's cookies.
    /// </summary>
    public void ClearCookies() { }
    public void ClearCustomHeader() { }
}
