using System;
using System.IO;
using System.Net;
using System.Net.Http;
using RSG;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One in-process CmsServer for the whole run, reached by the app's WWW through the proxy.</summary>
public sealed class CmsFixture
{
    static readonly CmsServer.CmsServer s_server;

    static CmsFixture()
    {
        string stateDir = Path.Combine(Path.GetTempPath(), "cms-tests-" + Guid.NewGuid().ToString("N"));
        DataDir = Path.Combine(stateDir, "data");
        CopyFolder(CmsServer.CmsServer.DefaultDataDir, DataDir);
        s_server = new CmsServer.CmsServer(0, DataDir, stateDir);
        s_server.Start();
        HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{s_server.Port}");
        AppDomain.CurrentDomain.ProcessExit += (s, e) => s_server.Dispose();
    }

    public CmsServer.CmsServer Server { get { return s_server; } }

    /// <summary>The server's own copy of its data folder, which a test may change (settings, packs).</summary>
    public static readonly string DataDir;

    /// <summary>The app's data folder: one per run, as the app reads it once (AssetPath).</summary>
    public static readonly string AppDataDir = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>Starts the app from its Loader scene, as the Player does: on a cleared data folder unless it is a restart.</summary>
    public static Player.Host StartApp(bool restart = false, bool offline = false)
    {
        if (!restart && Directory.Exists(AppDataDir)) Directory.Delete(AppDataDir, true);
        var host = new Player.Host(AppDataDir);
        if (offline) Application.internetReachability = NetworkReachability.NotReachable;
        Engine.Run(0.1f);
        return host;
    }

    /// <summary>An account made and signed in through the app's handlers.</summary>
    public static void SignIn(string phone, bool login = true)
    {
        Pump.Ok(UserHandler.requestSMSVerify(new SMSVerifyRequestModel { phone = phone, deviceId = "test-device" }, SMSVerify.REGISTER));
        Pump.Ok(UserHandler.userRegister(new UserRegisterRequestModel
        {
            phone = phone, name = "Alice", password = "pw1234", passwordConfirm = "pw1234", dob = "2010-01-02", gender = "male",
            verifyCode = s_server.LastCode(phone, "register"), region = "cn",
        }));
        if (login) Pump.Ok(UserHandler.login(new UserLoginRequestModel { phone = phone, password = "pw1234" }));
    }

    /// <summary>Changes the server's settings (or another file of its data, such as a pack's config) for one test: the change is undone on Dispose.</summary>
    public static IDisposable Settings(Func<string, string> change, string file = "settings.json")
    {
        var path = Path.Combine(DataDir, file);
        var original = File.ReadAllText(path);
        File.WriteAllText(path, change(original));
        return new Restore(() => File.WriteAllText(path, original));
    }

    sealed class Restore : IDisposable
    {
        readonly Action m_undo;
        public Restore(Action undo) { m_undo = undo; }
        public void Dispose() { m_undo(); }
    }

    static void CopyFolder(string from, string to)
    {
        foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(from, to));
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(from, to));
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<CmsFixture> { }

/// <summary>Runs engine frames until a promise settles.</summary>
public static class Pump
{
    public const int MaxFrames = 300;

    public static void Until(Func<bool> done, int maxFrames = MaxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++) Engine.Frame();
    }

    public static T Value<T>(Promise<T> promise)
    {
        T value = default(T);
        Exception error = null;
        promise.Done(v => value = v, e => error = e);
        Until(() => promise.CurState != PromiseState.Pending);
        Assert.True(promise.CurState == PromiseState.Resolved, "promise " + promise.CurState + ": " + error?.Message);
        return value;
    }

    public static void Ok(Promise promise)
    {
        Exception error = null;
        promise.Done(() => { }, e => error = e);
        Until(() => promise.CurState != PromiseState.Pending);
        Assert.True(promise.CurState == PromiseState.Resolved, "promise " + promise.CurState + ": " + error?.Message);
    }

    public static Exception Error(Promise promise)
    {
        Exception error = null;
        promise.Done(() => { }, e => error = e);
        Until(() => promise.CurState != PromiseState.Pending);
        Assert.Equal(PromiseState.Rejected, promise.CurState);
        return error;
    }
}
