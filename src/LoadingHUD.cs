/*
 * Formats a 0 to 1 progress value as percentage text and bar fill. Each setter returns the HUD so
 * calls can be chained.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingHUD : MonoBehaviour
{
    [SerializeField]
    private Text m_loadingprogress;
    [SerializeField]
    private Image m_loadingBar;

    public LoadingHUD SetLoadingProgress(float _progress)
    {
        // The cast truncates and "00" pads, so 0.456 shows "45%" and 0.05 shows "05%".
        string _text = ((int)(_progress * 100)).ToString("00") + "%";
        m_loadingprogress.text = _text;
        m_loadingBar.fillAmount = _progress;
        return this;
    }

    public LoadingHUD SetLoadingProgress(string _progress)
    {
        m_loadingprogress.text = _progress;
        return this;
    }
}
