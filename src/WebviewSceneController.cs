/*
 * Hosts a web view page. The back button quits the view and, only after that finishes, returns to
 * the previous scene.
 */
using UnityEngine;

/// <summary>
/// webview：網頁
/// Version: v1.1
/// </summary>
public class WebviewSceneController : Singleton<WebviewSceneController>
{
    [SerializeField]
    private SimpleWebView m_simpleWebView;

    public void OnBackBtnClicked()
    {
        m_simpleWebView.Quit(() => { SceneHelper.Instance.LoadSceneAsync(SceneHelper.Instance.PreviousScene, true, true); });
    }

    void Start()
    {
        UMAnalyticsManager.Instance.onScene();
    }
}
