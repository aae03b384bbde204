/*
 * Keeps app-wide state that survives scene loads: startup data, downloaded bundle configs, the
 * current metadata and bundle, and the AR data set. Start disables Unity logging and enables
 * ServerConnector. If PlayerPrefs holds an access token, it asks AccManager to restore the
 * profile. GetBundleConfigs downloads config files one at a time and keeps one entry per config
 * id, and the lookup methods search that list. Pressing Escape quits the app.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WanzyeeStudio;

public class GeneralManager : Singleton<GeneralManager>
{

    public StartUpDataModel startUpData;
    public List<BundleConfig> bundleConfigs;
    public ARMetedataModel currentMetedata;
    public BundleConfig currentBundleConfig;
    public string previousBundleId;
    public ARServiceDataSet arDataSet;

    public bool isLoginBtnClicked;

    // Use this for initialization
    void Start()
    {
        // Turns off Debug logging globally, so the Log helpers in the other managers print
        // nothing.
        Debug.logger.logEnabled = false;
        ServerConnector.isEnabled = true;

        isLoginBtnClicked = false;
        arDataSet = new ARServiceDataSet();
        Init();

        Login();

        // Lets other scenes read the same fields after a scene load.
        DontDestroyOnLoad(this.gameObject);
    }

    void Init()
    {
        bundleConfigs = new List<BundleConfig>();
    }

    void Login()
    {
        // An empty default means no token was saved, so no profile restore is attempted.
        string userAccessToken = PlayerPrefs.GetString(Constraint.PrefKey.Authorization_accessToken, string.Empty);
        if (!string.IsNullOrEmpty(userAccessToken))
        {
            Singleton<AccManager>.Instance.SetUserProfileFromPlayerPref();
        }
    }

    /// <summary>
    /// Returns the url of the first bundle whose version differs from the version in startUpData,
    /// or an empty string if none differ; a bundle that startUpData no longer lists is skipped. The
    /// bundleData argument is overwritten on each loop pass.
    /// </summary>
    public string CheckBundleUpdate(StartUpDataModel.Bundle bundleData)
    {
        if (bundleConfigs.Count <= 0)
        {
            return string.Empty;
        }
        foreach (BundleConfig bundle in bundleConfigs)
        {
            // Matches a bundle's category against the config id. For example, config X at version
            // 2 with startup data listing category X at version 3 returns that bundle's url.
            bundleData = startUpData.bundles.Find(d => d.category == bundle.id);
            if (bundleData != null && !bundleData.version.Equals(bundle.version))
            {
                return bundleData.url;
            }
        }
        return string.Empty;
    }

    public ARMetedataModel getMetadataById(string _id)
    {
        if(currentBundleConfig == null)
        {
            return null;
        }
        // Returns null when no bundle is selected or when no metadata has the id.
        return currentBundleConfig.metadatas.Find(data => data.id.Equals(_id));
    }

    public void GetBundleConfigs(List<string> paths, Action Callback)
    {
        // Requires at least one path. The list passed in is consumed: each path is removed after
        // it loads, so the caller's list ends up empty.
        GetBundleConfig(paths.First(), data =>
        {
            paths.RemoveAt(0);
            // Each path is fetched only after the previous one has loaded, and Callback runs once
            // after the last config is stored. A parse failure returns before calling the
            // per-config callback, so the chain stops and Callback never runs.
            if (paths.Count > 0)
            {
                GetBundleConfigs(paths, Callback);
            }
            else
            {
                Callback.Invoke();
            }
        });
    }

    public void GetBundleConfig(string path, Action<BundleConfig> Callback)
    {
        WwwOption option = new WwwOption(path);
        WwwLoader.LoadText(option, (loader, data) =>
        {
            BundleConfig newConfig = null;
            try
            {
                newConfig = JsonMapper.ToObject<BundleConfig>(data);
            }
            catch
            {
                // The dialog's action reloads the current scene, as a back navigation unless the
                // previous scene was Main.
                Singleton<DialogManager>.Instance.ShowSystemDialog(
                    Constraint.ErrorMsg.ErrorTitle, 
                    Constraint.ErrorMsg.InvalidZipFormat,
                    cda =>
                    {
                        bool isGoBack = Singleton<SceneHelper>.Instance.PreviousScene.Equals(Constraint.Scene.Main) ? false : true;
                        Singleton<SceneHelper>.Instance.LoadSceneAsync(Singleton<SceneHelper>.Instance.CurrentScene, true, isGoBack);
                    }
                    );
                return;
            }
            // Replaces any config with the same id, so there is one entry per id. The new config
            // is appended at the end of the list.
            BundleConfig bc = bundleConfigs.Find(c => c.id == newConfig.id);
            if (bc != null)
            {
                bundleConfigs.Remove(bc);
            }
            bundleConfigs.Add(newConfig);
            Callback.Invoke(newConfig);
        });
    }

    public BundleConfig GetBundleConfigById(string _id)
    {
        return bundleConfigs.Find(d => d.id == _id);
    }

    void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
