using UnityEngine;
using UnityEngine.UI;
using RSG;
using Vatio.UI;

/// <summary>
/// Scene Main controller.
/// </summary>
public class MainSceneController : Singleton<MainSceneController> {

    [Header("HUD")]
    [SerializeField]
    SideMenu m_sideMenu;

    [Header("Target Name")]
    [SerializeField]
    GameObject m_nameContainer;
    [SerializeField]
    Text m_nameCn;
    [SerializeField]
    Text m_nameEn;

    [SerializeField]
    Text m_contentText;
    [SerializeField]
    GameObject m_contentTextBG;

    [Header("Media")]
    [SerializeField]
    Image m_image;
    public Image GetImage { get { return m_image; } }

    [SerializeField]
    AudioSource m_audioSource;
    public AudioSource GetAudioSource { get { return m_audioSource; } }

    [SerializeField]
    GameObject m_videoManager;
    public GameObject GetVideoManager { get { return m_videoManager; } }
    /// <summary>
    /// This looks up the child on every access, also while the video manager is hidden, and returns
    /// null if the video manager has no MediaPlayerCtrl beneath it.
    /// </summary>
    public MediaPlayerCtrl GetMediaPlaterCtrl { get { return m_videoManager.GetComponentInChildren<MediaPlayerCtrl>(true); } }
    System.Action m_videoFinishedCallback;
    System.Action m_audioFinishedCallback;

    [SerializeField]
    Image m_videoPauseButton;
    [SerializeField]
    Text m_videoPlayBtnText;
    [SerializeField]
    Sprite m_videoPauseImage;
    [SerializeField]
    Sprite m_videoPlayImage;

    [SerializeField]
    Image m_audioPauseBtn;
    [SerializeField]
    Text m_audioPauseBtnText;
    LTDescr m_audioLeanTween;
    float m_audioPausePosition;

    [Header("MC")]
    [SerializeField]
    GameObject m_passObj;
    /// <summary>
    /// This resolves the first Text under m_passObj on every access, also while it is hidden.
    /// </summary>
    Text m_passText { get { return m_passObj.GetComponentInChildren<Text>(true); } }
    [SerializeField]
    MC_TextController m_mcTextContainer;

    [SerializeField]
    MC_ImageController m_mcImageContainer;

    [SerializeField]
    AudioSource m_correctAS;
    [SerializeField]
    AudioSource m_incorrectAS;
    [SerializeField]
    AudioSource m_mcAudio;

    [SerializeField]
    Button m_replayAudioBtn;

    string m_correctText;
    string m_incorrectText;

    bool m_isMC;

    [Header("Finish Btn")]
    [SerializeField]
    GameObject m_finishBtnContainer;

    #region callback

    public void Init() {
        this.Log("Init");
    }

    public void Finish() {
        this.Log("Finish");
        ShowSprite();
    }

    /// <summary>
    /// Ses the video finished callback.
    /// </summary>
    /// <param name="_videoFinishedCallback">Video finished callback.</param>
    public void SetVideoFinishedCallback(System.Action _videoFinishedCallback) {
        m_videoFinishedCallback = _videoFinishedCallback;
    }

    /// <summary>
    /// Ses the audio finished callback.
    /// </summary>
    /// <param name="_audioFinishedCallback">Audio finished callback.</param>
    public void SetAudioFinishedCallback(System.Action _audioFinishedCallback) {
        m_audioFinishedCallback = _audioFinishedCallback;
    }
    #endregion

    #region Setter
    /// <summary>
    /// Ses the video.
    /// </summary>
    /// <param name="_url">_URL.</param>
    public Promise SetVideo(string _url) {
        this.Log("SetVideo : " + _url);
        var p = new Promise();
        try {

            // The promise is settled synchronously. Any exception while reaching the player, such
            // as a missing MediaPlayerCtrl child, becomes a rejection instead of being thrown.
            GetMediaPlaterCtrl.m_strFileName = _url;

            p.Resolve();
        }
        catch(System.Exception e) {
            p.Reject(e);
        }

        return p;
    }

