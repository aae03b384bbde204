/*
 * Runs the local AR scene through DynamicDataSetLoader. LoadSceneFinish registers this manager as
 * the loader's handler. The loader then calls LoadDataSetFinish to initialise the UI, or
 * LoadDataSetFail to show a dialog that leads to Splash. In a single data set a detection selects
 * its target at once; otherwise the user taps a target to select it. A selected target has its
 * name shown and its audio played. The audio comes from ARLibrary when the controller has none
 * cached. Leaving the scene waits for the loader to unregister.
 */
using RSG;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WanzyeeStudio;

public class LocalARSceneManager : Singleton<LocalARSceneManager>, IDataSetLoaderHandler
{
    LocalARSceneController m_uiController;
    /// <summary>
    /// The selected target. It is null until one is selected and is cleared again when its
    /// trackable is lost.
    /// </summary>
    AROperationController m_currentAR;

    bool haveSprite, haveAudio, haveVideo, haveMCText, haveMCSprite, haveText;
    ARMetedataModel m_currentData;
    SpriteRenderer m_operationImg;
    /// <summary>
    /// Set in multi-target mode when a target is detected and none is selected. A raycast hit
    /// clears it.
    /// </summary>
    bool isRaycasting;

    public void LoadSceneFinish()
    {
        Log("LoadSceneFinish");
        Singleton<DynamicDataSetLoader>.Instance.RegisterDynamicDataSetLoader(this);
    }

    public void LoadDataSetFinish()
    {
        this.Init();
    }

    public void LoadDataSetFail(Exception ex)
    {
        Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, ex.Message, (cma) =>
         {
             Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Splash, true, true);
         });
    }

    void Init()
    {
        m_uiController = Singleton<LocalARSceneController>.Instance;
        m_uiController.Init();
        m_uiController.SetAudioFinishedCallback(OnAudioPlayFinish);
        m_uiController.SetARCodeLink(Singleton<GeneralManager>.Instance.startUpData.arcodelink);

        Singleton<UMAnalyticsManager>.Instance.onScene();
        
    }

    void OnAudioPlayFinish()
    {
        m_uiController.StartBtnAnimation();
    }

    public void TrackerDetected(AROperationController _data)
    {
               
        // In a single data set, each detection immediately replaces the current target.
        if (Singleton<GeneralManager>.Instance.arDataSet.type.Equals(ARServiceDataSet.Type.single))
        {
            m_currentAR = _data;
            m_currentData = m_currentAR.m_data;
            StartFlowBySelectImg();
            return;
        }
        else
        {
            // In multi-target mode, detections are ignored while a target is selected. Otherwise
            // tap selection is enabled.
            if(m_currentAR != null)
            {
                return;
            }
        }

        isRaycasting = true;
    }

    public void LateUpdate()
    {
        if (isRaycasting && Input.GetMouseButtonDown(0))
        {
            // Casts from the main camera through the click or touch position, up to 100000 units.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            
            if (Physics.Raycast(ray, out hit, 100000f))
            {
                isRaycasting = false;
                // The AR controller is looked up on the hit collider or one of its parents.
                AROperationController tmpAr = hit.collider.transform.GetComponentInParent<AROperationController>();
                m_currentData = tmpAr.m_data;

                // The loader is told which target is active before the flow starts.
                Singleton<DynamicDataSetLoader>.Instance.SetActiveCode(tmpAr);
                m_currentAR = tmpAr;
                StartFlowBySelectImg();
            }
        }
    }

    void StartFlowBySelectImg()
    {
        m_uiController.ShowName(
                    m_currentData.name_cn,
                    m_currentData.name_en
                );

        m_uiController.SetStartBtnActive(true);

        // A cached clip is used directly. A freshly loaded clip is stored on the controller
        // through SetAudio, so later selections of this target skip the download.
        if(m_currentAR.audioClip != null)
        {
            SetAudio(m_currentAR.audioClip);
            DownloadFinished();
            return;
        }

        Singleton<ARLibrary>.Instance.LoadAudio(m_currentAR.m_data)
                            .Catch((Exception ex) =>
                            {
                                // On failure, DownloadFinished runs only after the dialog action.
                                // haveAudio is still false at that point, so no audio UI is shown.
                                Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.LoadResourcesFailure, cda =>
                                {
                                    DownloadFinished();
                                });
                            })
                            .Done((AudioClip audio) =>
                            {
                                m_currentAR.SetAudio(audio);
                                SetAudio(m_currentAR.audioClip);
                                DownloadFinished();
                            });
    }

    public void TrackerLost(IEnumerable<Vuforia.TrackableBehaviour> _activeTrakcer)
    {        
        if(m_currentAR == null)
        {
            return;
        }
        Log("TrackerLost");
        // The selection is dropped only if its trackable is missing from the active set. Other
        // targets being lost changes nothing.
        if (!_activeTrakcer.Contains(m_currentAR.trackableBehaviour))
        {
            m_uiController.Pause();
            m_currentAR = null;

            Singleton<DynamicDataSetLoader>.Instance.SetDeactiveCode();
        }
    }

    void SetAudio(AudioClip audioClip)
    {
        Log("SetAudio");
        // A null clip leaves haveAudio unchanged.
        if (audioClip == null)
        {
            return;
        }
        haveAudio = true;
        // Loads the clip's audio data before handing it to the UI.
        audioClip.LoadAudioData();
        m_uiController.SetAudio(audioClip);
    }    

    void DownloadFinished()
    {
        Log("DownloadFinished");
        if (haveAudio)
        {
            m_uiController.ShowAudio();
        }        

        // Reset so the next flow shows audio only if SetAudio succeeds again.
        haveAudio = false;        
    }

    public void OnLoadSplashScene()
    {
        Log("OnLoadSplashScene");
        // The scene change waits for the unregistration promise.
        Singleton<DynamicDataSetLoader>.Instance.UnregisterDynamicDataSetLoader()
            .Done(()=>
            {
                Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Splash, true, true);
            });
    }

    public void OnLoadMainScene()
    {
        Log("OnLoadMainScene");
        Singleton<DynamicDataSetLoader>.Instance.UnregisterDynamicDataSetLoader()
            .Done(()=>
            {
                // Passes the last selected target's metadata to GeneralManager before leaving.
                Singleton<GeneralManager>.Instance.currentMetedata = m_currentData;
                // Constraint.debug_login also counts as logged in. Main loads with isGoBack false,
                // and Login loads with true.
                bool isLogined = Singleton<AccManager>.Instance.CheckLogined() || Constraint.debug_login;


                if (isLogined)
                {
                    Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Main, true, false);
                }
                else
                {
                    Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Login, true, true);
                }
            });
        
    }

    public void UnregisterDataSet()
    {
        // Unlike the scene-change methods, this does not wait for the unregistration to finish.
        Singleton<DynamicDataSetLoader>.Instance.UnregisterDynamicDataSetLoader();
    }

    void Log(string msg)
    {
        Debug.LogFormat("[LocalARSceneManager] {0}", msg);
    }

    void LogWarning(string msg)
    {
        Debug.LogWarningFormat("[LocalARSceneManager] {0}", msg);
    }

    void LogError(string msg)
    {
        Debug.LogErrorFormat("[LocalARSceneManager] {0}", msg);
    }


}
