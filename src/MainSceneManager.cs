/*
 * Runs the main scene's step-by-step playback of the current metadata record, registering itself
 * with OperationsHelper as the IOperationsHelper that receives each step. The Set methods raise
 * per-media flags and hand content to the controller. DownloadFinished shows the flagged parts and
 * clears the flags for the next step. When a step has both audio and video, the sequence advances
 * only after both finish, and StartProcess loads the next step or ends the run. LoadSceneFinish
 * must be called first, since it fills the controller reference every other method uses.
 */
using RSG;
using UnityEngine;
using Vatio.UI;

public class MainSceneManager : Singleton<MainSceneManager>, IOperationsHelper
{
	private		MainSceneController		m_uiController;
	[SerializeField]
	private		SideMenu				m_sideMenu;
	private		ARMetedataModel			m_currentData;
	/// <summary>
	/// Per-step media flags; the Set methods raise them and DownloadFinished reads and then clears
	/// them.
	/// </summary>
	private		bool					haveSprite;
	private		bool					haveAudio;
	private		bool					haveVideo;
	private		bool					haveMCText;
	private		bool					haveMCSprite;
	private		bool					haveText;
    #region Player flags
	/// <summary>
	/// True while started audio or video has not yet reported finishing; each finish callback
	/// checks the other flag before advancing.
	/// </summary>
	private		bool					isAudioPlaying;
	private		bool					isVideoPlaying;
	#endregion

    /// <summary>
    /// Set only once Init has resolved inside LoadSceneFinish.
    /// </summary>
    private bool m_isLoadFinished;
    public bool isLoadFinished { get{ return m_isLoadFinished; } }

    public void LoadSceneFinish() {
		// The side menu stays disabled during setup and is enabled again once Init resolves.
		m_sideMenu.enabled = false;
		m_uiController = Singleton<MainSceneController>.Instance;
		// Init resolves before returning, so this Done body runs at once, within LoadSceneFinish.
		Init().Done (() => {
			m_uiController.SetTargetName (m_currentData.name_cn, m_currentData.name_en);
			m_uiController.ShowName ();
			m_sideMenu.enabled = true;
            m_isLoadFinished = true;
			Singleton<OperationsHelper>.Instance.LoadFirst (true);
			Singleton<SceneHelper>.Instance.CloseLoadingSceneCanvas ();
			// If LoadNext reports false right after the first load, EndProcess finishes the run at
			// once.
			if (!Singleton<OperationsHelper>.Instance.LoadNext ()) {
				EndProcess ();
			}
		});

	}
	/// <summary>
	/// Init this instance.
	/// </summary>
	private Promise Init ()
	{
		Log ("Init");
		var promise = new Promise ();
		#region Media Flags
		haveSprite		= false;
		haveAudio		= false;
		haveVideo		= false;
		haveText		= false;
		haveMCText		= false;
		haveMCSprite	= false;
		#endregion

		// Takes the chosen record from GeneralManager and hands it, with this instance, to
		// OperationsHelper before the finish callbacks are wired.
		m_currentData		= GeneralManager.Instance.currentMetedata;
		Singleton<OperationsHelper>.Instance.RegistrationHelper (this, m_currentData);

		#region PlayerFlags
		isAudioPlaying = false;
		isVideoPlaying = false;
		#endregion

		// Wiring these lets the end of playback drive StartProcess.
		m_uiController.SetAudioFinishedCallback (AudioFinished);
		m_uiController.SetVideoFinishedCallback (VideoFinished);
		Singleton<UMAnalyticsManager>.Instance.onScene (string.Empty);
		promise.Resolve ();
		return promise;
	}

	public void StartProcess ()
	{
		Log ("StartProcess");

		// CheckNext gates the advance; views are cleared before the next step loads.
		if (Singleton<OperationsHelper>.Instance.CheckNext ()) {
			Log ("StartProcess true");
			m_uiController.CloseAllObj ();
			Singleton<OperationsHelper>.Instance.LoadNext ();
		} else {
			Log ("StartProcess false");
			EndProcess ();
		}
	}
	/// <summary>
	/// End the process
	/// </summary>
	private void EndProcess ()
	{
		Log ("EndProcess");
		m_uiController.Finish ();
	}
	public void SetSprite (Sprite spr)
	{
		haveSprite = true;
		m_uiController.SetSprite (spr);
	}
	/// <summary>
	/// Unlike the other media, text is shown at once instead of waiting for DownloadFinished.
	/// </summary>
	public void SetText (string text)
	{
		haveText = true;
		m_uiController.SetText (text);
		m_uiController.ShowText (true);
	}

