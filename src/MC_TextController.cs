/*
 * Shows a multiple-choice question whose options are text. It works the same way as the image
 * version: SetQA stores the question, options and correct indices, and builds one prefab per
 * option with its text, media and index. Its promise resolves once every option exists. Clicks
 * come back to OnAnswerClicked, which locks the options, marks the choice and reports correct or
 * incorrect to MainSceneManager. Reset destroys the options so that a new question can be built.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MC_TextController : MonoBehaviour {

    string m_generalURL;

    #region inspector

    [SerializeField] Text m_question;
    [SerializeField] RectTransform m_choicesContainer;
    [SerializeField] GameObject m_choicesPref;

    #endregion
    /// <summary>
    /// Null until SetQA and again after Reset; the guarded methods return early in that state.
    /// </summary>
    uList< MC_TextChoices > m_textChoicesController;

    uList< Choices > m_choices;
    /// <summary>
    /// Correct answers as indices into m_choices; several may be correct at once.
    /// </summary>
    uList< int > m_correctIdx;
    
    #region property

    public string Question {
        get {
            return this.m_question.text;
        }
    }
    #endregion

    #region public method

    /// <summary>
    /// The promise is resolved before it is returned, because the options are built synchronously.
    /// Calling it again without Reset adds a second set of options to the container.
    /// </summary>
    public RSG.Promise SetQA( string question , uList<Choices> choices , uList<int> correctIdx
       ) {

        RSG.Promise promise = new RSG.Promise();

        // set question
        m_question.text = question;

        m_correctIdx = correctIdx;
        m_choices = choices;
        CreateChoices( promise.Resolve );

        return promise;
    }

    /// <summary>
    /// Wraps OperationsHelper.Load in a new promise, passing on only the successful clip.
    /// </summary>
    public RSG.Promise<AudioClip> GetAudio( Choices.Media _media ) {

        RSG.Promise< AudioClip > promise = new RSG.Promise< AudioClip >();

        Singleton<OperationsHelper>.Instance.Load( _media )
                                        .Done(
                                            ( ac ) => {
                                                promise.Resolve( ac );
                                            } );

        return promise;
    }

    /// <summary>
    /// 產生所有選項
    /// </summary>
    void CreateChoices( Action callback ) {

        string str = string.Empty;
        m_textChoicesController = new uList< MC_TextChoices >();
        for( int i = 0 ;i < m_choices.Count; i ++ ) {
            str = m_choices[ i ].text;

            var choicesClone = GameObject.Instantiate( m_choicesPref );
            RectTransform choicesCloneRect = choicesClone.GetComponent< RectTransform >();
            choicesCloneRect.SetParent( m_choicesContainer );
            // SetParent keeps the world scale, so the local scale is reset to one to match the
            // container.
            choicesCloneRect.localScale = Vector3.one;

            var controller = choicesClone.GetComponent< MC_TextChoices >();
            // The option gets its position i as its answer index, which OnAnswerClicked checks
            // against m_correctIdx.
            controller.SetAnswer( m_choices[ i ].media , i , str );
            controller.SetClickedCallback( OnAnswerClicked );

            m_textChoicesController.Add( controller );
        }
        callback();
    }

    public void Reset() {
        if( m_textChoicesController == null ) {
            return;
        }
        var arr = m_textChoicesController.ToArray();
        if( arr.Length > 0 ) {
            for( int i = 0 ;i < arr.Length; ++i ) {
                // Objects are destroyed at the end of the frame, not at once.
                GameObject.Destroy( arr[ i ].gameObject );
            }
        }
        // Nulling the list lets the DisableBtn and EnableBtn guards skip an emptied question.
        m_textChoicesController = null;
    }

    /// <summary>
    /// 禁用按鈕
    /// </summary>
    public void DisableBtn() {
        if( m_textChoicesController == null ) {
            return;
        }
        for( int i = 0 ;i < m_textChoicesController.Count; i ++ ) {
            m_textChoicesController[ i ].Button.enabled = false;
        }
    }

    /// <summary>
    /// 啟用按鈕
    /// </summary>
    public void EnableBtn() {
        if( m_textChoicesController == null ) {
            return;
        }
        for( int i = 0 ;i < m_textChoicesController.Count; i ++ ) {
            m_textChoicesController[ i ].Button.enabled = true;
        }
    }

    /// <summary>
    /// 選項回答事件
    /// </summary>
    public void OnAnswerClicked( MC_TextChoices choiceBtn ) {

        // 禁用按鈕
        DisableBtn();

        // 關閉所有答案提示
        for( int i = 0 ;i < m_textChoicesController.Count; i ++ ) {
            m_textChoicesController[ i ].SetAnswerImageActive( false );
        }
        choiceBtn.SetAnswerImageActive( true );

        // 通知題庫系統
        if( m_correctIdx.Contains( choiceBtn.AnswerIdx ) ) {
            // For example, with correct indices {0, 3}, clicking option 3 reports correct and
            // option 1 reports incorrect.
            MainSceneManager.Instance.OnMCCorrect( choiceBtn );
        } else {
            MainSceneManager.Instance.OnMCIncorrect( choiceBtn );
        }
    }

    #endregion
}
