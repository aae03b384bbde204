/*
 * Drives the local AR scene's UI and media: the target name labels, the start button's wobble
 * animation, the video player, the audio source and the AR code link. Callers run Init first, then
 * push content through the Set and Show methods, and call Pause, Resume, Stop or Reset as the
 * scene changes. Audio completion is signalled by a LeanTween delayed call timed to the clip
 * length, kept in m_mediaLeanTween so Stop and Pause can cancel it. Video completion goes through
 * the player's OnEnd hook. The start and back buttons cancel all tweens, close the side menu and
 * hand scene loading to LocalARSceneManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LocalARSceneController : Singleton< LocalARSceneController > {

    #region inspector
    [Header("Target Name")]
    [SerializeField] GameObject m_nameContainer;
    [SerializeField] Text m_nameCn;
    [SerializeField] Text m_nameEn;

    [Header("FocusMode")]
    [SerializeField] FocusMode m_focusMode;

    [Header("Object")]
    [SerializeField] Vatio.UI.SideMenu m_sideMenu;
    [SerializeField] MediaPlayerCtrl m_mediaPlayerCtrl;
    [SerializeField] AudioSource m_audioPlayer;
    [SerializeField] GameObject m_startBtn;

    [SerializeField] Text m_arCodeLink;
    #endregion
    /// <summary>
    /// Invoked when a shown video ends; while null, nothing is called.
    /// </summary>
    Action m_videoFinishedCallback;
    /// <summary>
    /// Invoked once the clip length has elapsed after ShowAudio, which only schedules that timer if
    /// this is set at the moment it runs.
    /// </summary>
    Action m_audioFinishedCallback;

    /// <summary>
    /// Delayed calls started by ShowAudio; Stop and Pause cancel each one by uniqueId and then
    /// clear the list. It is created in Init, so Init must run before ShowAudio, Stop or Pause.
    /// </summary>
    uList< LTDescr > m_mediaLeanTween;
    /// <summary>
    /// Holds whichever step of the start button's wobble chain is currently running.
    /// </summary>
    LTDescr m_startBtnLeanTween;

    /// <summary>
    /// Must run before the other media methods, because it creates the tween list they use.
    /// </summary>
    public void Init() {
        Log( "Init" );

        m_mediaLeanTween = new uList<LTDescr>();
        m_focusMode.InitFocusMode();
    }

    public void SetVideoFinishedCallback( Action _videoFinishedCallback ) {
        this.m_videoFinishedCallback = _videoFinishedCallback;
    }

    public void SetAudioFinishedCallback( Action _audioFinishedCallback ) {
        this.m_audioFinishedCallback = _audioFinishedCallback;
    }

    public void SetARCodeLink( string _url ) {
        // An empty or null url hides the link; a non-empty url sets the text and shows it.
        if( _url == null || string.Empty == _url ) {
            m_arCodeLink.gameObject.SetActive( false );
        } else {
            m_arCodeLink.text = _url;
            m_arCodeLink.gameObject.SetActive( true );
        }
    }

    /// <summary>
    /// Only stores the url on the player. The promise settles before it is returned: resolved, or
    /// rejected if the assignment throws. Callers chaining on it therefore continue at once.
    /// </summary>
    public RSG.Promise SetVideo( string _url ) {
        Log( "SetVideo : " + _url );

        RSG.Promise promise = new RSG.Promise();
        try {
            m_mediaPlayerCtrl.m_strFileName = _url;
            promise.Resolve();
        } catch( Exception msg ) {
            promise.Reject( msg );
        }
        return promise;
    }

    /// <summary>
    /// An empty part is hidden but never shown again here; Reset re-activates both labels.
    /// </summary>
    public void SetTargetName( string name_cn , string name_en ) {
        Log( "SetTargetName" );
        m_nameCn.text = name_cn;
        m_nameEn.text = name_en;

        if( string.IsNullOrEmpty( name_cn ) )
            m_nameCn.gameObject.SetActive( false );

        if( string.IsNullOrEmpty( name_en ) )
            m_nameEn.gameObject.SetActive( false );
    }

    public void SetStartBtnActive( bool _active ) {
        Log( "SetStartBtnActive : " + _active );
        // Clears any tilt left by an interrupted wobble so the button always appears upright.
        m_startBtn.GetComponent< RectTransform >().localRotation = Quaternion.identity;
        m_startBtn.SetActive( _active );
    }

    /// <summary>
    /// One wobble cycle turns +7.5, -15, +15 and -7.5 degrees about z, 0 net, over 0.2+0.4+0.4+0.2
    /// = 1.2 s. It then waits 1.5 s and calls itself, so it repeats until the tweens are cancelled,
    /// for example by the LeanTween.cancelAll in Reset or in the button handlers.
    /// </summary>
    public void StartBtnAnimation() {

        RectTransform rect = m_startBtn.GetComponent< RectTransform >();
        m_startBtnLeanTween = LeanTween.rotateAround( rect , Vector3.forward , 7.5f , 0.2f ).setEaseInQuad().setOnComplete( () => {
            m_startBtnLeanTween = LeanTween.rotateAround( rect , Vector3.forward , -15f , 0.4f ).setEaseOutQuad().setOnComplete( () => {
                m_startBtnLeanTween = LeanTween.rotateAround( rect , Vector3.forward , 15f , 0.4f ).setEaseOutQuad().setOnComplete( () => {
                    m_startBtnLeanTween = LeanTween.rotateAround( rect , Vector3.forward , -7.5f , 0.2f ).setEaseInQuad().setOnComplete( () => {
                        m_startBtnLeanTween = LeanTween.delayedCall( 1.5f , StartBtnAnimation );
                    } );
                } );
            } );
        } );
    }

    public void Reset() {
        Log( "Reset" );

        // set the target's name
        m_nameCn.text = string.Empty;
        m_nameEn.text = string.Empty;
        m_nameCn.gameObject.SetActive( true);
        m_nameEn.gameObject.SetActive( true );

        // clear tween
        LeanTween.cancelAll();
        if( m_startBtnLeanTween != null ) {
            m_startBtnLeanTween = null;
        }
        // unload mediaplayer
        m_mediaPlayerCtrl.gameObject.SetActive( false );
    }

    /// <summary>
    /// OnEnd is replaced on each call, so only the latest handler fires. It runs the video callback
    /// first and then unloads the player.
    /// </summary>
    public void ShowVideo( string _url ) {

        Log( "ShowVideo" );
        m_mediaPlayerCtrl.gameObject.SetActive( true );
        m_mediaPlayerCtrl.m_strFileName = _url;
        m_mediaPlayerCtrl.OnEnd = () => {
            if( m_videoFinishedCallback != null ) {
                m_videoFinishedCallback();
            }
            m_mediaPlayerCtrl.UnLoad();
        };
    }

    public void ShowName( string name_cn , string name_en ) {
        m_nameContainer.SetActive( true );
        m_nameCn.text =name_cn;
        m_nameEn.text = name_en;
    }

    public void ShowSprite(SpriteRenderer spriteRenderer , Sprite spr ) {

        Log( "ShowSprite" );
        spriteRenderer.sprite = spr;
    }

    public void SetAudio( AudioClip clip ) {
        Log( "SetAudio" + clip.length );
        m_audioPlayer.clip = clip;
    }

    /// <summary>
    /// Plays whatever clip SetAudio assigned. The finish callback is tied to a timer of clip.length
    /// seconds, not to playback, so Pause and Stop cancel that timer themselves.
    /// </summary>
    public void ShowAudio() {

        Log( "ShowAudio" );
        if( m_audioPlayer == null ) {
            return;
        }
        m_audioPlayer.clip.LoadAudioData();
        m_audioPlayer.gameObject.SetActive( true );
        m_audioPlayer.Play();

        if( m_audioFinishedCallback != null ) {
            LTDescr leanTween = LeanTween.delayedCall( m_audioPlayer.clip.length , () => {
                m_audioFinishedCallback();
            } );
            m_mediaLeanTween.Add( leanTween );
        }
    }

    public void OnStartBtnClicked() {

        Log( "OnStartBtnClicked" );
        // Cancels all tweens before the scene change so no wobble step or audio timer fires while
        // leaving.
        LeanTween.cancelAll();

        CloseSideMenu();
        LocalARSceneManager.Instance.OnLoadMainScene();
    }

    public void OnBackBtnClicked() {

        Log( "OnBackBtnClicked" );
        LeanTween.cancelAll();

        CloseSideMenu();
        LocalARSceneManager.Instance.OnLoadSplashScene();
    }

    /// <summary>
    /// The tween list is emptied after cancelling so later calls do not cancel ids that are no
    /// longer valid.
    /// </summary>
    public void Stop() {
        Log( "Stop" );

        // cancel media lean tween
        for (int i = 0; i < m_mediaLeanTween.Count; i++) {
            LeanTween.cancel( m_mediaLeanTween[i].uniqueId );
        }
        m_mediaLeanTween.Clear();

        // stop audio and set target name false
        m_audioPlayer.Stop();
        m_nameContainer.SetActive(false);

        // close start btn
        SetStartBtnActive( false );
    }

    /// <summary>
    /// Same steps as Stop. Because AudioSource.Stop is used, Resume later plays the clip from its
    /// start.
    /// </summary>
    public void Pause() {
        Log( "Pause" );

        // cancel media lean tween
        for( int i =0 ;i < m_mediaLeanTween.Count; i ++ ) {
            LeanTween.cancel( m_mediaLeanTween[ i ].uniqueId );
        }

        m_mediaLeanTween.Clear();

        // stop audio and set target name false
        m_audioPlayer.Stop();
        m_nameContainer.SetActive( false );

        // close start btn
        SetStartBtnActive( false );
    }

    /// <summary>
    /// Shows the name and start button again and replays the current clip. No new audio-finished
    /// timer is scheduled here.
    /// </summary>
    public void Resume() {

        Log( "Resume" );

        m_nameContainer.SetActive( true );
        m_audioPlayer.Play();

        SetStartBtnActive( true );
    }


    #region helper

    /// <summary>
    /// Disables the menu component, then toggles it shut only if it is not already closed.
    /// </summary>
    void CloseSideMenu() {
        m_sideMenu.enabled = false;
        if( m_sideMenu.CurrentMenuState != Vatio.UI.SideMenu.MenuState.Closed ) {
            m_sideMenu.Toggle( true );
        }
    }

    // logging
    private void Log( string msg ) {
        // Each message is prefixed with the class name, e.g. "[LocalARSceneController] Init".
        Debug.LogFormat( "[{0}] {1}" , "LocalARSceneController" , msg );
    }

    private void LogWarning( string msg ) {
        Debug.LogWarningFormat( "[{0}] {1}" , "LocalARSceneController" , msg );
    }

    private void LogError( string msg ) {
        Debug.LogErrorFormat( "[{0}] {1}" , "LocalARSceneController" , msg );
    }
    #endregion
}
