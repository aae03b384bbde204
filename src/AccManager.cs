/*
 * Holds the logged-in user's profile and avatar sprite. Login chains the UserHandler login call
 * and the profile fetch into one promise. updateUserProfile stores a profile and downloads its
 * picture into UserIcon. A non-null profile is what isLogin and CheckLogined report, and Logout
 * clears it.
 */
using RSG;
using System;
using UnityEngine;
using WanzyeeStudio;

public class AccManager : Singleton<AccManager>
{
    /// <summary>
    /// Null means no user is logged in. Login and updateUserProfile set it, and Logout clears it.
    /// </summary>
    UserProfile m_userProfile;

    public UserProfile UserProfile
    {
        get
        {
            return m_userProfile;
        }
    }

    public bool isLogin
    {
        get
        {
            return m_userProfile != null ? true : false;
        }
    }

    public Sprite UserIcon { get; private set; }

    /// <summary>
    /// The returned promise resolves only after both the login call and the profile fetch finish. A
    /// login failure or a failure in the profile fetch rejects it.
    /// </summary>
    public RSG.Promise Login(UserLoginRequestModel _model)
    {
        RSG.Promise promise = new RSG.Promise();
        Log("Login");
        UserHandler.login(_model)
            .Catch((Exception ex) => {
                promise.Reject(ex);
            })
            .Done(() =>
            {
                UserHandler.getUserProfile().
                Done((UserProfile profiler) =>
                {
                    // Stores the profile directly. Unlike updateUserProfile, this path does not
                    // load UserIcon.
                    m_userProfile = profiler;
                    promise.Resolve();
                }, promise.Reject);
            });
        return promise;
    }

    /// <summary>
    /// Never rejects. A download error is logged and the promise resolves with null, so callers
    /// receive a null sprite rather than a failure.
    /// </summary>
    Promise<Sprite> getUserProfilePic(string url)
    {
        Log("start ----- getUserProfilePic");
        Promise<Sprite> promise = new Promise<Sprite>();
        // A 30-second timeout replaces the default request timeout.
        WwwOption option = GetWWWOption(url, null, 30f);
        WwwLoader.LoadImage(option, null,
            (WwwLoader loader, Texture2D texture) =>
            {
                if (loader.error != null)
                {
                    LogError(loader.url + ":[" + loader.error + "]");
                    promise.Resolve(null);
                    return;
                }
                Log("finish ----- getUserProfilePic");
                // The sprite covers the whole texture, with its pivot at the centre (0.5, 0.5).
                Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                promise.Resolve(spr);
            });
        return promise;
    }

    WwwOption GetWWWOption(string url, WWWForm wwwForm = null, float customTimeOut = -1.0f)
    {
        // A timeout of zero or less, including the -1 default, falls back to
        // BuildSettings.REQUEST_TIMEOUT. For example, 30 stays 30 and 0 becomes the build default.
        float timeOut = customTimeOut <= 0 ? BuildSettings.REQUEST_TIMEOUT : customTimeOut;
        if (string.IsNullOrEmpty(url))
        {
            this.LogError("url cannot be bull");
            // A null or empty url throws instead of producing an option.
            throw new NullReferenceException();
        }

        return new WwwOption(url, wwwForm, timeOut);
    }

    public void SetUserProfileFromPlayerPref()
    {
        // The result of getUserProfile is not used here; getUserProfile itself stores the profile
        // through updateUserProfile, which sets m_userProfile.
        UserHandler.getUserProfile();
    }

    public void Logout()
    {
        Log("Logout");
        // Cleared before the remote logout call, so CheckLogined reports false immediately.
        m_userProfile = null;
        UserHandler.logout();
        Singleton<UMAnalyticsManager>.Instance.onLogOut();
    }

    public RSG.Promise updateUserProfile(UserProfile userProfile)
    {
        Log("updateUserProfile");
        RSG.Promise promise = new Promise();
        // The profile is stored before the picture loads. The promise resolves only after UserIcon
        // is assigned, and UserIcon can be null if the download failed.
        m_userProfile = userProfile;

        getUserProfilePic(m_userProfile.profilePic)
            .Done((Sprite spr) =>
            {
                UserIcon = spr;
                promise.Resolve();
            });


        return promise;
    }

    /// <summary>
    /// 检查是否已经登陆 以是否有用户data判断
    /// </summary>
    /// <returns></returns>
    public bool CheckLogined()
    {
        Log("CheckLogined : " + (m_userProfile != null ? true : false));
        return m_userProfile != null ? true : false;
    }

    void Log(string msg)
    {
        Debug.LogFormat("[AccManager] - {0}", msg);
    }

    void LogWarning(string msg)
    {
        Debug.LogWarningFormat("[AccManager] - {0}", msg);
    }

    void LogError(string msg)
    {
        Debug.LogErrorFormat("[AccManager] - {0}", msg);
    }


}
