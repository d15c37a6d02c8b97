/*
 * Runs one display shelf in the collection screen. Initialize asks the store whether the shelf's
 * pack is locked and shows either the locked or the unlocked container. For a locked pack it
 * spawns a store box prefab under an anchor, and for a seasonal pack it also spawns an animation
 * over the lock icon. Each ShelfItem is then initialized with that lock state, and the shelf
 * sprites turn gold when no item is locked. Firing the store button on a locked shelf in the
 * Collection view stops the box animation. It then reaches GoToStore after a 0.25 s timer on
 * high-end devices, or one frame later on other devices. m_StopInitiateBoxIdleAnimation blocks
 * PlayBoxShelfAniamtion from the moment the button fires until GoToStore clears it.
 */
using TelraTia.Extensions;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Shelf : MonoBehaviour
{
    #region Constants
    /// <summary>
    /// Added to the lock icon's world position, so the seasonal animation sits one unit along
    /// negative z from the icon.
    /// </summary>
    private static readonly Vector3 SEASONAL_ANIMATION_OFFSET = new Vector3(0f, 0f, -1f);
    /// <summary>
    /// UpdateLockedVisuals forces the store box anchor to this local pose before each box is
    /// spawned, overriding the scene's values.
    /// </summary>
    private static readonly Vector3 STORE_BOX_ANCHOR_LOCAL_POSITION = new Vector3(0f, 14f, 183f);
    private static readonly Vector3 STORE_BOX_ANCHOR_LOCAL_EULER_ANGLES = new Vector3(350f, 352f, 0.61f);

    /// <summary>
    /// Sprite names passed to BudgeSprite.SwitchSprite: the up sprite on initialize and on release
    /// or cancel, the down sprite while pressed.
    /// </summary>
    private const string LOCKED_TITLE_ICON_UP_SPRITE = "Button_Lock";
    private const string LOCKED_TITLE_ICON_DOWN_SPRITE = "Button_Lock_Press";
    /// <summary>
    /// Loaded with Resources.Load, so the path is relative to a Resources folder and has no
    /// extension.
    /// </summary>
    private const string SEASONAL_ANIMATION_PATH = "Prefabs/StoreBoxes/SeasonalContentAnimationCollection";
    #endregion

    #region Properties
    public string PackName { get { return m_PackName; } }
    public bool IsLocked { get { return m_IsLocked; } }
    public List<ShelfItem> ShelfItems { get { return m_ShelfItems; } }
    public ParticleSystem TryMeSparkles { get { return m_TryMeSparkles; } }
    #endregion

    #region Protected Members
    [SerializeField] protected string m_TrainName;
    /// <summary>
    /// Key for every pack lookup here: store lock state, the seasonal check, the box folder path
    /// and the telemetry fallback. It is also passed on to each ShelfItem.
    /// </summary>
    [SerializeField] protected string m_PackName;

    [Header("FX")]
    [SerializeField] protected ParticleSystem m_TryMeSparkles;

    [Header("Store Button")]
    [SerializeField] protected UIButton m_UIButton;

    [Header("Unlocked Display Elements")]
    [SerializeField] protected GameObject m_UnlockedDisplayContainer;

    [Header("Locked Display Elements")]
    [SerializeField] protected GameObject m_LockedDisplayContainer;
    [SerializeField] protected Transform m_StoreBoxAnchor;
    [SerializeField] protected BudgeSprite m_LockedTitleIcon;

    [Header("Trains")]
    [SerializeField] protected List<ShelfItem> m_ShelfItems = new List<ShelfItem>();

    [Header("Shelves")]
    [SerializeField] protected List<GameObject> m_ShelvesSprites = new List<GameObject>();
    [SerializeField] protected List<GameObject> m_GoldShelvesSprites = new List<GameObject>();

    /// <summary>
    /// Starts with zero length. Update ticks it each frame, Initialize sets its done callback to
    /// GoToStore, and OnButtonFired starts it with 0.25 s.
    /// </summary>
    protected Timer m_GoToStoreTimer = new Timer(0f);

    /// <summary>
    /// Spawned at most once per shelf because of the null check in UpdateLockedVisuals. Read by
    /// GoToStore and by the shelf animation call.
    /// </summary>
    protected Box m_StoreBox;
    protected SeasonalContentHandler m_SeasonalContentHandler;
    #endregion

    #region Private Members
    /// <summary>
    /// Written only in Initialize. It stays false for dummy shelves and for any shelf not yet
    /// initialized.
    /// </summary>
    private bool m_IsLocked;
    /// <summary>
    /// Set true when the store button fires and cleared in GoToStore. While it is true,
    /// PlayBoxShelfAniamtion does nothing, so the box animation cannot restart mid-transition.
    /// </summary>
    private bool m_StopInitiateBoxIdleAnimation = false;
    #endregion

    #region Public Methods
    /// <summary>
    /// Removes the handlers Initialize adds. Removing a handler that was never added leaves a C#
    /// event unchanged.
    /// </summary>
    private void OnDestroy()
    {
        if (m_UIButton != null)
        {
            m_UIButton.ButtonDownResponse -= new UIButtonResponse(OnStoreButtonDown);
            m_UIButton.ButtonUpResponse -= new UIButtonResponse(OnStoreButtonUp);
            m_UIButton.ButtonCancelResponse -= new UIButtonResponse(OnStoreButtonUp);
            m_UIButton.ButtonFiredResponse -= new UIButtonResponse(OnButtonFired);
        }
    }

    /// <summary>
    /// Without this tick the 0.25 s delay before GoToStore never completes.
    /// </summary>
    protected void Update()
    {
        m_GoToStoreTimer.Update();
    }

    /// <summary>
    /// Can be called again, as ShelfScrollerDataItem does after unlocking. Remove-before-add and
    /// the null guards stop repeat calls from duplicating handlers, boxes or seasonal animations.
    /// </summary>
    public void Initialize(bool isDummy)
    {
        // A dummy shelf skips everything: no lock check, no handlers, no item setup and no shelf
        // colour.
        if (isDummy)
        {
            return;
        }

        m_GoToStoreTimer.m_OnDone = GoToStore;
        m_GoToStoreTimer.IsHandlingPauseManager = true;

        //Locked Information
        m_IsLocked = GenericFunctions.IsPackLockedInStore(m_PackName);

        // Title Icon
        if (m_IsLocked && m_LockedTitleIcon != null)
        {
            m_LockedTitleIcon.SwitchSprite(LOCKED_TITLE_ICON_UP_SPRITE);

            // The null check stops repeated Initialize calls from spawning a second seasonal
            // animation.
            if (GenericFunctions.IsSeasonalPack(m_PackName) && m_SeasonalContentHandler == null)
            {
                m_SeasonalContentHandler = Instantiate(Resources.Load<SeasonalContentHandler>(SEASONAL_ANIMATION_PATH));
                m_SeasonalContentHandler.transform.position = m_LockedTitleIcon.transform.position + SEASONAL_ANIMATION_OFFSET;
                // Parented after positioning. Assigning transform.parent keeps the world position,
                // so the offset set above is preserved.
                m_SeasonalContentHandler.transform.parent = m_LockedTitleIcon.transform;
                m_SeasonalContentHandler.RefreshLocalizedText();
                m_SeasonalContentHandler.Play();
            }
        }
        // The store button exists only while the pack is locked.
        m_UIButton.gameObject.SetActive(m_IsLocked);

        // Removing before adding leaves exactly one subscription after any number of Initialize
        // calls. Delegate removal matches on target and method, so a new delegate instance still
        // removes the old one.
        m_UIButton.ButtonFiredResponse -= new UIButtonResponse(OnButtonFired);
        m_UIButton.ButtonFiredResponse += new UIButtonResponse(OnButtonFired);

        // Press and release sprite swapping is wired only when there is a lock icon. Cancel reuses
        // OnStoreButtonUp, so an aborted press restores the up sprite.
        if (m_IsLocked && m_LockedTitleIcon != null)
        {
            m_UIButton.ButtonDownResponse -= new UIButtonResponse(OnStoreButtonDown);
            m_UIButton.ButtonDownResponse += new UIButtonResponse(OnStoreButtonDown);
            m_UIButton.ButtonUpResponse -= new UIButtonResponse(OnStoreButtonUp);
            m_UIButton.ButtonUpResponse += new UIButtonResponse(OnStoreButtonUp);
            m_UIButton.ButtonCancelResponse -= new UIButtonResponse(OnStoreButtonUp);
            m_UIButton.ButtonCancelResponse += new UIButtonResponse(OnStoreButtonUp);
        }

        // Must run after m_IsLocked is set above, because it branches on it.
        UpdateLockedVisuals();

        //Items
        for (int i = 0; i < m_ShelfItems.Count; i++)
        {
            // Null entries in the list are skipped.
            if (m_ShelfItems[i] != null)
            {
                m_ShelfItems[i].Initialize(m_IsLocked, m_PackName, this);
            }
        }

        // AreAllItemsUnlocked treats null entries as unlocked and returns true for an empty list,
        // so a shelf with no items turns gold.
        if (AreAllItemsUnlocked())
        {
            SetShelfToGold();
        }
        else
        {
            SetShelfToDefaultColor();
        }
    }

    public bool ItemAvailableForUnlock()
    {
        // Returns true if there is anything to unlock
        for (int i = 0; i < m_ShelfItems.Count; i++)
        {
            if (m_ShelfItems[i].IsItemLocked)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only records each item name as unlocked in save data. It does not refresh m_IsItemLocked or
    /// any visuals, which is why ShelfScrollerDataItem.UnlockAllItems calls Initialize right
    /// afterwards.
    /// </summary>
    public void UnlockAllItems()
    {
        // Unlock everything in the shelf
        for (int i = 0; i < m_ShelfItems.Count; i++)
        {
            GenericFunctions.SaveUnlockedItem(m_ShelfItems[i].ItemName);
        }
    }

    /// <summary>
    /// When locked, it hides the unlocked container, shows the locked one and spawns the box once.
    /// When unlocked, it does the reverse and leaves any existing store box alone.
    /// </summary>
    public void UpdateLockedVisuals()
    {
        //Locked/Unlocked
        if (!m_IsLocked)
        {
            if (m_LockedDisplayContainer != null)
            {
                m_LockedDisplayContainer.SetActive(false);
            }

            if (m_UnlockedDisplayContainer != null)
            {
                m_UnlockedDisplayContainer.SetActive(true);
            }
        }
        else
        {
            if (m_UnlockedDisplayContainer != null)
            {
                m_UnlockedDisplayContainer.SetActive(false);
            }

            if (m_LockedDisplayContainer != null)
            {
                m_LockedDisplayContainer.SetActive(true);
            }

            //Only spawn the store box if it isn't spawned already.
            if (m_StoreBoxAnchor != null && m_StoreBox == null)
            {
                // Resets the anchor pose only when a new box is about to be spawned.
                m_StoreBoxAnchor.localPosition = STORE_BOX_ANCHOR_LOCAL_POSITION;
                m_StoreBoxAnchor.localEulerAngles = STORE_BOX_ANCHOR_LOCAL_EULER_ANGLES;

                // A null or empty path means no box is spawned. m_StoreBox then stays null, and
                // GoToStore falls back to the pack name.
                string storeBoxFolderPath = Global.MainMenuStoreInfo.GetStoreBoxFolderPath(m_PackName);
                if (!string.IsNullOrEmpty(storeBoxFolderPath))
                {
                    m_StoreBox = Instantiate(Resources.Load<Box>(storeBoxFolderPath));
                    // Reparenting is deferred to RepositionStoreBox on the next frame, so for one
                    // frame the box sits wherever it was instantiated.
                    DelayCall.ByOneFrame(RepositionStoreBox);
                }
            }
        }
    }

    /// <summary>
    /// Index i is used in both lists, so m_GoldShelvesSprites needs at least as many entries as
    /// m_ShelvesSprites. Any extra gold entries are left untouched.
    /// </summary>
    [ContextMenu("SetShelfToDefaultColor")]
    protected void SetShelfToDefaultColor()
    {
        for (int i = 0; i < m_ShelvesSprites.Count; i++)
        {
            m_ShelvesSprites[i].gameObject.SetActive(true);
            m_GoldShelvesSprites[i].gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Uses the same index pairing as SetShelfToDefaultColor, with the visibility of each pair
    /// reversed.
    /// </summary>
    [ContextMenu("SetShelfToGold")]
    protected void SetShelfToGold()
    {
        for (int i = 0; i < m_ShelvesSprites.Count; i++)
        {
            m_ShelvesSprites[i].gameObject.SetActive(false);
            m_GoldShelvesSprites[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Does nothing when no box was spawned or while a store transition is pending.
    /// </summary>
    [ContextMenu("PlayBoxShelfAnimation")]
    public void PlayBoxShelfAniamtion()
    {
        if (m_StoreBox != null && !m_StopInitiateBoxIdleAnimation)
        {
            m_StoreBox.PlayShelfAnimation();
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// When a store button is fired, go to the store.
    /// </summary>
    private void OnButtonFired()
    {
        // Taps are ignored while a showcase is running. IsInstanceNull is checked first, so a
        // missing ShowcaseManager does not block the store button.
        if (!SingletonComponent<ShowcaseManager>.IsInstanceNull && SingletonComponent<ShowcaseManager>.Instance.IsShowcasing)
        {
            return;
        }

        // On an unlocked shelf, firing the button does nothing.
        if (m_IsLocked)
        {
            // Only the Collection view can go to the store. In any other view the box and timer
            // are left alone, but touches are still disabled below.
            if (FlowManager.Instance.CurrentView as Collection != null)
            {
                //Turn off animation
                if (m_StoreBox != null)
                {
                    m_StoreBox.StopShelfAnimation(true);
                }

                //Have a delay if the animation is playing.
                if ((int)SingletonComponent<LODManager>.Instance.Level == (int)LODManager.eDeviceStrength.HIGH_END)
                {
                    // Set before the delay so that any PlayBoxShelfAniamtion call during the 0.25
                    // s wait is ignored.
                    m_StopInitiateBoxIdleAnimation = true;
                    m_GoToStoreTimer.Start(0.25f);
                }
                else
                {
                    // Devices below high end go to the store on the next frame instead.
                    m_StopInitiateBoxIdleAnimation = true;
                    DelayCall.ByOneFrame(GoToStore);
                }
            }

            // Touch handling is turned off for every fire on a locked shelf, even outside the
            // Collection view. This class never turns it back on.
            SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
        }
    }

    /// <summary>
    /// Casts the current view to Collection without a check. It prefers the spawned box and logs
    /// its PackID, otherwise it goes by pack name.
    /// </summary>
    private void GoToStore()
    {
        if (m_StoreBox != null)
        {
            (FlowManager.Instance.CurrentView as Collection).GoToStoreWithBox(m_StoreBox);
            Telemetry.Collection_LockedBox_Clicked(m_StoreBox.PackID);
        }
        else
        {
            (FlowManager.Instance.CurrentView as Collection).GoToStore(m_PackName);
            Telemetry.Collection_LockedBox_Clicked(m_PackName);
        }
        // Lets PlayBoxShelfAniamtion run again once the handoff is done.
        m_StopInitiateBoxIdleAnimation = false;
    }

    /// <summary>
    /// Checks if all the ShelfItems are unlocked.
    /// </summary>
    /// <returns></returns>
    private bool AreAllItemsUnlocked()
    {
        // Null entries count as unlocked, so an empty or all-null list returns true.
        for (int i = 0; i < m_ShelfItems.Count; i++)
        {
            if (m_ShelfItems[i] != null && m_ShelfItems[i].IsItemLocked)
            {
                return false;
            }
        }

        return true;
    }

    #region Editor Methods
    /// <summary>
    /// Context-menu helper that replaces the list with every ShelfItem under this object, inactive
    /// ones included.
    /// </summary>
    [ContextMenu("GetAllShelfItems")]
    private void GetAllShelfItems()
    {
        m_ShelfItems.Clear();
        m_ShelfItems = GetComponentsInChildren<ShelfItem>(true).ToList();
    }

    /// <summary>
    /// Rebuilds both sprite lists from child names: "Sprite" goes to the default list and
    /// "GoldSprite" to the gold list. Entries follow hierarchy order, and the colour methods pair
    /// them by index.
    /// </summary>
    [ContextMenu("GetAllShelfBudgeSprites")]
    private void GetAllShelfBudgeSprites()
    {
        m_ShelvesSprites.Clear();
        m_GoldShelvesSprites.Clear();
        var budgeSprites = GetComponentsInChildren<BudgeSprite>(true);
        foreach (var budgeSprite in budgeSprites)
        {
            if (budgeSprite.transform.name == "Sprite")
            {
                m_ShelvesSprites.AddIfNewAndValid(budgeSprite.gameObject);
            }
            else if (budgeSprite.transform.name == "GoldSprite")
            {
                m_GoldShelvesSprites.AddIfNewAndValid(budgeSprite.gameObject);
            }
        }
    }
    #endregion

    #region Store Button Methods
    private void OnStoreButtonDown()
    {
        if (m_LockedTitleIcon != null)
        {
            m_LockedTitleIcon.SwitchSprite(LOCKED_TITLE_ICON_DOWN_SPRITE);
        }
    }

    private void OnStoreButtonUp()
    {
        if (m_LockedTitleIcon != null)
        {
            m_LockedTitleIcon.SwitchSprite(LOCKED_TITLE_ICON_UP_SPRITE);
        }
    }
    #endregion

    /// <summary>
    /// Reposition the asset where the pack should be in the level.
    /// </summary>
    private void RepositionStoreBox()
    {
        // Runs one frame after the spawn, so it checks again that the box and anchor both still
        // exist.
        if (m_StoreBox != null && m_StoreBoxAnchor != null)
        {
            // With worldPositionStays false the box keeps its local values under the anchor, and
            // then the extension Reset is applied.
            m_StoreBox.transform.SetParent(m_StoreBoxAnchor, false);
            m_StoreBox.transform.Reset();

            // Update the layer mask to be the same as the anchor
            m_StoreBox.gameObject.ChangeLayersRecursively(m_StoreBoxAnchor.gameObject.layer);

            // Turns off the box's shadow renderer while it sits on the shelf.
            if (m_StoreBox != null && m_StoreBox.BoxShadow != null)
            {
                m_StoreBox.BoxShadow.enabled = false;
            }
        }
    }
    #endregion
}
