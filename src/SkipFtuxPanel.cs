using UnityEngine;
using TelraTia.Extensions;

/// <summary>
/// Offers a way to skip the first-time flow. Initialize observes the button and shows the panel
/// only when the game was reset and FTUX is not completed. A fired button grants the free train
/// unlock once, force-ends the current FTUX behaviour, completes FTUX, hides all game panels and
/// stops observing the button.
/// </summary>
public class SkipFtuxPanel : SubjectObserver
{
    #region Components
    [SerializeField]
    private UIPanel m_Panel;

    [SerializeField]
    private UIButton m_Button;
    #endregion

    #region Initialization Functions
    public void Initialize()
    {
        // Show this button in case user did a game reset, after reset then ftux
        // is treated like a loadup scenario
        if (SaveManager.Instance.Load("GameWasReset", false) == true &&
            SaveManager.Instance.Load("FTUX_COMPLETED", false) == false)
        {
            m_Button.RegisterObserver(this);
            m_Panel.Show();
        }
    }
    #endregion

    #region Public Functions
    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        // Only a fire state from this panel's own button triggers the skip.
        if (subject is UIButton &&
            (UIButton)subject == m_Button &&
            ((UIButton)subject).State == ButtonComponent.ButtonState.ButtonFire)
        {
            SkipFtux();
        }
    }

    public void Open() { m_Panel.Show(); }

    public void Close() { m_Panel.Hide(); }
    #endregion

    #region Private Functions
    private void SkipFtux()
    {
        UnlockFreeItems();

        // if the FTUX is still showing the ghost track, destroy it before calling force end
        if (ToolProvider.GetBuilderModeFtuxController().CurrentFtuxBehaviour as BaseTrackDragFtuxBehaviour != null)
        {
            (ToolProvider.GetBuilderModeFtuxController().CurrentFtuxBehaviour as BaseTrackDragFtuxBehaviour).DestroyAllFtuxGhostTracks();
        }

        ToolProvider.GetBuilderModeFtuxController().CurrentFtuxBehaviour.ForceEndBehaviour();
        ToolProvider.GetBuilderModeFtuxController().CompleteFtux();
        ToolProvider.GetGameUIController().HideAllPanels();

        // Unregistering afterward means later presses of this button do nothing.
        m_Button.UnregisterObserver(this);
    }

    private void UnlockFreeItems()
    {
        // if the ftux train was already unlocked, skip
        if (string.IsNullOrEmpty(SaveManager.Instance.Load("FtuxUnlockedSkin", string.Empty)) == false)
        {
            return;
        }

        // Reached only when FtuxUnlockedSkin is empty; saving the name below makes later calls
        // return early, so the unlock happens at most once per save.
        string unlockedItem = GameEnums.eEngineId.LORVOLIA_SPOOKY.ToString().EnumToAssetName();

        GenericFunctions.SaveUnlockedItem(unlockedItem);

        // The unlocked name is kept both in FTUXData and under FtuxUnlockedSkin in the save.
        Global.FTUXData.m_UnlockedTrainName = unlockedItem;
        SaveManager.Instance.Save("FtuxUnlockedSkin", Global.FTUXData.m_UnlockedTrainName);        
    }
    #endregion
}
