/*
 * Drives the startup screen. It loads startup data from the server or, when offline, from a cached
 * file, and builds one start button per bundle. A click checks, downloads, unzips and loads the
 * chosen bundle before switching to the AR scene. Downloads run one at a time from a queue keyed
 * by bundle category, gated by a request flag, and finished downloads move into a second
 * dictionary that feeds the unzip step. Progress and speed coroutines poll the current loader and
 * are kept in a list so they can be stopped together.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LitJson;
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WanzyeeStudio;

/// <summary>
/// Splash: 開始畫面
/// Version: v1.1
/// </summary>
public class SplashSceneController : Singleton<SplashSceneController>
{
    /// <summary>
    /// Loader of the download in flight. The progress and speed coroutines poll this field, so it
    /// must be set before they start.
    /// </summary>
    private WwwLoader m_wwwLoader;
    /// <summary>
    /// Every progress and speed coroutine started for downloads, kept so ClearCoroutiner can stop
    /// them all at once.
    /// </summary>
    private List<Coroutiner> m_wwwCoroutiners;

    [SerializeField]
    private GameObject m_stratBtn;

    [SerializeField]
    private GameObject m_prefStartBtn;

    [SerializeField]
    private GameObject m_blocker;

    /// <summary>
    /// Bundles waiting to download, keyed by category. Queuing a category that is already present
    /// throws, because Dictionary.Add rejects duplicate keys.
    /// </summary>
    [Header("Bundle")]
    private Dictionary<string, WwwOption> m_wwwOptionQueue;
    /// <summary>
    /// Downloaded bundles waiting to be unzipped, keyed by category, which also names their
    /// destination folder.
    /// </summary>
    private Dictionary<string, WwwOption> m_UnzipOptions;
    /// <summary>
    /// True while one download is running. notifyChanges returns early while it is set, so
    /// downloads never overlap.
    /// </summary>
    private bool inRequest;

    [Header("Progress Bar")]
    #region Progress Bar

    [SerializeField]
    private GameObject m_initializeProgress;
    [SerializeField]
    private Text m_initializeProgressText;

    [SerializeField]
    private GameObject m_progressBarContainer;
    [SerializeField]
    private Text m_loadingProgressText;
    [SerializeField]
    private Text m_filesNumberText;
    [SerializeField]
    private Text m_netspeedText;

    [SerializeField]
    private GameObject m_unzipProgressContainer;

    [SerializeField]
    private Image m_progressBar;

    /// <summary>
    /// Counts for the current phase. During download they are the queue size and the finished
    /// files; OnDownloadBundleFinished resets them for unzipping.
    /// </summary>
    private int m_totalFiles;
    private int m_currentFiles;

    #endregion

    /// <summary>
    /// Bundle of the last clicked button. The unzip and AR scene steps read its category and
    /// multitarget flag.
    /// </summary>
    private StartUpDataModel.Bundle m_selectedBundleData;

    /// <summary>
    /// Byte estimates (content length times progress) taken one second apart by DownloadSpeed.
    /// </summary>
    private float m_currentDownloaded = 0;
    private float m_lastDownloaded = 0;

    void Start()
    {
        UMAnalyticsManager.Instance.onScene();
        m_wwwOptionQueue = new Dictionary<string, WwwOption>();
        m_UnzipOptions = new Dictionary<string, WwwOption>();
        m_wwwCoroutiners = new List<Coroutiner>();

        inRequest = false;

        GetStartUpData();
    }

    private void GetStartUpData()
    {
        this.Log("GetStartUpData");
        m_initializeProgress.SetActive(true);
        m_initializeProgressText.text = Constraint.Msg.InternetConnecting;

        // Offline, the app can only start from startup data cached by an earlier online run.
        // Without that cache, closing the dialog reloads the current scene.
        if (!UtilTools.CheckNetworkConnection())
        {
            if (File.Exists(AssetPath.File.InitializeDataPath) == false)
            {
                DialogManager.Instance.ShowSystemDialog(
                                                        Constraint.ErrorMsg.Title.NetworkErrorTitle
                    , Constraint.ErrorMsg.InvalidInternet
                    , (cda) => {
                        bool back = SceneHelper.Instance.PreviousScene.Equals(Constraint.Scene.Main) ? false : true;
                        SceneHelper.Instance.LoadSceneAsync(SceneHelper.Instance.CurrentScene, true, back);
                    });
            }
            else
            {
                StreamReader _st = File.OpenText(AssetPath.File.InitializeDataPath);
                // Only the first line is read, matching WriteInitializeData, which writes the
                // whole response with a single WriteLine.
                var readString = _st.ReadLine();
                _st.Close();
                BaseStartUpDataModel responseData = JsonMapper.ToObject<BaseStartUpDataModel>(readString);

                GeneralManager.Instance.startUpData = responseData.data;
                m_initializeProgressText.text = Constraint.Msg.Initializing;
                m_initializeProgress.SetActive(false);
                CreateButtons();
            }
        }
        else
        {
            // A failed request shows the error and retries the whole fetch when the dialog closes.
            // A success caches the raw response and moves on to the update check.
            StartUpHandler.startUp()
            .Catch((ex) =>
            {
                DialogManager.Instance.ShowSystemDialog
                (
                    Constraint.ErrorMsg.ErrorTitle,
                    ex.Message,
                    (cda) =>
                    {
                        GetStartUpData();
                    }
                );
            })
            .Done((data) =>
            {
                m_initializeProgressText.text = Constraint.Msg.Initializing;

                WriteInitializeData(data);

                CheckAppUpdate();
            });
        }
    }

    private void WriteInitializeData(string data)
    {
        // Any older cache is deleted first so CreateText starts a fresh file.
        if (File.Exists(AssetPath.File.InitializeDataPath) == true)
            File.Delete(AssetPath.File.InitializeDataPath);

        StreamWriter _st = File.CreateText(AssetPath.File.InitializeDataPath);
        _st.WriteLine(data);
        _st.Close();
    }

    private void CheckAppUpdate()
    {
        // Only the aos platform entry of the version data is checked here.
        StartUpDataModel.Version.Platform appinfo = GeneralManager.Instance.startUpData.version.aos;
        // A forced update or a newer version stops startup at the update dialog, so no buttons are
        // created on that path.
        if (appinfo.clientAppForceUpdate || Calculation.checkVersionUpdate(appinfo.clientAppVersion))
        {
            m_initializeProgress.SetActive(false);
            ShowUpdateDialog();
        }
        else
        {
            m_initializeProgress.SetActive(false);
            CreateButtons();
        }
    }

    private void ShowUpdateDialog()
    {
        DialogManager.Instance.ShowSystemDialog
        (
            Constraint.Msg.UpdateTitle,
            Constraint.Msg.UpdateMsg,
            (cda) =>
            {
                // Closing the dialog reopens it 0.1 seconds later, so it cannot be dismissed for
                // good.
                LeanTween.delayedCall(0.1f, ShowUpdateDialog);
            }
        );
    }

    /// <summary>
    /// A bundle counts as downloaded when its config file exists under BundlePath plus its
    /// category.
    /// </summary>
    private bool CheckBundleDownloaded(StartUpDataModel.Bundle bundleData)
    {
        string bundleFullPath = AssetPath.File.BundlePath + bundleData.category + AssetPath.File.ConfigPath;
        return File.Exists(bundleFullPath);
    }

    /// <summary>
    /// 確認Bundle是否存在local端
    /// </summary>
    /// <param name="bundleData"></param>
    private void CheckBundleExists(StartUpDataModel.Bundle bundleData)
    {
        string bundleFullPath = AssetPath.File.BundlePath + bundleData.category + AssetPath.File.ConfigPath;
        if (File.Exists(bundleFullPath) == true)
        {
            this.Log("CheckBundleExists : " + bundleData.category + " - Exists");
            // Before the current config is replaced, its id is kept as previousBundleId. The
            // version check then decides between downloading and loading.
            GeneralManager.Instance.GetBundleConfig(bundleFullPath, (data) =>
            {
                if (GeneralManager.Instance.currentBundleConfig != null)
                    GeneralManager.Instance.previousBundleId = GeneralManager.Instance.currentBundleConfig.id;

                GeneralManager.Instance.currentBundleConfig = data;
                CheckBundleUpdate(bundleData);
            });
        }
        else
        {
            this.Log("CheckBundleExists : " + bundleData.category + " - Absent");
            // An absent bundle is queued under its category with the bundle's own url.
            addQueue(bundleData.category, new WwwOption(bundleData.url));
            notifyChanges();
        }
    }

    /// <summary>
    /// 確認是否Bundle有版本更新
    /// </summary>
    /// <param name="bundleData"></param>
    private bool CheckBundleUpdate(StartUpDataModel.Bundle bundleData)
    {
        // A non-empty result is used as the download url for the newer version. An empty one means
        // the local copy is current, so control goes straight to the finish step.
        string result = GeneralManager.Instance.CheckBundleUpdate(bundleData);
        if (!string.IsNullOrEmpty(result))
        {
            this.Log("CheckBundleExists : " + bundleData.category + " - outdated");
            addQueue(bundleData.category, new WwwOption(result));
            notifyChanges();
            return true;
        }
        else
        {
            this.Log("CheckBundleExists : " + bundleData.category + " - latest");
            OnDownloadBundleFinished();
            return false;
        }
    }

    private void addQueue(string key, WwwOption value)
    {
        m_wwwOptionQueue.Add(key, value);
        // The total follows the queue size, so the counter's denominator grows as items are added.
        m_totalFiles = m_wwwOptionQueue.Count;
    }

    private void notifyChanges()
    {
        if (inRequest)
            return;

        if (m_wwwOptionQueue.Count > 0)
        {
            inRequest = true;

            // Only the first queued entry is started. It stays in the queue until its download
            // succeeds.
            DownloadBundle(m_wwwOptionQueue.First());
        }
        else
            OnDownloadBundleFinished();
    }

    private void DownloadBundle(KeyValuePair<string, WwwOption> keyValuePair)
    {
        this.Log("DownloadBundle - " + keyValuePair.Key);
        // The expression equals m_currentFiles + 1, the one-based number of the file now loading.
        // With 3 queued and 1 done it shows 2 / 3.
        m_filesNumberText.text = string.Format("{0} / {1}", (m_totalFiles - (m_totalFiles - m_currentFiles) + 1), m_totalFiles);
        m_filesNumberText.gameObject.SetActive(true);
        m_progressBarContainer.SetActive(true);

        m_wwwLoader = WwwLoader.LoadBytes(keyValuePair.Value, (WwwLoader loader, byte[] zip) =>
        {
            // On failure the entry stays queued, so clearing the flag and calling notifyChanges
            // after the dialog retries the same bundle.
            if (loader.error != null)
            {
                ClearCoroutiner();
                DialogManager.Instance.ShowSystemDialog
                (
                    Constraint.ErrorMsg.ErrorTitle,
                    loader.error,
                    (cda) =>
                    {
                        inRequest = false;
                        notifyChanges();
                    }
                );

                return;
            }

            // 加入解壓縮佇列
            m_UnzipOptions.Add(keyValuePair.Key, keyValuePair.Value);

            // 由下載佇列移除
            m_wwwOptionQueue.Remove(keyValuePair.Key);

            m_currentFiles++;

            inRequest = false;

            // This starts the next queued bundle or, once the queue is empty, moves on to
            // unzipping.
            notifyChanges();
        });

        // A HEAD request fetches only headers to learn the file size, which the speed display
        // needs to turn progress fractions into bytes. GetResponse waits for that reply before the
        // coroutines are started.
        WebRequest httpWebRequest = WebRequest.Create(keyValuePair.Value.url);
        httpWebRequest.Method = "HEAD";

        float contentLength;
        using (WebResponse httpWebResponse = httpWebRequest.GetResponse())
        {
            // The long header value is turned into a float through its string form.
            float.TryParse(httpWebResponse.ContentLength.ToString(), out contentLength);
        }

        m_wwwCoroutiners.Add(Coroutiner.Start(DownloadingBundle(contentLength)));
    }

    private System.Collections.IEnumerator DownloadingBundle(float contentLength)
    {
        m_netspeedText.text = string.Format("{0}/s", "---");

        // 下載資訊
        m_wwwCoroutiners.Add(Coroutiner.Start(DownloadSpeed(contentLength)));

        while (!m_wwwLoader.isDone)
        {
            // This runs once per frame, since yielding a bool resumes on the next frame. Progress
            // 0.456 rounds to 46 and shows as 46%.
            m_loadingProgressText.text = string.Format("{0}%", Mathf.Round(m_wwwLoader.progress * 100));
            m_progressBar.fillAmount = m_wwwLoader.progress;
            yield return m_wwwLoader.isDone;
        }
    }

    private System.Collections.IEnumerator DownloadSpeed(float contentLength)
    {
        while (!m_wwwLoader.isDone)
        {
            yield return m_wwwLoader.isDone;

            // The byte estimate is sampled, then sampled again after one second, so the difference
            // is bytes per second. With 2,000,000 bytes and progress moving from 0.25 to 0.40, it
            // shows 300,000 bytes formatted by SizeSuffix with one decimal.
            m_lastDownloaded = contentLength * m_wwwLoader.progress;

            yield return new WaitForSeconds(1);

            m_currentDownloaded = contentLength * m_wwwLoader.progress;
            m_netspeedText.text = string.Format("{0}/s", Calculation.SizeSuffix(m_currentDownloaded - m_lastDownloaded, 1));
        }
    }

    private void OnDownloadBundleFinished()
    {
        this.Log("OnDownloadBundleFinished");
        // The counters restart for the unzip phase: zero done, and a total equal to the pending
        // unzip entries.
        m_currentFiles = 0;
        m_totalFiles = m_UnzipOptions.Count;

        if (m_UnzipOptions.Count > 0)
        {
            m_unzipProgressContainer.SetActive(true);
            m_progressBarContainer.SetActive(false);
            m_filesNumberText.text = string.Format("解压中… {0} / {1}", (m_currentFiles + 1), m_totalFiles);
            m_filesNumberText.gameObject.SetActive(true);
            // Unzipping starts one second later, after the unzip UI has been switched on.
            LeanTween.delayedCall(1, Unzip);
        }
        else
        {
            // Nothing to unzip means the local bundle was already current, so the AR scene loads
            // directly.
            LoadARScene(m_selectedBundleData);
        }
    }

    private void Unzip()
    {
        #region Core Implementation

        this.Log("Unzip");
        // Only the first pending entry is unzipped. Its cached download is found from the same
        // WwwOption used to fetch it, and it unpacks into BundlePath plus its category.
        FileInfo cacheFile = WwwLoader.RetrieveCache(m_UnzipOptions.First().Value);
        string destinationFolder = AssetPath.File.BundlePath + m_UnzipOptions.First().Key;
        string source = WwwLoader.cacheFolder + "/" + cacheFile.Name;

        ZipUtils.Decompress(1, source, destinationFolder, (unzipped) =>
        {
            #region Unzip Finished

            this.Log("DeleteCache");
            // The cache file and the entry are dropped whether or not unpacking succeeded.
            WwwLoader.DeleteCache(m_UnzipOptions.First().Value);
            m_UnzipOptions.Remove(m_UnzipOptions.First().Key);
            if (!unzipped)
            {
                // A pack that cannot be unpacked is reported as an unreadable config is, and the
                // scene reloads so the download can be tried again.
                DialogManager.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.InvalidZipFormat, (cda) =>
                {
                    bool back = SceneHelper.Instance.PreviousScene.Equals(Constraint.Scene.Main) ? false : true;
                    SceneHelper.Instance.LoadSceneAsync(SceneHelper.Instance.CurrentScene, true, back);
                });
                return;
            }
            OnUnzipFinished();

            #endregion
        });

        #endregion
    }

    private void OnUnzipFinished()
    {
        this.Log("OnSingleUnzipFinished");

        #region Core Implementation

        string bundleConfigPath = string.Empty;

        // retrieve the config.json to get the content
        bundleConfigPath = AssetPath.File.BundlePath + m_selectedBundleData.category + AssetPath.File.ConfigPath;

        // The config is read from the selected bundle's folder. Unzip placed it there, because the
        // queue key is that bundle's category. Its id is kept as the previous one before the new
        // config becomes current.
        GeneralManager.Instance.GetBundleConfig(bundleConfigPath, (data) =>
        {
            if (GeneralManager.Instance.currentBundleConfig != null)
                GeneralManager.Instance.previousBundleId = GeneralManager.Instance.currentBundleConfig.id;

            GeneralManager.Instance.currentBundleConfig = data;
            UMAnalyticsManager.Instance.onEvent("bundle_download", data.id);

            LoadARScene(m_selectedBundleData);
        });

        #endregion
    }

    /// <summary>
    /// Rebuilds the bundle buttons, then hides the download and unzip UI and shows the button
    /// container.
    /// </summary>
    public void onFinish()
    {
        CreateButtons()
            .Done(() =>
            {
                m_progressBarContainer.SetActive(false);
                m_unzipProgressContainer.SetActive(false);
                m_filesNumberText.gameObject.SetActive(false);
                m_stratBtn.SetActive(true);
            });
    }

    /// <summary>
    /// Builds one button per bundle under m_stratBtn. Each is marked with whether its config is on
    /// disk and whether the network was reachable at build time. The work is synchronous, so the
    /// promise is resolved before it is returned.
    /// </summary>
    private Promise CreateButtons()
    {
        Promise promise = new Promise();
        bool isNetworkConnected = UtilTools.CheckNetworkConnection();
        foreach (var item in GeneralManager.Instance.startUpData.bundles)
        {
            var instance = Instantiate(m_prefStartBtn);
            var instanceRect = instance.GetComponent<RectTransform>();
            instanceRect.SetParent(m_stratBtn.GetComponent<RectTransform>());
            instanceRect.localScale = Vector3.one;

            SetStartBtnData(instance.GetComponent<SplashStartBtn>(), item, CheckBundleDownloaded(item), isNetworkConnected);
        }

        promise.Resolve();

        return promise;
    }

    private void SetStartBtnData(SplashStartBtn btn, StartUpDataModel.Bundle bundleData, bool isDownloaded, bool isNetworkConnected)
    {
        btn.SetData
        (
            bundleData.cn_name,
            isDownloaded,
            isNetworkConnected,
            () =>
            {
                // Connectivity is checked again at click time. A bundle that is not downloaded
                // cannot be fetched offline, so its button is disabled.
                if (!isDownloaded && !UtilTools.CheckNetworkConnection())
                {
                    DialogManager.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.InternetConnectionFail);
                    btn.SetBtnDisable();
                    return;
                }

                m_selectedBundleData = bundleData;
                // Hiding the buttons and showing the blocker keeps further clicks out while this
                // bundle is processed.
                m_stratBtn.SetActive(false);
                m_blocker.SetActive(true);

                CheckBundleExists(bundleData);

                UMAnalyticsManager.Instance.onButton(SceneHelper.Instance.CurrentScene, bundleData.cn_name);
            }
        );
    }

    private void LoadARScene(StartUpDataModel.Bundle bundleData)
    {
        this.Log("UnloadUnusedAssets");
        // Unused assets are released both before and after the bundle's resources load.
        Resources.UnloadUnusedAssets();
        GeneralManager.Instance.arDataSet.type = bundleData.multitarget ?
            ARServiceDataSet.Type.multi : ARServiceDataSet.Type.single;

        // Any progress coroutines still running are stopped before the scene changes.
        ClearCoroutiner();

        ARLibrary.Instance.LoadAllResources().Done(() =>
        {
            Resources.UnloadUnusedAssets();
            SceneHelper.Instance.LoadSceneAsync(Constraint.Scene.LocalAR, true, true);
        }, ex =>
        {
            // A load failure reloads the Splash scene after the dialog closes.
            DialogManager.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.LoadResourcesFailure, (cda) =>
            {
                SceneHelper.Instance.LoadSceneAsync(Constraint.Scene.Splash, true, true);
            });
        });
    }

    private void ClearCoroutiner()
    {
        if (m_wwwCoroutiners.Count > 0)
        {
            for (var i = 0; i < m_wwwCoroutiners.Count; i++)
            {
                m_wwwCoroutiners[i].Stop();
            }
            m_wwwCoroutiners.Clear();
        }
    }

    #region Debug

    /// <summary>
    /// Each helper prefixes messages with the class name so they can be filtered in the console.
    /// </summary>
    private void Log(string msg)
    {
        Debug.LogFormat("[SplashSceneController] - {0}", msg);
    }

    private void LogWarning(string msg)
    {
        Debug.LogWarningFormat("[SplashSceneController] - {0}", msg);
    }

    private void LogError(string msg)
    {
        Debug.LogErrorFormat("[SplashSceneController] - {0}", msg);
    }

    #endregion
}
