/*
 * Instantiates a loading overlay and a system message dialog from prefabs on first use and reuses
 * them afterwards. The loading overlay is reference-counted. Each ShowLoadingCanvas adds one, and
 * the overlay hides only when CloseLoadingCanvas brings the count to zero or below. Surplus closes
 * are clamped back to zero.
 */
using System;
using UnityEngine;

public class DialogManager : Singleton<DialogManager>
{
    [SerializeField]
    GameObject m_prefabLoadingCanvas;
    [SerializeField]
    GameObject m_prefabSystemMsgDialog;

    GameObject m_LoadingCanvas;
    GameObject m_SystemMsgDialog;

    /// <summary>
    /// Number of outstanding ShowLoadingCanvas calls not yet matched by CloseLoadingCanvas.
    /// </summary>
    int m_loadingCount;
    // Use this for initialization
    void Start()
    {
        m_loadingCount = 0;
    }

    public void ShowLoadingCanvas()
    {
        if (m_LoadingCanvas == null)
        {
            // Created once, then reactivated on every later show.
            m_LoadingCanvas = Instantiate(m_prefabLoadingCanvas);
        }
        m_LoadingCanvas.SetActive(true);
        m_loadingCount++;
    }

    public void SetLoadingProgress(string progress)
    {
        if (m_LoadingCanvas == null)
        {
            // Progress sent before any overlay exists is ignored.
            return;
        }
        LoadingHUD lh = m_LoadingCanvas.GetComponent<LoadingHUD>();
        lh.SetLoadingProgress(progress);
    }

    public void CloseLoadingCanvas()
    {
        // For example, two shows and one close leave the count at 1 and the overlay visible. The
        // second close reaches 0 and hides it.
        m_loadingCount--;
        if (m_loadingCount > 0)
        {
            return;
        }
        if (m_LoadingCanvas)
        {
            m_LoadingCanvas.SetActive(false);
        }
        // 过多调用
        if (m_loadingCount < 0)
        {
            m_loadingCount = 0;
        }
    }

    public void ShowSystemDialog(string _title, string msg, Action<CustomDialogAction> onAction = null)
    {
        if (m_SystemMsgDialog == null)
        {
            m_SystemMsgDialog = Instantiate(m_prefabSystemMsgDialog);
        }
        SystemMessageDialogController dialogMsg = m_SystemMsgDialog.GetComponent<SystemMessageDialogController>();
        // The single dialog instance is set up again on each call, so a second call replaces the
        // message currently shown.
        dialogMsg.Init().Setup(_title, msg, DialogMessageType.GENERAL, onAction);
        m_SystemMsgDialog.SetActive(true);
    }

    public void CloseSystemDialog()
    {

    }
}
