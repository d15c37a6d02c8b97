using System;
using System.Collections.Generic;

using UnityEngine;

public class TrayController : MonoBehaviour
{
    #region Static Variables
    /// <summary>
    /// Shared by all trays; Tray clears it on hide and sets it when the open animation ends.
    /// </summary>
    public static bool CanDragOutBuilderItem = true;
    #endregion

    #region Serialized Members
    [Header("Visual Container")]
    [SerializeField]
    private Tray m_Tray = null;

    [SerializeField]
    private GameObject m_VisualContainer = null;
    #endregion


    private bool m_IsHidden = false;
    /// <summary>
    /// Starts as TRACK, so changing to TRACK before Initialize is a no-op.
    /// </summary>
    private GameEnums.eGridObjectType m_CurrentTrayId = GameEnums.eGridObjectType.TRACK;
    private Dictionary<GameEnums.eGridObjectType, BudgeSpriteAtlasData> m_TrayAtlasDictionary = new Dictionary<GameEnums.eGridObjectType, BudgeSpriteAtlasData>();

    public GameEnums.eGridObjectType CurrentTrayID { get { return m_CurrentTrayId; } }
    public Transform TrayTransform { get { return m_Tray.transform; } }
    public System.Action OnTrayRefreshed { get { return m_Tray.m_OnTrayRefreshed; } set { m_Tray.m_OnTrayRefreshed = value; } }
    public BuilderScrollItemController ScrollItemController { get { return m_Tray.ScrollItemController; } }

    public bool IsHidden { get { return m_IsHidden; } }
    /// <summary>
    /// Zero while hidden, so callers waiting on the animation do not wait when nothing will
    /// animate.
    /// </summary>
    public float AnimationDuration { get { return IsHidden ? 0f : m_Tray.m_AnimationDuration; } }

    #region BaseMethodOverrides
    protected void Awake()
    {
        // Keeps IsHidden in step with the real animation state. CloseTray and ChangeTray set it
        // early, and the animation callback corrects it later.
        m_Tray.PanelAnimationComplete += new UIPanel.PanelAnimationCompleteDelegate(SetHiddenVariable);
    }


    protected void OnDestroy()
    {
        m_Tray.PanelAnimationComplete -= new UIPanel.PanelAnimationCompleteDelegate(SetHiddenVariable);

        if (m_TrayAtlasDictionary != null)
        {
            m_TrayAtlasDictionary.Clear();
            m_TrayAtlasDictionary = null;
        }
    }
    #endregion


    #region PublicMethods
    public void Initialize(GameEnums.eGridObjectType initialTrayId, bool hideAtStart = false)
    {
        // Preloads every tray's atlas up front; GetAtlasDataFromId still loads lazily if an entry
        // is missing or null.
        LoadAtlaseDatas();

        m_CurrentTrayId = initialTrayId;
        m_Tray.Initialize(m_CurrentTrayId, GetAtlasDataFromId(m_CurrentTrayId), true, hideAtStart);
    }


    /// <summary>
    /// Opens teh tray with animation effect.
    /// </summary>
    public void OpenTray()
    {
        m_Tray.OpenTray();
    }


    /// <summary>
    /// Closes the tray with animation effect.
    /// </summary>
    public void CloseTray()
    {
        m_IsHidden = true;
        m_Tray.CloseTray();
    }


    /// <summary>
    /// Refreshes the tray icons by clearing them and populating from scratch.
    /// </summary>
    public void RefreshTrayIcons()
    {
        m_Tray.RefreshTrayIcons();
    }


