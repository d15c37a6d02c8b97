using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The payoff of a booklet whose pieces are all won: the pack's booklet (PackIDKey) at its level
/// (PackLevelKey), with its title, shown until the player taps anywhere, then closed.
/// </summary>
public class BookletPayoffView : View
{
    [SerializeField]
    protected Transform m_BookletAnchor;
    [SerializeField]
    protected UIButton m_CloseButton;

    protected override void
    Awake()
    {
        base.Awake();
        m_CloseButton.ButtonFiredResponse += OnCloseFired;
    }

    public override void
    OnViewLoaded(Dictionary<string, object> parameters)
    {
        base.OnViewLoaded(parameters);
        Booklet booklet = Instantiate(Resources.Load<Booklet>(Global.MainMenuBookletsPackInfo.BOOKLETS_PATH));
        booklet.transform.SetParent(m_BookletAnchor, false);
        booklet.InitBooklet((string)parameters["PackIDKey"], (int)parameters["PackLevelKey"]);
    }

    protected void
    OnCloseFired()
    {
        FlowManager.Instance.TriggerAction("CLOSE");
    }
}
