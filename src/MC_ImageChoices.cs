/*
 * A picture answer choice. SetAnswer stores the choice's index and media, shows its picture and
 * tints it by index, and gives it a letter label. SetClickedCallback passes the choice itself to
 * the handler, so one handler can serve many choices and read AnswerIdx or Media from the sender.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 選擇題-圖片選項
/// </summary>
public class MC_ImageChoices : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.Image m_choiceImage;

    [SerializeField]
    private Image m_borderImage;

    [SerializeField]
    private Image m_answerImage;

    [SerializeField]
    private Choices.Media m_media;

    [SerializeField]
    private Button m_button;
    public Button Button { get { return m_button; } }

    public int AnswerIdx { get; private set; }

    public Choices.Media Media { get { return m_media; } }

    [SerializeField]
    private Text m_ansText;
    public void SetAnswer(Choices.Media _media, int _answerIdx, Sprite _ansSpr)
    {
        AnswerIdx = _answerIdx;
        m_choiceImage.sprite = _ansSpr;
        m_media = _media;
        //根據不同題目給相應顏色
        m_ansText.color = color[AnswerIdx % 3];
        m_borderImage.color = color[AnswerIdx % 3];
        //設定選擇文字
        m_ansText.text = ((char)(65 + _answerIdx)).ToString();
    }

    //給按鈕獨立CALLBACK
    public void SetClickedCallback(UnityAction<MC_ImageChoices> _unityAction)
    {
        // Each call adds another listener and none are removed, so calling this twice runs the
        // handler twice per click.
        m_button.onClick.AddListener(() =>
        {
            _unityAction(this);
        });
    }

    public void SetAnswerImageActive(bool active)
    {
        m_answerImage.gameObject.SetActive(active);
    }

    private readonly Color[] color = new Color[]
    {
        Constraint.Colors.MC_RED,
        Constraint.Colors.MC_YELLOW,
        Constraint.Colors.MC_BLUE
    };
}