    /// <summary>
    /// Changes the tray by refreshing it with the new tray id's items.
    /// Skips refreshing if new tray is the same with current one, unless refreshSelf flag is set.
    /// </summary>
    /// <param name="newTrayId">Tray id of the new tray.</param>
    /// <param name="refreshSelf">Flag used to initiate refreshing of the same tray.</param>
    /// <returns>True if change is succesful, otherwise false.</returns>
    public bool ChangeTray(GameEnums.eGridObjectType newTrayId, bool refreshImmediately = false, bool refreshSelf = false)
    {
        bool isTrayChanged = false;

        // A refresh of the same tray happens only when refreshSelf is set. With
        // refreshImmediately, AssignTrayId has already repopulated, so no animated refresh runs.
        if (newTrayId != m_CurrentTrayId || refreshSelf)
        {
            m_IsHidden = true;
            m_CurrentTrayId = newTrayId;

            m_Tray.AssignTrayId(m_CurrentTrayId, GetAtlasDataFromId(m_CurrentTrayId), refreshImmediately);

            if (!refreshImmediately)
            {
                m_Tray.RefreshTray(refreshSelf);
            }

            isTrayChanged = true;
        }

        // Runs even when the tray did not change, so reselecting any tray other than terrain
        // always stops grid painting.
        if (m_CurrentTrayId != GameEnums.eGridObjectType.TERRAIN)
        {
            ToolProvider.GridPainter.StopPainting();
        }

        return isTrayChanged;
    }


    /// <summary>
    /// Changes the tray regardless of what the current tray is.
    /// Just to be used in the skin saving since the skin opens on a different tray but needs to go back to the current tray before saving.
    /// </summary>
    /// <param name="newTrayId"></param>
    public void ChangeTrayForSkin(GameEnums.eGridObjectType newTrayId)
    {
        // Repopulates at once without animating and leaves m_IsHidden unchanged.
        if (newTrayId != m_CurrentTrayId)
        {
            m_CurrentTrayId = newTrayId;
            m_Tray.AssignTrayId(m_CurrentTrayId, GetAtlasDataFromId(m_CurrentTrayId), true);
        }
    }


    /// <summary>
    /// Flags the tray to start or cease playing all visual services and animations.
    /// </summary>
    /// <param name="isActivate">True to enable, false to cease visual content.</param>
    public void SetVisualActivationStatus(bool isActivate)
    {
        // Activation is refused while the gear collection sequence plays. Deactivation always goes
        // through.
        if (isActivate && Global.UpsellHelper.IsPlayingGearCollectionSequence)
        {
            //Upsell sequence is playing, don't show the tray.
            return;
        }
        m_VisualContainer.gameObject.SetActive(isActivate);

        if (isActivate)
        {
            RefreshTrayIcons();
        }
    }


    /// <summary>
    /// Checks if the incoming item id belongs to the passed tray.
    /// </summary>
    /// <param name="itemID">The name of the tile/grid object.</param>
    /// <param name="trayId">The tray to set data update.</param>
    /// <returns>Return true if item belong to the tray, other wise false.</returns>
    public bool ObjectIsInThatTray(string itemID, GameEnums.eGridObjectType trayId)
    {
        // Throws if the atlas failed to load, because data is then null.
        BudgeSpriteAtlasData data = GetAtlasDataFromId(trayId);

        if (data.Sprites.Contains(itemID))
        {
            return true;
        }

        return false;
    }
    #endregion


    #region PrivateMethods
    protected void SetHiddenVariable(bool hidden)
    {
        m_IsHidden = hidden;
    }


    private BudgeSpriteAtlasData GetAtlasDataFromId(GameEnums.eGridObjectType trayId)
    {
        if (!m_TrayAtlasDictionary.ContainsKey(trayId) || m_TrayAtlasDictionary[trayId] == null)
        {
            m_TrayAtlasDictionary[trayId] = Resources.Load<BudgeSpriteAtlasData>(Global.TrayItemData.TRAY_ITEM_PATHS[trayId].SpriteAtlasPath);
        }

        return m_TrayAtlasDictionary[trayId];
    }


    private void LoadAtlaseDatas()
    {
        m_TrayAtlasDictionary.Clear();
        // NONE has no path entry and is skipped; every other enum value needs one in
        // TRAY_ITEM_PATHS.
        foreach (GameEnums.eGridObjectType trayId in Enum.GetValues(typeof(GameEnums.eGridObjectType)))
        {
            if (trayId == GameEnums.eGridObjectType.NONE)
            {
                continue;
            }

            m_TrayAtlasDictionary[trayId] = Resources.Load<BudgeSpriteAtlasData>(Global.TrayItemData.TRAY_ITEM_PATHS[trayId].SpriteAtlasPath);
        }
    }
    #endregion
}