    /// <summary>
    /// Ses the sprite.
    /// </summary>
    /// <param name="_spr">_spr.</param>
    public void SetSprite(Sprite _spr) {
        this.Log("SetSprite : " + _spr.name);
        GetImage.sprite = _spr;
    }

    /// <summary>
    /// Ses the text.
    /// </summary>
    /// <param name="_text">_text.</param>
    public void SetText(string _text) {
        this.Log("SetText : " + _text);
        m_contentText.text = _text;
    }

    /// <summary>
    /// Ses the audio.
    /// </summary>
    /// <param name="_clip">_clip.</param>
    public void SetAudio(AudioClip _clip) {
        this.Log("SetAudio : " + _clip.name);
        GetAudioSource.clip = _clip;
    }

    public void SetMCImage(string question, uList<Choices> choices, uList<int> correctIdx) {
        this.Log("SetMCImage");
        m_mcImageContainer.SetQA(question, choices, correctIdx);

        // The feedback messages are set again on every question setup, not cached once.
        m_correctText = Constraint.Msg.CorrectMsg;
        m_incorrectText = Constraint.Msg.IncorrectMsg;
    }

    public void SetMCText(string question, uList<Choices> choices, uList<int> correctIdx) {
        this.Log("SetMCText");

        m_mcTextContainer.SetQA(question, choices, correctIdx);
        m_correctText = Constraint.Msg.CorrectMsg;
        m_incorrectText = Constraint.Msg.IncorrectMsg;
    }

    public void SetTargetName(string name_cn, string name_en) {
        this.Log("SetTargetName");

        m_nameCn.text = name_cn;
        m_nameEn.text = name_en;

        // Labels are only ever hidden here, never shown again. An empty name leaves its label
        // inactive for later calls unless something else turns it back on.
        if (string.IsNullOrEmpty(name_cn)) {
            m_nameCn.gameObject.SetActive(false);
        }
        if (string.IsNullOrEmpty(name_en)) {
            m_nameEn.gameObject.SetActive(false);
        }
    }

    public void Reset() {
        this.Log("Reset");
        m_finishBtnContainer.SetActive(false);
        // cancelAll stops every LeanTween timer, including pending MC feedback callbacks and the
        // audio finish timer. As a result, no StartProcess or EnableBtn fires after a reset.
        LeanTween.cancelAll();
        CloseAllObj();
    }

    /// <summary>
    /// Raises the video finished.
    /// </summary>
    void OnVideoFinished() {
        m_videoPauseButton.sprite = m_videoPlayImage;
        m_videoPlayBtnText.text = "播放";

        if (m_videoFinishedCallback != null) {
            m_videoFinishedCallback();
        }
    }

    /// <summary>
    /// Raises the audio finished.
    /// </summary>
    void OnAudioFinished() {
        this.Log("OnAudioFinished");

        m_audioPausePosition = 0;

        // The audio button shares the video play and pause sprites.
        m_audioPauseBtn.sprite = m_videoPlayImage;
        m_audioPauseBtnText.text = "播放";

        if (m_audioFinishedCallback != null) {
            m_audioFinishedCallback();
        }
    }

    #endregion

    #region Show/Close
    /// <summary>
    /// Closes all obj.
    /// </summary>
    public void CloseAllObj() {
        this.Log("CloseAllObj");
        m_mcTextContainer.Reset();
        m_mcImageContainer.Reset();

        GetVideoManager.SetActive(false);
        GetAudioSource.gameObject.SetActive(false);
        m_contentTextBG.gameObject.SetActive(false);
        m_mcTextContainer.gameObject.SetActive(false);
        m_mcImageContainer.gameObject.SetActive(false);
        m_replayAudioBtn.gameObject.SetActive(false);

        // Stop is called here on the source that was just deactivated.
        GetAudioSource.Stop();
    }

    /// <summary>
    /// Shows the name.
    /// </summary>
    public void ShowName() {
        this.Log("ShowName");

        m_nameContainer.SetActive(true);
    }

