/*
 * Loads scenes asynchronously through a singleton, optionally behind a loading canvas whose
 * LoadingHUD shows progress. LoadSceneAsync and ReloadScene spawn the canvas through
 * ShowLoadingSceneCanvas, whose promise is resolved before it returns, then start the Loading
 * coroutine. Loading polls the AsyncOperation and calls LoadFinish to notify the scene's manager.
 * It then closes the canvas if the auto-close flag set by the last request is on. The auto-close
 * flag and asyncOperation are shared fields, so a second load started before the first ends
 * overwrites them.
 */
using UnityEngine;
using RSG;

public class SceneHelper : Singleton<SceneHelper>
{
    /// <summary>
    /// Starts as the loader scene name, so the first LoadSceneAsync records the loader as
    /// PreviousScene.
    /// </summary>
    private string          m_currentScene = Constraint.Scene.Loader;
    public  string          CurrentScene { get { return m_currentScene; } }

    private string          m_previousScene;
    public  string          PreviousScene { get { return m_previousScene; } }

    private string          m_progress = string.Empty;

    [SerializeField] private GameObject m_prefabLoadingSceneCanvas = null;
    private GameObject                  m_LoadingSceneCanvas = null;
    private LoadingHUD                  m_loadingHUD;

    /// <summary>
    /// Set by each request and read only when Loading finishes, so the latest request decides
    /// whether the canvas closes.
    /// </summary>
    private bool                        m_isAutoCloseLoadingCanvas = false;

    #region Load Scene
    /// <summary>
    /// Rejects a null or empty name before touching any state; the current and previous names
    /// change only when the load actually starts.
    /// </summary>
    public void LoadSceneAsync(string _sceneName, bool _isLoadingCanvas = true, bool _isAutoCloseLoadingCanvs = true)
    {
        if (string.IsNullOrEmpty(_sceneName))
        {
            LogError("scene name cannot be null or empty");
            return;
        }

        // Deferred so the scene names switch together with the coroutine start, after the canvas
        // exists when one is asked for.
        System.Action loadingSceneOnAction = delegate 
        {
            m_previousScene = m_currentScene;
            m_currentScene = _sceneName;
			StartCoroutine(Loading(_sceneName));

        };

        m_isAutoCloseLoadingCanvas = _isAutoCloseLoadingCanvs;

        // ShowLoadingSceneCanvas returns an already resolved promise, so Done runs the action
        // right away.
        if (_isLoadingCanvas)
            ShowLoadingSceneCanvas().Done(loadingSceneOnAction);
        else
            loadingSceneOnAction();
    }

    /// <summary>
    /// Always shows the canvas and closes it afterwards; the current and previous scene names stay
    /// as they are.
    /// </summary>
    public void ReloadScene()
    {
        Log("Scene \"" + m_currentScene + "\" Reloading");

        System.Action reloadSceneAction = delegate
        {
            StartCoroutine(Loading(m_currentScene));
        };

        m_isAutoCloseLoadingCanvas = true;
        ShowLoadingSceneCanvas().Done(reloadSceneAction);
    }

    AsyncOperation asyncOperation;
    System.Collections.IEnumerator Loading(string _sceneName)
    {
		asyncOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_sceneName);
        while (!asyncOperation.isDone)
        {
            if (m_loadingHUD != null)
            {
                // Unity's load progress tops out at 0.9 before activation, so dividing by 0.9
                // makes that read as 1.0; for example, 0.45 becomes 0.5.
                m_loadingHUD.SetLoadingProgress(asyncOperation.progress / 0.9f);
            }
            yield return null;
        }
        // LoadFinish runs before the canvas closes, so the scene manager is told first.
        LoadFinish();

        if (m_isAutoCloseLoadingCanvas) {
            CloseLoadingSceneCanvas ();
		}
             
        m_progress = string.Empty;
    }

    /// <summary>
    /// Frees assets no longer referenced after the switch. Then it notifies LocalARSceneManager for
    /// either AR scene or MainSceneManager for the main scene; any other scene gets no call.
    /// </summary>
    void LoadFinish()
    {
        Log("LoadFinish");
        Resources.UnloadUnusedAssets();

        // if local ar
        if (m_currentScene.Equals(Constraint.Scene.LocalAR))
		{
            Singleton<LocalARSceneManager>.Instance.LoadSceneFinish();
        }
        else if(m_currentScene.Equals(Constraint.Scene.LocalARMax))
        {
            Singleton<LocalARSceneManager>.Instance.LoadSceneFinish();
        }
        else if (m_currentScene.Equals(Constraint.Scene.Main))
        {
            Singleton<MainSceneManager>.Instance.LoadSceneFinish();
        }
    }

    #endregion

    #region LoadingSceneCanvas
    /// <summary>
    /// Creates the canvas from the prefab, keeps it across the scene change with DontDestroyOnLoad,
    /// then resolves at once. The promise only orders the steps and waits for nothing.
    /// </summary>
    Promise ShowLoadingSceneCanvas()
    {
        Promise finish = new Promise ();

        Log("ShowLoadingSceneCanvas - m_prefabLoadingSceneCanvas = " + (m_prefabLoadingSceneCanvas == null));
        // A canvas still open from an earlier load is replaced, not left behind.
        if (m_LoadingSceneCanvas != null)
            Destroy(m_LoadingSceneCanvas);
        m_LoadingSceneCanvas = Instantiate(m_prefabLoadingSceneCanvas);
        DontDestroyOnLoad(m_LoadingSceneCanvas);
        m_loadingHUD = m_LoadingSceneCanvas.GetComponent <LoadingHUD>();

        finish.Resolve ();

        return finish;
    }

    /// <summary>
    /// Returns early when no canvas is open. It clears m_loadingHUD first, so a running Loading
    /// loop stops writing progress.
    /// </summary>
    public void CloseLoadingSceneCanvas()
    {
        if (m_LoadingSceneCanvas == null)
            return;

        m_loadingHUD = null;
        Destroy(m_LoadingSceneCanvas);

        Resources.UnloadUnusedAssets();
    } 
    #endregion

    #region Helper
    static void Log(string msg)
    {
        Debug.LogFormat("[SceneHelper] - {0}", msg);
    }
    static void LogWarning(string msg)
    {
        Debug.LogWarningFormat("[SceneHelper] - {0}", msg);
    }
    static void LogError(string msg)
    {
        Debug.LogErrorFormat("[SceneHelper] - {0}", msg);
    }
    #endregion
}
