/*
 * A text answer choice. SetAnswer stores its index and media, shows the text and tints the
 * background by index. SetClickedCallback hands the choice itself to a shared handler, which can
 * read AnswerIdx, Media or the choices text.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 選擇題-文字選項
/// </summary>
public class MC_TextChoices : MonoBehaviour
{
    [SerializeField]
    private Text m_choices;

    [SerializeField]
    private UnityEngine.UI.Image m_image;

    [SerializeField]
    private Button m_button;
    public Button Button { get { return m_button; } }

    [SerializeField]
    private Choices.Media m_media;


    [SerializeField]
    private Image m_answerImage;


    public int AnswerIdx { get; private set; }

    public Choices.Media Media { get { return m_media; } }

    public string choices { get { return m_choices.text; } }

    public void SetAnswer(Choices.Media _media, int _answerIdx, string _ans)
    {
        AnswerIdx = _answerIdx;
        m_choices.text = _ans;
        m_media = _media;

        //根據不同題目給相應顏色
        m_image.color = color[AnswerIdx % 3];
    }

    //給按鈕獨立CALLBACK
    public void SetClickedCallback(UnityAction<MC_TextChoices> _unityAction)
    {
        // Listeners pile up across calls, so this should be called once per choice.
        m_button.onClick.AddListener(() =>
        {
            _unityAction(this);
        });
    }

    public void SetAnswerImageActive(bool active)
    {
        m_answerImage.gameObject.SetActive(active);
    }

    private readonly Color[] color = new Color[] {
            Constraint.Colors.MC_RED,
            Constraint.Colors.MC_YELLOW,
            Constraint.Colors.MC_BLUE
    };
}
