/*
 * Wraps the account endpoints of ServerConnector in RSG promises and keeps the access token in
 * PlayerPrefs. Login and profile update store the token the server returns. The calls that return
 * a profile push the parsed profile into AccManager and resolve only after its updateUserProfile
 * promise is done. Logout is local: it clears the stored token and profile and tells AccManager,
 * with no request. Most calls reject on an empty body or a server error, but checkLogined resolves
 * false in both cases.
 */
using System;
using LitJson;
using RSG;

public static class UserHandler
{
    public static DateTime LastLoginTime;

    /// <summary>
    /// Posts the model as a dictionary to auth. An empty body rejects with NetworkException, while
    /// the other calls here use NullReferenceException.
    /// </summary>
    public static Promise login(UserLoginRequestModel _model)
    {
        var promise = new Promise();

        ServerConnector.Post("auth", _model.AsDictionary(),
            (msg) =>
            {
                if (string.IsNullOrEmpty(msg))
                {
                    LogError("Empty response!");
                    promise.Reject(new NetworkException());
                    return;
                }

                Log("login msg = " + msg);

                var data = JsonMapper.ToObject<BaseUserData>(msg);

                // The promise resolves only once AccManager has taken the profile, so Done
                // handlers can read it from there.
                Singleton<AccManager>.Instance.updateUserProfile(data.data.profile).Done(() => {
                    promise.Resolve();
                });

                // The token is written in the same callback right after the profile update starts,
                // not after it completes.
                UnityEngine.PlayerPrefs.SetString(Constraint.PrefKey.Authorization_accessToken, data.data.accessToken);
            },
            (errorCode, errorMsg) =>
            {
                LogError("error[" + errorCode + "] : " + errorMsg);

                promise.Reject(new Exception(errorMsg));
            });

        return promise;
    }

    /// <summary>
    /// Resolves synchronously: true after clearing the token, the stored profile and AccManager's
    /// session, and false with nothing cleared when no token was stored.
    /// </summary>
    public static Promise<bool> logout()
    {
        var promise = new Promise<bool>();

        var accessToken = getGameAccessToken();
        if (!string.IsNullOrEmpty(accessToken))
        {
            UnityEngine.PlayerPrefs.DeleteKey(Constraint.PrefKey.Authorization_accessToken);
            UnityEngine.PlayerPrefs.DeleteKey(Constraint.PrefKey.UserProfileData);

            Singleton<AccManager>.Instance.Logout();

            promise.Resolve(true);
        }
        else
        {
            promise.Resolve(false);
        }

        return promise;
    }

    /// <summary>
    /// Resolves with AccManager's UserProfile after the update, not with the parsed response
    /// object.
    /// </summary>
    public static Promise<UserProfile> getUserProfile()
    {
        var promise = new Promise<UserProfile>();

        ServerConnector.Get("user",
            (msg) =>
            {
                if (string.IsNullOrEmpty(msg))
                {
                    LogError("Empty response!");
                    promise.Reject(new NullReferenceException());
                    return;
                }

                Log("user profile msg = " + msg);

                var data = JsonMapper.ToObject<BaseUserProfile>(msg);

                Singleton<AccManager>.Instance.updateUserProfile(data.data).Done(() => {
                    promise.Resolve(Singleton<AccManager>.Instance.UserProfile);
                });
            },
            (errorCode, errorMsg) =>
            {
                LogError("error[" + errorCode + "] : " + errorMsg);

                promise.Reject(new Exception(errorMsg));
            });

        return promise;
    }

    public static Promise<UserProfile> updateUserProfile (EditUserProfileRequestModel _model)
    {
        var promise = new Promise<UserProfile>();

        ServerConnector.Put("user", _model.AsDictionary(),
            (msg) =>
            {
                if (string.IsNullOrEmpty(msg))
                {
                    LogError("Empty response!");
                    promise.Reject(new NullReferenceException());
                    return;
                }

                Log("update user profile msg = " + msg);

                var data = JsonMapper.ToObject<BaseUserData>(msg);

                // The response carries a token along with the profile, and it replaces the stored
                // token before AccManager is updated.
                UnityEngine.PlayerPrefs.SetString(Constraint.PrefKey.Authorization_accessToken, data.data.accessToken);

                Singleton<AccManager>.Instance.updateUserProfile(data.data.profile).Done(()=> {
                    promise.Resolve(Singleton<AccManager>.Instance.UserProfile);
                });
            },
            (errorCode, errorMsg) =>
            {
                LogError("error[" + errorCode + "] : " + errorMsg);

                promise.Reject(new Exception(errorMsg));
            });

        return promise;
    }

