using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The dialog popup (the dialog prompt and the custom dialog prompt of the flow): it shows the
/// title and message of the DialogBuilder found in its parameters under DIALOG_KEY, the cancel
/// button only when the dialog has a cancel text and the close button only when it allows it, and
/// answers through the builder (Confirm, Cancel, Close), whose listeners lead the flow on.
/// </summary>
public class DialogPromptView : View
{
    [SerializeField]
    protected TextMesh m_TitleText;
    [SerializeField]
    protected TextMesh m_MessageText;
    [SerializeField]
    protected UIButton m_ConfirmButton;
    [SerializeField]
    protected UIButton m_CancelButton;
    [SerializeField]
    protected UIButton m_CloseButton;

    protected DialogBuilder m_Dialog;

    protected override void
    Awake()
    {
        base.Awake();
        m_ConfirmButton.ButtonFiredResponse += OnConfirmFired;
        m_CancelButton.ButtonFiredResponse += OnCancelFired;
        m_CloseButton.ButtonFiredResponse += OnCloseFired;
    }

    public override void
    OnViewLoaded(Dictionary<string, object> parameters)
    {
        base.OnViewLoaded(parameters);
        m_Dialog = (m_Parameters.ContainsKey(DialogBuilder.DIALOG_KEY) ? m_Parameters[DialogBuilder.DIALOG_KEY] as DialogBuilder : null) ?? new DialogBuilder();
        m_TitleText.text = Localize(m_Dialog.TitleText);
        m_MessageText.text = Localize(m_Dialog.MessageText);
        m_CancelButton.gameObject.SetActive(!string.IsNullOrEmpty(m_Dialog.CancelButtonText));
        m_CloseButton.gameObject.SetActive(m_Dialog.IsCloseButtonActive);
    }

    protected string
    Localize(string text)
    {
        return m_Dialog.IsLocalized && !string.IsNullOrEmpty(text) ? LocalizationManager.Instance.GetLocalizedString(text) : text;
    }

    protected void
    OnConfirmFired()
    {
        m_Dialog.Confirm();
    }

    protected void
    OnCancelFired()
    {
        m_Dialog.Cancel();
    }

    protected void
    OnCloseFired()
    {
        m_Dialog.Close();
    }
}
