/*
 * Obsolete Android analytics handler that starts the Umeng SDK with the build's app key and a
 * fixed channel, and begins page tracking for scenes.
 */
using UnityEngine;

[System.Obsolete]
public class UMAnalyticsHandlerAOS : Singleton<UMAnalyticsHandlerAOS>, BaseUMAnalyticsInterface
{
    public void StartUmengAnalytics()
    {
        Umeng.Analytics.StartWithAppKeyAndChannelId(BuildSettings.ANALYTIC_APP_KEY, "App Store");
    }

    public void onEvent(string eventName)
    {
        Umeng.Analytics.PageBegin("your level ID");
    }

    /// <summary>
    /// This is unity UGUI listener handler
    /// </summary>
    public void onButton(string sceneName, string buttonName, string eventName)
    {
    }

    public void onScene(string sceneName)
    {
        // Only a page begin is recorded; nothing here ends it.
        Umeng.Analytics.PageBegin(sceneName);
    }
}
