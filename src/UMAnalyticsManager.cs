/*
 * Sends Umeng analytics events: it starts the SDK, builds string dictionaries for generic,
 * target-recognition and button events tagged with scene or bundle ids, signs user profiles in and
 * out, and times scenes as pages.
 */
using System.Collections.Generic;
using UnityEngine;
using Umeng;

public class UMAnalyticsManager : Singleton<UMAnalyticsManager>
{
    // Use this for initialization
    void Start()
    {
        Analytics.StartWithAppKeyAndChannelId(BuildSettings.ANALYTIC_APP_KEY, "App Store");
    }

    #region UA EVENT

	public void onEvent(string eventId, string eventLabel)
	{
	    Dictionary<string, string> data = new Dictionary<string, string>();
	    // The label goes under eventAction, and the current scene is added to every event.
	    data["eventAction"] = eventLabel;
        string sceneName = Singleton<SceneHelper>.Instance.CurrentScene;
        data["sceneName"] = sceneName;
        Analytics.Event(eventId, data);
	}

    public void onTargetRegonition(string targetName)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["targetName"] = targetName;
        // Always recorded as a click, with bundle_type taken from the current bundle config id.
        data["buttonEvent"] = GAButtonEvent.Click.ToString();
        data["bundle_type"] = Singleton<GeneralManager>.Instance.currentBundleConfig.id;
        Analytics.Event("target_regonition", data);
    }

    /// <summary>
    /// Defaults the button event to Click; the overload below takes it explicitly.
    /// </summary>
    public void onButton(string sceneName, string buttonName)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["buttonName"] = buttonName;
        data["buttonEvent"] = GAButtonEvent.Click.ToString();
        data["sceneName"] = sceneName;
        Analytics.Event("button", data);
    }

	public void onButton(string sceneName, string buttonName,GAButtonEvent buttonEvent)
	{
	    Dictionary<string, string> data = new Dictionary<string, string>();
	    data["buttonName"] = buttonName;
	    data["buttonEvent"] = buttonEvent.ToString();
        data["sceneName"] = sceneName;
	    Analytics.Event("button", data);
	}

    #endregion
    #region USER PROP
    
    public void onLogIn()
    {
        GA.ProfileSignIn(Singleton<AccManager>.Instance.UserProfile._id);
    }

    public void onLogOut()
    {
        GA.ProfileSignOff();
    }

    #endregion
    #region Scene Duration
    public void onScene(string sceneName = "")
    {
        // The previous page is ended before the new one begins, except when the previous scene is
        // the loader scene; going from "Menu" to "AR" gives PageEnd("Menu") and PageBegin("AR").
        if(!Singleton<SceneHelper>.Instance.PreviousScene.Equals(Constraint.Scene.Loader))
        {
            Umeng.Analytics.PageEnd(Singleton<SceneHelper>.Instance.PreviousScene);
        }

        // An empty or omitted name falls back to the current scene.
        if(string.IsNullOrEmpty(sceneName))
            sceneName = Singleton<SceneHelper>.Instance.CurrentScene;

        Analytics.PageBegin(sceneName);
    }
    #endregion
}
