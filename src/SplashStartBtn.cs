/*
 * Fills in a splash-screen start button and disables it when its content is neither downloaded nor
 * reachable over the network.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SplashStartBtn : MonoBehaviour
{
    #region Property
    CanvasGroup m_canvasGroup { get { return GetComponent<CanvasGroup>(); } }

    #endregion

    #region Field
    [SerializeField]
    Button m_btn;
    [SerializeField]
    Text m_btnName;
    [SerializeField]
    GameObject m_notyetDownloadObj;

    #endregion

    #region Method

    public void SetData(string _btnName, bool isDownloaded, bool isNetworkConnected, Action action)
    {
        this.m_btnName.text = _btnName;

        // AddListener does not clear earlier listeners, so each SetData call adds one more action
        // that every click runs.
        this.m_btn.onClick.AddListener(
            () => {
                action.Invoke();
            });
        this.m_notyetDownloadObj.SetActive(!isDownloaded);

        if (!isDownloaded && !isNetworkConnected)
        {
            SetBtnDisable();
        }
    }

    public void SetBtnDisable()
    {
        this.m_btn.interactable = false;
        // Needs a CanvasGroup on this GameObject, which is looked up on each access.
        this.m_canvasGroup.alpha = .65f;
    }

    #endregion
}
