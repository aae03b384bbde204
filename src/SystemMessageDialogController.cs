/*
 * Fills and shows a message dialog with a title, colored message text and one or two buttons, then
 * reports which button closed it. Callers chain Init to restore defaults, then the setters, each
 * of which returns the dialog. The secondary-button flag decides both whether that button shows
 * and where the primary button sits. A button click hands its action to the stored callback, then
 * deactivates the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SystemMessageDialogController : MonoBehaviour
{
    [SerializeField]
    private Text m_titleTxt;
    [SerializeField]
    private Text m_contentTxt;

    [SerializeField]
    private Button m_primaryBtn;
    [SerializeField]
    private Text m_primaryBtnCaption;

    [SerializeField]
    private Button m_secondaryBtn;
    [SerializeField]
    private Text m_secondaryBtnCaption;

    /// <summary>
    /// Reset to false by Init and set only by SetSecondaryButton, so a dialog shows one button
    /// unless the caller asks for two.
    /// </summary>
    private bool m_haveSecondaryButton = false;

    /// <summary>
    /// Optional handler told which button closed the dialog. Init clears it so a reused dialog does
    /// not call an earlier handler.
    /// </summary>
    private Action<CustomDialogAction> onAction;

    #region Getter / Setter

    private string Title
    {
        get { return m_titleTxt.text; }
        set
        {
            // A null or empty title falls back to a default title text, so Init's empty title
            // still shows that default.
            m_titleTxt.text = string.IsNullOrEmpty(value) ? "提示" : value;
        }
    }

    private string Content
    {
        get { return m_contentTxt.text; }
        set
        {
            m_contentTxt.text = value;
        }
    }

    private string PrimaryBtnCaption
    {
        get { return m_primaryBtnCaption.text; }
        set
        {
            m_primaryBtnCaption.text = value;
        }
    }

    private string SecondaryBtnCaption
    {
        get { return m_secondaryBtnCaption.text; }
        set
        {
            m_secondaryBtnCaption.text = value;
        }
    }

    #endregion

    /// <summary>
    /// The flag is cleared before SetPrimaryButtonPosition runs, so the secondary button hides and
    /// the primary one moves to the single-button position.
    /// </summary>
    public SystemMessageDialogController Init()
    {
        m_haveSecondaryButton = false;

        Title = string.Empty;
        Content = string.Empty;
        SetMessageTyoe(DialogMessageType.GENERAL);
        onAction = null;
        PrimaryBtnCaption = "确定";
        SetPrimaryButtonPosition();
        SecondaryBtnCaption = "取消";

        return this;
    }

    /// <summary>
    /// Sets text, color and callback in one call but leaves button captions and layout as they are.
    /// </summary>
    public SystemMessageDialogController Setup(string _title, string msg, DialogMessageType msgType, Action<CustomDialogAction> onAction = null)
    {
        Title = _title;
        Content = msg;
        m_contentTxt.color = GetMsgColor(msgType);
        this.onAction = onAction;

        return this;
    }

    public SystemMessageDialogController SetTitle(string title)
    {
        Title = title;
        return this;
    }

    public SystemMessageDialogController SetMessageTyoe(DialogMessageType type)
    {
        m_contentTxt.color = GetMsgColor(type);
        return this;
    }

    public SystemMessageDialogController SetMessage(string msg)
    {
        Content = msg;
        return this;
    }

    public SystemMessageDialogController SetCallback(Action<CustomDialogAction> onAction)
    {
        this.onAction = onAction;
        return this;
    }

    public SystemMessageDialogController SetPrimaryButton(string caption)
    {
        PrimaryBtnCaption = caption;
        return this;
    }

    /// <summary>
    /// Shows or hides the secondary button and sets the primary button's x position to 85 with two
    /// buttons or -264 with one.
    /// </summary>
    private void SetPrimaryButtonPosition()
    {
        m_secondaryBtn.gameObject.SetActive(m_haveSecondaryButton);
        var btPosition = m_primaryBtn.GetComponent<RectTransform>().localPosition;
        btPosition.x = m_haveSecondaryButton ? 85 : -264;
        m_primaryBtn.GetComponent<RectTransform>().localPosition = btPosition;
    }

    public SystemMessageDialogController SetSecondaryButton()
    {
        m_haveSecondaryButton = true;

        SetPrimaryButtonPosition();

        return this;
    }

    /// <summary>
    /// Sets the caption, then turns on two-button layout.
    /// </summary>
    public SystemMessageDialogController SetSecondaryButton(string caption)
    {
        SecondaryBtnCaption = caption;
        return SetSecondaryButton();
    }

    #region Action

    /// <summary>
    /// The callback runs before the dialog is hidden, and a null callback is skipped.
    /// </summary>
    protected virtual void CloseDialog(CustomDialogAction action)
    {
        if (onAction != null)
            onAction(action);

        this.gameObject.SetActive(false);
    }

    public virtual void OnPrimaryButtonClick()
    {
        CloseDialog(CustomDialogAction.CLOSE_PRIMARY_BTN);
    }

    public virtual void OnSecondaryButtonClick()
    {
        CloseDialog(CustomDialogAction.CLOSE_SECONDARY_BTN);
    }

    #endregion

    #region Util
    /// <summary>
    /// Only ERROR gets RED. Every other type, GENERAL included, gets BROWN_RED.
    /// </summary>
    private Color GetMsgColor(DialogMessageType msgType)
    {
        switch (msgType)
        {
            case DialogMessageType.ERROR:
                return Constraint.Colors.RED;

            default:
                return Constraint.Colors.BROWN_RED;
        }
    }

    #endregion


}