    /// <summary>
    /// Shows the video.
    /// </summary>
    public void ShowVideo() {
        this.Log("ShowVideo");

        m_videoPauseButton.sprite = m_videoPauseImage;
        m_videoPlayBtnText.text = "暂停";

        GetVideoManager.SetActive(true);
        // OnEnd is replaced on every ShowVideo rather than added to, so only one handler exists.
        // Seeking to 0 after the callback leaves the video ready to start from the beginning on
        // the next Play.
        GetMediaPlaterCtrl.OnEnd = ()=> {
            OnVideoFinished();

            GetMediaPlaterCtrl.SeekTo(0);
        };
    }

    /// <summary>
    /// Shows the sprite.
    /// </summary>
    public void ShowSprite() {
        this.Log("ShowSprite");

        GetImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the text.
    /// </summary>
    /// <param name="showSprite">If set to <c>true</c> show sprite.</param>
    public void ShowText(bool showSprite = true) {
        this.Log("ShowText");
        m_contentTextBG.gameObject.SetActive(true);

        if (showSprite) {
            ShowSprite();
        }
    }

    /// <summary>
    /// Shows the audio.
    /// </summary>
    /// <param name="showSprite">If set to <c>true</c> show sprite.</param>
    public void ShowAudio(bool showSprite = true) {
        this.Log("ShowAudio");

        m_audioPausePosition = 0;

        GetAudioSource.gameObject.SetActive(true);
        GetAudioSource.Play();

        m_audioPauseBtn.sprite = m_videoPauseImage;
        m_audioPauseBtnText.text = "暂停";

        if (showSprite) {
            ShowSprite();
        }

        // An AudioSource raises no end event, so a LeanTween timer of the clip's length stands in
        // for it. The timer is kept so that pause and replay can cancel it.
        m_audioLeanTween = LeanTween.delayedCall(GetAudioSource.clip.length, OnAudioFinished);
    }

    /// <summary>
    /// MC Play audio and call callback
    /// </summary>
    /// <param name="ac"></param>
    /// <param name="mediaFinishCallback"></param>
    public void ShowMCAudio(AudioClip ac, System.Action mediaFinishCallback) {
        this.Log("ShowMCAudio");

        m_mcAudio.clip = ac;
        m_mcAudio.Play();

        // This timer is not stored, so only Reset's cancelAll can stop it.
        LeanTween.delayedCall(ac.length, mediaFinishCallback);
    }

    /// <summary>
    /// Shows the MCI mage.
    /// </summary>
    /// <param name="showSprite">If set to <c>true</c> show sprite.</param>
    public void ShowMCImage(bool showSprite = true) {
        this.Log("ShowMCImage");

        m_mcImageContainer.gameObject.SetActive(true);
        m_replayAudioBtn.gameObject.SetActive(true);
        m_replayAudioBtn.enabled = true;

        m_isMC = true;

        if (showSprite) {
            ShowSprite();
        }
    }

    /// <summary>
    /// Shows the MCT ext.
    /// </summary>
    /// <param name="showSprite">If set to <c>true</c> show sprite.</param>
    public void ShowMCText(bool showSprite = true) {
        this.Log("ShowMCText");

        m_mcTextContainer.gameObject.SetActive(true);
        m_replayAudioBtn.gameObject.SetActive(true);
        m_replayAudioBtn.enabled = true;

        m_isMC = true;

        if (showSprite) {
            ShowSprite();
        }
    }

    /// <summary>
    /// Response for right answer actions
    /// </summary>
    /// <param name="choice"></param>
    public void ShowMCCorrect(MC_TextChoices choice) {
        this.Log("ShowMCCorrect");

        m_passText.text = m_correctText;
        m_passObj.SetActive(true);

        // Replay is disabled while feedback plays, so MoveOperationBackward cannot run in the
        // middle of it. The finish callback enables it again.
        m_replayAudioBtn.enabled = false;

        var finishCallback = new System.Action(()=> {

            m_replayAudioBtn.enabled = true;

            // Step AR process envoke next process
            Singleton<MainSceneManager>.Instance.StartProcess();

            m_mcTextContainer.EnableBtn();

        });

        // If the choice has its own media, that clip plays and then the callback runs. Otherwise
        // the default correct sound plays and the callback is timed to that sound's length.
        if (choice.Media != null) {
            Singleton<OperationsHelper>
                .Instance
                .Load(choice.Media)
                .Done((ac) => {
                    ShowMCAudio(ac, finishCallback);
                });
        }
        else {
            m_correctAS.PlayOneShot(m_correctAS.clip);
            LeanTween.delayedCall(m_correctAS.clip.length, finishCallback);
        }
    }

    /// <summary>
    /// Responses for right choice
    /// </summary>
    /// <param name="choice"></param>
    public void ShowMCCorrect(MC_ImageChoices choice) {
        this.Log("ShowMCCorrect");

        m_passText.text = m_correctText;
        m_passObj.SetActive(true);

        m_replayAudioBtn.enabled = false;

        var finishCallback = new System.Action(()=> {

            m_replayAudioBtn.enabled = true;

            // Step AR process envoke next process
            Singleton<MainSceneManager>.Instance.StartProcess();

            m_mcImageContainer.EnableBtn();
        });

        if (choice.Media != null) {
            Singleton<OperationsHelper>
                .Instance
                .Load(choice.Media)
                .Done((ac) => {
                    ShowMCAudio(ac, finishCallback);
                });
        }
        else {
            m_correctAS.PlayOneShot(m_correctAS.clip);
            LeanTween.delayedCall(m_correctAS.clip.length, finishCallback);
        }
    }

    /// <summary>
    /// Response for wrong answers
    /// </summary>
    /// <param name="choice"></param>
    public void ShowMCIncorrect(MC_TextChoices choice) {
        this.Log("ShowMCIncorrect");

        m_passText.text = m_incorrectText;
        m_passObj.SetActive(true);

        m_replayAudioBtn.enabled = false;

        // The incorrect sound always plays, after the choice's own audio if it has any. The answer
        // image is hidden and input restored only once that sound has finished.
        var finishCallback = new System.Action(()=> {
            m_incorrectAS.PlayOneShot(m_incorrectAS.clip);

            LeanTween.delayedCall(m_incorrectAS.clip.length, ()=> {
                choice.SetAnswerImageActive(false);

                m_replayAudioBtn.enabled = true;

                m_mcTextContainer.EnableBtn();
            });
        });

        if (choice.Media != null) {
            Singleton<OperationsHelper>
                .Instance
                .Load(choice.Media)
                .Done((ac) => {
                    ShowMCAudio(ac, finishCallback);
                });
        }
        else {
            // With no choice media, the incorrect sound starts at once.
            finishCallback();
        }
    }

    /// <summary>
    /// Response for wrong choices
    /// </summary>
    /// <param name="choice"></param>
    public void ShowMCIncorrect(MC_ImageChoices choice) {
        this.Log("ShowMCIncorrect");

        m_passText.text = m_incorrectText;
        m_passObj.SetActive(true);

        m_replayAudioBtn.enabled = false;

        var finishCallback = new System.Action(()=> {
            m_incorrectAS.PlayOneShot(m_incorrectAS.clip);

            LeanTween.delayedCall(m_incorrectAS.clip.length, ()=> {
                choice.SetAnswerImageActive(false);

                m_replayAudioBtn.enabled = true;

                m_mcImageContainer.EnableBtn();
            });

        });

        if (choice.Media != null) {
            Singleton<OperationsHelper>
                .Instance
                .Load(choice.Media)
                .Done((ac) => {
                    ShowMCAudio(ac, finishCallback);
                });
        }
        else {
            finishCallback();
        }

    }
    #endregion

    #region Handling Buttons

    public virtual void OnReplayAudioBtnClicked() {
        this.Log("OnReplayAudioBtnClicked");

        m_passObj.SetActive(false);

        Singleton<MainSceneManager>.Instance.MoveOperationBackward();
    }

    /// <summary>
    /// Raises the restart button clicked event.
    /// </summary>
    public virtual void OnRestartBtnClicked() {
        this.Log("OnRestartBtnClicked");

        // The manager is reset before StartProcess, so the process starts from a cleared state.
        Singleton<MainSceneManager>.Instance.Reset();
        Singleton<MainSceneManager>.Instance.StartProcess();
    }

    /// <summary>
    /// Raises the back button clicked event.
    /// </summary>
    public virtual void OnBackBtnClicked() {
        this.Log("OnBackBtnClicked");

        // Back is ignored until MainSceneManager reports that loading has finished.
        if (!Singleton<MainSceneManager>.Instance.isLoadFinished) {
            return;
        }

        m_finishBtnContainer.SetActive(false);
        // unRegister MainScene AR process
        Singleton<OperationsHelper>.Instance.UnRegisterHelper();
        // Close side menu
        CloseSideMenu();

        Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.LocalAR, true, true);
    }

