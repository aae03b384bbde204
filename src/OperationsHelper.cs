/*
 * Loads the assets of an AR metadata sequence one at a time through a single request queue, and
 * hands each loaded item to a registered IOperationsHelper. In preload mode it loads entries
 * without handing them on, then calls a completion callback. Callers register a helper and
 * sequence with RegistrationHelper, then step through it with LoadFirst, LoadNext, LoadPrevious or
 * Load; each of these flattens a multiple entry into its children and appends them to
 * m_requestList. notifyChanges starts a load only when none is in flight, each completion removes
 * the head and starts the next, and a drained queue ends in PreloadFinish. URLs are mapped to
 * local bundle paths when BuildSettings.LocalBundle is set.
 */
using System;
using System.Linq;
using UnityEngine;
using WanzyeeStudio;
using LitJson;
using RSG;

public class OperationsHelper : Singleton<OperationsHelper>
{
    /// <summary>
    /// Receives loaded assets and the error and finish notifications; set by RegistrationHelper and
    /// cleared by UnRegisterHelper.
    /// </summary>
    private IOperationsHelper m_helper;
    /// <summary>
    /// The registered sequence; its current index is what LoadNext and LoadPrevious move from.
    /// </summary>
    private uList<Operations> m_sequence;
    /// <summary>
    /// Pending operations in arrival order; the entry being loaded stays at index 0 until its load
    /// ends.
    /// </summary>
    private uList<Operations> m_requestList;
    /// <summary>
    /// True while the head of m_requestList is loading; it keeps notifyChanges from starting a
    /// second load at the same time.
    /// </summary>
    private bool inRequest = false;
    /// <summary>
    /// Guards the navigation methods, which return false or do nothing until RegistrationHelper
    /// succeeds.
    /// </summary>
    private bool isRegister = false;
	#region Preload Params

    [Header("Preload")]
    private Action m_finishLoadingCallback;
    /// <summary>
    /// While true, loaders skip passing results to m_helper, and PreloadFinish calls
    /// m_finishLoadingCallback instead of DownloadFinished.
    /// </summary>
    private bool isPreload;

    #endregion
	/// <summary>
	/// The last loader started by the queued or media audio methods; UnRegisterHelper cancels it
	/// and sets it to null, which its callbacks check for.
	/// </summary>
	private WwwLoader m_wwwloader;

    /// <summary>
    /// The first entry appended starts loading at once through notifyChanges, and the rest wait
    /// behind it in the queue.
    /// </summary>
    public void PreloadAllAssets(ARMetedataModel _metedata,Action _callback)
    {
        m_finishLoadingCallback = _callback;
        m_requestList = new uList<Operations>();
        // Set before the loop, because the first addQueue already starts a load, and that load
        // must run in preload mode.
        isPreload = true;
        for (int i = 0; i < _metedata.sequence.Count; ++i)
        {
            AssetTypeBypass(_metedata.sequence[i]);
        }
    }

    /// <summary>
    /// Reached whenever notifyChanges finds the queue empty; preload mode ends here once, so later
    /// drains report DownloadFinished to m_helper instead.
    /// </summary>
    void PreloadFinish()
    {
        if (isPreload)
        {
            Log("Preload Finish");
            m_requestList = new uList<Operations>();
            isPreload = false;
            if (m_finishLoadingCallback != null)
                m_finishLoadingCallback();
        }
        else
        {
            m_helper.DownloadFinished();
        }
    }

    /// <summary>
    /// Loads outside the queue and leaves m_wwwloader alone; unlike the queued loaders it rejects
    /// its promise on error.
    /// </summary>
    public Promise<Sprite> LoadImages(Operations _oper)
    {
        Promise<Sprite> promise = new Promise<Sprite>();
        string url = GetUrlByDefineDataFrom(_oper.url);
        // A 1x1 placeholder is handed to the loader; the sprite is built from the texture the
        // callback returns, so a 512x256 image gives Rect(0,0,512,256) with a centred pivot.
        Texture2D _texture = new Texture2D(1, 1, TextureFormat.PVRTC_RGBA4, false);
        WwwLoader.LoadImage(GetWWWOption(url), _texture, delegate (WwwLoader loader, Texture2D texture)
        {
            if (loader.error != null)
            {
                LogError(loader.error);
                promise.Reject(new Exception(loader.error));
                return;
            }
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            promise.Resolve(sprite);
        });
        return promise;
    }

