using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using RSG;
using UnityEngine;
using UnityEngine.UI;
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
        ServerConnector.isEnabled = true;
        InstallDialogManager();
    }

    public CmsServer.CmsServer Server { get { return s_server; } }

    /// <summary>ServerConnector shows a system dialog on every HTTP error, so the scene needs a DialogManager with its prefab.</summary>
    static void InstallDialogManager()
    {
        var dialog = new GameObject("SystemMsgDialog");
        var ctrl = dialog.AddComponent<SystemMessageDialogController>();
        foreach (var name in new[] { "m_titleTxt", "m_contentTxt", "m_primaryBtnCaption", "m_secondaryBtnCaption" })
            SetField(ctrl, name, Child(dialog, name).AddComponent<Text>());
        SetField(ctrl, "m_primaryBtn", Child(dialog, "m_primaryBtn").AddComponent<Button>());
        SetField(ctrl, "m_secondaryBtn", Child(dialog, "m_secondaryBtn").AddComponent<Button>());
        Engine.Asset(dialog);

        var manager = new GameObject("DialogManager").AddComponent<DialogManager>();
        SetField(manager, "m_prefabSystemMsgDialog", dialog);
        SetField(manager, "m_prefabLoadingCanvas", Engine.Asset(new GameObject("LoadingCanvas")));
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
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
