/*
 * Builds and drives a horizontal tray of builder-mode cards on top of the inherited scroll
 * controller. PopulateScrollData fills the scroll data's component list in a fixed order: store
 * boxes for locked packs, then unlocked blueprint booklets, then either the FTUX map or the saved
 * custom maps with an optional empty card. It then resets the scroller, and StartScrollingSequence
 * snaps or scrolls to the first card to show. Touch and scroller notifications arrive through
 * OnNotify and NotifyObservers, which keep m_SelectedDataItem and m_SelectedBuilderModeId matched
 * to the centered container and raise m_OnScrolling and m_OnSnapped for the view.
 * SaveBuilderModeData, CreateNewBuilderMode and ResetSelectedBuilderMode all act on that selected
 * id, so UpdateSelectedBuilderModeId has to run after a snap or scroll before they are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelraTia.PackDefinitionModule;
using TelraTia.Settings.Configurations;
using static Benchmark;
using UnityEngine;

/// <summary>
/// Controller of builder mode tray
/// </summary>
public class BuilderModeTrayController : ScrollItemController
{
    /// <summary>
    /// Default duration for SpaceOutTrayContainers and ResetSpacedOutTrayContainers when the caller
    /// passes none.
    /// </summary>
    public const float SCROLLER_SPACE_OUT_DURATION = 0.65f;
    private const string IPAD_BUILDER_MODE_TRAY_DATA_ITEM_PATH = "Prefabs/BuilderModeTray/IpadBuilderModeTrayDataItem";
    private const string IPHONE_BUILDE_MODE_TRAY_DATA_ITEM_PATH = "Prefabs/BuilderModeTray/IphoneBuilderModeTrayDataItem";
    /// <summary>
    /// Number of cards SnapToItemWithOffset jumps away from the target, so that the following
    /// ScrollTo animates back across them.
    /// </summary>
    private const int INITIAL_SCROLLING_INDEX_OFFSET = 2;
    /// <summary>
    /// Container count forced in Awake when the stored quality is LOW.
    /// </summary>
    private const int MIN_REQUIRED_ITEM_CONTAINERS = 3;

    #region Public members

    /// <summary>
    /// Receives the selected id and the horizontal distance of the selected container from the
    /// center point, or 100000 while the scroll behaviour reports it is still scrolling.
    /// </summary>
    public System.Action<string, float> m_OnScrolling = null;
    /// <summary>
    /// Receives the selected id once a container sits exactly on the center point, or straight away
    /// when a sequence snaps instantly.
    /// </summary>
    public System.Action<string> m_OnSnapped = null;

    #endregion

    /// <summary>
    /// Enabled or disabled by PopulateScrollData through its activateTouchControllerCollider
    /// argument.
    /// </summary>
    [SerializeField]
    protected Collider m_TouchControllerCollider;

    #region Private members

    /// <summary>
    /// Id of the centered card. The value "EmptyBuilder" marks the placeholder card, and
    /// SelectedBuilderMode, CreateNewBuilderMode and the save filter all branch on it.
    /// </summary>
    private string m_SelectedBuilderModeId = string.Empty;
    /// <summary>
    /// Cached data item of the centered card. It stays null until UpdateSelectedBuilderModeId finds
    /// an index inside the component list, so SelectedItemId and SelectedItemType need that to have
    /// happened first.
    /// </summary>
    private BuilderModeTrayDataItem m_SelectedDataItem = null;
    /// <summary>
    /// Last eNotifyState seen in NotifyObservers. It decides how a scroll-touch end is resolved:
    /// step one card, re-center, or scroll to the nearest card.
    /// </summary>
    private BaseItemController.eNotifyState m_CurrentScrollerState = BaseItemController.eNotifyState.ITEM_SNAPPED;
    /// <summary>
    /// Each anchor dictionary built in Awake has three keys: the begin clipping point, Vector3.zero
    /// and the end clipping point for the current screen ratio.
    /// </summary>
    private Dictionary<Vector3, AnchorItemTransformData> m_AnchorItemTransformDatas = null;
    private Dictionary<Vector3, AnchorItemTransformData> m_StoreBoxAnchorItemTransformDatas = null;
    private Dictionary<Vector3, AnchorItemTransformData> m_BookletsAnchorItemTransformDatas = null;
    private Dictionary<Vector3, AnchorItemTransformData> m_StoreMiniBoxAnchorItemTransformDatas = null;
    /// <summary>
    /// Start index used by StartScrollingSequence when there is no usable last saved terrain. It is
    /// set only when an empty custom map is moved to the end of the list, and otherwise stays 0.
    /// </summary>
    private int m_FirstCustomMapIndex = 0;

    /// <summary>
    /// Left clipping point per screen ratio. Awake indexes this with ScaleToDevice.ScreenRatio, so
    /// a ratio missing from the table throws KeyNotFoundException there.
    /// </summary>
    private static readonly Dictionary<ScaleToDevice.eScreenRatio, Vector3> BEGIN_CLIPPING_POINT_DICTIONARY = new Dictionary<ScaleToDevice.eScreenRatio, Vector3>()
    {
        { ScaleToDevice.eScreenRatio.iPad_4_3, new Vector3(-512f, 0f, 0f) },
        { ScaleToDevice.eScreenRatio.iPhone_3_2, new Vector3(-512f, 0f, 0f) },
        { ScaleToDevice.eScreenRatio.iPhone_16_9, new Vector3(-960f, 0f, 0f) },
        { ScaleToDevice.eScreenRatio.iPhone_X, new Vector3(-960f, 0f, 0f) },
        { ScaleToDevice.eScreenRatio.ratio_16_10, new Vector3(-960f, 0f, 0f) },
    };

    /// <summary>
    /// Right clipping point per screen ratio, the mirror of the begin table. For iPad_4_3 the three
    /// anchor keys become (-512,0,0), (0,0,0) and (512,0,0).
    /// </summary>
    private static readonly Dictionary<ScaleToDevice.eScreenRatio, Vector3> End_CLIPPING_POINT_DICTIONARY = new Dictionary<ScaleToDevice.eScreenRatio, Vector3>()
    {
        { ScaleToDevice.eScreenRatio.iPad_4_3, new Vector3(512f, 0f, 0f) },
        { ScaleToDevice.eScreenRatio.iPhone_3_2, new Vector3(512f, 0f, 0f) },
        { ScaleToDevice.eScreenRatio.iPhone_16_9, new Vector3(960f, 0f, 0f) },
        { ScaleToDevice.eScreenRatio.iPhone_X, new Vector3(960f, 0f, 0f) },
        { ScaleToDevice.eScreenRatio.ratio_16_10, new Vector3(960f, 0f, 0f) },
    };

    #endregion

    /// <summary>
    /// Local position, rotation and scale stored for one anchor key. The defaults are zero, zero
    /// and one when the type is serialized without the constructor.
    /// </summary>
    [Serializable]
    public class AnchorItemTransformData
    {
        public Vector3 m_LocalPosition = Vector3.zero;
        public Vector3 m_LocalEulerAngles = Vector3.zero;
        public Vector3 m_LocalScale = Vector3.one;

        public AnchorItemTransformData(Vector3 localPosition, Vector3 localEulerAngles, Vector3 localScale)
        {
            m_LocalPosition = localPosition;
            m_LocalEulerAngles = localEulerAngles;
            m_LocalScale = localScale;
        }
    }

    public BaseItemController.eNotifyState CurrentScrollerState { get { return m_CurrentScrollerState; } }

    /// <summary>
    /// Dereferences m_SelectedDataItem without a check, so it is valid only after a selection has
    /// been resolved.
    /// </summary>
    public string SelectedItemId { get { return m_SelectedDataItem.ItemId; } }

    public BuilderModeTrayDataItem.ItemType SelectedItemType { get { return m_SelectedDataItem.DataItemType; } }

    /// <summary>
    /// For a real id, the data item is looked up by id in the scroll data. For the "EmptyBuilder"
    /// placeholder, it is read from the data item attached to the container at m_SelectedIndex
    /// instead of being looked up by id.
    /// </summary>
    public BuilderMode SelectedBuilderMode
    {
        get
        {
            if (m_SelectedBuilderModeId != "EmptyBuilder")
            {
                return ((BuilderModeTrayDataItem)m_ScrollData.GetScrollDataItemItemByItemId(m_SelectedBuilderModeId)).BuilderMode;
            }

            return ((BuilderModeTrayDataItem)m_ItemContainers[m_SelectedIndex].GetComponent<ItemContainer>().ScrollDataItem).BuilderMode;
        }
    }

    public GameObject SelectedItem { get { return m_ItemContainers[m_SelectedIndex]; } }

    /// <summary>
    /// Looks the selected id up in the scroll data, so it yields a booklet only when the selected
    /// card was created by CreateAndAddDataItemWithBooklet.
    /// </summary>
    public Booklet SelectedBooklet { get { return ((BuilderModeTrayDataItem)m_ScrollData.GetScrollDataItemItemByItemId(m_SelectedBuilderModeId)).Booklet; } }

    /// <summary>
    /// Absolute world-space x distance between the two clipping point transforms. For example,
    /// points at x = -960 and x = 960 give 1920.
    /// </summary>
    public float TotalWidth { get { return Mathf.Abs(m_BeginClippingPoint.position.x - m_EndClippingPoint.position.x); } }

    public Dictionary<Vector3, AnchorItemTransformData> AnchorItemTransformDatas { get { return m_AnchorItemTransformDatas; } }

    public Dictionary<Vector3, AnchorItemTransformData> StoreBoxAnchorItemTransformDatas { get { return m_StoreBoxAnchorItemTransformDatas; } }

    public Dictionary<Vector3, AnchorItemTransformData> StoreMiniBoxAnchorItemTransformDatas { get { return m_StoreMiniBoxAnchorItemTransformDatas; } }

    public Dictionary<Vector3, AnchorItemTransformData> BookletsAnchorItemTransformDatas { get { return m_BookletsAnchorItemTransformDatas; } }

    public Collider TouchControllerCollider { get { return m_TouchControllerCollider; } }

    /// <summary>
    /// Persists the list of custom map ids when the app quits, so the tray order survives a
    /// restart.
    /// </summary>
    protected virtual void OnApplicationQuit()
    {
        SaveBuilderModeData();
    }

    /// <summary>
    /// Saves the same id list when the app is paused, since a paused mobile app may never reach
    /// OnApplicationQuit.
    /// </summary>
    protected virtual void OnApplicationPause()
    {
        SaveBuilderModeData();
    }

    /// <summary>
    /// The base Awake runs first. Only the LOW quality case lowers m_NbItemContainer, and every
    /// other stored quality keeps the inherited container count.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // reduce to 3 to save memory in low quality mode
        int quality = TelraTia.Settings.Configurations.UserPreferences.Load<int>("ANDROID_QUALITY", BenchmarkQuality.LOW);
        // The preference is stored as an int and defaults to LOW when it is absent, so a device
        // with no saved quality also gets the reduced container count.
        BenchmarkQuality benchmarkQuality = ((BenchmarkQuality)(quality));
        switch (benchmarkQuality)
        {
            case BenchmarkQuality.LOW:
                m_NbItemContainer = MIN_REQUIRED_ITEM_CONTAINERS;
                break;
        }

        // default
        m_AnchorItemTransformDatas = new Dictionary<Vector3, AnchorItemTransformData>()
        {
            { BEGIN_CLIPPING_POINT_DICTIONARY[ScaleToDevice.ScreenRatio], new AnchorItemTransformData( new Vector3(-42f, 26f, -171f), new Vector3(330f, 0f, 0f), Vector3.one) },
            { Vector3.zero, new AnchorItemTransformData( new Vector3(0f, 28f, -171f), new Vector3(330f, 0f, 0f), Vector3.one) },
            { End_CLIPPING_POINT_DICTIONARY[ScaleToDevice.ScreenRatio], new AnchorItemTransformData( new Vector3(42f, 26f, -171f), new Vector3(330f, 0f, 0f), Vector3.one) },
        };

        // store pack box
        m_StoreBoxAnchorItemTransformDatas = new Dictionary<Vector3, AnchorItemTransformData>()
        {
            { BEGIN_CLIPPING_POINT_DICTIONARY[ScaleToDevice.ScreenRatio], new AnchorItemTransformData( new Vector3(-43f, -10f, -187f), new Vector3(61f, 0f, 0f), Vector3.one) },
            { Vector3.zero, new AnchorItemTransformData( new Vector3(0f, -19f, -187f), new Vector3(61f, 0f, 0f), Vector3.one) },
            { End_CLIPPING_POINT_DICTIONARY[ScaleToDevice.ScreenRatio], new AnchorItemTransformData( new Vector3(43f, -10f, -187f), new Vector3(61f, 0f, 0f), Vector3.one) },
        };

        // store pack mini box
        m_StoreMiniBoxAnchorItemTransformDatas = new Dictionary<Vector3, AnchorItemTransformData>()
        {
            { BEGIN_CLIPPING_POINT_DICTIONARY[ScaleToDevice.ScreenRatio], new AnchorItemTransformData( new Vector3(-43f, -17f, -220f), new Vector3(61f, 0f, 0f), Vector3.one) },
            { Vector3.zero, new AnchorItemTransformData( new Vector3(0f, -21f, -220f), new Vector3(61f, 0f, 0f), Vector3.one) },
            { End_CLIPPING_POINT_DICTIONARY[ScaleToDevice.ScreenRatio], new AnchorItemTransformData( new Vector3(43f, -17f, -220f), new Vector3(61f, 0f, 0f), Vector3.one) },
        };

        // booklets
        m_BookletsAnchorItemTransformDatas = new Dictionary<Vector3, AnchorItemTransformData>()
        {
            { BEGIN_CLIPPING_POINT_DICTIONARY[ScaleToDevice.ScreenRatio], new AnchorItemTransformData( new Vector3(-44f, 11f, -75f), new Vector3(60f, 0f, 0f), Vector3.one) },
            { Vector3.zero, new AnchorItemTransformData( new Vector3(0f, 11f, -75f), new Vector3(60f, 0f, 0f), Vector3.one) },
            { End_CLIPPING_POINT_DICTIONARY[ScaleToDevice.ScreenRatio], new AnchorItemTransformData( new Vector3(44f, 11f, -75f), new Vector3(60f, 0f, 0f), Vector3.one) },
        };
    }

    /// <summary>
    /// Drops both callbacks and empties the four anchor dictionaries before the base teardown, so
    /// no view delegates or dictionaries stay referenced from a destroyed controller.
    /// </summary>
    protected override void OnDestroy()
    {
        m_OnScrolling = null;
        m_OnSnapped = null;
        if (m_AnchorItemTransformDatas != null) { m_AnchorItemTransformDatas.Clear(); m_AnchorItemTransformDatas = null; }
        if (m_StoreBoxAnchorItemTransformDatas != null) { m_StoreBoxAnchorItemTransformDatas.Clear(); m_StoreBoxAnchorItemTransformDatas = null; }
        if (m_StoreMiniBoxAnchorItemTransformDatas != null) { m_StoreMiniBoxAnchorItemTransformDatas.Clear(); m_StoreMiniBoxAnchorItemTransformDatas = null; }
        if (m_BookletsAnchorItemTransformDatas != null) { m_BookletsAnchorItemTransformDatas.Clear(); m_BookletsAnchorItemTransformDatas = null; }

        base.OnDestroy();
    }

    /// <summary>
    /// Initializes only once unless force is set. After the base setup, it marks the scroll
    /// behaviour as handling the pause manager when one exists.
    /// </summary>
    protected override void Initialize(bool force = false)
    {
        if (!m_IsInitialized || force)
        {
            base.Initialize(force);
            if (m_ScrollBehaviour != null) { m_ScrollBehaviour.IsHandlingPauseManager = true; }
        }
    }

    /// <summary>
    /// Populate the data with the store data.
    /// </summary>
    /// <param name="activateTouchControllerCollider">Whether the touch controller collider is enabled.</param>
    public void PopulateScrollData(bool activateTouchControllerCollider = false)
    {
        // Clears data items and containers before anything is rebuilt. The populate step clears
        // again, which finds the lists already empty.
        this.ClearData(true);
        this.PopulateDataItemsWithStoreData();
        // The scroll data is initialized only after the component list is complete, because the
        // list order becomes the tray order.
        m_ScrollData.Initialization(true);
        this.ResetScrollController();
        // Resolves the centered card right after the reset, so the selection properties are valid
        // before the auto-scroll handlers can fire.
        this.UpdateSelectedBuilderModeId();
        // Plain assignment, so each call replaces whatever handler the main menu held before.
        ToolProvider.GetMainMenuUIController().m_OnAutoScrollLeftButtonfired = this.AutoScrollLeft;
        ToolProvider.GetMainMenuUIController().m_OnAutoScrollRightButtonfired = this.AutoScrollRight;
        m_TouchControllerCollider.enabled = activateTouchControllerCollider;
    }

    /// <summary>
    /// if the builder is holding an edited terrain,
    /// the tray auto scrolls to the left and brings the edited terrain
    /// </summary>
    private void AutoScrollLeft()
    {
        // Steps one card back, then reports the new scroll state to the view through
        // m_OnScrolling.
        this.ScrollToPrevious();
        this.OnScrollerStartScrolling();
    }

    /// <summary>
    /// if the builder is holding an edited terrain,
    /// the tray auto scrolls to the right and brings the edited terrain
    /// </summary>
    private void AutoScrollRight()
    {
        // Steps one card forward, then reports the new scroll state to the view in the same way as
        // AutoScrollLeft.
        this.ScrollToNext();
        this.OnScrollerStartScrolling();
    }

    /// <summary>
    /// Populate the data with the store data.
    /// </summary>
    private void PopulateDataItemsWithStoreData()
    {
        // Saved ids are read before the list is cleared. They drive the custom map section at the
        // end of this method.
        List<string> savedBuilderIds = GridLoader.LoadSavedBuilderModeIds();

        // clear data components
        ClearData(true);

        // Snapshot of the pack definitions that both loops below walk in the same order.
        List<Pack> packs = Singleton<PackDefinition>.Instance.Packs.ToList();

        // create a data for each pack locked in the store
        for (int i = 0; i < packs.Count; i++)
        {
            // The aggregate unlock-all pack and the default content pack never get a card in
            // either loop.
            if (packs[i].Name.Contains("UNLOCK_ALL") || packs[i].Name.Contains("DEFAULT_TERRAINS_AND_TRACKS"))
            {
                continue;
            }

            // One store box per pack that is still locked in the store. These cards come first in
            // the tray.
            if (GenericFunctions.IsPackLockedInStore(packs[i].Name))
            {
                this.CreateAndAddDataItemWithStoreBox(packs[i].Name);
            }
        }

        // create a data item for the booklet in packs
        for (int i = 0; i < packs.Count; i++)
        {
            if (packs[i].Name.Contains("UNLOCK_ALL") || packs[i].Name.Contains("DEFAULT_TERRAINS_AND_TRACKS"))
            {
                continue;
            }

            // Mini packs get store boxes above but never booklets.
            if (packs[i].Name.Contains("MINI_PACK"))
            {
                continue;
            }

            // Locked packs are skipped unless they are free, so a locked free pack can still show
            // booklets.
            if (GenericFunctions.IsPackLockedInStore(packs[i].Name) && !GenericFunctions.IsPackFree(packs[i].Name))
            {
                continue;
            }

            // Levels 1 to 3 are walked in order, and the loop stops at the first level whose
            // requirements are not met. If "<pack>_Blueprint1" and "_Blueprint2" are complete but
            // "_Blueprint3" is not, two booklets are added. If level 1 is incomplete, none are
            // added.
            for (int level = 1; level < 4; level++)
            {
                string blueprintBaseIdLocal = packs[i].Name + "_Blueprint" + level;

                // block out levels if level was not completed yet
                if (Global.Blueprints.BlueprintRequirementsCompleted(blueprintBaseIdLocal))
                {
                    this.CreateAndAddDataItemWithBooklet(packs[i].Name, level);
                }
                // block the next booklets if the booklet was not completed
                else
                {
                    break;
                }

            }
        }

        // Create a data for the custom map the player is on
        if (!SaveManager.Instance.Load("FTUX_COMPLETED", false))
        {
            // only load FTUX map while we're still in FTUX
            this.CreateAndAddDataItem(Global.FTUXData.FtuxMapName);
        }
        else
        {
            // create a data for each custom map saved
            bool doAllBuilderExist = true;
            // Holds only the last saved id that no longer exists. A single missing id is re-added
            // after the loop, however many are missing.
            int indexOfNonExistantbuilder = -1;
            // First empty map found. It is taken out of the list and appended after all other
            // saved maps, and any later empty maps are deleted.
            BuilderModeTrayDataItem lastCustomMapCreatedButNotInitialized = null;
            for (int i = 0; i < savedBuilderIds.Count; i++)
            {
                // A saved id with no data clears doAllBuilderExist, which later suppresses the
                // "EmptyBuilder" card.
                if (!GridLoader.DoesBuilderModeIdExist(savedBuilderIds[i], true))
                {
                    doAllBuilderExist = false;
                    indexOfNonExistantbuilder = i;
                    continue;
                }

                this.CreateAndAddDataItem(savedBuilderIds[i]);

                // A map with zero snap grid objects counts as empty. It also clears
                // doAllBuilderExist, so a kept empty map takes the place of the "EmptyBuilder"
                // card.
                if (ToolProvider.GetBuilderMode(savedBuilderIds[i]).SnapGridObjects.Count == 0)
                {
                    // when save empty map, remove.
                    int lastIndex = m_ScrollData.ComponentList.Count;
                    doAllBuilderExist = false;

                    // if an empty map is already kept, delete this one.
                    if (lastCustomMapCreatedButNotInitialized != null)
                    {
                        // Deletes the save file of a second or later empty map, then drops the
                        // entry just appended, which sits at lastIndex - 1.
                        GridLoader.DeleteSaveFile(savedBuilderIds[i]);
                        m_ScrollData.ComponentList.RemoveAt(lastIndex - 1);
                    }
                    else
                    {
                        // Keeps the entry just appended, the last one in the list, and takes it
                        // out so it can be re-appended at the end.
                        lastCustomMapCreatedButNotInitialized = m_ScrollData.ComponentList[lastIndex - 1] as BuilderModeTrayDataItem;
                        m_ScrollData.ComponentList.Remove(lastCustomMapCreatedButNotInitialized);
                    }
                }
            }

            // Re-appending puts the kept empty map after every other saved map. With two store
            // boxes, one booklet and saved maps A, E (empty) and B, the list becomes [box, box,
            // booklet, A, B, E], and m_FirstCustomMapIndex is 5.
            if (lastCustomMapCreatedButNotInitialized != null)
            {
                m_ScrollData.ComponentList.Add(lastCustomMapCreatedButNotInitialized);
                // Set to the index of the kept empty map after the append. It stays 0 when no
                // empty map was found.
                m_FirstCustomMapIndex = m_ScrollData.ComponentList.Count - 1;
            }

            // The second check is enough on its own, because a recorded missing index always comes
            // with doAllBuilderExist set to false.
            if (!doAllBuilderExist && indexOfNonExistantbuilder != -1)
            {
                this.CreateAndAddDataItem(savedBuilderIds[indexOfNonExistantbuilder]);
            }

            // Add an empty map if we did not reach the max map supported.
            int emptyMapCount = Global.BuilderModeSaveData.GetMaxNumberOfSaves - savedBuilderIds.Count;
            // The empty card is added only when fewer maps are saved than the maximum and no
            // missing or empty map was found. With a maximum of 5 and 3 valid saved maps, one
            // "EmptyBuilder" card is appended.
            if (emptyMapCount > 0 && doAllBuilderExist)
            {
                this.CreateAndAddDataItem("EmptyBuilder");
            }
        }
    }

    /// <summary>
    /// Orders the showcase maps as locked ones first, then unlocked ones without a local save, then
    /// unlocked ones with a save. After that come the FTUX map or every saved id plus an empty
    /// card. Unlike the store-based fill, it does not check for missing or empty saves.
    /// </summary>
    private void PopulateDataItemsWithPremadeMaps()
    {
        List<string> savedBuilderIds = GridLoader.LoadSavedBuilderModeIds();

        // clear data components
        ClearData(true);

        // populate locked packs in reversed
        for (int i = 0; i < Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Count; i++)
        {
            if (!Global.BuilderModeSaveData.IsShowcaseBuilderModeUnlocked(i))
            {
                this.CreateAndAddDataItem(Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS[i]);
            }
        }

        // populate first the unlocked packs that don't have data saved locally
        for (int i = 0; i < Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Count; i++)
        {
            if (Global.BuilderModeSaveData.IsShowcaseBuilderModeUnlocked(i) && !GridLoader.DoesBuilderModeIdExist(Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS[i], true))
            {
                this.CreateAndAddDataItem(Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS[i]);
            }
        }

        // populate sequentially the unlocked packs that have been edited earlyer
        for (int i = 0; i < Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Count; i++)
        {
            if (Global.BuilderModeSaveData.IsShowcaseBuilderModeUnlocked(i) && GridLoader.DoesBuilderModeIdExist(Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS[i], true))
            {
                this.CreateAndAddDataItem(Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS[i]);
            }
        }

        // Create a data for the custom map the player is on
        if (!SaveManager.Instance.Load("FTUX_COMPLETED", false))
        {
            //only load FTUX map while we're still in FTUX
            this.CreateAndAddDataItem(Global.FTUXData.FtuxMapName);
        }
        else
        {
            // Create a data for each custom map saved
            for (int i = 0; i < savedBuilderIds.Count; i++)
            {
                this.CreateAndAddDataItem(savedBuilderIds[i]);
            }

            // Add an empty map if we did not reach the max map supported.
            int emptyMapCount = Global.BuilderModeSaveData.GetMaxNumberOfSaves - savedBuilderIds.Count;
            if (emptyMapCount > 0)
            {
                this.CreateAndAddDataItem("EmptyBuilder");
            }
        }
    }

    /// <summary>
    /// Start the scrolling sequence.
    /// </summary>
    public void StartScrollingSequence()
    {
        // if map was edited, return to it
        bool isMapEdited = false;
        // A map counts as edited when the last active view was the game scene. In that case the
        // tray returns to the map instantly instead of animating to it.
        if (!FlowManager.IsInstanceNull)
        {
            if (FlowManager.Instance.LastActiveViewKey == "GAME_SCENE")
            {
                isMapEdited = true;
            }
        }

        List<string> savedBuilderIds = GridLoader.LoadSavedBuilderModeIds();
        // Id of the last terrain the player saved, or empty when none was stored.
        string lastSavedTerrain = SaveManager.Instance.Load("LastSavedBuilderId", string.Empty);

        // While FTUX is unfinished, the tray only snaps to the FTUX map and skips every other
        // start position.
        if (!SaveManager.Instance.Load("FTUX_COMPLETED", false))
        {
            // only load FTUX map while we're still in FTUX

            this.SnapToItem(Global.FTUXData.FtuxMapName);
        }
        else
        {
            // enter here if there is a last saved terrain and it belongs to the list of valid terrains
            if (lastSavedTerrain != string.Empty && (Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Contains(lastSavedTerrain) || savedBuilderIds.Contains(lastSavedTerrain) || lastSavedTerrain.Contains("Blueprint")))
            {
                // Regular snapping logic
                if (isMapEdited)
                {
                    // An edited custom or showcase map is snapped to, selected and reported to the
                    // view instantly, with no scroll animation.
                    if (!lastSavedTerrain.Contains("Blueprint"))
                    {
                        SnapToItem(lastSavedTerrain);
                        UpdateSelectedBuilderModeId();
                        OnSnapped(m_SelectedBuilderModeId, true);
                    }
                    else
                    {
                        //just open the booklet
                        BuilderMode builderMode = ToolProvider.GetBuilderMode(lastSavedTerrain);

                        // For an edited blueprint, its table object is destroyed before snapping,
                        // and the booklet is then opened instead of the builder mode.
                        if (builderMode != null && builderMode.TableTransform != null)
                        {
                            GameObject.Destroy(builderMode.TableTransform.gameObject);
                        }

                        SnapToItem(lastSavedTerrain);
                        UpdateSelectedBuilderModeId();
                        // Relies on the snap having selected the booklet card, because
                        // m_SelectedDataItem.Booklet is dereferenced directly.
                        m_SelectedDataItem.Booklet.Open(true);
                    }

                }
                else
                {

                    // Jumps two cards away from the saved terrain so the next ScrollTo animates
                    // into it.
                    SnapToItemWithOffset(m_ScrollData.GetIndex(lastSavedTerrain));

                    if (!lastSavedTerrain.Contains("Blueprint"))
                    {
                        // Non-blueprint cards are scrolled to with both snapping flags on, while
                        // blueprint cards have them off and just scroll over.
                        ScrollTo(m_ScrollVelocity, lastSavedTerrain, true, true);
                    }
                    else
                    {
                        //no time for snapping logic just scroll over
                        ScrollTo(m_ScrollVelocity, lastSavedTerrain, false, false);
                    }
                }


            }
            else
            {
                if (isMapEdited)
                {
                    // Snaps to the index equal to the number of showcase ids when no usable last
                    // terrain exists but the player came back from the game scene.
                    SnapToItem(Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Count);
                    UpdateSelectedBuilderModeId();
                }
                else
                {
                    // Without a usable last terrain, the tray animates to m_FirstCustomMapIndex.
                    // That is the kept empty map, or index 0 when none was kept.
                    SnapToItemWithOffset(m_FirstCustomMapIndex);
                    ScrollTo(m_ScrollVelocity, m_FirstCustomMapIndex, false, false);
                }
            }
        }
        // Runs on every path, so the view always receives an initial m_OnScrolling report.
        this.OnScrollerStartScrolling();
    }

    public void StartAutoScrollingSequence(string itemID, bool snapTo = false)
    {
        // With snapTo the card is selected and reported at once, and OnSnapped re-enables touches.
        if (snapTo)
        {
            this.SnapToItem(itemID);
            this.UpdateSelectedBuilderModeId();
            this.OnSnapped(m_SelectedBuilderModeId, true);
        }
        else
        {
            //snap to other set to true so the boxes don't get in the way
            this.ScrollTo(m_ScrollVelocity, itemID, true, false);
            // Touches stay disabled during the animated scroll until OnSnapped turns them back on.
            SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
        }
        this.OnScrollerStartScrolling();
    }

    /// <summary>
    /// Clear this instance.
    /// </summary>
    public void ClearData(bool clearContainers = false)
    {
        // Destroys each data item's GameObject before emptying the list, so no detached data items
        // are left in the scene.
        for (int i = 0; i < this.m_ScrollData.ComponentList.Count; ++i)
        {
            GameObject.Destroy(this.m_ScrollData.ComponentList[i].gameObject);
        }
        this.m_ScrollData.ComponentList.Clear();

        // Clear containers everything
        if (clearContainers)
        {
            // Containers are destroyed only on request. PopulateScrollData asks for this so the
            // scroller can rebuild them.
            for (int i = 0; i < m_ItemContainers.Count; ++i)
            {
                GameObject.Destroy(m_ItemContainers[i].gameObject);
            }

            m_ItemContainers.Clear();
        }
    }

    /// <summary>
    /// Writes the custom map ids in tray order with the selected map first, skipping showcase ids,
    /// "DefaultBuilder", "EmptyBuilder" and cards that are not BUILDER_MODE. A tray of [box, "123",
    /// "456" (selected), "EmptyBuilder"] saves ["456", "123"].
    /// </summary>
    public void SaveBuilderModeData()
    {
        // Save data
        List<string> builderModeIdToSaveInFirebase = new List<string>();

        // save the current selection first
        if (m_SelectedDataItem != null && m_SelectedDataItem.DataItemType == BuilderModeTrayDataItem.ItemType.BUILDER_MODE && !Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Contains(m_SelectedBuilderModeId) && m_SelectedBuilderModeId != "DefaultBuilder" && m_SelectedBuilderModeId != "EmptyBuilder")
        {
            builderModeIdToSaveInFirebase.Add(m_SelectedBuilderModeId);
        }

        // save rest of menus
        for (int i = 0; i < m_ScrollData.ComponentList.Count; i++)
        {
            // only add custom map edits which are not pre made ids
            BuilderModeTrayDataItem item = (BuilderModeTrayDataItem)m_ScrollData.ComponentList[i];
            // The selected id is excluded here because it was already placed first, which keeps it
            // from being saved twice.
            if (item.DataItemType == BuilderModeTrayDataItem.ItemType.BUILDER_MODE && !Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Contains(m_ScrollData.ComponentList[i].ItemId) && m_ScrollData.ComponentList[i].ItemId != "DefaultBuilder" && m_ScrollData.ComponentList[i].ItemId != "EmptyBuilder" && m_ScrollData.ComponentList[i].ItemId != m_SelectedBuilderModeId)
            {
                builderModeIdToSaveInFirebase.Add(m_ScrollData.ComponentList[i].ItemId);
            }
        }

        // Save ids
        GridLoader.SaveBuilderModeIds(builderModeIdToSaveInFirebase);
    }

    /// <summary>
    /// Runs only for the empty card or an id with no save. It gives the centered card a fresh id
    /// and rebuilds its builder mode.
    /// </summary>
    public void CreateNewBuilderMode()
    {
        // Create new builder mode if id for empty card
        if (m_SelectedBuilderModeId == "EmptyBuilder" || !GridLoader.DoesBuilderModeIdExist(m_SelectedBuilderModeId, false))
        {
            // Get list of already attributed ids
            List<string> savedBuilderIds = new List<string>();
            savedBuilderIds = GridLoader.LoadSavedBuilderModeIds();

            // Generate unique id
            do
            {
                // Random.Range with int bounds excludes the maximum, so ids run from 0 to 999998.
                // Drawing repeats until the id is not already among the saved ids.
                m_SelectedBuilderModeId = UnityEngine.Random.Range(0, 999999).ToString();
            } while (savedBuilderIds.Contains(m_SelectedBuilderModeId));

            // Generate builder mode
            BuilderModeTrayDataItem dataItem = (BuilderModeTrayDataItem)m_ItemContainers[m_SelectedIndex].GetComponent<ItemContainer>().ScrollDataItem;
            // Any builder mode already attached to the card is destroyed before the data item is
            // initialized with the new id.
            if (dataItem.BuilderMode != null)
            {
                GameObject.Destroy(dataItem.BuilderMode.gameObject);
                dataItem.BuilderMode = null;
            }

            dataItem.Initialize(m_SelectedBuilderModeId, true);
        }
    }

    public void ResetSelectedBuilderMode()
    {
        // The telemetry event and the cleared "STARTED_BLUEPRINT_" flag happen for every reset,
        // blueprint or not.
        Telemetry.Blueprint_Deleted();

        SaveManager.Instance.Save("STARTED_BLUEPRINT_" + this.SelectedItemId, false);

        BuilderModeTrayDataItem dataItem = (BuilderModeTrayDataItem)m_ItemContainers[m_SelectedIndex].GetComponent<ItemContainer>().ScrollDataItem;

        dataItem.DestroyBuilderMode();

        // Blueprint cards delete the booklet's blueprint save and regenerate its build mode, and
        // their id stays unchanged.
        if (m_SelectedBuilderModeId.Contains(Global.Blueprints.BlueprintBaseID))
        {
            GridLoader.DeleteSaveFile(this.SelectedBooklet.BlueprintId);
            this.SelectedBooklet.GenerateBuildMode();
        }
        else
        {
            // Delete file
            GridLoader.DeleteSaveFile(m_SelectedBuilderModeId);

            // showcase builder mode id would change back to regular builder mode id
            if (!Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Contains(m_SelectedBuilderModeId))
            {
                // A custom map reverts to the empty card after its file is deleted. Showcase ids
                // keep their id and only regenerate.
                dataItem.Initialize("EmptyBuilder", false);

                // Change current builder mode id
                m_SelectedBuilderModeId = "EmptyBuilder";
            }

            // Generate builder mode
            dataItem.GenerateBuilderMode();
        }
    }

    /// <summary>
    /// Moves each displayed object back under its data item and far off screen, then unlinks every
    /// container from its data item and item.
    /// </summary>
    public override void ClearScrollController()
    {
        // init data component list
        if (m_ScrollData != null)
        {
            for (int i = 0; i < m_ScrollData.ComponentList.Count; i++)
            {
                if (m_ScrollData.ComponentList[i] != null && m_ScrollData.ComponentList[i].m_ToBeDisplayed != null)
                {
                    m_ScrollData.ComponentList[i].m_ToBeDisplayed.transform.parent = m_ScrollData.ComponentList[i].transform;
                    var randomBoostOfValue = i + 5;
                    // Offsets grow with the index: item 0 goes to (5000,5000,5000) and item 3 to
                    // (8000,8000,8000), so no two items share a position.
                    float randomValue = 1000f * randomBoostOfValue;
                    m_ScrollData.ComponentList[i].m_ToBeDisplayed.transform.position = new Vector3(randomValue, randomValue, randomValue);
                }
            }
        }

        // clear containers
        if (m_ItemContainers != null)
        {
            for (int i = 0; i < m_ItemContainers.Count; i++)
            {
                ItemContainer itemContainer = m_ItemContainers[i].GetComponent<ItemContainer>();
                if (itemContainer != null)
                {
                    itemContainer.ScrollDataItem = null;
                    itemContainer.Item = null;
                }
            }
        }
    }

    public BuilderModeTrayDataItem GetBuildmodeTrayDataItem(string ItemId)
    {
        return (BuilderModeTrayDataItem)m_ScrollData.GetScrollDataItemItemByItemId(ItemId);
    }

    /// <summary>
    /// Offsets every other container relative to the target container's world position. Nothing
    /// moves when no target is found.
    /// </summary>
    public void SpaceOutTrayContainers(string itemId, bool immediate, float duration = SCROLLER_SPACE_OUT_DURATION)
    {
        List<BuilderModeTrayItemContainer> containerList = new List<BuilderModeTrayItemContainer>();
        for (int i = 0; i < m_ItemContainers.Count; i++)
        {
            BuilderModeTrayItemContainer container = m_ItemContainers[i].GetComponent<BuilderModeTrayItemContainer>();
            containerList.Add(container);
        }

        BuilderModeTrayItemContainer moveToTrayItem = null;

        // if Item Id NOT null, try to find the BuilderModeTrayItemContainer with the corresponding itemId
        for (int i = 0; i < containerList.Count; i++)
        {
            var tray = containerList[i];
            // First match on the container's own item id wins. If nothing matches, the container
            // holding the selected component is used instead.
            if (tray != null && tray.m_ItemId == itemId)
            {
                moveToTrayItem = tray;
                break;
            }
        }

        // Default way of reassigning moveToTrayItem. If didn't find itemId or Item is null
        if (moveToTrayItem == null)
        {
            ScrollDataItem current = this.GetSelectedComponent();
            for (int i = 0; i < containerList.Count; i++)
            {
                BuilderModeTrayItemContainer info = containerList[i];
                if (info != null && info.ScrollDataItem == current)
                {
                    moveToTrayItem = info;
                    break;
                }
            }
        }

        // Skip whole ItemContainers; find index of selected moveToTrayItem in m_ItemContainers list(just to scroll to left)
        if (moveToTrayItem != null)
        {
            for (int i = 0; i < containerList.Count; i++)
            {
                if (containerList[i] != moveToTrayItem)
                {
                    var cont = containerList[i];
                    cont.SetGoToStoreOffset(moveToTrayItem.transform.position, immediate, duration);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of SpaceOutTrayContainers. It finds the target the same way and resets the offset of
    /// every other container.
    /// </summary>
    public void ResetSpacedOutTrayContainers(string itemId, bool immediate = false, float duration = SCROLLER_SPACE_OUT_DURATION)
    {
        List<BuilderModeTrayItemContainer> containerList = new List<BuilderModeTrayItemContainer>();
        for (int i = 0; i < m_ItemContainers.Count; i++)
        {
            BuilderModeTrayItemContainer container = m_ItemContainers[i].GetComponent<BuilderModeTrayItemContainer>();
            containerList.Add(container);
        }

        BuilderModeTrayItemContainer moveToTrayItem = null;

        // if Item Id NOT null, try to find the BuilderModeTrayItemContainer with the corresponding itemId
        for (int i = 0; i < containerList.Count; i++)
        {
            var tray = containerList[i];
            if (tray != null && tray.m_ItemId == itemId)
            {
                moveToTrayItem = tray;
                break;
            }
        }

        // Default way of reassigning moveToTrayItem. If didn't find itemId or Item is null
        if (moveToTrayItem == null)
        {
            ScrollDataItem current = this.GetSelectedComponent();

            for (int i = 0; i < containerList.Count; i++)
            {
                BuilderModeTrayItemContainer info = containerList[i];
                if (info != null && info.ScrollDataItem == current)
                {
                    moveToTrayItem = info;
                    break;
                }
            }
        }

        // Skip whole ItemContainers; find index of selected moveToTrayItem in m_ItemContainers list(just to scroll to left)
        if (moveToTrayItem != null)
        {
            for (int i = 0; i < containerList.Count; i++)
            {
                if (containerList[i] != moveToTrayItem)
                {
                    var cont = containerList[i];
                    cont.ResetGoToStoreOffset(immediate, duration);
                }
            }
        }
    }

    #region Notification

    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        if (subject is ItemContainer)
        {
            ItemContainer container = (ItemContainer)subject;

            // execute mirror and item if ended
            if (container.TouchState == ItemContainer.TouchStates.TouchEnd && container.TouchSubState == ItemContainer.TouchSubStates.TouchTap)
            {
                this.OnScrollerSnappedToItem();
            }

            // When a touch ends and the scroller is idle, the selection is refreshed, and any
            // offset from center triggers a scroll to the nearest card.
            if (container.TouchState == ItemContainer.TouchStates.TouchEnd && !m_ScrollBehaviour.IsScrolling)
            {
                this.UpdateSelectedBuilderModeId();

                // if centered item diffs from currentItemId(centered at the begin), scroll to nearest
                float distance = Mathf.Abs(m_ItemContainers[m_SelectedIndex].transform.position.x - m_CenterPoint.position.x);
                if (distance > 0)
                {
                    this.ScrollToNearest();
                }
            }
        }
    }

    public override void NotifyObservers(object args)
    {
        base.NotifyObservers(args);

        // from scroll item view controller
        if (args is BaseItemController.eNotifyState)
        {
            eNotifyState state = (eNotifyState)args;
            // The scroller state is stored before the component lookup, because the scroll-touch
            // branch below reads it later.
            m_CurrentScrollerState = state;

            this.FindSelectedComponent();

            switch (state)
            {
                case BaseItemController.eNotifyState.ITEM_SNAPPED:
                    this.OnScrollerSnappedToItem();
                    break;
            }
        }
        else if (args is ScrollTouchController)
        {
            ScrollTouchController scrollController = (ScrollTouchController)args;
            switch (scrollController.TouchState)
            {
                case ScrollTouchController.TouchStates.TouchStart:
                case ScrollTouchController.TouchStates.TouchMove:
                    this.OnScrollerStartScrolling();
                    break;

                case ScrollTouchController.TouchStates.TouchEnd:
                case ScrollTouchController.TouchStates.TouchFail:
                    // Signed distance: positive means the selected container sits to the right of
                    // the center point.
                    float distance = m_ItemContainers[m_SelectedIndex].transform.position.x - m_CenterPoint.position.x;

                    // if already snapped, select nearest item
                    if (m_CurrentScrollerState == BaseItemController.eNotifyState.ITEM_SNAPPED)
                    {
                        // When already snapped, a drag of at least the threshold T to the right
                        // steps back one card, and one of -T or less steps forward. Anything in
                        // between stays on the current card.
                        if (distance >= MainMenuView.GetSelectedItemToCenterThreshold)
                        {
                            //there is some extra space between the elements so advance only one
                            ScrollToPrevious();
                        }
                        else if (distance <= -MainMenuView.GetSelectedItemToCenterThreshold)
                        {
                            //there is some extra space between the elements so advance only one
                            ScrollToNext();
                        }

                        // Called after a possible step. It reports only when the container already
                        // sits exactly on center, so a step still in motion reports later through
                        // ITEM_SNAPPED.
                        OnScrollerSnappedToItem();
                    }
                    else if (m_CurrentScrollerState == BaseItemController.eNotifyState.SCROLL_FINISHED)
                    {
                        // find out what is the selected index
                        this.FindSelectedComponent();

                        // go to the middle of the selected controller
                        m_ScrollBehaviour.ScrollTo(m_ScrollVelocity, m_SelectedIndex, true, false);

                    }
                    else if (distance != 0)
                    {
                        // In any other state, an off-center selection is scrolled to the nearest
                        // card.
                        this.ScrollToNearest();
                    }
                    break;
            }
        }
    }

    public override void SnapToItem(int index)
    {
        // Both SnapToItem overloads refresh the selected id right after the base snap, so callers
        // can read the selection immediately.
        base.SnapToItem(index);
        this.UpdateSelectedBuilderModeId();
    }

    public override void SnapToItem(string name)
    {
        base.SnapToItem(name);
        this.UpdateSelectedBuilderModeId();
    }

    #endregion

    protected override void CreateItemContainer(string itemContainerName)
    {
        // create the item and its container
        GameObject go = new GameObject(itemContainerName);
        // Containers carry the tray-specific component, which SpaceOutTrayContainers and
        // ResetSpacedOutTrayContainers look up later.
        BuilderModeTrayItemContainer itemContainer = go.AddComponent<BuilderModeTrayItemContainer>();
        itemContainer.m_IsVertical = this.IsVertical;
        itemContainer.ScrollController = this;
        itemContainer.TouchPriority = m_TouchPriority;
        itemContainer.HandleMultipleTouch = m_HandleMultipleTouch;

        // add item to the drawers item parent
        go.transform.parent = this.ItemContainersParent.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localEulerAngles = Vector3.zero;
        go.transform.localScale = Vector3.one;

        // add colider to controller
        go.AddComponent<BoxCollider>();

        // A BoxCollider is added so the container can receive touches, and the container is
        // registered in creation order.
        m_ItemContainers.Add(go);
    }

    private void UpdateSelectedBuilderModeId()
    {
        // Find selected component
        this.FindSelectedComponent();

        // An index outside the component list, for example on an empty tray, leaves the previous
        // selection unchanged.
        if (m_CurrentDataItemIndex >= 0 && m_CurrentDataItemIndex < m_ScrollData.ComponentList.Count)
        {
            BuilderModeTrayDataItem dataItem = (BuilderModeTrayDataItem)m_ScrollData.ComponentList[m_CurrentDataItemIndex];
            if (m_SelectedDataItem == null || m_SelectedDataItem != dataItem)
            {
                // Get builder mode id and update current id
                m_SelectedDataItem = dataItem;
                m_SelectedBuilderModeId = dataItem.ItemId;
            }
        }
    }

    private void OnScrollerSnappedToItem()
    {
        // Update selected builder mode id
        this.UpdateSelectedBuilderModeId();

        // Only an exact zero distance counts as snapped. Any residual offset returns before the
        // view is notified or assets are unloaded.
        float distance = Mathf.Abs(m_ItemContainers[m_SelectedIndex].transform.position.x - m_CenterPoint.position.x);
        if (distance != 0)
        {
            return;
        }

        // notify the view the scroll finished
        this.OnSnapped(m_SelectedBuilderModeId, false);

        // Unloading unused assets after each real snap frees resources from cards that have
        // scrolled out of view.
        StartCoroutine(UnloadUnusedAssetsCoroutine());
    }

    private void OnSnapped(string itemId, bool instant = false)
    {
        // Re-enables touches that StartAutoScrollingSequence disabled for its animated scroll.
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;

        if (instant)
        {
            // Instant snaps also tell the centered data item it was snapped, because there was no
            // animation to trigger that.
            BuilderModeTrayDataItem dataItem = (BuilderModeTrayDataItem)m_ItemContainers[m_SelectedIndex].GetComponent<ItemContainer>().ScrollDataItem;
            dataItem.OnItemSnapped(instant);
        }

        if (m_OnSnapped != null)
        {
            m_OnSnapped(itemId);
        }
    }

    IEnumerator UnloadUnusedAssetsCoroutine()
    {
        // Yields on the unload operation so the coroutine ends only after the unload completes.
        yield return Resources.UnloadUnusedAssets();
    }

    private void OnScrollerStartScrolling()
    {
        // Update selected builder mode id
        this.UpdateSelectedBuilderModeId();

        // notify the view the scroll finished
        float distance = Mathf.Abs(m_ItemContainers[m_SelectedIndex].transform.position.x - m_CenterPoint.position.x);
        if (m_OnScrolling != null)
        {
            if (m_ScrollBehaviour.IsScrolling)
            {
                // Reports 100000 while the scroller is moving, so the view never treats a card in
                // motion as near the center.
                distance = 100000;
            }

            m_OnScrolling(m_SelectedBuilderModeId, distance);
        }
    }

    private void CreateAndAddDataItem(string builderModeId)
    {
        BuilderModeTrayDataItem builderModeTrayDataItem = this.GetDataItem();

        // position the dataitem far away to prevent seeing it
        this.HideDataItem(builderModeTrayDataItem);

        // If ToolProvider already has this id selected and its builder mode loaded, the card is
        // built from that live instance instead of from the save.
        if (ToolProvider.SelectedBuilderModeId == builderModeId && ToolProvider.GetBuilderMode(builderModeId) != null)
        {
            // to sync data item with builder mode saved, we'll pass the id and path of save
            builderModeTrayDataItem.InitializeWithBuilderMode(ToolProvider.GetBuilderMode(builderModeId));
        }
        else
        {
            builderModeTrayDataItem.Initialize(builderModeId, false);
        }

        // Add container
        builderModeTrayDataItem.transform.SetParent(m_ScrollData.transform);

        // Add data item to the component list
        m_ScrollData.ComponentList.Add(builderModeTrayDataItem);
    }

    private void CreateAndAddDataItemWithStoreBox(string storePackId)
    {
        BuilderModeTrayDataItem builderModeTrayDataItem = this.GetDataItem();

        // position the dataitem far away to prevent seeing it
        this.HideDataItem(builderModeTrayDataItem);

        // Store box cards are created from the pack id alone, with no builder mode id.
        builderModeTrayDataItem.InitializeWithStoreBox(storePackId);

        // Add container 
        builderModeTrayDataItem.transform.SetParent(m_ScrollData.transform);

        // Add data item to the component list
        m_ScrollData.ComponentList.Add(builderModeTrayDataItem);
    }

    private void CreateAndAddDataItemWithBooklet(string storePackId, int level)
    {
        BuilderModeTrayDataItem builderModeTrayDataItem = this.GetDataItem();

        // position the dataitem far away to prevent seeing it
        this.HideDataItem(builderModeTrayDataItem);

        // Initialize data item
        builderModeTrayDataItem.InitializeWithBooklet(storePackId, level);

        // Add container 
        builderModeTrayDataItem.transform.SetParent(m_ScrollData.transform);

        // Add data item to the component list
        m_ScrollData.ComponentList.Add(builderModeTrayDataItem);
    }

    private BuilderModeTrayDataItem GetDataItem()
    {
        // Create data item (ipad vs iphone)
        string prefabPath = Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE ? IPAD_BUILDER_MODE_TRAY_DATA_ITEM_PATH : IPHONE_BUILDE_MODE_TRAY_DATA_ITEM_PATH;
        // The prefab is loaded from Resources and instantiated on every call, with one new data
        // item per card.
        BuilderModeTrayDataItem builderModeTrayDataItem = GameObject.Instantiate(Resources.Load<BuilderModeTrayDataItem>(prefabPath));
        return builderModeTrayDataItem;
    }

    private void HideDataItem(BuilderModeTrayDataItem dataItem)
    {
        // Random.Range with int bounds gives 5 to 9, so each axis lands between 5000 and 9000 in
        // steps of 1000, far from the visible tray.
        Vector3 outOfScreenPos = new Vector3(1000f * UnityEngine.Random.Range(5, 10), 1000f * UnityEngine.Random.Range(5, 10), 1000f * UnityEngine.Random.Range(5, 10));
        dataItem.transform.position = outOfScreenPos;
    }

    void SnapToItemWithOffset(int currentIndex)
    {
        // Index 1 snaps to 3 and index 5 of 10 snaps to 3. Index 9 of 10 fails both tests, since
        // 11 is not below 10, so no snap happens.
        if (currentIndex - INITIAL_SCROLLING_INDEX_OFFSET < 0)
        {
            SnapToItem(currentIndex + INITIAL_SCROLLING_INDEX_OFFSET);
        }
        else if (currentIndex + INITIAL_SCROLLING_INDEX_OFFSET < m_ScrollData.ComponentList.Count)
        {
            SnapToItem(currentIndex - INITIAL_SCROLLING_INDEX_OFFSET);
        }
    }
}