    /// <summary>
    /// Same pattern as LoadImages for audio: no queue, and failures reject the returned promise.
    /// </summary>
    public Promise<AudioClip> LoadAudios(Operations _oper)
    {
        Promise<AudioClip> promise = new Promise<AudioClip>();
        string url = GetUrlByDefineDataFrom(_oper.url);
        WwwLoader.LoadAudio(GetWWWOption(url), delegate (WwwLoader loader, AudioClip audio)
        {
            if (loader.error != null)
            {
                LogError(loader.error);
                promise.Reject(new Exception(loader.error));
                return;
            }
            promise.Resolve(audio);
        });
        return promise;
    }

    /// <summary>
    /// The promise is resolved only on a successful registration; a repeat call or null metadata
    /// returns it unsettled after logging or showing a dialog.
    /// </summary>
    public Promise RegistrationHelper(IOperationsHelper _helper,ARMetedataModel _modelData)
    {
        var promise = new Promise();
        if (isRegister)
        {
            LogError("Already Register!!");
			return promise;
        } 
        if (_modelData == null)
        {
            Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, "Metadata is null!!", null);
            return promise;
        }

        Log("RegistrationHelper");
        // A fresh queue and a cleared flag so that nothing left over from an earlier session
        // blocks the first load.
        m_requestList = new uList<Operations>();
        inRequest = false;
        m_helper = _helper;
        m_sequence = _modelData.sequence;
        m_sequence.ResetCurrentIndex();
		isRegister = true;
        promise.Resolve();
        return promise;
    }

    /// <summary>
    /// After this, a callback from the cancelled loader finds m_wwwloader null and returns without
    /// touching the queue or the helper.
    /// </summary>
    public void UnRegisterHelper()
    {
		if(!isRegister)
		{
			return;
		}
        Log("UnRegisterHelper");
        //if the current state if loading action,we need to iterrupt the action
        if (m_wwwloader != null)
            m_wwwloader.Cancel();
        m_wwwloader = null;
        m_requestList = new uList<Operations>();
        inRequest = false;
        m_helper = null;
        m_sequence = null;
        isRegister = false;
    }

    /// <summary>
    /// onlyImage filters only the children of a multiple entry; a single entry is queued whatever
    /// its type.
    /// </summary>
    public bool LoadFirst(bool onlyImage = false)
    {
		if(!isRegister)
		{
			return false;
		}

        AssetTypeBypass(m_sequence.First(), onlyImage);
        return true;
    }

    /// <summary>
    /// Returns true only when a next entry existed and was queued; at the end of the sequence
    /// nothing is loaded.
    /// </summary>
    public bool LoadNext()
    {
		if(!isRegister)
		{
			return false;
		}

		if (m_sequence.CheckNext)
        {
            AssetTypeBypass(m_sequence.MoveNext);
            return true;
        }
        return false;
    }

    public bool CheckNext()
    {
		if(!isRegister)
		{
			return false;
		}
        return m_sequence.CheckNext;
    }

    /// <summary>
    /// Mirror of LoadNext: false at the start of the sequence.
    /// </summary>
    public bool LoadPrevious()
    {
		if(!isRegister)
		{
			return false;
		}

        if (m_sequence.CheckPrevious)
        {
            AssetTypeBypass(m_sequence.MovePrevious);
            return true;
        }
        return false;
    }

    public void Load(int index)
    {
        if(!isRegister)
		{
			return;
		}
        // Valid indexes are 0 to Count-1; with 5 entries, 5 or -1 is logged and reported through
        // GetOperationsError.
        if (index >= m_sequence.Count || index < 0)
        {
            LogError("sequence index out of range!!");
            m_helper.GetOperationsError();
            return;
        }
        AssetTypeBypass(m_sequence[index]);
    }

    /// <summary>
    /// Skips the registration check and queues the given entry directly.
    /// </summary>
    public void Load(Operations oper)
    {
        AssetTypeBypass(oper);
    }

    /// <summary>
    /// The clip comes straight from the media URL.
    /// </summary>
    public Promise<AudioClip> Load(Choices.Media media)
    {
        Promise<AudioClip> promise = new Promise<AudioClip>();
        // Only success is forwarded; on a load error GetAudio(media) reports to m_helper and never
        // settles, so this promise then stays pending.
        GetAudio(media).Done(promise.Resolve);

        return promise;
    }

    /// <summary>
    /// Flattens a multiple entry one level: children [image, audio, image] with onlyImage give two
    /// queued images and no audio.
    /// </summary>
    void AssetTypeBypass(Operations _oper,bool onlyImage = false)
    {
        Log("AssetTypeBypass");
        if (_oper.OperationsType == OperationsType.multiple)
        {
            for (int count = 0; count < _oper.operations.Count; count++)
            {
                if (onlyImage)
                {
                    if (_oper.operations[count].OperationsType == OperationsType.image)
                        addQueue(_oper.operations[count]);
                }
                else
                    addQueue(_oper.operations[count]);
            }
        }
        else
            addQueue(_oper);
    }

    void addQueue(Operations oper, bool first = false)
    {
        if (first == false)
        {
            m_requestList.Add(oper);
        }
        else
        {
            m_requestList.Insert(0, oper);
        }

        // Every append goes through notifyChanges, so appending to an idle queue starts a load
        // immediately.
        notifyChanges();
    }

    void notifyChanges()
    {
        // A load is already in flight; its completion action calls back here and picks up the new
        // entry.
        if (inRequest == true)
        {
            return;
        }

        if (m_requestList.Count > 0)
        {
            inRequest = true;
            GetAssets(m_requestList.First());
        }
        else
        {
            PreloadFinish();
        }
    }

    #region GetAssets

    /// <summary>
    /// The head stays in the list while loading and is removed once its load ends; a failed load is
    /// reported to the helper and the queue goes on.
    /// </summary>
    void GetAssets(Operations _oper)
    {
        // inRequest must be cleared before notifyChanges runs, or that call would return early and
        // the queue would not move on.
        Action action = () =>
        {
            m_requestList.RemoveAt(0);
            inRequest = false;
            notifyChanges();
        };

        switch (_oper.OperationsType)
        {
            case OperationsType.audio:
                GetAudio(_oper).Done(action);
                break;
            case OperationsType.image:
                GetSprite(_oper).Done(action);
                break;
            case OperationsType.mc_text:
                GetMCText(_oper).Done(action);
                break;
            case OperationsType.mc_image:
                GetMCSprite(_oper).Done(action);
                break;
            case OperationsType.video:
                GetVideo(_oper).Done(action);
                break;
            case OperationsType.text:
                GetText(_oper).Done(action);
                break;
            default:
                LogError("Type Error");
                m_helper.GetOperationsError();
                break;
        }
    }

    /// <summary>
    /// Resolves even when loading fails, after reporting to m_helper, so a bad URL does not hold up
    /// the queue.
    /// </summary>
    Promise GetAudio(Operations _oper)
    {
        Promise promise = new Promise();

        string url = GetUrlByDefineDataFrom(_oper.url);

        Debug.Log("GetAudio - " + url);

        m_wwwloader = WwwLoader.LoadAudio(GetWWWOption(url), delegate (WwwLoader loader, AudioClip audioClip)
        {
            // Null means UnRegisterHelper ran while this load was pending.
            if (m_wwwloader == null)
                return;
            if (loader.error != null)
            {
                LogError(loader.error);
                m_helper.GetOperationsError();
                promise.Resolve();
                return;
            }

            if (isPreload == false && m_helper != null)
            {
                m_helper.SetAudio(audioClip);
            }
            promise.Resolve();
        });

        return promise;
    }

    /// <summary>
    /// Overwrites m_wwwloader like the queued loaders, so UnRegisterHelper can cancel this load
    /// too.
    /// </summary>
    Promise<AudioClip> GetAudio(Choices.Media media)
    {
        Promise<AudioClip> promise = new Promise<AudioClip>();

        string url = GetUrlByDefineDataFrom(media.url);

        m_wwwloader = WwwLoader.LoadAudio(GetWWWOption(url), delegate (WwwLoader loader, AudioClip audioClip)
        {
            if (m_wwwloader == null)
                return;
            if (loader.error != null)
            {
                LogError(loader.error);
                m_helper.GetOperationsError();
                return;
            }

            promise.Resolve(audioClip);
        });
        return promise;
    }

    Promise GetSprite(Operations _oper)
    {
        Promise promise = new Promise();
        string url = GetUrlByDefineDataFrom(_oper.url);
        Log("GetSprite : " + url);

        Texture2D _texture = new Texture2D(1, 1, TextureFormat.PVRTC_RGBA4, false);
        m_wwwloader = WwwLoader.LoadImage(GetWWWOption(url), _texture, delegate (WwwLoader loader, Texture2D texture)
        {
            if (m_wwwloader == null)
                return;
            if (loader.error != null)
            {
                LogError(loader.error);
                m_helper.GetOperationsError();
                promise.Resolve();
                return;
            }
            
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            // In preload mode the sprite is built and then dropped.
            if (isPreload == false)
            {
                m_helper.SetSprite(sprite);
            }
            promise.Resolve();
        });

        return promise;
    }

    /// <summary>
    /// The helper is called only after every choice image has been attempted, with the question,
    /// the choices (now holding sprites) and correct_idx.
    /// </summary>
    Promise GetMCSprite(Operations _oper)
    {
        Promise promise = new Promise();

        LoadMCSprite(_oper.choices, () =>
        {
            if (isPreload == false)
            {
                m_helper.SetMCSprite(_oper.question, _oper.choices, _oper.correct_idx);
            }
            promise.Resolve();
        });
        
        return promise;
    }

    /*
    *LoadMCSprite deal with multiple choice Image Asset
    */
    void LoadMCSprite(uList<Choices> choices, Action _callback)
    {
        // Recursive: it loads choices.Current, stores the sprite in its spr, then advances
        // CurrentIndex and recurses; with 3 choices it loads 0, 1 and 2 in turn and resets the
        // index to 0. It starts from the current index, and an error stops the chain there, resets
        // the index and still calls back.
        string url = GetUrlByDefineDataFrom(choices.Current.image);
        Texture2D _texture = new Texture2D(1, 1, TextureFormat.PVRTC_RGBA4, false);
        m_wwwloader = WwwLoader.LoadImage(GetWWWOption(url), _texture, delegate (WwwLoader loader, Texture2D texture)
        {
            if (m_wwwloader == null)
                return;

            if (loader.error != null)
            {
                LogError(loader.error);
                m_helper.GetOperationsError();
                choices.CurrentIndex = 0;
                _callback.Invoke();
                return;
            }
            
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            choices.Current.spr = sprite;
            if (choices.CheckNext)
            {
                choices.CurrentIndex++;
                LoadMCSprite(choices, _callback);
            }
            else
            {
                choices.CurrentIndex = 0;
                _callback.Invoke();
            }
        });
    }

    Promise GetMCText(Operations _oper)
    {
        Promise promise = new Promise();
        // Nothing is downloaded; the promise is resolved before it returns, so the queue moves on
        // within the same call.
        if (isPreload == false)
        {
            m_helper.SetMCText(_oper.question, _oper.choices, _oper.correct_idx);
        }
        promise.Resolve();
        return promise;
    }

    Promise GetVideo(Operations _oper)
    {
        Promise promise = new Promise();
        if (isPreload == false)
        {
            // Passes the raw _oper.url; the local bundle mapping is not applied here.
            m_helper.SetVideo(_oper.url);
        }
        promise.Resolve();
        return promise;
    }

    Promise GetText(Operations _oper)
    {
        Promise promise = new Promise();
        if(isPreload == false)
        {
            m_helper.SetText(_oper.text);
        }
        promise.Resolve();
        return promise;
    }
	
    WwwOption GetWWWOption(string url)
    {
        // Throws before any loader starts, so the calling method never returns its promise.
        if (string.IsNullOrEmpty(url))
        {
            LogError("url cannot be bull");
            throw new NullReferenceException();
        }
        // Null headers, with the timeout taken from BuildSettings.REQUEST_TIMEOUT.
        return new WwwOption(url, null, BuildSettings.REQUEST_TIMEOUT);
    }

    string GetUrlByDefineDataFrom(string url)
    {
        if (BuildSettings.LocalBundle == true)
        {
            return TranslateURLToLocalPath(url);
        }
        return url;
    }

    /// <summary>
    /// The first translater whose url matches exactly wins, giving BundlePath + bundle id + '/' +
    /// name; for id "b1" and name "a.png" that is BundlePath + "b1/a.png". An unmatched URL is
    /// returned unchanged.
    /// </summary>
    string TranslateURLToLocalPath(string url)
    {
        string path = string.Empty;
        foreach (BundleConfig.URLTranslater translater in Singleton<GeneralManager>.Instance.currentBundleConfig.data)
        {
            if (url.Equals(translater.url))
            {
                path = AssetPath.File.BundlePath + Singleton<GeneralManager>.Instance.currentBundleConfig.id + '/' + translater.name;
                break;
            }
        }

        if (string.IsNullOrEmpty(path))
        {
            path = url;
        }

        return path;
    }

    #endregion
    #region DebugLog
    /// <summary>
    /// Every message from this class carries the same prefix so it can be filtered in the console.
    /// </summary>
    void Log(string msg)
    {
        Debug.LogFormat("[OperationsHelper] {0}", msg);
    }
    void LogWarning(string msg)
    {
        Debug.LogWarningFormat("[OperationsHelper] {0}", msg);
    }
    void LogError(string msg)
    {
        Debug.LogErrorFormat("[OperationsHelper] {0}", msg);
    }
    #endregion
}
