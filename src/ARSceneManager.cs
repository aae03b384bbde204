/*
 * Runs the cloud-recognition AR scene. LoadSceneFinish wires tracker callbacks from
 * SimpleCloudService and media-finished callbacks from the UI controller, then registers the image
 * target, then initialises the UI. A detection flagged as a new target does several things in
 * turn: it resets the UI, stores the target's metadata in GeneralManager, and registers this
 * manager with OperationsHelper, which then calls SetSprite, SetText, SetAudio or SetVideo. It
 * then shows the loading canvas while assets preload and loads the first item of the metadata
 * sequence. Any other detection resumes the UI, and losing the tracker pauses it. Before another
 * scene loads, the registrations are removed.
 */
using RSG;
using System;
using UnityEngine;
using Vatio.UI;
using Vuforia;
using WanzyeeStudio;

[Obsolete]
public class ARSceneManager : Singleton<ARSceneManager>, IOperationsHelper
{
    /// <summary>
    /// Assigned from the ARSceneController singleton in LoadSceneFinish. Nearly every other method
    /// dereferences it, so LoadSceneFinish must run before tracker events arrive.
    /// </summary>
    private ARSceneController m_uiController;
    [SerializeField]
    private GameObject m_imageTargetObj;
    [SerializeField]
    private SideMenu m_sideMenu;
    /// <summary>
    /// Read by DownloadFinished to decide which media to show. DownloadFinished resets all six of
    /// them to false.
    /// </summary>
    private bool haveSprite, haveAudio, haveVideo, haveMCText, haveMCSprite, haveText;
    private ARMetedataModel m_currentData;
    private bool isAudioPlaying;
    private bool isVideoPlaying;

    private bool m_isNewTarget;

    /// <summary>
    /// Calls GetComponent on every access rather than caching the component.
    /// </summary>
    private ImageTarget m_imageTarget
    {
        get
        {
            return m_imageTargetObj.GetComponent<ImageTarget>();
        }
    }

    public void LoadSceneFinish()
    {
        m_uiController = Singleton<ARSceneController>.Instance;
        m_isNewTarget = false;
        // Init resolves its promise before returning, so the chained steps run in order. Callbacks
        // are wired first, then the trackable handler is registered, then the UI is initialised.
        Init()
            .Then(() =>
            {
                RegisterTrackableEventHandler();
            })
            .Done(() =>
            {
                m_uiController.Init();
            });
    }

    RSG.Promise Init()
    {
        Log("Init");
        RSG.Promise promise = new RSG.Promise ();

        isAudioPlaying = false;
        isVideoPlaying = false;

        // OnTrackerDetect receives a flag saying whether the detected target is new. OnTrackerLost
        // takes no arguments.
        Singleton<SimpleCloudService>.Instance.AddTrackerDetectedCallback(OnTrackerDetect);
        Singleton<SimpleCloudService>.Instance.AddTrackerLostCallback(OnTrackerLost);

        m_uiController.SetAudioFinishedCallback(AudioFinished);
        m_uiController.SetVideoFinishedCallback(VideoFinished);
        m_sideMenu.enabled = true;

        Singleton<UMAnalyticsManager>.Instance.onScene();
        // Resolved at once. The promise only serves to sequence the steps in LoadSceneFinish.
        promise.Resolve ();

        return promise;
    }

    void RegisterTrackableEventHandler()
    {
        Log("RegisterTrackableEventHandler");
        Singleton<SimpleCloudService>.Instance.RegisterTrackableEventHandler(m_imageTargetObj);
    }

    void VideoFinished()
    {
        Log("VideoFinished");
        isVideoPlaying = false;
        if (isAudioPlaying)
        {
            
        }
    }

    void AudioFinished()
    {
        Log("AudioFinished");
        isAudioPlaying = false;
        if (isVideoPlaying)
        {

        }
    }

    void ReloadScene()
    {
        // isGoBack is false only when the previous scene was Main. For example, coming from Login
        // the current scene reloads with isGoBack true.
        bool isGoBack = Singleton<SceneHelper>.Instance.PreviousScene.Equals(Constraint.Scene.Main) ? false : true;
        Singleton<SceneHelper>.Instance.LoadSceneAsync(Singleton<SceneHelper>.Instance.CurrentScene, true, isGoBack);
    }