    /// <summary>
    /// Success is any non-empty body; the response is not parsed.
    /// </summary>
    public static Promise userRegister(UserRegisterRequestModel _model)
    {
        var promise = new Promise();

        ServerConnector.Post("register", _model.AsDictionary(),
            (msg) =>
            {
                if (string.IsNullOrEmpty(msg))
                {
                    LogError("Empty response!");
                    promise.Reject(new NullReferenceException());
                    return;
                }

                promise.Resolve();

            },
            (errorCode, errorMsg) =>
            {
                LogError("error[" + errorCode + "] : " + errorMsg);

                promise.Reject(new Exception(errorMsg));
            });

        return promise;
    }

    /// <summary>
    /// Never rejects: an empty body and a server error both resolve false, so callers only branch
    /// on the bool.
    /// </summary>
    public static Promise<bool> checkLogined()
    {
        var promise = new Promise<bool>();

        ServerConnector.Get("checkAuth",
            (msg) =>
            {
                if (string.IsNullOrEmpty(msg))
                {
                    LogError("Empty response!");
					promise.Resolve(false);
                    return;
                }

                promise.Resolve(true);
            },
            (errorCode, errorMsg) =>
            {
                LogError("error[" + errorCode + "] : " + errorMsg);

                promise.Resolve(false);
            });

        return promise;
    }

    /// <summary>
    /// Follows the same pattern as userRegister: any non-empty body resolves and errors reject.
    /// </summary>
    public static Promise forgotPassword(UserForgotPasswordRequestModel _dataModel)
    {
        var promise = new Promise();

        ServerConnector.Post("forgotPassword", _dataModel.AsDictionary(),
            (msg) =>
            {
                if (string.IsNullOrEmpty(msg))
                {
                    LogError("Empty response!");
                    promise.Reject(new NullReferenceException());
                    return;
                }

                promise.Resolve();

            },
            (errorCode, errorMsg) =>
            {
                LogError("error[" + errorCode + "] : " + errorMsg);

                promise.Reject(new Exception(errorMsg));
            });

        return promise;
    }

    /// <summary>
    /// Writes the action field on the caller's model before posting, so the passed object is
    /// changed. An unsupported enum value rejects at once with ArgumentOutOfRangeException and
    /// sends nothing.
    /// </summary>
    public static Promise requestSMSVerify(SMSVerifyRequestModel _dataModel, SMSVerify _smsVerifyType)
    {
        var promise = new Promise();

        switch (_smsVerifyType)
        {
            case SMSVerify.FORGET_PW:
                _dataModel.action = "forgetpassword";
                break;

            case SMSVerify.REGISTER:
                _dataModel.action = "register";
                break;

            default:
                promise.Reject(new ArgumentOutOfRangeException());
                return promise;
        }

        ServerConnector.Post("requestVerify", _dataModel.AsDictionary(),
            (msg) =>
            {
                if (string.IsNullOrEmpty(msg))
                {
                    LogError("Empty response!");
                    promise.Reject(new NullReferenceException());
                    return;
                }

                promise.Resolve();

            },
            (errorCode, errorMsg) =>
            {
                LogError("error[" + errorCode + "] : " + errorMsg);

                promise.Reject(new Exception(errorMsg));
            });

        return promise;
    }

    /// <summary>
    /// Turns the empty-string default into null, so callers can test for a missing token with a
    /// null check.
    /// </summary>
    public static string getAccessToken()
    {
        if (getGameAccessToken().Length > 0)
        {
            return getGameAccessToken();
        }

        return null;
    }

    public static string getGameAccessToken()
    {
        // Reads the stored token and gives an empty string when none has been saved.
        return UnityEngine.PlayerPrefs.GetString(Constraint.PrefKey.Authorization_accessToken, string.Empty);
    }

    public static string GetDeivceID()
    {
        // Returns Unity's per-device identifier unchanged.
        return UnityEngine.SystemInfo.deviceUniqueIdentifier;
    }

    #region Log Method

    static void Log(string msg)
    {
        UnityEngine.Debug.Log("[UserHandler] " + msg);
    }

    static void LogWarning(string msg)
    {
        UnityEngine.Debug.LogWarning("[UserHandler] " + msg);
    }

    static void LogError(string msg)
    {
        UnityEngine.Debug.LogError("[UserHandler] " + msg);
    }

    #endregion
}
