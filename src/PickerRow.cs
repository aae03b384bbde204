using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

/// <summary>
/// One scrolling column of options; the selected index moves by relative steps.
/// </summary>
public class PickerRow : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_optionsContainer;
    [SerializeField]
    private Text m_title;

    [SerializeField]
    private GameObject m_perfOption;
    private List<string> m_optionDatas;

    private List<PickerOption> m_options = new List<PickerOption>();

    private string m_currentOption;
    private int m_currentIndex = 0;

    private Vector2 m_screenSize;

    public void Init(Vector2 _size,Font _font,Color _fontColor, PickerRowData pickerRowData)
    {
		// Row height is fixed at 275; only the width comes from the container.
		m_screenSize = new Vector2(_size.x, 275);
        m_title.text = pickerRowData.name;
        for (int count = 0; count < pickerRowData.options.Count; ++count)
        {
            CreateOption(pickerRowData.options[count], _font, _fontColor);
        }

        m_currentIndex = 0;
        SetCurrentOption();
        scroll(0);
    }

    private void CreateOption(string _optionName,Font _font, Color _fontColor)
    {
        GameObject option = Instantiate(m_perfOption);
        RectTransform rect = option.GetComponent<RectTransform>();
        rect.SetParent(m_optionsContainer);
        rect.localScale = Vector3.one;
        option.GetComponent<PickerOption>().Init(_optionName,_font, _fontColor ,m_screenSize.x);
        m_options.Add(option.GetComponent<PickerOption>());
    }

    public string GetCurrentOption()
    {
        return m_currentOption;
    }

    private void SetCurrentOption()
    {
        m_currentOption = m_options[m_currentIndex].Text;
    }

    /// <summary>
    /// The argument is an offset added to the current index, not an absolute index.
    /// </summary>
    public void Snap(int i)
    {
        scroll(i);
    }

    void updateOptions()
    {
        foreach (PickerOption pickerOption in m_options)
        {
            Animator animator = pickerOption.GetComponentInChildren<Animator>();
            animator.SetInteger("Selected", 0);
        }

        Animator animator2 = m_options[m_currentIndex].GetComponentInChildren<Animator>();
        animator2.SetInteger("Selected", 1);
    }

    /// <summary>
    /// No bounds check; an offset that moves the index outside 0 to Count - 1 fails in
    /// updateOptions.
    /// </summary>
    void scroll(int i)
    {
        m_currentIndex += i;
		
		updateOptions();
		// Offset is height/4 * (1 - Count + 2*index); with 275 height and 3 options, index 0 gives
		// -137.5, index 1 gives 0 and index 2 gives 137.5.
		m_optionsContainer.DOLocalMoveY((m_screenSize.y / 4) * ((1 - m_options.Count) + (2 * m_currentIndex)), 0.3f).SetEase(Ease.OutQuart);
        
		SetCurrentOption();
    }
}
