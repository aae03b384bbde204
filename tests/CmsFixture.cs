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
        s_server = new CmsServer.CmsServer(0, null, stateDir);
        s_server.Start();
        HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{s_server.Port}");
        AppDomain.CurrentDomain.ProcessExit += (s, e) => s_server.Dispose();
    }

    public CmsServer.CmsServer Server { get { return s_server; } }

    /// <summary>Starts the app from its Loader scene with a fresh data folder, as the Player does.</summary>
    public static Player.Host StartApp()
    {
        var host = new Player.Host(Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N")));
        Engine.Run(0.1f);
        return host;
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
