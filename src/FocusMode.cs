/*
 * Applies the serialized Vuforia focus mode when InitFocusMode is called and records the outcome
 * as text, falling back to normal focus when the mode is unsupported.
 */
using UnityEngine;
using Vuforia;

public class FocusMode : MonoBehaviour {

    [SerializeField]
    private CameraDevice.FocusMode m_focusMode = CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO;

    private bool mVuforiaStarted = false;
    private string m_currentFocusMode;
    private Vector2 cellSize;
    private float PosY;
    private float PosX = 10;

    public void InitFocusMode()
    {
        // Integer division: a 1080 by 1920 screen gives 540 by 192.
        cellSize = new Vector2(Screen.width / 2, Screen.height / 10);
        changeFocus(m_focusMode);
    }

    private void changeFocus(CameraDevice.FocusMode focusMode)
    {
        bool result = CameraDevice.Instance.SetFocusMode(focusMode);
        m_currentFocusMode = "current Focus Mode";
        if (!result)
        {
            Debug.Log("Failed to set focus mode (unsupported mode).");
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
            // A failure then reads like (unsupported mode) - FOCUS_MODE_CONTINUOUSAUTO.
            m_currentFocusMode = "(unsupported mode) - ";
        }

        m_currentFocusMode += focusMode.ToString();
    }
}
