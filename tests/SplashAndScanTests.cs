/*
 * End-to-end tests that drive the app through Player.Host text commands: "wait" seconds, "click" a
 * named button, "see", "lose" or "tap" a target, and "show" the current screen as text. Several
 * tests open the 动物 pack once, change the files it left on disk or the server settings through
 * CmsFixture.Settings, then start again with restart set and check what the app does with that
 * state. OpenPack holds the shared sequence of start, wait for the pack list, click the pack, and
 * wait for the scan scene.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Start-up on the Splash scene, pack download, and scanning pages in LocalAR.</summary>
[Collection("app")]
public class SplashAndScanTests
{
    /// <summary>
    /// Path of the config file unpacked from the animals pack, built from the bundle folder, the
    /// pack name and the config file suffix.
    /// </summary>
    static readonly string AnimalsConfig = AssetPath.File.BundlePath + "animals" + AssetPath.File.ConfigPath;

    /// <summary>
    /// Regex.Escape makes the search literal, so characters in the searched text are never read as
    /// pattern syntax.
    /// </summary>
    static int Count(string text, string part) { return Regex.Matches(text, Regex.Escape(part)).Count; }

    /// <summary>
    /// Waits 4 seconds for the splash to list the packs, clicks the named pack, then waits 3
    /// seconds for the download or load and the switch to the scan scene.
    /// </summary>
    static Player.Host OpenPack(string name, bool restart = false)
    {
        var app = CmsFixture.StartApp(restart);
        app.Run("wait 4");
        app.Run("click " + name);
        app.Run("wait 3");
        return app;
    }

    [Fact]
    public void StartUpShowsOneButtonPerPackAndSavesTheStartUpData()
    {
        var app = CmsFixture.StartApp();
        app.Run("wait 4");
        var screen = app.Run("show");

        Assert.StartsWith("== Splash ==", screen);
        Assert.Contains("Name: \"动物\"", screen);
        Assert.Contains("Name: \"世界\"", screen);
        // Each of the two packs shows the 未下载 label once while nothing is downloaded yet.
        Assert.Equal(2, Count(screen, "未下载"));
        // The start-up data is written to disk, which is what the offline test below reads back.
        Assert.Contains("\"animals\"", File.ReadAllText(AssetPath.File.InitializeDataPath));
    }

    [Fact]
    public void OfflineStartUsesTheSavedStartUpData()
    {
        CmsFixture.StartApp().Run("wait 4");
        // The first run saves the start-up data; the restarted offline run must list the packs
        // from that file alone.
        var app = CmsFixture.StartApp(restart: true, offline: true);
        app.Run("wait 1");
        var screen = app.Run("show");

        Assert.Contains("Name: \"动物\"", screen);
        // Offline, the pack buttons are listed but shown disabled.
        Assert.Contains("[button, disabled]", screen);
    }

    [Fact]
    public void OfflineFirstStartAsksForTheNetworkAndRetries()
    {
        var app = CmsFixture.StartApp(offline: true);
        app.Run("wait 1");
        var screen = app.Run("show");
        Assert.Contains("Title: \"网络错误\"", screen);
        Assert.Contains("Content: \"请连接网络\"", screen);

        // The network is turned back on before the error dialog is confirmed, so the retry that
        // follows can succeed.
        app.Run("network on");
        app.Run("click 确定");
        app.Run("wait 5");
        Assert.Contains("Name: \"世界\"", app.Run("show"));
    }

    [Fact]
    public void NewerAppVersionShowsOnlyTheUpdatePrompt()
    {
        // Build version 1.2.8 against server version 1.3.0 counts as an update in
        // checkVersionUpdate, so start-up stops at the prompt.
        using (CmsFixture.Settings(s => s.Replace("\"clientAppVersion\": \"1.2.8\"", "\"clientAppVersion\": \"1.3.0\"")))
        {
            var app = CmsFixture.StartApp();
            app.Run("wait 4");
            app.Run("click 确定");
            app.Run("wait 0.5");
            var screen = app.Run("show");

            Assert.Contains("Content: \"发现更新版本，请立即更新\"", screen);
            // No pack is listed while the update prompt is up.
            Assert.DoesNotContain("动物", screen);
        }
    }

    [Fact]
    public void PackDownloadUnzipsItsConfigAndOpensTheScan()
    {
        var app = OpenPack("动物");
        var screen = app.Run("show");

        Assert.StartsWith("== LocalAR ==", screen);
        Assert.Contains("(target animals_cat NO_POSE)", screen);
        Assert.Contains("\"version\"", File.ReadAllText(AnimalsConfig));
        Assert.True(File.Exists(AssetPath.File.BundlePath + "animals/cat.png"));
        // The downloaded archive leaves nothing behind in the loader's cache folder once unpacked.
        Assert.Empty(Directory.GetFiles(WanzyeeStudio.WwwLoader.cacheFolder));
    }

    [Fact]
    public void DownloadedPackOpensWithoutDownloadUntilTheServerHasANewerVersion()
    {
        OpenPack("动物");
        // The config's write time before the restart shows whether the next open downloaded and
        // unpacked again.
        var written = File.GetLastWriteTimeUtc(AnimalsConfig);

        var app = OpenPack("动物", restart: true);
        Assert.StartsWith("== LocalAR ==", app.Run("show"));
        // An unchanged write time means the restarted run reused the pack already on disk.
        Assert.Equal(written, File.GetLastWriteTimeUtc(AnimalsConfig));

        // The pack version appears twice in the settings with different indentation, so both forms
        // are replaced to raise it from 1.0.0 to 1.0.1 everywhere.
        using (CmsFixture.Settings(s => s.Replace("\"version\": \"1.0.0\",\n   \"multitarget\": false", "\"version\": \"1.0.1\",\n   \"multitarget\": false")
            .Replace("\"version\": \"1.0.0\",\n      \"multitarget\": false", "\"version\": \"1.0.1\",\n      \"multitarget\": false")))
        {
            OpenPack("动物", restart: true);
            // The newer server version makes the next open download again and overwrite the
            // config.
            Assert.Contains("\"1.0.1\"", File.ReadAllText(AnimalsConfig));
        }
    }

    [Fact]
    public void DownloadedPackStillOpensAfterTheServerDropsAnotherOpenedPack()
    {
        var app = OpenPack("动物");
        app.Run("click BackButton");
        app.Run("wait 5");
        app.Run("click 世界");
        app.Run("wait 3");
        // Removes the second entry of the server's packs array while both packs are already
        // downloaded.
        using (CmsFixture.Settings(s => { var o = JsonNode.Parse(s); o["packs"].AsArray().RemoveAt(1); return o.ToJsonString(); }))
        {
            app.Run("click BackButton");
            app.Run("wait 5");
            app.Run("click 动物");
            app.Run("wait 3");
            Assert.StartsWith("== LocalAR ==", app.Run("show"));
        }
    }

    [Fact]
    public void UnreadablePackConfigShowsTheZipFormatError()
    {
        // Opening once first puts a config on disk, which is then overwritten with text that is
        // not JSON.
        OpenPack("动物");
        File.WriteAllText(AnimalsConfig, "not json");

        var app = OpenPack("动物", restart: true);
        Assert.Contains("Content: \"壓縮檔格式錯誤\"", app.Run("show"));
    }

    [Fact]
    public void PictureThatFailsToPreloadShowsTheLoadErrorAndReturnsToTheSplash()
    {
        // The picture is deleted after a successful first open, so the restarted open fails while
        // preloading it.
        OpenPack("动物");
        File.Delete(AssetPath.File.BundlePath + "animals/dog.png");

        var app = OpenPack("动物", restart: true);
        Assert.Contains("Content: \"载入资源失败\"", app.Run("show"));
        app.Run("click 确定");
        // Confirming the load error leads back to the splash, where the pack list shows again
        // after the wait.
        app.Run("wait 4");
        Assert.Contains("Name: \"动物\"", app.Run("show"));
    }

    [Fact]
    public void PackWithoutPagesOpensTheScan()
    {
        OpenPack("动物");
        // The config is read and written back through LitJson, keeping its other fields while the
        // page list is emptied.
        var config = LitJson.JsonMapper.ToObject<BundleConfig>(File.ReadAllText(AnimalsConfig));
        config.metadatas.Clear();
        File.WriteAllText(AnimalsConfig, LitJson.JsonMapper.ToJson(config));

        Assert.StartsWith("== LocalAR ==", OpenPack("动物", restart: true).Run("show"));
    }

    [Fact]
    public void PageSeenAndLostBeforeAnUpdateIsPassedOver()
    {
        var app = OpenPack("动物");
        // Clearing the engine's exception list first means only exceptions from the seen-and-lost
        // sequence can fail the test.
        UnityEngine.Engine.exceptions.Clear();
        var camera = Vuforia.TrackerManager.Instance.GetStateManager();
        // The target is seen and lost again before any frame runs, so the scan gets a lost event
        // for a page it has not handled yet.
        camera.SetTargetSeen("animals_cat", true);
        camera.SetTargetSeen("animals_cat", false);
        app.Run("wait 0.5");
        Assert.Empty(UnityEngine.Engine.exceptions);
    }

    [Fact]
    public void SeenPageShowsItsNamesPlaysItsSoundThenWobblesTheStartButton()
    {
        var app = OpenPack("动物");
        app.Run("see animals_cat");
        app.Run("wait 0.5");
        var screen = app.Run("show");
        Assert.Contains("NameCn: \"猫\"", screen);
        Assert.Contains("NameEn: \"Cat\"", screen);
        Assert.Contains("(playing cat", screen);
        Assert.Contains("StartButton: [button]", screen);

        // A further 1.2 seconds, 1.7 in all after the page was seen, makes the start button show
        // as turned.
        app.Run("wait 1.2");
        Assert.Contains("StartButton: (turned", app.Run("show"));

        app.Run("lose animals_cat");
        screen = app.Run("show");
        // Losing the page removes both its names and the start button from the screen.
        Assert.DoesNotContain("NameCn", screen);
        Assert.DoesNotContain("StartButton", screen);
    }

    [Fact]
    public void MultiTargetPackWaitsForATapOnOneOfTheSeenPages()
    {
        var app = OpenPack("世界");
        app.Run("see world_china");
        app.Run("see world_australia");
        // In the multi-target pack, seeing two pages shows no page names until one is chosen.
        app.Run("wait 0.5");
        Assert.DoesNotContain("NameCn", app.Run("show"));

        app.Run("tap world_australia");
        app.Run("wait 0.2");
        var screen = app.Run("show");
        Assert.Contains("NameCn: \"澳大利亚\"", screen);
        Assert.Contains("StartButton: [button]", screen);
    }

    [Fact]
    public void PageWhoseSoundIsMissingShowsTheLoadError()
    {
        var app = OpenPack("动物");
        // The sound is deleted after the pack has opened, so the failure only shows once the dog
        // page is seen and its sound is loaded.
        File.Delete(AssetPath.File.BundlePath + "animals/dog.wav");
        app.Run("see animals_dog");
        app.Run("wait 0.5");
        Assert.Contains("Content: \"载入资源失败\"", app.Run("show"));
    }

    [Fact]
    public void BackButtonLeavesTheScanForTheSplash()
    {
        var app = OpenPack("动物");
        app.Run("click BackButton");
        app.Run("wait 1");
        Assert.StartsWith("== Splash ==", app.Run("show"));
    }
}
