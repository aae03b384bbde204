/*
 * Drives the AR scene's UI and media. Setters load a video file name, sprite, text and audio clip
 * into the main operation object, and the Show methods then reveal each one. Video and audio
 * completion go to callbacks that must be registered beforehand. Init must run before ShowAudio or
 * Pause, because it creates the list that tracks pending audio-finished delays. Reset and both
 * scene buttons cancel every LeanTween, which also stops the looping start-button wobble.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using RSG;
using LitJson;

public class ARSceneController : Singleton<ARSceneController>
{
	[Header("Target Name")]
	[SerializeField]
	private GameObject m_nameContainer;
	[SerializeField]
	private Text m_nameCn;
	[SerializeField]
	private Text m_nameEn;

	[Header("Object")]
	[SerializeField]
	private FocusMode m_focusMode;
	[SerializeField]
	private GameObject m_DetectedObj;
	[SerializeField]
	private OperationObjectController m_mainOperationObj;
	[SerializeField]
	private GameObject m_passObj;
	[SerializeField]
	private Text m_contentText;
	[SerializeField]
	private AudioSource m_correctAS;
	[SerializeField]
	private AudioSource m_incorrectAS;

	[SerializeField]
	private MC_TextController m_mcTextContainer;
	[SerializeField]
	private MC_ImageController m_mcImageContainer;

	[SerializeField]
	private GameObject m_startBtn;

	string m_correctText;
	string m_incorrectText;


	Action m_videoFinishedCallback;
	Action m_audioFinishedCallback;

	/// <summary>
	/// Delayed calls scheduled by ShowAudio are kept here so Pause can cancel just these, by
	/// uniqueId, instead of every tween.
	/// </summary>
	uList<LTDescr> m_mediaLeanTween;

	/// <summary>
	/// Looked up on each access, so m_passObj or one of its children must carry a Text.
	/// </summary>
	Text m_passText
	{
		get
		{
			return m_passObj.GetComponentInChildren<Text>();
		}
	}

	public void Init()
	{
		Log ("Init");

		m_mediaLeanTween = new uList<LTDescr> ();

		m_focusMode.InitFocusMode ();
	}

	public void SetVideoFinishedCallback(Action _videoFinishedCallback)
	{
		m_videoFinishedCallback = _videoFinishedCallback;
	}

	public void SetAudioFinishedCallback(Action _audioFinishedCallback)
	{
		m_audioFinishedCallback = _audioFinishedCallback;
	}

	/// <summary>
	/// The promise is already settled when returned. It resolves if assigning the file name
	/// succeeds, or is rejected with whatever exception the assignment throws.
	/// </summary>
	public Promise SetVideo(string _url)
    {
        Log("SetVideo : " + _url);

	
		Promise promise = new Promise ();
		try 
		{
			m_mainOperationObj.GetMediaPlaterCtrl.m_strFileName = _url;
			promise.Resolve();
		} 
		catch(Exception ex) 
		{
			promise.Reject(ex);
		}
    
        return promise;
    }

	/// <summary>
	/// Either tracking object may be absent, and each null check skips only the missing one.
	/// </summary>
	public void SetDetectedObjActive (bool _active)
    {
		// Image Tracking
		if ( m_DetectedObj != null )
		{
			m_DetectedObj.SetActive(_active);
		}

		// Object Tracking
		if ( m_mainOperationObj != null )
        {
			m_mainOperationObj.GetDetectObj.SetActive (_active);
        }
    }

    public void Set3DObject(GameObject _gameObject)
    {
        Log("Set3DObject : " +_gameObject.name);
    }

    public void SetSprite(Sprite _spr)
    {
        Log("SetSprite : " + _spr.name);

		m_mainOperationObj.GetImage.sprite = _spr;
    }

    public void SetText(string _text)
    {
        Log("SetText : " + _text);

		m_contentText.text = _text;
    }
    
	public void SetAudio(AudioClip _clip)
    {
		Log ("SetAudio : " + _clip.name);

		m_mainOperationObj.GetAudioSource.clip = _clip;
    }

	public void SetNameActive(bool _active)
	{
		Log ("ShowName : " + _active);

		m_nameContainer.SetActive (_active);
	}

	public void SetTargetName(string name_cn, string name_en)
	{
		Log ("SetTargetName");

		m_nameCn.text = name_cn;
		m_nameEn.text = name_en;
	}

	public void SetUIDeactive()
	{
		Log ("SetAllObjDeactive");

		m_mainOperationObj.GetImage.gameObject.SetActive (false);
		m_contentText.gameObject.SetActive (false);
	}

	public void SetStartBtnActive(bool _active)
	{
		Log ("SetStartBtnActive : " + _active);

		m_startBtn.SetActive (_active);
		SetStartBtnAnimation ();
	}

	/// <summary>
	/// One cycle turns +7.5° in 0.2 s, −15° in 0.4 s, +15° in 0.4 s and −7.5° in 0.2 s. That nets
	/// zero rotation over 1.2 s. After a 1.5 s delay it calls itself again, so it loops every 2.7 s
	/// until LeanTween.cancelAll runs.
	/// </summary>
	public void SetStartBtnAnimation()
	{
		RectTransform rect = m_startBtn.GetComponent<RectTransform> ();
		LeanTween.rotateAround(rect, Vector3.forward, 7.5f, 0.2f).setEaseInQuad().setOnComplete(()=>
			{
				LeanTween.rotateAround(rect, Vector3.forward, -15f, 0.4f).setEaseOutQuad().setOnComplete(()=>
					{
						LeanTween.rotateAround(rect, Vector3.forward, 15f, 0.4f).setEaseOutQuad().setOnComplete(()=>
							{
								LeanTween.rotateAround(rect, Vector3.forward, -7.5f, 0.2f).setEaseInQuad().setOnComplete(()=>
									{
										LeanTween.delayedCall( 1.5f ,SetStartBtnAnimation);
									});
							});
					});
			});
	}

	public void Reset()
	{
		Log ("Reset");

		SetNameActive (false);
		SetDetectedObjActive (false);

		m_nameCn.text = string.Empty;
		m_nameEn.text = string.Empty;

		// This also drops any pending audio-finished delay and the start-button loop.
		LeanTween.cancelAll ();

		m_mcTextContainer.gameObject.SetActive (false);
		m_mcImageContainer.gameObject.SetActive (false);

		m_mainOperationObj.Reset();
	
	}

	#region For Play Media

	public void ShowVideo()
    {
		Log ("ShowVideo");
		m_mainOperationObj.GetVideoManager.SetActive (true);

		// Assigning OnEnd replaces any earlier handler rather than adding one. When the video ends
		// it runs the callback from SetVideoFinishedCallback, if set, and then unloads the player.
		m_mainOperationObj.GetMediaPlaterCtrl.OnEnd = ()=> {
			if (m_videoFinishedCallback != null)
				m_videoFinishedCallback ();

			m_mainOperationObj.GetMediaPlaterCtrl.UnLoad ();
		};
    }

	public void Show3DObject()
	{
		Log ("Show3DObject");

	}

	public void ShowSprite()
	{
		Log ("ShowSprite");

		m_mainOperationObj.GetImage.gameObject.SetActive (true);
	}

	public void ShowText()
    {
		Log ("ShowText");

		m_contentText.gameObject.SetActive (true);
    }

	public void ShowAudio()
    {
		Log ("ShowAudio");

		m_mainOperationObj.GetAudioSource.gameObject.SetActive (true);
		m_mainOperationObj.GetAudioSource.Play ();

		// The finished callback fires after the clip's length in seconds; for example, a 12.5 s
		// clip calls back 12.5 s after Play. A clip must already have been set through SetAudio.
		var tween = LeanTween.delayedCall (m_mainOperationObj.GetAudioSource.clip.length, m_audioFinishedCallback);

		m_mediaLeanTween.Add (tween);
    }
	#endregion

	#region For UI 

	public void OnStartBtnClicked()
	{
		Log ("OnStartBtnClicked");

		// This cancels the start-button loop and any pending audio callback before leaving the
		// scene.
		LeanTween.cancelAll();
		ARSceneManager.Instance.OnLoadMainScene ();
	}

	public void OnBackBtnClicked()
    {
		Log("OnBackBtnClicked");

		LeanTween.cancelAll();
		ARSceneManager.Instance.OnLoadSplashScene();
    }
	#endregion

	public void Pause()
	{
		Log ("Pause");

		// Only the tracked media delays are cancelled. The list is then cleared so a later Pause
		// won't cancel ids that are no longer in use.
		for (int i = 0; i < m_mediaLeanTween.Count; i++) 
		{
			LeanTween.cancel (m_mediaLeanTween [i].uniqueId);
		}

		m_mediaLeanTween.Clear ();

		m_mainOperationObj.GetAudioSource.Stop ();
	}

	/// <summary>
	/// Pause stopped the AudioSource, so this plays the clip again from its start and schedules a
	/// fresh full-length finished callback.
	/// </summary>
	public void Resume()
	{
		Log ("Resume");

		ShowAudio ();
	}

	void Log(string msg)
	{
		Debug.LogFormat ("[ARSceneController] {0}", msg);
	}

	void LogWarning(string msg)
	{
		Debug.LogWarningFormat ("[ARSceneController] {0}", msg);
	}

	void LogError(string msg)
	{
		Debug.LogErrorFormat ("[ARSceneController] {0}", msg);
	}

}
