using System;
using System.Collections.Generic;

/// <summary>
/// Describes a dialog and opens it through the flow (FlowAction, the dialog prompt by default).
/// The dialog view finds this builder in its parameters under DIALOG_KEY and answers through
/// Confirm, Cancel or Close, which raise the matching event.
/// </summary>
public class DialogBuilder
{
    public const string DIALOG_KEY = "DIALOG";

    public string TitleText = string.Empty;
    public string MessageText = string.Empty;
    public string ConfirmButtonText = string.Empty;
    public string CancelButtonText = string.Empty;
    /// <summary>
    /// The texts are localization keys the dialog resolves itself.
    /// </summary>
    public bool IsLocalized;
    public bool IsCloseButtonActive = true;
    public string FlowAction = "GO_TO_DIALOG_PROMPT";

    public event Action Confirmed;
    public event Action Cancelled;
    public event Action Closed;

    public void
    ShowDialog()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(DIALOG_KEY, this);
        FlowManager.Instance.TriggerAction(FlowAction, parameters);
    }

    public void
    Confirm()
    {
        if (Confirmed != null)
        {
            Confirmed();
        }
    }

    public void
    Cancel()
    {
        if (Cancelled != null)
        {
            Cancelled();
        }
    }

    /// <summary>
    /// The dialog's close button: its listeners, or with none the flow's CLOSE takes the dialog away.
    /// </summary>
    public void
    Close()
    {
        if (Closed != null)
        {
            Closed();
        }
        else
        {
            FlowManager.Instance.TriggerAction("CLOSE");
        }
    }
}
