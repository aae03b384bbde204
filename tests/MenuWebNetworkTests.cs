/*
 * Checks the side menu, the shop web view, behaviour when the network drops or the server fails,
 * push registration and its no-disturb window, and analytics output. Each test drives a fresh app
 * with Player.Host commands. It reads either the screen dump or the text the commands return.
 * Reachability and Debug logging are process-wide, so the class implements IDisposable and xUnit
 * restores both after each test. Tests that look for log lines switch logging on themselves. Each
 * test signs in through CmsFixture.SignIn with its own phone number.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>Side menu, web-view shop, network failures, push registration, analytics.</summary>
[Collection("app")]
public class MenuWebNetworkTests : IDisposable
{
    /// <summary>
    /// Read when xUnit constructs the instance, before the test runs, so Dispose puts back the
    /// value found at the start.
    /// </summary>
    readonly bool m_logEnabled = Debug.logger.logEnabled;

    /// <summary>Puts back what a test changes globally: the network and the app's own switch-off of Debug.Log.</summary>
    public void Dispose()
    {
        // Set back to reachable so a test that went offline does not leave the next one offline.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Debug.logger.logEnabled = m_logEnabled;
    }

    /// <summary>
    /// Joins what every command returns, so a test can search log lines printed across several
    /// commands.
    /// </summary>
    static string Play(Player.Host app, params string[] commands)
    {
        string output = string.Empty;
        foreach (var command in commands) output += app.Run(command);
        return output;
    }

    /// <summary>The screen after the commands.</summary>
    static string Screen(Player.Host app, params string[] commands)
    {
        Play(app, commands);
        return app.Run("show");
    }

    /// <summary>
    /// A fresh app, signed out, that waits 4 s on the splash, clicks the 动物 pack button and waits
    /// for the LocalAR scan to load.
    /// </summary>
    static Player.Host OpenPack()
    {
        var app = CmsFixture.StartApp();
        Play(app, "wait 4", "click 动物", "wait 3");
        return app;
    }

    [Fact]
    public void SideMenuShowsTheSignInPromptThenTheProfileAndItsEntriesLeadOn()
    {
        var app = OpenPack();
        // Signed out, the menu shows the sign-in prompt and a disabled settings button; a second
        // MenuButton click closes it.
        var menu = Screen(app, "click MenuButton");
        Assert.Contains("UserName: \"点此请登录\"", menu);
        Assert.Contains("SettingButton: [button, disabled]", menu);
        Assert.DoesNotContain("UserName", Screen(app, "click MenuButton"));

        var contact = Screen(app, "click MenuButton", "click ContactUsButton");
        Assert.Contains("\"联系我们\"", contact);
        Assert.DoesNotContain("UserName", contact);
        Assert.DoesNotContain("联系我们", Screen(app, "click CloseButton"));

        // The login entry opens the Login scene; after signing in and going back, the menu shows
        // the account name and an image keyed by the user's id.
        Assert.StartsWith("== Login ==", Screen(app, "click MenuButton", "click LoginButton", "wait 2"));
        CmsFixture.SignIn("13600000011");
        Play(app, "click BackButton", "wait 3");
        menu = Screen(app, "click MenuButton");
        Assert.StartsWith("== LocalAR ==", menu);
        Assert.Contains("UserName: \"Alice\"", menu);
        Assert.Contains("UserImage: <image " + Singleton<AccManager>.Instance.UserProfile._id + ">", menu);

        Assert.Contains("Name: [input \"Alice\"]", Screen(app, "click SettingButton", "wait 2"));
        Play(app, "click BackButton", "wait 3");

        // Logout returns to Login and clears both the stored token and AccManager's flag.
        Assert.StartsWith("== Login ==", Screen(app, "click MenuButton", "click LogoutButton", "wait 2"));
        Assert.False(PlayerPrefs.HasKey(Constraint.PrefKey.Authorization_accessToken));
        Assert.False(Singleton<AccManager>.Instance.isLogin);
    }

    [Fact]
    public void ShopEntryLoadsTheStartUpLinkInTheWebViewAndBackReturnsToTheLesson()
    {
        var app = OpenPack();
        CmsFixture.SignIn("13600000012");
        // Opens the cat lesson first; the menu there carries ShopButton.
        Play(app, "see animals_cat", "wait 2.5", "click 开始", "wait 3");
        Assert.Contains("ShopButton", Screen(app, "click MenuButton"));

        // Logging is switched on so the web view's CallOnLoaded line, naming the shop link from
        // startUpData, shows up in the output.
        Debug.logger.logEnabled = true;
        var output = Play(app, "click ShopButton", "wait 1");
        var link = Singleton<GeneralManager>.Instance.startUpData.taoBaoLink;
        Assert.Contains("CallOnLoaded[" + link + "]", output);
        Assert.Contains("WebView: (web " + link + " \"Shop\")", app.Run("show"));

        Assert.StartsWith("== Main ==", Screen(app, "click BackButton", "wait 3"));
    }

    [Fact]
    public void RequestWithoutNetworkShowsTheConnectionDialogAndReloadsTheScene()
    {
        var app = OpenPack();
        // login: false only registers the account, so its credentials can be typed into the Login
        // scene.
        CmsFixture.SignIn("13600000013", login: false);
        // The network goes off after the Login scene has loaded, so the login request is what
        // fails.
        Play(app, "click MenuButton", "click LoginButton", "wait 2", "network off", "type Phone 13600000013", "type Password pw1234",
            "click LoginButton", "wait 2");
        var dialog = app.Run("show");
        Assert.Contains("Title: \"错误\"", dialog);
        Assert.Contains("Content: \"网络错误，请检查网络状态\"", dialog);

        // Confirming reloads Login with an empty phone field and no PrimaryButton; with the
        // network back, the same credentials reach LocalAR.
        var reloaded = Screen(app, "click 确定", "wait 2");
        Assert.StartsWith("== Login ==", reloaded);
        Assert.Contains("Phone: [input \"\"]", reloaded);
        Assert.DoesNotContain("PrimaryButton", reloaded);

        Assert.StartsWith("== LocalAR ==", Screen(app, "network on", "type Phone 13600000013", "type Password pw1234", "click LoginButton", "wait 3"));
        Assert.True(Singleton<AccManager>.Instance.isLogin);
    }

    [Fact]
    public void StartUpRegistersForPushAndStoresTheAnswer()
    {
        var app = CmsFixture.StartApp();
        app.Run("wait 1");
        // One second after start, the stored push data holds the service's answer, with errorCode
        // 0 and the app id from Constraint.Key.
        var stored = PlayerPrefs.GetString(Constraint.PrefKey.PushNotification_push_data);
        Assert.Contains("\"errorCode\":0", stored);
        Assert.Contains("\"appid\":\"" + Constraint.Key.BaiduPushNotificationAppId + "\"", stored);
    }

    [Fact]
    public void NoDisturbModeHandsItsWindowToThePushService()
    {
        CmsFixture.StartApp();
        var handler = (PushNotificationHandlerAOS)Singleton<PushNotificationManager>.Instance.notificationHandler;
        handler.setNoDisturbMode(22, 30, 7, 15);
        // The four values must reach AndroidJavaObject unchanged and in the same order.
        Assert.Equal(new[] { 22, 30, 7, 15 }, AndroidJavaObject.NoDisturbMode);
    }

    [Fact]
    public void AnalyticsPrintsScenesButtonsTargetsSignInAndSignOff()
    {
        var app = CmsFixture.StartApp();
        CmsFixture.SignIn("13600000014", login: false);
        // One pass through the splash, the pack, a target, lesson start, login and logout; the
        // output must carry an analytics line for each.
        var output = Play(app, "wait 4", "click 动物", "wait 3", "see animals_cat", "wait 2.5", "click 开始", "wait 2",
            "type Phone 13600000014", "type Password pw1234", "click LoginButton", "wait 3", "click MenuButton", "click LogoutButton", "wait 2");

        Assert.Contains("[Analytics] page begin Splash", output);
        Assert.Contains("[Analytics] event button {buttonName=动物, buttonEvent=Click, sceneName=Splash}", output);
        Assert.Contains("[Analytics] page begin LocalAR_SideMenuHUD", output);
        Assert.Contains("[Analytics] event target_regonition {targetName=animals_cat, buttonEvent=Click, bundle_type=animals}", output);
        Assert.Contains("[Analytics] page begin Login", output);
        // Sign in, followed by a hex id, must come before sign off; carriage returns are stripped
        // so the pattern holds with either line ending.
        Assert.Matches(@"\[Analytics\] profile sign in [0-9a-f]+\n(.|\n)*\[Analytics\] profile sign off", output.Replace("\r", ""));
    }

    [Fact]
    public void PackClickedAfterTheNetworkDropsShowsTheConnectionErrorAndIsDisabled()
    {
        var app = CmsFixture.StartApp();
        // The network goes off after the splash has loaded, so only the pack click fails: the
        // error stays on Splash, and once it is confirmed that pack's button is disabled.
        var screen = Screen(app, "wait 4", "network off", "click 动物", "wait 1");
        Assert.StartsWith("== Splash ==", screen);
        Assert.Contains("Content: \"网络错误，请检查网络状态\"", screen);

        screen = Screen(app, "click 确定");
        Assert.Contains("SplashStartBtn(Clone): [button, disabled]\n      Name: \"动物\"", screen.Replace("\r", ""));
    }

    [Fact]
    public void StartUpServerErrorShowsItsMessageAndRetries()
    {
        Player.Host app;
        // Replacing settings.json with an empty JSON array makes start-up show a server error; the
        // real settings are back before the dialog is confirmed, so the retry loads the packs.
        using (CmsFixture.Settings(s => "[]"))
        {
            app = CmsFixture.StartApp();
            app.Run("wait 2");
            var dialog = app.Run("show");
            Assert.Contains("Title: \"错误\"", dialog);
            Assert.Contains("Content: \"server error", dialog);
        }
        Assert.Contains("Name: \"世界\"", Screen(app, "click 确定", "wait 4"));
    }

    [Fact]
    public void WebViewWithoutNetworkReportsTheErrorAndBackStillReturns()
    {
        var app = OpenPack();
        Debug.logger.logEnabled = true;
        // With logging on, the web view's error callback shows in the output and the screen marks
        // the page as not loaded; Back still returns to the scan.
        var output = Play(app, "network off", "click MenuButton", "click ShopButton", "wait 1");
        Assert.Contains("CallOnError[net::ERR_INTERNET_DISCONNECTED]", output);
        Assert.Contains(" not loaded)", app.Run("show"));

        Assert.StartsWith("== LocalAR ==", Screen(app, "click BackButton", "wait 3"));
    }
}
