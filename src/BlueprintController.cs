/*
 * Tracks which blueprint pieces a player still has to place and drives the tray tabs, voice-over
 * hints and payoff sequence for blueprint building. Reset builds a per-type list of expected item
 * names from the current builder's ghost tiles and free ghost objects. GetRemainingUnplacedObjects
 * rescans the grid for ghosts that are still unfilled, and the tray logic compares the two to lock
 * finished tabs and open the next one. OnBluePrintModeStarted should follow Reset, because Reset
 * clears the grid-attach and mode-switch subscriptions that it adds. Two repeating hint timers are
 * advanced in Update and restarted whenever CheckCompletion sees progress.
 */
using UnityEngine;
using TelraTia.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class BlueprintController : SingletonComponent<BlueprintController>
{
    #region Constants
    public const string BLUEPRINT_ID = "BlueprintId";

    /// <summary>
    /// Largest distance, in world units, between a placed toy and the matching ghost for
    /// CheckToyPlacement to accept the toy as filling that ghost.
    /// </summary>
    protected const float MINIMUM_TOY_DISTANCE = 1.5f;

    /// <summary>
    /// The first placement hint comes after 7 seconds, and later ones after 30; the objective hint
    /// repeats every 60 seconds once it has played.
    /// </summary>
    private const float FIRST_PLACE_VO_HINT_WAIT_TIME = 7f;
    private const float PLACE_VO_HINT_WAIT_TIME = 30f;
    private const float OBJECTIVE_HINT_WAIT_TIME = 60f;
    #endregion

    #region Public members
    [Header("Blueprint Materials")]
    public Material m_WorldA_Ghost;
    public Material m_WorldA_Ghost_Highlight;
    public Material m_WorldB_Ghost;
    public Material m_WorldB_Ghost_Highlight;

    [Header("Blueprint Liquid Materials")]
    public Material m_Liquid_Ghost;
    public Material m_Liquid_Ghost_Highlight;
    public Material m_BeachLiquidGhost;
    public Material m_BeachLiquidGhostHighlight;
    public Material m_LavaLiquidGhost;
    public Material m_LavaLiquidGhostHighlight;
    public Material m_SwampLiquidGhost;
    public Material m_SwampLiquidGhostHighlight;

    /// <summary>
    /// Filled by InitializeMaterialDictionary with the keys WATER, GREEN_SWAMP, LAVA and
    /// BEACH_WATER, each mapped to the matching inspector material.
    /// </summary>
    public Dictionary<string, Material> m_LiquidGhost = new Dictionary<string, Material>();
    public Dictionary<string, Material> m_LiquidGhostHighlight = new Dictionary<string, Material>();
    #endregion

    #region Private members
    /// <summary>
    /// Maps each tray type to the distinct item names a blueprint expects in it. Terrain entries
    /// are asset names built from TerrainType, not object IDs, so they match the names
    /// GetRemainingUnplacedObjects produces. It is rebuilt by Reset with exactly five keys: TRAIN,
    /// TRACK, STUNT, TOY and TERRAIN.
    /// </summary>
    private Dictionary<GameEnums.eGridObjectType, List<string>> m_SortedGridItems;

    private Timer m_PlaceItemHintTimer = new Timer(0f);
    private Timer m_ObjectiveHintTimer = new Timer(0f);

    private bool m_HasTerrainVOPlayed = false;
    /// <summary>
    /// True only while StartBlueprintCompletion runs, from its first short wait until after the
    /// reward step; it is exposed as IsInBlueprintPayoff.
    /// </summary>
    private bool m_IsInBluprintPayoff = false;

    /// <summary>
    /// When set, the next tray check treats the currently pressed tray as complete, even if items
    /// remain in it.
    /// </summary>
    private bool m_DebugCompleteCurrentTray = false;
    /// <summary>
    /// Tray types already forced complete through m_DebugCompleteCurrentTray; cleared on Reset.
    /// </summary>
    private List<GameEnums.eGridObjectType> m_DebugCompletedTrayList = new List<GameEnums.eGridObjectType>();
    #endregion

    #region Properties
    /// <summary>
    /// These getters index the dictionary directly, so they need Reset to have built it first.
    /// </summary>
    public List<string> ValidTrackItems { get { return m_SortedGridItems[GameEnums.eGridObjectType.TRACK]; } }
    public List<string> ValidToyItems { get { return m_SortedGridItems[GameEnums.eGridObjectType.TOY]; } }
    public List<string> ValidStuntItems { get { return m_SortedGridItems[GameEnums.eGridObjectType.STUNT]; } }
    public List<string> ValidTerrainItems { get { return m_SortedGridItems[GameEnums.eGridObjectType.TERRAIN]; } }

    public Dictionary<GameEnums.eGridObjectType, List<string>> SortedGridItems { get { return m_SortedGridItems; } }

    /// <summary>
    /// Rescans the whole grid and free-object list on every read, so it costs a full pass each
    /// time.
    /// </summary>
    public bool AreAllObjectsPlaced { get { return GetRemainingUnplacedObjects().Count == 0; } }
    public bool IsInBlueprintPayoff { get { return m_IsInBluprintPayoff; } }
    #endregion


    #region MonoBehaviour Methods
    protected virtual void Update()
    {
        m_ObjectiveHintTimer.Update();
        m_PlaceItemHintTimer.Update();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ResetHintTimers();

        if (ToolProvider.GetGameUIController() != null)
        {
            ToolProvider.GetGameUIController().m_OnModeSwitch -= OnModeSwitched;
        }
    }

    protected void OnGUI()
    {

    }
    #endregion

    #region Public methods
    /// <summary>
    /// Returns false as soon as any name expected for the tray is still in the remaining list. For
    /// example, if the TOY list is ["A","B"] and the remaining list is ["B"], the result is false.
    /// A tray type with no expected items counts as placed.
    /// </summary>
    public bool AreAllObjectsPlacedByTray(List<string> remaingingObjects, GameEnums.eGridObjectType trayType)
    {
        List<string> trayItems = m_SortedGridItems[trayType];
        for (int i = 0; i < trayItems.Count; ++i)
        {
            // If we found it, it is not yet placed
            if (remaingingObjects.Contains(trayItems[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The default arguments open the next tray and play the tab effects; isInit = true skips the
    /// backlight, highlight and VO and only refreshes the tab panels.
    /// </summary>
    public void UpdateBlueprintTrays(bool openNextTray = true, bool isInit = false)
    {
        CloseCompletedTraysAndOpenNextTray(openNextTray, isInit);
    }
    #endregion

    #region Protected methods
    /// <summary>
    /// The material map is built before Reset. Dictionary.Add throws on a duplicate key, so
    /// InitializeMaterialDictionary must run only once for each instance.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        InitializeMaterialDictionary();
        Reset();
    }

    protected void InitializeMaterialDictionary()
    {
        // Constructing liquid to material map
        m_LiquidGhost.Add("WATER", m_Liquid_Ghost);
        m_LiquidGhostHighlight.Add("WATER", m_Liquid_Ghost_Highlight);
        m_LiquidGhost.Add("GREEN_SWAMP", m_SwampLiquidGhost);
        m_LiquidGhostHighlight.Add("GREEN_SWAMP", m_SwampLiquidGhostHighlight);
        m_LiquidGhost.Add("LAVA", m_LavaLiquidGhost);
        m_LiquidGhostHighlight.Add("LAVA", m_LavaLiquidGhostHighlight);
        m_LiquidGhost.Add("BEACH_WATER", m_BeachLiquidGhost);
        m_LiquidGhostHighlight.Add("BEACH_WATER", m_BeachLiquidGhostHighlight);
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Rebuilds the expected-item lists from the current builder, refreshes the tray tabs and
    /// clears hint, VO and debug state along with the event subscriptions.
    /// </summary>
    public void Reset()
    {
        // Outside play mode or without a builder, it returns before touching the lists, so the
        // existing lists are left unchanged.
        if (!Application.isPlaying || ToolProvider.GetCurrentBuilderMode() == null) { return; }

        if (m_SortedGridItems != null)
        {
            m_SortedGridItems.ForEach(itemList => itemList.Value.Clear());
            m_SortedGridItems.Clear();
        }

        // Only these five types are keys, so grid objects of any other type reach the LogError
        // branches in the initializers.
        m_SortedGridItems = new Dictionary<GameEnums.eGridObjectType, List<string>>
        {
            { GameEnums.eGridObjectType.TRAIN, new List<string>() },
            { GameEnums.eGridObjectType.TRACK, new List<string>() },
            { GameEnums.eGridObjectType.STUNT, new List<string>() },
            { GameEnums.eGridObjectType.TOY, new List<string>() },
            { GameEnums.eGridObjectType.TERRAIN, new List<string>() }
        };

        // Ghost tiles are read first and free-roaming objects second; both add into the same
        // lists.
        InitializeSnappedGridObjects();
        InitializeFreeRoamingObjects();

        if (ToolProvider.GetGameUIController() != null)
        {
            // Update which tabs are unlocked
            ToolProvider.GetGameUIController().TrayController.ScrollItemController.UpdateTrayForBlueprintMode();
        }

        ResetHintTimers();

        m_HasTerrainVOPlayed = false;

        m_DebugCompleteCurrentTray = false;
        m_DebugCompletedTrayList.Clear();

        // Both handlers are removed here, so a later OnBluePrintModeStarted starts with one
        // subscription to each rather than stacking them.
        if (ToolProvider.GetGameUIController() != null) { ToolProvider.GetGameUIController().m_OnModeSwitch -= OnModeSwitched; }
        if (ToolProvider.GetCurrentBuilderMode() != null) { ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached -= OnGridObjectAttached; }
    }

    /// <summary>
    /// Chooses among three cases. If everything is placed and the blueprint is not yet rewarded,
    /// the payoff plays. If items remain, the hint timers start. If everything is placed and the
    /// reward was already given, neither happens. Event wiring and gear spawning are set up in
    /// every case.
    /// </summary>
    public void OnBluePrintModeStarted(GameUIController gameUIController)
    {
        if (AreAllObjectsPlaced && !Global.Blueprints.IsRewarded(ToolProvider.GetCurrentBuilderMode().ID))
        {
            this.StartStoppableCoroutine(StartBlueprintCompletion());
        }
        else if (!AreAllObjectsPlaced)
        {
            // Each timer is stopped and its callback reassigned before starting, so calling this
            // again does not leave an old countdown running.
            m_PlaceItemHintTimer.Stop();
            m_PlaceItemHintTimer.IsHandlingPauseManager = true;
            m_PlaceItemHintTimer.m_OnDone = OnPlaceHintTimerDone;
            m_PlaceItemHintTimer.Start(FIRST_PLACE_VO_HINT_WAIT_TIME);

            m_ObjectiveHintTimer.Stop();
            m_ObjectiveHintTimer.IsHandlingPauseManager = true;
            m_ObjectiveHintTimer.m_OnDone = OnObjectiveHintTimerDone;
            m_ObjectiveHintTimer.Start(OBJECTIVE_HINT_WAIT_TIME);
        }

        // Removing before adding keeps OnModeSwitched subscribed exactly once on this controller.
        if (gameUIController != null)
        {
            gameUIController.m_OnModeSwitch -= OnModeSwitched;
            gameUIController.m_OnModeSwitch += OnModeSwitched;
        }

        // Gears spawn only if the grid already holds track or stunt pieces; otherwise
        // OnGridObjectAttached starts them once such a piece is attached.
        if (ToolProvider.GetCurrentBuilderMode().CheckGridObjectCount(GameEnums.eGridObjectType.TRACK) ||
            ToolProvider.GetCurrentBuilderMode().CheckGridObjectCount(GameEnums.eGridObjectType.STUNT))
        {
            ToolProvider.GetCurrentBuilderMode().GearSpawner.StartTimer();
        }
        else
        {
            ToolProvider.GetCurrentBuilderMode().GearSpawner.StopAllGearTimer();
        }

        // This is added without a prior removal; Reset is what takes it off again.
        ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached += OnGridObjectAttached;
    }

    public void ResetHintTimers()
    {
        StopPlaceHintTimer();
        StopObjectiveHintTimer();
    }

    /// <summary>
    /// Called after the player changes the board. The scroll controller reports whether the open
    /// tray is now full, and a full tray, or the debug flag, advances to the next one.
    /// </summary>
    public void CheckCompletion()
    {
        if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetGameUIController() != null)
        {
            bool isTrayComplete = ToolProvider.GetGameUIController().TrayController.ScrollItemController.UpdateTrayForBlueprintMode();

            if (isTrayComplete || m_DebugCompleteCurrentTray)
            {
                CloseCurrentTrayAndOpenNextTray();
            }

            // Any progress restarts both running hint timers, so hints only play after a stretch
            // with no activity.
            if (m_ObjectiveHintTimer.IsStarted)
            {
                m_ObjectiveHintTimer.Restart();
            }

            if (m_PlaceItemHintTimer.IsStarted)
            {
                m_PlaceItemHintTimer.Restart();
            }
        }
    }

    /// <summary>
    /// Switches off the spawner component and hides every gear currently on the grid when the
    /// blueprint is finished.
    /// </summary>
    protected void DeactivateGear()
    {
        List<Gear> currentActiveGears = ToolProvider.GetCurrentBuilderMode().GearSpawner.GearsOnGrid;
        ToolProvider.GetCurrentBuilderMode().GearSpawner.enabled = false;
        for (int i = 0; i < currentActiveGears.Count; i++)
        {
            currentActiveGears[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The payoff sequence: it hides UI, stops VO and hints, plays the completion VO and music,
    /// moves the camera into payoff mode, waits 7 seconds, then grants the reward if
    /// acquireBlueprint is true.
    /// </summary>
    protected IEnumerator StartBlueprintCompletion(bool acquireBlueprint = true)
    {
        yield return new WaitForSeconds(0.01f);
        Telemetry.Blueprint_Completed(ToolProvider.GetCurrentBuilderMode().ID);

        // Set before any UI or camera change so IsInBlueprintPayoff reads true for the whole
        // sequence, and cleared only at the very end.
        m_IsInBluprintPayoff = true;

        if (ToolProvider.GetGameUIController() != null)
        {
            ToolProvider.GetGameUIController().HideAllPanels();
        }

        VOController.StopAllVoiceOvers();
        ResetHintTimers();

        VOController.PlayVoiceOver("BLUEPRINT_MODE_COMPLETE");

        ToolProvider.GetCurrentBuilderMode().BuilderCamera.gameObject.SetActive(true);
        ToolProvider.GetCurrentBuilderMode().BuilderCamera.GoToPayoffMode();
        ToolProvider.GetCurrentBuilderMode().AmbienceController.SetInPayoffMode();

        AudioManager.Instance.PlayMusicClipOnce("TM_Gear_Collection_Payoff");

        yield return new WaitForSeconds(7f);

        // The reward step records the blueprint as rewarded. This is what keeps
        // OnBluePrintModeStarted and the tray logic from starting the payoff again for the same
        // ID.
        if (acquireBlueprint)
        {
            string currID = ToolProvider.GetCurrentBuilderMode().ID;
            Singleton<WinnableObjectManager>.Instance.FindNextBlueprintReward(currID);
            Global.Blueprints.SetRewarded(currID, true);
            Telemetry.Item_Gift_Received(currID, "Blueprint");

            if (ToolProvider.GetGameUIController() != null)
            {
                ToolProvider.GetGameUIController().ActivateBag();
            }
        }

        m_IsInBluprintPayoff = false;
    }

    /// <summary>
    /// Matches a dropped free object against the nearest ghost with the same ObjectID. The dropped
    /// object is always deleted; the argument passed to StartDeletionProcess is true only when a
    /// ghost was filled.
    /// </summary>
    public void CheckToyPlacement(GridObject gridObject, bool playPlacementParticles = true)
    {
        if (gridObject == null)
        {
            return;
        }

        List<GridObject> freeObjects = ToolProvider.GetCurrentBuilderMode().FreeGridObjects;
        // Both start at float.MaxValue, so the first matching ghost always becomes the candidate.
        // If no ghost matches, ghostToRemove stays null and the else branch runs.
        float currDistance = float.MaxValue;
        float minDistance = float.MaxValue;

        GridObject ghostToRemove = null;
        for (int i = 0; i < freeObjects.Count; i++)
        {
            if (freeObjects[i] != null && freeObjects[i].ObjectID == gridObject.ObjectID && freeObjects[i].IsInGhostState)
            {
                currDistance = Vector3.Distance(gridObject.transform.position, freeObjects[i].transform.position);

                if (currDistance < minDistance)
                {
                    minDistance = currDistance;
                    ghostToRemove = freeObjects[i];
                }
            }
        }

        // Example: matching ghosts at distances 1.0 and 2.0 give a minimum of 1.0, which is under
        // 1.5, so the nearer ghost becomes real. Matching ghosts only at 2.0 give no match.
        if (ghostToRemove != null && minDistance < MINIMUM_TOY_DISTANCE)
        {
            ghostToRemove.RemoveGhostState();

            if (playPlacementParticles)
            {
                // Places the placement particle effect half a unit above the filled ghost before
                // playing it.
                ToolProvider.GetCurrentBuilderMode().BlueprintGridObjectPlacementParticleSystem.transform.position = ghostToRemove.transform.position + Vector3.up * 0.5f;
                ToolProvider.GetCurrentBuilderMode().BlueprintGridObjectPlacementParticleSystem.Play();
            }

            gridObject.StartDeletionProcess(true);
        }
        else
        {
            gridObject.StartDeletionProcess(false);
        }
    }

    /// <summary>
    /// Builds a list of distinct names still to place. It holds object IDs for non-terrain ghosts
    /// and asset names from TerrainType for terrain. The format matches the lists built by Reset,
    /// which lets AreAllObjectsPlacedByTray compare them.
    /// </summary>
    public List<string> GetRemainingUnplacedObjects()
    {
        List<string> items = new List<string>();

        List<Tile> tiles = ToolProvider.GetCurrentBuilderMode().Grid.TileList;
        List<TerrainComponent> subTerrains = new List<TerrainComponent>();
        MultiTerrainComponent multiTerrainComponent;
        Tile tile;
        for (int i = 0; i < tiles.Count; ++i)
        {
            tile = tiles[i];
            // Ghost is there
            if (tile.GhostObject != null)
            {
                // If there is nothing on it, just add it
                if (tile.SnappedObject == null)
                {
                    // An empty tile with a terrain ghost is not counted by ID; its terrain type is
                    // counted further down, but only while the visual anchor is active.
                    if (tile.GhostObject.GridObjectType != GameEnums.eGridObjectType.TERRAIN)
                    {
                        items.AddIfNewAndValid(tile.GhostObject.ObjectID);
                    }
                }
                else
                {
                    // If a terrain is snapped under a non-terrain ghost, the ghost still counts as
                    // remaining. When the snapped object is non-terrain, the tile counts as filled
                    // without comparing IDs.
                    bool snappedIsTerrain = tile.SnappedObject.GridObjectType == GameEnums.eGridObjectType.TERRAIN;
                    bool ghostIsTerrain = tile.GhostObject.GridObjectType == GameEnums.eGridObjectType.TERRAIN;
                    if (snappedIsTerrain && !ghostIsTerrain)
                    {
                        // V2 terrain check
                        items.AddIfNewAndValid(tile.GhostObject.ObjectID);
                    }
                }

                // V2 Terrain check
                if (tile.GhostObject.TerrainComponent != null)
                {
                    // A multi-terrain ghost adds every sub-terrain that has a GridObject and an
                    // active visual anchor, whether or not the tile has something snapped on it.
                    multiTerrainComponent = tile.GhostObject.TerrainComponent as MultiTerrainComponent;

                    if (multiTerrainComponent != null)
                    {
                        subTerrains = multiTerrainComponent.Terrains;

                        foreach (TerrainComponent subTerrain in subTerrains)
                        {
                            if (subTerrain.GridObject != null && // Takeing part in TileList
                                subTerrain.TerrainVisualAnchor.gameObject.activeInHierarchy) // Is active
                            {
                                items.AddIfNewAndValid(subTerrain.TerrainType.ToString().EnumToAssetName());
                            }
                        }
                    }
                    else if (tile.SnappedObject == null && tile.GhostObject.TerrainComponent.TerrainVisualAnchor.gameObject.activeInHierarchy)
                    {
                        // A single-terrain ghost counts only while the tile is empty and its
                        // visual anchor is active.
                        items.AddIfNewAndValid(tile.GhostObject.TerrainComponent.TerrainType.ToString().EnumToAssetName());
                    }
                }
            }
        }

        // Free objects still in ghost state have no real toy placed on them yet, so their IDs
        // count as remaining.
        List<GridObject> freeObjects = ToolProvider.GetCurrentBuilderMode().FreeGridObjects;

        // Free Objects
        for (int i = 0; i < freeObjects.Count; ++i)
        {
            // Only snapped object not in ghost state are left over
            if (freeObjects[i].IsInGhostState)
            {
                items.AddIfNewAndValid(freeObjects[i].ObjectID);
            }
        }

        return items;
    }

    /// <summary>
    /// Starts the gear timer the first time a real track or stunt piece is attached. Ghost
    /// attachments and other types are ignored, and an active spawner is left alone.
    /// </summary>
    protected void OnGridObjectAttached(GridObject attachedGridObject)
    {
        if (!attachedGridObject.IsInGhostState)
        {
            if (attachedGridObject.GridObjectType == GameEnums.eGridObjectType.TRACK ||
                attachedGridObject.GridObjectType == GameEnums.eGridObjectType.STUNT)
            {
                if (!ToolProvider.GetCurrentBuilderMode().GearSpawner.IsGearSpawnerActive)
                {
                    ToolProvider.GetCurrentBuilderMode().GearSpawner.StartTimer();
                }
            }
        }
    }

    /// <summary>
    /// Recomputes every tray from the current remaining list, locks the finished ones and opens the
    /// first unfinished one in tab order. It also detects when the whole blueprint is finished.
    /// </summary>
    private void CloseCompletedTraysAndOpenNextTray(bool openNextTray = true, bool isInit = false)
    {
        // The pressed tab is read before any tabs change, so later checks can compare the tray the
        // player was on with the one being opened.
        int currentID = ToolProvider.GetGameUIController().TrayTabsController.ToggleButtonGroup.PressedButtonId;

        List<string> remainingUnplacedObjectsList = GetRemainingUnplacedObjects();

        // INFO: This makes sure the order is terrain -> track -> stunt -> toy -> train
        // This must be synced with the order of the buttons in the tab panel
        List<GameEnums.eGridObjectType> tabOrderList = new List<GameEnums.eGridObjectType>
        {
            GameEnums.eGridObjectType.TERRAIN,
            GameEnums.eGridObjectType.TRACK,
            GameEnums.eGridObjectType.STUNT,
            GameEnums.eGridObjectType.TOY,
            GameEnums.eGridObjectType.TRAIN
        };

        // Use if we want to skip the tray completion
        if (m_DebugCompleteCurrentTray)
        {
            // The pressed button is mapped to its tray type and remembered, so that tray stays
            // treated as complete on later calls.
            m_DebugCompletedTrayList.Add(TrayTabsController.BUTTON_ID_TO_TRAY_ID[currentID]);
            m_DebugCompleteCurrentTray = false;
        }

        // The loop runs from the end so RemoveAt(i) only shifts entries that were already visited.
        // Every tab is unlocked first, and only the completed ones are then locked.
        for (int i = tabOrderList.Count - 1; i >= 0; --i)
        {
            // Unlock tab panel
            ToolProvider.GetGameUIController().TrayTabsController.UnlockTabPanel(tabOrderList[i]);

            // We don't have a tray type for train
            if (tabOrderList[i] != GameEnums.eGridObjectType.TRAIN)
            {
                // TRAIN is never removed, so the list is never empty and tabOrderList[0] is the
                // first unfinished tray. For example, with terrain and track done the list becomes
                // [STUNT, TOY, TRAIN], and STUNT opens. When only TRAIN remains, all four trays
                // are done.
                if (AreAllObjectsPlacedByTray(remainingUnplacedObjectsList, tabOrderList[i]) || m_DebugCompletedTrayList.Contains(tabOrderList[i]))
                {
                    ToolProvider.GetGameUIController().TrayTabsController.LockTabPanels(tabOrderList[i]);
                    tabOrderList.RemoveAt(i); // Remove this tray type since its completed
                }
            }
        }

        // Blueprint is done
        bool isBlueprintDone = tabOrderList[0] == GameEnums.eGridObjectType.TRAIN &&
                                !Global.Blueprints.IsRewarded(ToolProvider.GetCurrentBuilderMode().ID);

        // Blueprint is done so stop the gear spawner
        if (isBlueprintDone)
        {
            // The blueprint counts as done only when every tray is finished and the reward has not
            // yet been given. In that case it saves the completion, stops gears and turns off
            // touch input before the backlight callback starts the payoff.
            SaveManager.Instance.Save(ToolProvider.GetCurrentBuilderMode().ID, true);
            SaveManager.Instance.Save(ToolProvider.GetCurrentBuilderMode().ID + "BackButtonPulse", true);

            DeactivateGear();

            TouchManager.Instance.CancelAllTouches();
            TouchManager.Instance.IsHandlingTouches = false;
        }

        // Don't do those show tray backlight stuff if we are in terrain tray
        if (tabOrderList[0] == GameEnums.eGridObjectType.TERRAIN)
        {
            // The terrain VO plays once until the next Reset; while terrain is still unfinished,
            // every later tab stays locked.
            if (!m_HasTerrainVOPlayed)
            {
                VOController.PlayVoiceOver("BLUEPRINT_TERRAIN");
                m_HasTerrainVOPlayed = true;
            }

            // Lock any remained tray tabs
            for (int i = 1; i < tabOrderList.Count; ++i)
            {
                ToolProvider.GetGameUIController().TrayTabsController.LockTabPanels(tabOrderList[i]);
                ToolProvider.GetGameUIController().TrayTabsController.RefreshTabPanels();
            }
        }
        else if (!isInit)
        {
            // Do the back light's fade in and fade out, and then open the next tray
            ToolProvider.GetGameUIController().TrayTabsController.ShowTabBackLight(isBlueprintDone, OnTrayTabPayoffComplete);
        }

        // On init the panels are refreshed here, because the backlight path that would otherwise
        // update them is skipped.
        if (isInit) { ToolProvider.GetGameUIController().TrayTabsController.RefreshTabPanels(); }

        // Don't do those stuff if the entire blueprint is completed
        if (!isBlueprintDone)
        {
            // Open the next tray
            if (openNextTray)
            {
                // Updates which tabs are unlocked
                ToolProvider.GetGameUIController().TrayTabsController.SwitchToTab(tabOrderList[0]);

                if (!isInit)
                {
                    ToolProvider.GetGameUIController().TrayTabsController.ToggleButtonGroup.ShowHighlight(currentID);
                }
            }

            // If the player was on the terrain tab and a different tray is now first, terrain has
            // just been finished, so the terrain-complete VO plays; any other tray change plays
            // the generic tab hint.
            if (tabOrderList.Count > 1 && !isInit)
            {
                // INFO: Play different VO when terrain tray is open
                if (TrayTabsController.TRAY_ID_TO_BUTTON_ID[tabOrderList[0]] != currentID && 
                    TrayTabsController.BUTTON_ID_TO_TRAY_ID[currentID] == GameEnums.eGridObjectType.TERRAIN)
                {
                    VOController.StopCurrentVoiceOver();
                    VOController.PlayVoiceOver("BLUEPRINT_TERRAIN_COMPLETE_SEQUENCE");
                }
                else
                {
                    VOController.StopCurrentVoiceOver();
                    VOController.PlayVoiceOver("BLUEPRINT_MODE_HINT_TAB_1");
                }
            }

            ToolProvider.GetGameUIController().TrayController.ScrollItemController.StartHintTimer();
        }
    }

    /// <summary>
    /// Passed to ShowTabBackLight as its completion callback, so the payoff starts from the
    /// backlight sequence.
    /// </summary>
    private void OnTrayTabPayoffComplete()
    {
        this.StartStoppableCoroutine(StartBlueprintCompletion());
    }

    private void CloseCurrentTrayAndOpenNextTray()
    {
        // INFO: We need this check because closing the tray requires the painter to stop
        if (ToolProvider.GridPainter.IsPainterActive)
        {
            ToolProvider.GridPainter.StopPainting();
        }

        CloseCompletedTraysAndOpenNextTray();
    }

    /// <summary>
    /// Requires every tile to carry a ghost filled by a snapped object with the same ObjectID. For
    /// terrain, the snapped and ghost TerrainType must also match. A multi-terrain snapped object
    /// with any inactive sub-terrain also fails.
    /// </summary>
    private bool CheckSnappedObjectCompletion(List<Tile> tiles)
    {
        // Starts true and is set false by the first failing tile. Most failures also break out of
        // the tile loop.
        bool isComplete = true;

        for (int i = 0; i < tiles.Count; i++)
        {
            Tile currentTile = tiles[i];

            if (currentTile.GhostObject != null)
            {
                if (currentTile.SnappedObject != null)
                {
                    // V2 terrain check
                    if (currentTile.SnappedObject.TerrainComponent is MultiTerrainComponent)
                    {
                        MultiTerrainComponent multiTerrainComponent = (MultiTerrainComponent)currentTile.SnappedObject.TerrainComponent;
                        for (int j = 0; j < multiTerrainComponent.Terrains.Count; j++)
                        {
                            if (!multiTerrainComponent.Terrains[j].isActiveAndEnabled)
                            {
                                isComplete = false;
                                break;
                            }
                        }
                    }

                    // Both ids have to be the same for just normal blueprint objects(not liquid, snapped onto track)
                    if (currentTile.SnappedObject.ObjectID != currentTile.GhostObject.ObjectID)
                    {
                        isComplete = false;
                        break;
                    }
                    // Liquid or snapped onto track objects
                    else
                    {
                        // Older blueprints do not have terrain data, so now for all the objects that should have specific
                        // terrain data such as the night sky, we need to not just lead the kids that don't have this data
                        // to the payoff without them seeing it, so we are marking older blueprints as incompleted instead
                        if (currentTile.SnappedObject.GridObjectType == GameEnums.eGridObjectType.TERRAIN)
                        {
                            if (currentTile.SnappedObject.TerrainComponent.TerrainType != currentTile.GhostObject.TerrainComponent.TerrainType)
                            {
                                isComplete = false;
                                break;
                            }
                        }
                        else if (currentTile.SnappedObject.ObjectID == currentTile.GhostObject.ObjectID)
                        {
                            if (currentTile.SnappedObject.TerrainComponent.TerrainType != currentTile.GhostObject.TerrainComponent.TerrainType)
                            {
                                // INFO: We are setting completion to false if the terrain doesn't match up
                                isComplete = false;
                                break;
                            }
                        }
                        else
                        {
                            isComplete = false;
                            break;
                        }
                    }
                }
                else
                {
                    isComplete = false;
                    break;
                }
            }
            else
            {
                isComplete = false;
            }
        }

        return isComplete;
    }

    /// <summary>
    /// True when no object in the list is still in ghost state; an empty list counts as complete.
    /// </summary>
    private bool CheckToyCompletion(List<GridObject> toys)
    {
        for (int i = 0; i < toys.Count; i++)
        {
            if (toys[i].IsInGhostState == true)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds each ghost tile's expected names to the tray lists. Non-terrain ghosts add their
    /// ObjectID, and any ghost with a TerrainComponent adds a terrain asset name.
    /// </summary>
    private void InitializeSnappedGridObjects()
    {
        List<Tile> tiles = ToolProvider.GetCurrentBuilderMode().Grid.TileList;
        GameEnums.eGridObjectType gridObjectType = GameEnums.eGridObjectType.NONE;
        string itemName = string.Empty;

        for (int i = 0; i < tiles.Count; i++)
        {
            if (tiles[i].GhostObject != null)
            {
                itemName = tiles[i].GhostObject.ObjectID;
                gridObjectType = tiles[i].GhostObject.GridObjectType;

                // Terrain ghosts are not added by ID; they enter the TERRAIN list only through the
                // TerrainComponent step below.
                if (gridObjectType != GameEnums.eGridObjectType.TERRAIN)
                {
                    if (m_SortedGridItems.ContainsKey(gridObjectType))
                    {
                        // this will happen if i add the same painter type on existing paint.
                        m_SortedGridItems[gridObjectType].AddIfNewAndValid(itemName);
                    }
                    else
                    {
                        Debug.LogError("Could not initilze tray for free roaming item : " + itemName + " set to category : " + gridObjectType);
                    }
                }

                // V2 terrain
                TerrainComponent terrainComponent = tiles[i].GhostObject.GetGridComponent<TerrainComponent>();
                if (terrainComponent != null)
                {
                    if (terrainComponent is MultiTerrainComponent)
                    {
                        // A multi-terrain ghost resolves to the sub-terrain under this tile's
                        // position, so each tile adds only its own terrain type. If none is found,
                        // nothing is added.
                        terrainComponent = (terrainComponent as MultiTerrainComponent).GetTerrainFromWorldPosition(tiles[i].transform.position);
                    }

                    if (terrainComponent != null)
                    {
                        itemName = terrainComponent.TerrainType.ToString().EnumToAssetName();
                        m_SortedGridItems[GameEnums.eGridObjectType.TERRAIN].AddIfNewAndValid(itemName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds every free object's ID under its own type, whether or not it is still a ghost.
    /// </summary>
    private void InitializeFreeRoamingObjects()
    {
        List<GridObject> freeObjects = ToolProvider.GetCurrentBuilderMode().FreeGridObjects;
        GameEnums.eGridObjectType gridObjectType = GameEnums.eGridObjectType.NONE;
        string itemName = string.Empty;

        for (int i = 0; i < freeObjects.Count; i++)
        {
            itemName = freeObjects[i].ObjectID;
            gridObjectType = freeObjects[i].GridObjectType;

            if (m_SortedGridItems.ContainsKey(gridObjectType))
            {
                // this will happen if i add the same painter type on existing paint.
                m_SortedGridItems[gridObjectType].AddIfNewAndValid(itemName);
            }
            else
            {
                Debug.LogError("Could not initilze tray for free roaming item : " + itemName + " signed in category : " + gridObjectType);
            }
        }
    }

    /// <summary>
    /// When it fires during VO or without a UI controller, it only restarts. Otherwise it plays the
    /// place hint for item trays or the paint hint for terrain, and reschedules at 30 seconds. A
    /// TRAIN tray reschedules without playing anything.
    /// </summary>
    private void OnPlaceHintTimerDone()
    {
        if (!VOController.IsPlaying && ToolProvider.GetGameUIController() != null)
        {
            if (ToolProvider.GetGameUIController().CurrentTrayID != GameEnums.eGridObjectType.TERRAIN &&
                ToolProvider.GetGameUIController().CurrentTrayID != GameEnums.eGridObjectType.TRAIN)
            {
                VOController.PlayVoiceOver("BLUEPRINT_MODE_HINT_PLACE");
            }
            else if (ToolProvider.GetGameUIController().CurrentTrayID == GameEnums.eGridObjectType.TERRAIN)
            {
                VOController.PlayVoiceOver("BLUEPRINT_MODE_HINT_PAINT");
            }

            // Restart the timer
            m_PlaceItemHintTimer.Start(PLACE_VO_HINT_WAIT_TIME);
        }
        else
        {
            m_PlaceItemHintTimer.Restart();
        }
    }

    /// <summary>
    /// Clearing the callback as well as stopping the timer keeps a stale callback from firing if
    /// the timer is started again without a new one.
    /// </summary>
    private void StopPlaceHintTimer()
    {
        m_PlaceItemHintTimer.Stop();
        m_PlaceItemHintTimer.m_OnDone = null;
    }

    private void StopObjectiveHintTimer()
    {
        m_ObjectiveHintTimer.Stop();
        m_ObjectiveHintTimer.m_OnDone = null;
    }

    /// <summary>
    /// Plays the objective VO only when no VO is playing and the current view is a BuilderView. It
    /// then waits 60 seconds, or retries after 15 seconds when it could not play.
    /// </summary>
    private void OnObjectiveHintTimerDone()
    {
        bool playedVO = false;
        if (!VOController.IsPlaying && FlowManager.Instance.CurrentView as BuilderView != null)
        {
            VOController.PlayVoiceOver("BLUEPRINT_MODE_OBJECTIVE");
            playedVO = true;
        }

        if (playedVO)
        {
            m_ObjectiveHintTimer.Start(OBJECTIVE_HINT_WAIT_TIME);
        }
        else
        {
            m_ObjectiveHintTimer.Start(15f);
        }
    }

    // Hide all ghosts when switching to AR or Showcase mode. 
    private void OnModeSwitched(GameEnums.eGameMode newGameMode)
    {
        // Only showcase and AR modes hide ghosts, and only for blueprint builders. Free ghost
        // objects and every tile ghost are hidden, each given the current tray ID.
        if (newGameMode == GameEnums.eGameMode.SHOW_CASE_MODE || newGameMode == GameEnums.eGameMode.AR_MODE)
        {
            // Hide all free object ghosts.
            if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().IsBlueprint)
            {
                for (int i = 0; i < ToolProvider.GetCurrentBuilderMode().FreeGridObjects.Count; ++i)
                {
                    GridObject curGridObject = ToolProvider.GetCurrentBuilderMode().FreeGridObjects[i];
                    if (curGridObject != null && curGridObject.IsInGhostState)
                    {
                        curGridObject.HideGhost(0f, null, ToolProvider.GetGameUIController().CurrentTrayID);
                    }
                }
                for (int i = 0; i < ToolProvider.GetCurrentBuilderMode().Grid.TileList.Count; ++i)
                {
                    GridObject curGridObject = ToolProvider.GetCurrentBuilderMode().Grid.TileList[i].GhostObject;
                    if (curGridObject != null)
                    {
                        curGridObject.HideGhost(0f, null, ToolProvider.GetGameUIController().CurrentTrayID);
                    }
                }
            }

        }
    }
    #endregion
}
