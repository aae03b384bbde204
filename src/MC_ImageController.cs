/*
 * Shows a multiple-choice question whose options are images. SetQA stores the question, options
 * and correct indices, creates one prefab per option under the container, and resolves its promise
 * once all are built. Each option reports clicks to OnAnswerClicked. That locks the options, marks
 * the clicked one and tells MainSceneManager whether its index is correct. Reset destroys the
 * created options so the next SetQA starts from an empty set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MC_ImageController : MonoBehaviour {

    #region inspector

    [SerializeField] Text m_question;
    [SerializeField] RectTransform m_choicesContainer;
    [SerializeField] GameObject m_choicesPref;

    #endregion
    /// <summary>
    /// Null before the first SetQA and after Reset; Reset, DisableBtn and EnableBtn check for that.
    /// </summary>
    uList< MC_ImageChoices > m_imageChoicesController;

    uList< Choices > m_choices;
    /// <summary>
    /// Indices into m_choices, compared with each option's AnswerIdx; more than one may be listed.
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
    /// CreateChoices runs synchronously, so the returned promise is already resolved. Options from
    /// an earlier call stay in the container unless Reset ran first.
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
    /// Resolves with the clip from OperationsHelper.Load; only the success path is passed on
    /// through Done.
    /// </summary>
    public RSG.Promise< AudioClip> GetAudio( Choices.Media _media ) {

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

        m_imageChoicesController = new uList<MC_ImageChoices>();
        for ( int i = 0 ;i < m_choices.Count; i ++ ) {
            var sprite = m_choices[i].spr;

            var choicesClone = GameObject.Instantiate( m_choicesPref );
            RectTransform choicesCloneRect = choicesClone.GetComponent< RectTransform >();
            // SetParent keeps world scale by default, so localScale is set back to one afterwards.
            choicesCloneRect.SetParent( m_choicesContainer );
            choicesCloneRect.localScale = Vector3.one;

            var controller = choicesClone.GetComponent< MC_ImageChoices >();
            // The loop index i becomes the option's AnswerIdx, later matched against m_correctIdx.
            controller.SetAnswer( m_choices[ i ].media , i , sprite );
            controller.SetClickedCallback( OnAnswerClicked );

            m_imageChoicesController.Add( controller );
        }
        callback();
    }

    public void Reset() {

        if( m_imageChoicesController == null ) {
            return;
        }
        var arr = m_imageChoicesController.ToArray();
        if( arr.Length > 0 ) {
            for( int i = 0 ;i < arr.Length; ++i ) {
                // Destroy is deferred to the end of the frame, so the objects disappear after this
                // method returns.
                GameObject.Destroy( arr[ i ].gameObject );
            }
        }
        m_imageChoicesController = null;
    }

    /// <summary>
    /// 禁用按鈕
    /// </summary>
    public void DisableBtn() {
        if( m_imageChoicesController == null ) {
            return;
        }

        for( int i = 0 ;i < m_imageChoicesController.Count; i ++ ) {
            m_imageChoicesController[ i ].Button.enabled = false;
        }
    }

    /// <summary>
    /// 啟用按鈕
    /// </summary>
    public void EnableBtn() {
        if( m_imageChoicesController == null ) {
            return;
        }

        for( int i = 0 ;i < m_imageChoicesController.Count; i ++ ) {
            m_imageChoicesController[ i ].Button.enabled = true;
        }
    }

    /// <summary>
    /// 選項回答事件
    /// </summary>
    public void OnAnswerClicked( MC_ImageChoices choiceBtn ) {

        // 禁用按鈕
        DisableBtn();

        // 關閉所有答案提示
        for( int i = 0 ;i < m_imageChoicesController.Count; i ++ ) {
            m_imageChoicesController[ i ].SetAnswerImageActive( false );
        }
        choiceBtn.SetAnswerImageActive( true );

        // 通知題庫系統
        if( m_correctIdx.Contains( choiceBtn.AnswerIdx ) ) {
            // Example: with correct indices {2}, clicking option 2 calls OnMCCorrect, and any
            // other option calls OnMCIncorrect.
            MainSceneManager.Instance.OnMCCorrect( choiceBtn );
        } else {
            MainSceneManager.Instance.OnMCIncorrect( choiceBtn );
        }
    }

    #endregion
}