	public void SetAudio (AudioClip audioClip)
	{
		haveAudio = true;
		m_uiController.SetAudio (audioClip);
	}

	public void SetVideo (string url)
	{
		haveVideo = true;
		m_uiController.SetVideo (url);
	}

	public void SetMCSprite (string question, uList<Choices> choices, uList<int> correctIdx)
	{
		haveMCSprite = true;
		m_uiController.SetMCImage (question, choices, correctIdx);
	}

	public void SetMCText (string question, uList<Choices> choices, uList<int> correctIdx)
	{
		haveMCText = true;
		m_uiController.SetMCText (question, choices, correctIdx);
	}

	public void GetOperationsError ()
	{
		
	}
	/// <summary>
	/// Is called when download all the infomation is finished
	/// </summary>
	public void DownloadFinished ()
	{
		// Playing flags copy the media flags before those are cleared, so the finish callbacks
		// know whether to wait for the other medium.
		isAudioPlaying = haveAudio;
		isVideoPlaying = haveVideo;
		if (haveSprite) {
			m_uiController.ShowSprite ();
		}
		if (haveAudio) {
			m_uiController.ShowAudio (true);
		}
		if (haveVideo) {
			m_uiController.ShowVideo ();
		}
		if (haveMCText) {
			m_uiController.ShowMCText (true);
		}
		if (haveMCSprite) {
			m_uiController.ShowMCImage (true);
		}
		#region Media Flags
		// Cleared so the next step's Set calls start from no media.
		haveSprite		= false;
		haveAudio		= false;
		haveVideo		= false;
		haveText		= false;
		haveMCText		= false;
		haveMCSprite	= false;
		#endregion
	}

	public void OnMCCorrect (MC_TextChoices choice)
	{
		m_uiController.ShowMCCorrect (choice);
	}

	public void OnMCCorrect (MC_ImageChoices choice)
	{
		m_uiController.ShowMCCorrect (choice);
	}

	public void OnMCIncorrect (MC_TextChoices choice)
	{
		m_uiController.ShowMCIncorrect (choice);
	}

	public void OnMCIncorrect (MC_ImageChoices choice)
	{
		m_uiController.ShowMCIncorrect (choice);
	}



	/// <summary>
	/// Example: a step with audio and video sets both flags; if video ends first it clears its flag
	/// and returns, then the audio's end sees video stopped and calls StartProcess.
	/// </summary>
	private void VideoFinished ()
	{
		Log ("VideoFinished");
		isVideoPlaying = false;
		if (isAudioPlaying) {
			return;
		}
		StartProcess ();
	}

	private void AudioFinished ()
	{
		Log ("AudioFinished");
		isAudioPlaying = false;
		if (isVideoPlaying) {
			return;
		}
		StartProcess ();
	}

	/// <summary>
	/// Clears the views and asks OperationsHelper to load the prior step.
	/// </summary>
	public void MoveOperationBackward ()
	{
		m_uiController.CloseAllObj ();
		Singleton<OperationsHelper>.Instance.LoadPrevious ();
	}

	public void Reset ()
	{
		Log ("Reset");
		// Sets the sequence's CurrentIndex back to 0 before resetting the views.
		m_currentData.sequence.CurrentIndex = 0;
		m_uiController.Reset ();
	}

	#region Debug
	/// <summary>
	/// Prefixes the runtime type name, giving "[MainSceneManager] text".
	/// </summary>
	private void Log (string msg)
	{
		UnityEngine.Debug.LogFormat ("[{0}] {1}", GetType (), msg);
	}

	private void LogWarning (string msg)
	{
		UnityEngine.Debug.LogWarningFormat ("[{0}] {1}", GetType (), msg);
	}

	private void LogError (string msg)
	{
		UnityEngine.Debug.LogErrorFormat ("[{0}] {1}", GetType (), msg);
	}
	#endregion

}