    /// <summary>
    /// Raises the video pause button clicked event.
    /// </summary>
    public virtual void OnVideoPauseBtnClicked() {
        this.Log("OnVideoPauseBtnClicked");

        if (!GetMediaPlaterCtrl.GetCurrentState().Equals(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)) {
            GetMediaPlaterCtrl.Play();

            m_videoPauseButton.sprite = m_videoPauseImage;
            m_videoPlayBtnText.text = "暂停";
        }
        else {
            GetMediaPlaterCtrl.Pause();

            m_videoPauseButton.sprite = m_videoPlayImage;
            m_videoPlayBtnText.text = "播放";
        }

    }

    /// <summary>
    /// Raises the video replay button clicked event.
    /// </summary>
    public virtual void OnVideoReplayBtnClicked() {
        this.Log("OnVideoReplayBtnClicked");

        m_videoPauseButton.sprite = m_videoPauseImage;
        m_videoPlayBtnText.text = "暂停";

        GetMediaPlaterCtrl.Stop();
        // Stop followed by Play restarts the video from the start instead of resuming it.
        GetMediaPlaterCtrl.Play();
    }

    /// <summary>
    /// Raises the audio pause button clicked event.
    /// </summary>
    public virtual void OnAudioPauseBtnClicked() {
        this.Log("OnAudioPauseBtnClicked");

        // The button toggles on isPlaying. A clip that ended by itself is not playing, so the next
        // press takes this branch and starts it again from the beginning.
        if (!GetAudioSource.isPlaying) {
            // set position and play 
            // should replay audio
            GetAudioSource.time = m_audioPausePosition;
            GetAudioSource.Play();

            // Initial display btn, text
            m_audioPauseBtn.sprite = m_videoPauseImage;
            m_audioPauseBtnText.text = "暂停";

            // Delay call audio connect with MC process
            m_audioLeanTween = LeanTween.delayedCall(
                                   GetAudioSource.clip.length - m_audioPausePosition,
                                   OnAudioFinished
                               );
        }
        else {
            // record current position and pause
            // can replay audio
            m_audioPausePosition = GetAudioSource.time;
            GetAudioSource.Pause();

            m_audioPauseBtn.sprite = m_videoPlayImage;
            m_audioPauseBtnText.text = "播放";

            // Cancel MC delaycall
            LeanTween.cancel(m_audioLeanTween.uniqueId);
        }
    }