    void OnTrackerDetect(bool _isNewTarget)
    {
        Log("OnTrackerDetect");
        // A new target replaces all per-target state. Any other detection only resumes what was
        // paused in OnTrackerLost.
        if (_isNewTarget)
        {            
            m_uiController.Reset();
            m_currentData = Singleton<SimpleCloudService>.Instance.currentTargetData;
            Singleton<GeneralManager>.Instance.currentMetedata = m_currentData;
            // The previous registration is dropped before this manager registers again with the
            // new target's metadata.
            Singleton<OperationsHelper>.Instance.UnRegisterHelper();
            Singleton<OperationsHelper>.Instance.RegistrationHelper
            (
                this,
                m_currentData
            );


            m_uiController.SetTargetName(
                    m_currentData.name_cn,
                    m_currentData.name_en
                );

            // The side menu is disabled while the loading canvas is up, and the preload callback
            // enables it again. DialogManager counts shows and closes, so the close in the
            // callback pairs with this show.
            Singleton<DialogManager>.Instance.ShowLoadingCanvas();
            m_sideMenu.enabled = false;
            Singleton<OperationsHelper>.Instance.PreloadAllAssets(m_currentData, () =>
            {
                Log("Load Finish");
                Singleton<DialogManager>.Instance.CloseLoadingCanvas();
                m_sideMenu.enabled = true;

                m_uiController.SetStartBtnActive(true);
                m_uiController.SetNameActive(true);

                // Rewinds the sequence so Load receives its first item, whatever index an earlier
                // run left behind.
                m_currentData.sequence.CurrentIndex = 0;


                Singleton<OperationsHelper>.Instance.Load(m_currentData.sequence.Current);
                

            });
            
        }
        else
        {
            m_uiController.Resume();
        }
        // Runs for both new and resumed targets.
        m_uiController.SetDetectedObjActive(true);
    }

    public void SetSprite(Sprite spr)
    {
        m_uiController.SetSprite(spr);
        m_uiController.ShowSprite();
    }

    public void SetText(string text)
    {
        m_uiController.SetText(text);
        m_uiController.ShowText();
    }

    public void SetAudio(AudioClip audioClip)
    {
        m_uiController.SetAudio(audioClip);
        m_uiController.ShowAudio();
    }

    public void SetVideo(string url)
    {
        // Unlike the other setters, ShowVideo waits for the promise returned by SetVideo.
        m_uiController.SetVideo(url)
            .Done(() => m_uiController.ShowVideo());
    }

    public void SetMCSprite(string question, uList<Choices> sprs, uList<int> correctIdx)
    {
    }

    public void SetMCText(string question, uList<Choices> answers, uList<int> correctIdx)
    {
    }

    public void GetOperationsError()
    {
        // Any operations error reloads the current scene through ReloadScene.
        ReloadScene();
    }

    public void DownloadFinished()
    {
        // Shows each media type whose flag is set, then clears every flag so the next download
        // starts from none.
        if (haveSprite)
        {
            m_uiController.ShowSprite();
        }
        if (haveAudio)
        {
            m_uiController.ShowAudio();
        }
        if(haveVideo)
        {
            m_uiController.ShowVideo();
        }

        haveSprite = false;
        haveAudio = false;
        haveVideo = false;
        haveText = false;
        haveMCText = false;
        haveMCSprite = false;        
    }

    public void OnLoadMainScene()
    {        
        // Removes the OperationsHelper registration and the trackable handler before the scene
        // changes. OnLoadSplashScene uses the same order.
        Singleton < OperationsHelper >.Instance.UnRegisterHelper();
        Singleton<SimpleCloudService>.Instance.UnregisterTrackableEventHandler(m_imageTargetObj);
        CloseSideMenu();

        bool isLogined = Singleton<AccManager>.Instance.CheckLogined();
        // With no stored profile the Login scene loads instead of Main.
        if (!isLogined)
        {
            Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Login, true, true);
            return;
        }
        Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Main, true, true);
    }

    public void OnLoadSplashScene()
    {
        Singleton<OperationsHelper>.Instance.UnRegisterHelper();
        Singleton<SimpleCloudService>.Instance.UnregisterTrackableEventHandler(m_imageTargetObj);
        CloseSideMenu();
        Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Splash, true, true);
    }

    void CloseSideMenu()
    {
        // Disables the menu first, and calls Toggle(true) only when the menu is not already
        // closed.
        m_sideMenu.enabled = false;
        if (m_sideMenu.CurrentMenuState != SideMenu.MenuState.Closed)
        {
            m_sideMenu.Toggle(true);
        }
    }

    void OnTrackerLost()
    {
        Log("OnTrackerLost");
        // Hides the detected-object UI and pauses playback. A later detection that is not a new
        // target calls Resume.
        m_uiController.SetDetectedObjActive(false);
        m_uiController.Pause();
    }

    void Log(string msg)
    {
        Debug.LogFormat("[ARSceneManager] {0}", msg);
    }

    void LogWarning(string msg)
    {
        Debug.LogWarningFormat("[ARSceneManager] {0}", msg);
    }

    void LogError(string msg)
    {
        Debug.LogErrorFormat("[ARSceneManager] {0}", msg);
    }
}
