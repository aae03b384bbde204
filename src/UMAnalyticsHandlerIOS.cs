using UnityEngine;

/// <summary>
/// Marked obsolete; only the start call does anything.
/// </summary>
[System.Obsolete]
public class UMAnalyticsHandlerIOS : Singleton<UMAnalyticsHandlerIOS>, BaseUMAnalyticsInterface
{
    public void StartUmengAnalytics()
    {
        Umeng.Analytics.StartWithAppKeyAndChannelId(BuildSettings.ANALYTIC_APP_KEY, "App Store");
    }

    public void onEvent(string eventName)
    {

    }

    /// <summary>
    /// This is unity UGUI listener handler
    /// </summary>
    public void onButton(string sceneName, string buttonName, string eventName)
    {

    }

    public void onScene(string sceneName)
    {

    }
}
