/*
 * A slide-up picker with one scrolling row for each PickerRowData. Rows are added with AddRow,
 * then built by Init; Toggle slides the sheet in and Close slides it out. OnFinishBtnClicked
 * collects each row's current option in row order and raises m_onFinish with them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Serializable so the event can be wired in the inspector; it carries the chosen option of each
/// row.
/// </summary>
[Serializable]
public class PickerEvent : UnityEvent <List<string>>{}

public class Picker : MonoBehaviour
{
    #region Components

    /// <summary>
    /// Shown while the picker is open; it is hidden only after the closing slide ends.
    /// </summary>
    [SerializeField]
    GameObject m_blocker;
    
    [SerializeField]
    Text pickerText;
    [SerializeField]
    Text placeHolder;

    [Space]
    [SerializeField]
    RectTransform m_picker;
    [SerializeField]
    GameObject m_prefRow;
    [SerializeField]
    RectTransform m_rowsContainer;

    #endregion
    [Space]
    #region Params
    
    [Header("Font")]
    [SerializeField]
    Font m_font;
    [SerializeField]
    Color m_fontColor= Color.black;

    /// <summary>
    /// Only rows added before Init are built, because CreateRow walks this list once.
    /// </summary>
    [Header("Data")]
    uList<PickerRowData> m_pickerRowDatas = new uList<PickerRowData>();
    uList<PickerRow> m_pickerRows = new uList<PickerRow>();
	#endregion
    [Space]
    [Header("Events")]
    [SerializeField]
    PickerEvent m_onFinish;

    /// <summary>
    /// Reused on every click and cleared first, so a listener that keeps the list sees it change on
    /// the next click.
    /// </summary>
    List<string> texts = new List<string>();

    #region Functions

    RectTransform rectTransform
    {
        get { return GetComponent<RectTransform>(); }
    }

    // Use this for initialization
    void Start()
    {
        m_blocker.SetActive(false);
        /*
        Move itself to a screen-hiden position.
        We need to manually setting the blocker & picker
        positionplace at the beginning to make animation
        that slides outside the screen.
        */
        LeanTween.moveLocalY(m_picker.gameObject, -1600, 0);
    }

    /// <summary>
    /// Rows must be added before Init to appear.
    /// </summary>
    public void AddRow(PickerRowData _pickerRowData)
    {
        m_pickerRowDatas.Add(_pickerRowData);
    }

    public void AddRow(string _name, List<string> _options)
    {
        PickerRowData pickerRowData = new PickerRowData();
        pickerRowData.name = _name;
        pickerRowData.options = _options;
        AddRow(pickerRowData);
    }

    public void Init()
    {
        // m_pickerRows is not cleared, so each call to Init adds a further set of rows.
        m_pickerRowDatas.CurrentIndex = 0;
        CreateRow(m_pickerRowDatas.Current, ()=>{
            Debug.Log("[Picker] - Finish");
        });
    }

    public void SetPickerText(string _text)
    {
        // Null or empty text shows the placeholder instead of the label.
        if (string.IsNullOrEmpty(_text))
        {
            pickerText.gameObject.SetActive(false);
            placeHolder.gameObject.SetActive(true);
        }
        else
        {
            pickerText.text = _text;
            pickerText.gameObject.SetActive(true);
            placeHolder.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// This function works recursively.This function will only complete 
    /// until all rows instantiate completed.
    /// </summary>
    void CreateRow(PickerRowData _data, Action _callback)
    {
        Debug.Log("[Picker] - CreateRow");
        GameObject rows = Instantiate(m_prefRow);
        RectTransform rect = rows.GetComponent<RectTransform>();
        // SetParent keeps the world transform by default, so the scale is reset to one afterwards.
        rect.SetParent(m_rowsContainer);
        rect.localScale = Vector3.one;
        rows.GetComponent<PickerRow>().Init(m_rowsContainer.sizeDelta,m_font,m_fontColor,_data);
        m_pickerRows.Add(rows.GetComponent<PickerRow>());
        if (m_pickerRowDatas.CheckNext)
        {
            // MoveNext advances the shared index, so each level builds the next row data until
            // none remain.
            CreateRow(m_pickerRowDatas.MoveNext, _callback);
        }else{
			_callback();
		}
    }

    public void Toggle()
    {
        m_blocker.SetActive(true);
        // Moves from the hidden -1600 to -800 in 0.5 seconds.
        LeanTween.moveLocalY(m_picker.gameObject, -800, 0.5f).setEaseInQuad();
    }

    public void Close()
    {
        LeanTween.moveLocalY(m_picker.gameObject, -1600, 0.5f).setEaseInQuad().setOnComplete(()=> {
            m_blocker.SetActive(false);
        });
    }

    public void OnFinishBtnClicked()
    {
        texts.Clear();
        for(int count=0;count<m_pickerRows.Count;count++)
        {
            // GetCurrentOption may snap a moving row and clamps its index into the option range.
            texts.Add(m_pickerRows[count].GetCurrentOption());
        }
        m_onFinish.Invoke(texts);
    }
    #endregion
}
