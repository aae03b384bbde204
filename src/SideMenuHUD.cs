/*
 * Drives the side menu's account section and its navigation buttons. Start reports an analytics
 * scene named after the current scene. It then sets the name, avatar and which of the login and
 * logout buttons show from AccManager's login state. Each button that leaves the scene unregisters
 * OperationsHelper when an instance exists, cancels all LeanTween tweens, invokes m_OnClick and
 * loads the target scene asynchronously. The contact-us pair instead opens or closes a dialog and
 * pauses Vuforia while it is open.
 */
using UnityEngine;
using UnityEngine.UI;

using Vatio.UI;
using Vuforia;

public class SideMenuHUD : MonoBehaviour
{
    #region Property

    /// <summary>
    /// Looked up on every access, so a SideMenu component must sit on this same GameObject.
    /// </summary>
    private SideMenu m_sideMenu { get { return GetComponent<SideMenu>(); } }

    #endregion

    #region Field

    [Header("Account")]
    [SerializeField]
    Text m_userName;
    [SerializeField]
    Image m_userImage;
    [SerializeField]
    Sprite m_userDefaultIcon;

    [Header("Button")]
    [SerializeField]
    Button m_accLoginBtn;
    [SerializeField]
    Button m_accSettingBtn;
    [SerializeField]
    Button m_accLogoutBtn;

    [Header("ContactUs")]
    [SerializeField]
    GameObject m_contactUsDialog;

    [Header("Button Event")]
    [SerializeField]
    UnityEngine.Events.UnityEvent m_OnClick;

    #endregion

    //Analytics
    string analyticsSceneName = string.Empty;

    #region MonoBehaviour Method

    void Start()
    {
        //Analytics
        analyticsSceneName = string.Format("{0}_SideMenuHUD", Singleton<SceneHelper>.Instance.CurrentScene);
        Singleton<UMAnalyticsManager>.Instance.onScene(analyticsSceneName);

        if (Singleton<AccManager>.Instance.CheckLogined())
        {
            this.m_userName.text = Singleton<AccManager>.Instance.UserProfile.name;
			// The settings button stays visible in both states but only accepts taps while a user
			// is logged in.
			this.m_accSettingBtn.interactable = true;

			this.m_accLogoutBtn.gameObject.SetActive(true);
			this.m_accLoginBtn.gameObject.SetActive(false);

			SetUserIcon();
        }
        else
        {
            // Logged-out state shows a login prompt in the name label instead of a user name.
            this.m_userName.text = "点此请登录";
			this.m_accSettingBtn.interactable = false;

			this.m_accLoginBtn.gameObject.SetActive(true);
			this.m_accLogoutBtn.gameObject.SetActive(false);
        }
    } 

    #endregion

    /// <summary>
    /// Falls back to the inspector's default sprite when AccManager has no user icon.
    /// </summary>
    void SetUserIcon()
    {
        if (Singleton<AccManager>.Instance.UserIcon == null)
        {
            m_userImage.sprite = m_userDefaultIcon;
            return;
        }

        m_userImage.sprite = Singleton<AccManager>.Instance.UserIcon;
    }

    #region UI Button Method

    public void OnAccSettingBtnClicked()
    {
        Log("OnAccSettingBtnClicked");
        // Here the event fires before OperationsHelper is unregistered, while the other
        // scene-leaving buttons fire it after cancelling tweens.
        this.m_OnClick.Invoke();

        if (Singleton<OperationsHelper>.Instance)
        {
            Singleton<OperationsHelper>.Instance.UnRegisterHelper();
        }
        // Stops every LeanTween tween in the app, not only this menu's, before the scene changes.
        LeanTween.cancelAll();

        Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.EditProfile);
    }

    public void OnShopBtnClicked()
    {
        Log("OnShopBtnClicked");

        if (Singleton<OperationsHelper>.Instance)
        {
            Singleton<OperationsHelper>.Instance.UnRegisterHelper();
        }

        LeanTween.cancelAll();
        m_OnClick.Invoke();
        Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Webview);
    }

    public void OnContactUsBtnClicked()
    {
        Log("OnContactUsBtnClicked");

        // The menu slides out and the dialog opens while the current scene stays loaded.
        m_sideMenu.SlideOut(true);
        m_contactUsDialog.SetActive(true);

        if (VuforiaBehaviour.Instance)
        {
            // Vuforia stays disabled until OnContactUsCloseBtnClicked enables it again.
            VuforiaBehaviour.Instance.enabled = false;
        }
    }

    public void OnLogoutBtnClicked()
    {
        Log("OnLogoutBtnClicked");

        // UserHandler.logout only clears local state and completes synchronously, so the token is
        // already gone when the Login scene loads.
        UserHandler.logout();

        if (Singleton<OperationsHelper>.Instance)
        {
            Singleton<OperationsHelper>.Instance.UnRegisterHelper();
        }
        LeanTween.cancelAll();

        m_OnClick.Invoke();

        Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Login);
    }

    public void OnLoninBtnClicked()
    {
        Log("OnLoninBtnClicked");

		// Set only on this path; logout loads the same Login scene without setting it.
		Singleton<GeneralManager>.Instance.isLoginBtnClicked = true;

        if (Singleton<OperationsHelper>.Instance)
        {
            Singleton<OperationsHelper>.Instance.UnRegisterHelper();
        }

        LeanTween.cancelAll();
        m_OnClick.Invoke();
        Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Login);
    }

    public void OnContactUsCloseBtnClicked()
    {
        Log("OnContactUsCloseBtnClicked");

        if (VuforiaBehaviour.Instance)
        {
            VuforiaBehaviour.Instance.enabled = true;
        }

        m_contactUsDialog.SetActive(false);
    }

    #endregion

    #region Log Method

    void Log(string msg)
    {
        Debug.LogFormat("[SideMenuHUD] {0}", msg);
    }

    void LogWarning(string msg)
    {
        Debug.LogWarningFormat("[SideMenuHUD] {0}", msg);
    }

    void LogError(string msg)
    {
        Debug.LogErrorFormat("[SideMenuHUD] {0}", msg);
    }

    #endregion
}
