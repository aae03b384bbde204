/*
 * Shows an embedded web view that fills the screen minus percentage margins, with two buttons
 * wired to its back and forward history. Start takes the link from GeneralManager's start-up data
 * and creates the WebViewObject. It then either loads an http address directly, or copies a local
 * page from streaming assets into persistent storage and opens the copy. LateUpdate keeps the
 * buttons' interactable state in line with the view's history. Quit clears cookies and custom
 * headers before calling back.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.UI;
using System;

/// <summary>
/// Each side is a percentage, 0 to 100, of the matching screen dimension, turned into pixels by
/// CalculateMarginsPercent.
/// </summary>
[Serializable]
public class WebViewMargins
{
    [Range(0f, 100f)]
    public float left;
    [Range(0f, 100f)]
    public float top;
    [Range(0f, 100f)]
    public float right;
    [Range(0f, 100f)]
    public float bottom;
}

public class SimpleWebView : MonoBehaviour {
    [SerializeField] string             m_url;
    public string URL
    {
        get { return m_url;     }
        set { m_url = value;    }
    }

	WebViewObject webViewObject;
    [Header("Button")]
    [SerializeField]    Button m_previousPageBtn;
    [SerializeField]    Button m_nextPageBtn;
    [SerializeField]    WebViewMargins m_webviewMargins;

    IEnumerator Start()
    {
        // Overwrites any URL set in the Inspector or through URL before Start.
        m_url = Singleton<GeneralManager>.Instance.startUpData.taoBaoLink;

        webViewObject = gameObject.AddComponent<WebViewObject>();
        // The JS-message, error and page-loaded handlers only log; the other arguments pass
        // straight to the plugin.
        webViewObject.Init(
            (msg) =>
            {
                Debug.Log(string.Format("CallFromJS[{0}]", msg));
            },
            false,
            string.Empty,
            (msg) =>
            {
                Debug.Log(string.Format("CallOnError[{0}]", msg));
            },
            (msg) =>
            {
                Debug.Log(string.Format("CallOnLoaded[{0}]", msg));
            },
            true);
        // Left and right scale with screen width, top and bottom with height; 10 percent on a
        // 1920-wide screen gives 192 pixels.
        webViewObject.SetMargins(
            CalculateMarginsPercent(Screen.width, m_webviewMargins.left), 
            CalculateMarginsPercent(Screen.height, m_webviewMargins.top), 
            CalculateMarginsPercent(Screen.width, m_webviewMargins.right),
            CalculateMarginsPercent(Screen.height, m_webviewMargins.bottom)
        );
        webViewObject.SetVisibility(true);

        // Any address starting with http, https included, loads directly once spaces become %20.
        if (m_url.StartsWith("http"))
        {
            webViewObject.LoadURL(m_url.Replace(" ", "%20"));
        }
        else
        {
            // For page.html, the first pass copies page.jpg and the second copies page.html, then
            // loads that copy.
            string[] exts = new string[]{ ".jpg", ".html" };
            foreach (var ext in exts)
            {
                var url = m_url.Replace(".html", ext);
                var src = System.IO.Path.Combine(Application.streamingAssetsPath, url);
                var dst = System.IO.Path.Combine(Application.persistentDataPath, url);
                byte[] result = null;
                // On Android the streaming assets path is a jar URL that File cannot read, so it
                // is fetched with WWW instead.
                if (src.Contains("://")) {  // for Android
                    var www = new WWW(src);
                    yield return www;
                    result = www.bytes;
                } else {
                    result = System.IO.File.ReadAllBytes(src);
                }
                System.IO.File.WriteAllBytes(dst, result);
                if (ext == ".html") {
                    // The view loads the copy in persistentDataPath rather than the streaming
                    // assets source.
                    webViewObject.LoadURL("file://" + dst.Replace(" ", "%20"));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Zero means no margin. Otherwise the value is a percentage of the screen size, so 1080 and 10
    /// give 108.
    /// </summary>
    private int CalculateMarginsPercent(int ScreenSize, float percent)
    {
        if (percent == 0)
            return 0;

        return Mathf.RoundToInt(ScreenSize * percent / 100);
    }

    /// <summary>
    /// Runs each frame after Update, so the buttons follow history changes made by the page itself.
    /// </summary>
    void LateUpdate()
    {
        m_previousPageBtn.interactable = webViewObject.CanGoBack();
        m_nextPageBtn.interactable = webViewObject.CanGoForward();
    }

    public void OnPreviousPageBtnClicked()
    {
        webViewObject.GoBack();
    }

    public void OnNextPageBtnClicked()
    {
        webViewObject.GoForward();
    }
    /// <summary>
    /// The callback runs right after both clears; the view is neither hidden nor destroyed here.
    /// </summary>
    public void Quit(System.Action callback)
    {
        webViewObject.ClearCookies();
        webViewObject.ClearCustomHeader();
        callback();
     }
}
