using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 輪盤ROW的logic
/// </summary>
[Serializable]
public class PickerRow : MonoBehaviour
{
    /// <summary>
    /// Each option cell is one fifth of the container height, set in Init, so five cells fit in the
    /// visible area.
    /// </summary>
    [SerializeField]
    private GameObject m_prefOptionText; // 輪盤選項
    private PickerRow.ScrollState m_scrollState;
    private PickerRowData m_data;
    private ScrollRect m_scrollRect;
    private RectTransform m_container;
    private Font m_font;
    private Color m_fontColor;
    private int CurrentCellIndex = 0;
    private Vector2 m_cellSize;
    private readonly float m_minVelocityY = 30f;

    public PickerRow()
    {
    }

    /// <summary>
    /// Stable means the row is at rest, Moving means it is being dragged or coasting, and Fixing
    /// means the snap tween is running.
    /// </summary>
    public enum ScrollState
    {
        Stable,
        Moving,
        Fixing
    }

    /// <summary>
    /// 初始化輪盤資訊
    /// </summary>
    /// <param name="_containerSize">輪盤大小</param>
    /// <param name="_font">輪盤字體</param>
    /// <param name="_fontColor">輪盤字體顏色</param>
    /// <param name="_data">輪盤資料</param>
    public void Init(Vector2 _containerSize, Font _font, Color _fontColor, PickerRowData _data)
    {
        // Call this once per row. Every call adds more cells to the same content and grows its
        // height again.
        m_data = _data;
        m_font = _font;
        m_fontColor = _fontColor;
        m_scrollRect = GetComponent<ScrollRect>();
        m_container = m_scrollRect.content;
        // Five cells fill the container. For example, a 300-high container gives 60-high cells.
        m_cellSize = new Vector2(_containerSize.x, _containerSize.y * 0.2f);
        StartGenerateOption();
    }

    /// <summary>
    /// 產生輪盤
    /// </summary>
    private void StartGenerateOption()
    {
        // empty option
        CreateOption(0);
        // empty option
        CreateOption(1);

        // Two empty cells go before and after the options so that the first and last option can
        // still reach the centre of a five-cell window. Option i lands at cell i + 2.
        for (int i = 0; i < m_data.options.Count; i++)
        {
            CreateOption(i + 2, m_data.options[i]);
        }

        CreateOption(m_data.options.Count + 2);
        CreateOption(m_data.options.Count + 3);
    }

    /// <summary>
    /// 建構輪盤cell
    /// </summary>
    /// <param name="idx">cell index</param>
    /// <param name="_optionText">輪盤內容</param>
    private void CreateOption(int idx, string _optionText = "")
    {
        // Create  object instance
        GameObject _objOption = Instantiate(m_prefOptionText);

        _objOption.name = _optionText.Equals(string.Empty) ? "offsetEmptyOption" : _optionText;

        //Get Text component
        Text _textComponent = _objOption.GetComponent<Text>();
        //Set the selected font to the text component
        _textComponent.font = m_font;
        //Set the selected font color to the text component
        _textComponent.color = m_fontColor;
        //Set Text Align
        _textComponent.alignment = TextAnchor.MiddleCenter;

        //Get the Rect transform component and change some of its property
        RectTransform _rectTransform = _objOption.GetComponent<RectTransform>();
        // Width 0 relies on the prefab's anchors to stretch the text across the content. Only the
        // height is set here.
        _rectTransform.sizeDelta = new Vector2(0f, Mathf.Abs(m_cellSize.y));
        _rectTransform.SetParent(m_container);
        _rectTransform.localScale = Vector3.one;
        // Cells stack downward from the content's origin. For example, cell 3 with 60-high cells
        // sits at y = -180.
        _rectTransform.localPosition = new Vector3(0f, -(idx * Mathf.Abs(m_cellSize.y)), 0f);

        //Set Text value and font size
        _textComponent.text = _optionText;
        // The font size is fixed and does not scale with the cell height.
        _textComponent.fontSize = 70;

        //Adjust the container size depending on option size.
        m_container.sizeDelta = new Vector2(m_container.sizeDelta.x, m_container.sizeDelta.y + Mathf.Abs(m_cellSize.y));
    }

    /// <summary>
    /// 滾動終止
    /// </summary>
    /// <param name="_callback"></param>
    private void OnStopMovement(Action _callback = null)
    {
        // Moving to Fixing first makes OnValueChange ignore the scroll events raised by the snap
        // tween below.
        m_scrollState = PickerRow.ScrollState.Fixing;
        m_scrollRect.StopMovement();

        float cellHeight = Mathf.Abs(m_cellSize.y);
        // Rounds the content offset to the nearest whole cell. For example, y = 130 with 60-high
        // cells gives index 2, and the tween then moves the content to exactly 120.
        CurrentCellIndex = Mathf.RoundToInt(m_container.localPosition.y / cellHeight);

        LeanTween.moveLocalY(m_container.gameObject, CurrentCellIndex * cellHeight, 0.25f).setOnComplete(() =>
        {
            m_scrollState = PickerRow.ScrollState.Stable;

            if (_callback != null)
            {
                _callback();
            }
        });
    }

    /// <summary>
    /// 取得當前選項
    /// </summary>
    /// <returns>選項</returns>
    public string GetCurrentOption()
    {
        // Clamps the index into the options range before it is used to read the list.
        Action _stopCallback = () =>
        {
            if (CurrentCellIndex < 0)
                CurrentCellIndex = 0;
            else if (CurrentCellIndex > m_data.options.Count - 1)
                CurrentCellIndex = m_data.options.Count - 1;
        };

        // The clamp runs at once. While the row is Moving, it runs again when the snap tween
        // completes.
        if (m_scrollState.Equals(PickerRow.ScrollState.Moving))
            OnStopMovement(_stopCallback);
        _stopCallback();

        return m_data.options[CurrentCellIndex];
    }

    /// <summary>
    /// 滾動值改變
    /// </summary>
    /// <param name="value"></param>
    public void OnValueChange(Vector2 value)
    {
        // Scroll events raised by the snap tween must not restart the Moving state.
        if (m_scrollState.Equals(PickerRow.ScrollState.Fixing))
            return;

        float _velocityY = Mathf.Abs(m_scrollRect.velocity.y);

        // A row that was moving and has slowed below 30 units per second on y snaps to the nearest
        // cell. Any faster motion, or the first event after rest, marks it Moving.
        if (_velocityY < m_minVelocityY && m_scrollState == PickerRow.ScrollState.Moving)
        {
            m_scrollState = PickerRow.ScrollState.Stable;
            OnStopMovement();
        }
        else
        {
            m_scrollState = PickerRow.ScrollState.Moving;
        }
    }
}