    /// <summary>
    /// Raises the audio replay button clicked event.
    /// </summary>
    public virtual void OnAudioReplayBtnClicked() {
        this.Log("OnAudioReplayBtnClicked");

        GetAudioSource.Stop();
        GetAudioSource.Play();

        // Cancel MC delaycall
        LeanTween.cancel(m_audioLeanTween.uniqueId);

        // Initial display btn, text
        m_audioPauseBtn.sprite = m_videoPauseImage;
        m_audioPauseBtnText.text = "暂停";

        // Delay call audio connect with MC process
        m_audioLeanTween = LeanTween.delayedCall(GetAudioSource.clip.length, OnAudioFinished);
    }

    void CloseSideMenu() {
        // Initial withou side menu action
        m_sideMenu.enabled = false;

        // Close unfolded side menu
        if (m_sideMenu.CurrentMenuState != SideMenu.MenuState.Closed)
            m_sideMenu.Toggle(true);
    }

    #endregion

    #region Log

    void Log(string msg) {
        Debug.LogFormat("[MainSceneController] {0}", msg);
    }

    void LogWarning(string msg) {
        Debug.LogWarningFormat("[MainSceneController] {0}", msg);
    }

    void LogError(string msg) {
        Debug.LogErrorFormat("[MainSceneController] {0}", msg);
    }
    #endregion
}
