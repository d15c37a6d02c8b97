/*
 * Tracks which toy items and blueprints a player has earned and chooses the next one to win.
 * Initialize reads per-pack Free and Bagged item lists from a JSON resource, reshapes the
 * COUNTRYSIDE lists from a configuration value, and writes free items as unlocked. The progression
 * cursor is a blueprint id plus an index into that blueprint's requirement list. It lives in
 * m_NextBlueprintToUnlock and m_NextWinnableObjectIndex and is mirrored to the save keys
 * NextBluePrintToUnlock and CurrentWinnableObjectIndex. FindNextWinnableObject and
 * ProgressToNextWinnableObjectIndex move the cursor through TryIncreasingNextWinnableObjectIndex.
 * Item state is a boolean save entry per asset name, and Exceptions and AssetToExceptions make the
 * variant pieces of one item count together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelraTia.Extensions;
using UnityEngine;

/// <summary>
/// Methods that loop over m_FreeAndPackagedDefinitions need Initialize to have run first, because
/// the dictionary is only built there.
/// </summary>
public class WinnableObjectManager : Singleton<WinnableObjectManager>
{

    /// <summary>
    /// Item names for one pack as listed in the JSON. Free items are saved as unlocked whenever
    /// their pack is available; Bagged items start false and are offered until rewarded.
    /// </summary>
    [Serializable]
    public class FreeAndBaggedLists
    {
        public List<string> Free;
        public List<string> Bagged;

        public FreeAndBaggedLists()
        {
        }
    }
    
    /// <summary>
    /// Field names must match the top-level JSON keys, because JsonUtility maps by field name.
    /// Initialize files each field in m_FreeAndPackagedDefinitions under the same string.
    /// </summary>
    [Serializable]
    public class PACKS
    {
        public FreeAndBaggedLists COUNTRYSIDE;
        public FreeAndBaggedLists WINTER_WONDERLAND;
        public FreeAndBaggedLists SPOOKY_FOREST;
        public FreeAndBaggedLists AQUA_PARK;
        public FreeAndBaggedLists JURASSIC_COVE;
        public FreeAndBaggedLists CITY_BLOCK;
        public FreeAndBaggedLists MINI_PACK_1;
        public FreeAndBaggedLists MINI_PACK_2;
        public FreeAndBaggedLists MINI_PACK_3;
        public FreeAndBaggedLists MINI_PACK_4;
    }

    /// <summary>
    /// Levels per pack: loops from 0 to 2 build blueprint ids ending in 1, 2 and 3.
    /// </summary>
    private const int POSSIBLE_BLUEPRINT_ENDINGS_COUNT = 3;
    private const string JSON_PATH = "Configs/FreeAndEarnableItems";

    /// <summary>
    /// COUNTRYSIDE items kept in Bagged, chosen by the LockedItemsInCountrySide setting. Only the A
    /// and B keys have entries; with NONE the table is not read and every COUNTRYSIDE item ends up
    /// Free.
    /// </summary>
    private static readonly
    Dictionary<GameEnums.eProgressionSpeedConfigurationType, List<string>> LOCKED_COUNTRYSIDE_ITEM_BASED_ON_CONFIG =
        new Dictionary<GameEnums.eProgressionSpeedConfigurationType, List<string>>
            {
                {
                    GameEnums.eProgressionSpeedConfigurationType.A, new List<string>
                    {
                        "STANDARD_BOOST_VERTICAL",
                        "KNAPFORD_STATION_ROOF_TUNNEL_VERTICAL",
                        "STANDARD_SPIN_RAIL",
                        "TRAIN_STATION",
                        "STANDARD_LOOP_VERTICAL",
                        "STANDARD_LOOP_HORIZONTAL",
                        "GRASS_MOUNTAIN",
                        "WINDMILL_VERTICAL",
                        "STANDARD_WHIRL_RAIL"
                    }
                },
                {
                    GameEnums.eProgressionSpeedConfigurationType.B, new List<string>
                    {
                        "STANDARD_BOOST_VERTICAL",
                        "KNAPFORD_STATION_ROOF_TUNNEL_VERTICAL",
                        "STANDARD_SPIN_RAIL",
                        "TRAIN_STATION",
                        "STANDARD_LOOP_VERTICAL",
                        "STANDARD_LOOP_HORIZONTAL",
                        "GRASS_MOUNTAIN",
                        "WINDMILL_VERTICAL",
                        "STANDARD_WHIRL_RAIL"
                    }
                }
            };

    /// <summary>
    /// Deserialized once in Initialize. Its COUNTRYSIDE lists are edited in place there before
    /// being shared through m_FreeAndPackagedDefinitions.
    /// </summary>
    private PACKS m_Packs;
    /// <summary>
    /// Maps a pack name to its lists. It is null until Initialize, so BaggedItems,
    /// ResetAllWinnableItemData and the other pack loops rely on that order.
    /// </summary>
    private Dictionary<string, FreeAndBaggedLists> m_FreeAndPackagedDefinitions;
    /// <summary>
    /// Set by LoadWinnableItems once both item lists are rebuilt; nothing in this class sets it
    /// back to false.
    /// </summary>
    public bool m_HasFinished;
    // Key to asset, value to exceptionKey
    private readonly Dictionary<string, string> m_Exceptions = new Dictionary<string, string>
    {
        { "StandardLoopHorizontal", "StandardLoop" },
        { "StandardLoopVertical", "StandardLoop" },
        { "StandardBoostHorizontal", "StandardBoost" },
        { "StandardBoostVertical", "StandardBoost" },
        { "SeaSerpentHead", "SeaSerpent" },
        { "SeaSerpentBack", "SeaSerpent" },
        { "SeaSerpentTail", "SeaSerpent" },
        { "ElectricLauncherBoosterHorizontal", "ElectricLauncherBooster" },
        { "ElectricLauncherBoosterVertical", "ElectricLauncherBooster" },
        { "WarpspaceGateBoosterVertical", "WarpspaceGateBooster" },
        { "WarpspaceGateBoosterHorizontal", "WarpspaceGateBooster" },
        { "ShipWreckFront", "ShipWreck" },
        { "ShipWreckBack", "ShipWreck" },
        { "SpookyCastleRampRight", "SpookyCastleRamp" },
        { "SpookyCastleRampLeft", "SpookyCastleRamp" }
    };

    // Key To ExceptionKey, Value all objectsAssets
    private readonly Dictionary<string, List<string>> m_AssetToExceptions = new Dictionary<string, List<string>>
    {
        { "StandardLoop", new List<string> {"StandardLoopVertical", "StandardLoopHorizontal"} },
        { "StandardBoost", new List<string> {"StandardBoostVertical", "StandardBoostHorizontal"} },
        { "SeaSerpent", new List<string> {"SeaSerpentHead", "SeaSerpentBack", "SeaSerpentTail"} },
        { "WarpspaceGateBooster", new List<string> {"WarpspaceGateBoosterVertical", "WarpspaceGateBoosterHorizontal"} },
        { "ElectricLauncherBooster", new List<string> {"ElectricLauncherBoosterVertical", "ElectricLauncherBoosterHorizontal"} },
        { "ShipWreck", new List<string> {"ShipWreckBack", "ShipWreckFront"} },
        { "SpookyCastleRamp", new List<string> {"SpookyCastleRampRight", "SpookyCastleRampLeft"} }
    };

    /// <summary>
    /// Save key for the cached finished flag. UpdateIsGameFinished writes it and IsGameFinished
    /// only reads it.
    /// </summary>
    protected const string IS_GAME_FINISHED_SAVE_KEY = "IsGameFinished";

    protected GameEnums.eRewardType m_RewardType;
    /// <summary>
    /// Blueprint id the player is working through. Empty means none has been chosen yet or the last
    /// one was completed.
    /// </summary>
    protected string m_NextBlueprintToUnlock;
    /// <summary>
    /// Position in BlueprintsRequirements[m_NextBlueprintToUnlock] of the next item to win.
    /// </summary>
    protected int m_NextWinnableObjectIndex;
    /// <summary>
    /// Asset name chosen by FindNextWinnableObject or FindNextBlueprintReward, which also set
    /// RewardType alongside it.
    /// </summary>
    protected string m_WinnableItem;

    protected bool m_IsWinningBlueprintReward;

    /// <summary>
    /// Asset names from the Free lists of packs not locked in the store, rebuilt by
    /// LoadWinnableItems.
    /// </summary>
    private List<string> m_FreeItems = new List<string>();
    /// <summary>
    /// Rewarded Bagged items of available packs plus m_FreeItems. AddUnlockedItem grows this list
    /// between rebuilds.
    /// </summary>
    private List<string> m_FreeAndUnlockedItems = new List<string>();

    public string NextBlueprintToUnlock
    {
        get { return m_NextBlueprintToUnlock; }
    }

    public int NextWinnableObjectIndex
    {
        get { return m_NextWinnableObjectIndex; }
    }

    public string WinnableItem
    {
        get { return m_WinnableItem; }
        set { m_WinnableItem = value; }
    }

    public bool IsWinningBlueprintReward
    {
        get { return m_IsWinningBlueprintReward; }
        set { m_IsWinningBlueprintReward = value; }
    }

    public GameEnums.eRewardType RewardType
    {
        get { return m_RewardType; }

        set { m_RewardType = value; }
    }

    public Dictionary<string, string> Exceptions
    {
        get { return m_Exceptions; }
    }

    public Dictionary<string, List<string>> AssetToExceptions
    {
        get { return m_AssetToExceptions; }
    }

    /// <summary>
    /// Returns the live list, so callers see later additions made by AddUnlockedItem.
    /// </summary>
    public List<string> FreeAndUnlockedItems
    {
        get { return m_FreeAndUnlockedItems; }
    }

    public List<string> FreeItems
    {
        get { return m_FreeItems; }
    }

    /// <summary>
    /// Built fresh on each read. It walks the Bagged items of every pack not locked in the store,
    /// converts each to an asset name and keeps only those IsItemRewarded reports as not yet won.
    /// </summary>
    public List<string> BaggedItems
    {
        get
        {
            List<string> result = new List<string>();

            foreach (string packId in m_FreeAndPackagedDefinitions.Keys)
            {
                if(GenericFunctions.IsPackLockedInStore(packId))
                    continue;
                
                foreach (string assetNameEnum in m_FreeAndPackagedDefinitions[packId].Bagged)
                {
                    string itemName = assetNameEnum.EnumToAssetName();
                    if(!GenericFunctions.IsItemRewarded(itemName))
                        result.AddIfNewAndValid(itemName);
                }
            }

            return result;
        }
    }
    

    /// <summary>
    /// Rebuilds the cached lists from the current save state. ResetAllWinnableItemData calls it
    /// after rewriting that state.
    /// </summary>
    public void LoadWinnableItems()
    {
        m_FreeItems = GetFreeItems();
        m_FreeAndUnlockedItems = GetFreeAndUnlockedItems(); // Must be after Free items are loaded!
        m_HasFinished = true;
    }

    /// <summary>
    /// Saves the free items of available packs as unlocked and flushes the save. The overloads
    /// below ignore their argument and do the same, so Refresh can be attached to handlers that
    /// take a string or a list, as in Initialize.
    /// </summary>
    public void Refresh()
    {
        InitializeFreeItems();
    }

    public void Refresh(string DUMMY_STRING)
    {
        Refresh();
    }
    
    public void Refresh(List<string> DUMMY_STRINGS)
    {
        Refresh();
    }
    
    /// <summary>
    /// Reads the cached flag only, defaulting to false when it was never saved; it stays stale
    /// until UpdateIsGameFinished runs again.
    /// </summary>
    public bool IsGameFinished()
    {
        return SaveManager.Instance.Load(IS_GAME_FINISHED_SAVE_KEY, false);
    }

    /// <summary>
    /// Recomputes and caches completion. Every NonBlueprintItems entry must be rewarded, then every
    /// requirement of every blueprint in BlueprintIds must have a true save entry. The first
    /// missing one saves false and returns false, so later entries are not checked.
    /// </summary>
    public bool UpdateIsGameFinished()
    {
        List<string> blueprintAssetsInStore = Global.Blueprints.BlueprintIds;
        List<string> assetsThatNeedToBeSavedTrue;

        //Making sure the ItemsThatCanBeEarned that are also blueprints are rewarded
        for (int i = 0; i < Global.Blueprints.NonBlueprintItems.Count; i++)
        {
            string currentItemEnumName = Global.Blueprints.NonBlueprintItems[i];
            if (!GenericFunctions.IsItemRewarded(currentItemEnumName.EnumToAssetName()))
            {
                SaveManager.Instance.Save(IS_GAME_FINISHED_SAVE_KEY, false);
                return false;
            }
        }

        for (int i = 0; i < blueprintAssetsInStore.Count; i++)
        {
            List<string> currentListOfObjectsInABlueprint = Global.Blueprints.BlueprintsRequirements[blueprintAssetsInStore[i]];

            for (int ii = 0; ii < currentListOfObjectsInABlueprint.Count; ii++)
            {
                string currentAssetName = currentListOfObjectsInABlueprint[ii].EnumToAssetName();

                // A variant piece counts only when its whole group is saved true: an asset name
                // such as StandardLoopVertical requires both StandardLoopVertical and
                // StandardLoopHorizontal.
                if (Instance.Exceptions.ContainsKey(currentAssetName))
                {
                    assetsThatNeedToBeSavedTrue = Instance.AssetToExceptions[Instance.Exceptions[currentAssetName]];

                    for (int iii = 0; iii < assetsThatNeedToBeSavedTrue.Count; iii++)
                    {
                        if (!SaveManager.Instance.Load(assetsThatNeedToBeSavedTrue[iii], false))
                        {
                            SaveManager.Instance.Save(IS_GAME_FINISHED_SAVE_KEY, false);
                            return false;
                        }
                    }
                }
                else
                {
                    if (!SaveManager.Instance.Load(currentAssetName, false))
                    {
                        SaveManager.Instance.Save(IS_GAME_FINISHED_SAVE_KEY, false);
                        return false;
                    }
                }
            }
        }

        SaveManager.Instance.Save(IS_GAME_FINISHED_SAVE_KEY, true);
        return true;
    }

    /// <summary>
    /// Clears the in-memory cursor only. The saved keys stay, so the next FindNextWinnableObject
    /// reloads them because m_NextBlueprintToUnlock is empty.
    /// </summary>
    public void OnUnlockAllDebugButtonFired()
    {        
        m_NextBlueprintToUnlock = string.Empty;
        m_NextWinnableObjectIndex = 0;
        m_WinnableItem = string.Empty;
    }
    
    /// <summary>
    /// Puts the save into a near-complete state. Every pack's three blueprint levels and
    /// requirements are marked won, and all store-available NonBlueprintItems are rewarded. The
    /// cursor is then pinned to index 3 of CITY_BLOCK_Blueprint3, and the "Factory" key and the
    /// finished flag are saved false.
    /// </summary>
    public void SaveGameAsFinishedMinusOne()
    {
        SaveManager.Instance.Save("NextBluePrintToUnlock", string.Empty);
        SaveManager.Instance.Load("CurrentWinnableObjectIndex", 0);
        List<string> blueprintAssetsInStore = Global.Blueprints.BlueprintIds;
        List<string> assetsThatNeedToBeSavedTrue = new List<string>();
        
        for (int i = 0; i < blueprintAssetsInStore.Count; i++)
        {
            // Turns the blueprint id into a pack id: CITY_BLOCK_Blueprint3 becomes CITY_BLOCK.
            // Replace removes every occurrence of the digits 1, 2 and 3 anywhere in the string.
            string packId = blueprintAssetsInStore[i].Replace("_Blueprint", string.Empty).Replace("1", string.Empty).Replace("2", string.Empty).Replace("3", string.Empty);

            // Unlocks levels 1 to 3 of the pack. A pack with several ids in BlueprintIds goes
            // through this once per id.
            for (int ii = 0; ii < POSSIBLE_BLUEPRINT_ENDINGS_COUNT; ii++)
            {
                UnlockBlueprintByPack(packId, ii);
            }
            
            List<string> currentListOfObjectsInABlueprint =
                Global.Blueprints.BlueprintsRequirements[blueprintAssetsInStore[i]];

            for (int iii = 0; iii < currentListOfObjectsInABlueprint.Count; iii++)
            {
                string currentAssetName = currentListOfObjectsInABlueprint[iii].EnumToAssetName();

                // Saves the whole variant group as won, the same expansion UnlockBluePrint
                // performs.
                if (Instance.Exceptions.ContainsKey(currentAssetName))
                {
                    assetsThatNeedToBeSavedTrue = Instance.AssetToExceptions[Instance.Exceptions[currentAssetName]];

                    for (int iiii = 0; iiii < assetsThatNeedToBeSavedTrue.Count; iiii++)
                    {
                        SaveManager.Instance.Save(assetsThatNeedToBeSavedTrue[iiii], true);
                    }
                }
                else
                {
                    SaveManager.Instance.Save(currentAssetName, true);
                }
            }
        }
        
        //Making sure the ItemsThatCanBeEarned that are also blueprints are rewarded
        for (int i = 0; i < Global.Blueprints.NonBlueprintItems.Count; i++)
        {
            string currentItemEnumName = Global.Blueprints.NonBlueprintItems[i];
            
            // Items that IsItemLockedInStore reports as locked are left untouched.
            if (GenericFunctions.IsItemLockedInStore(currentItemEnumName))
            {
                continue;
            }

            if (!GenericFunctions.IsItemRewarded(currentItemEnumName.EnumToAssetName()))
            {
                GenericFunctions.SaveUnlockedItem(currentItemEnumName.EnumToAssetName());
            }
        }

        // The saved cursor and the in-memory fields below get the same values. Because
        // m_NextBlueprintToUnlock is then non-empty, FindNextWinnableObject uses them without
        // reloading.
        SaveManager.Instance.Save("NextBluePrintToUnlock", "CITY_BLOCK_Blueprint3");
        SaveManager.Instance.Save("CurrentWinnableObjectIndex", 3);
        SaveManager.Instance.Save("Factory", false);
        SaveManager.Instance.Save(IS_GAME_FINISHED_SAVE_KEY, false);

       
        m_NextBlueprintToUnlock = "CITY_BLOCK_Blueprint3";
        m_NextWinnableObjectIndex = 3;

    }
    

    /// <summary>
    /// Returns the save to a new-game state. Free items of available packs are saved true, and Free
    /// items of packs that are locked and not free are saved false. Every Bagged item is saved
    /// false, and the cursor and finished flag are cleared.
    /// </summary>
    public void ResetAllWinnableItemData()
    {
        foreach (string packName in m_FreeAndPackagedDefinitions.Keys)
        {
            // The InitializeFreeItems availability test, inverted: the pack is locked and not
            // free.
            if (GenericFunctions.IsPackLockedInStore(packName) && !GenericFunctions.IsPackFree(packName))
            {
                foreach (string enumName in m_FreeAndPackagedDefinitions[packName].Free)
                {
                    SaveManager.Instance.Save(enumName.EnumToAssetName(), false);
                }
            }
            else
            {
                foreach (string enumName in m_FreeAndPackagedDefinitions[packName].Free)
                {
                    SaveManager.Instance.Save(enumName.EnumToAssetName(), true);
                }
            }
            
            foreach (string enumName in m_FreeAndPackagedDefinitions[packName].Bagged)
            {
                SaveManager.Instance.Save(enumName.EnumToAssetName(), false);
            }
        }
        
        SaveManager.Instance.Save("NextBluePrintToUnlock", string.Empty);
        SaveManager.Instance.Save("CurrentWinnableObjectIndex", 0);
        SaveManager.Instance.Save(IS_GAME_FINISHED_SAVE_KEY, false);

        m_NextBlueprintToUnlock = string.Empty;
        m_NextWinnableObjectIndex = 0;

        // Rebuilds the cached lists from the values just saved, then flushes everything with the
        // parameterless Save.
        LoadWinnableItems();
        SaveManager.Instance.Save();
    }

    /// <summary>
    /// Returns false when no blueprint item and no NonBlueprintItems entry is left to win. It loads
    /// the saved cursor if none is in memory, then skips rewarded items. If the blueprint is done
    /// or none is set, it picks a new one. Only then does it fall back to the first unrewarded,
    /// store-available NonBlueprintItems entry. With setWinnableItem true it also fills
    /// WinnableItem and RewardType.
    /// </summary>
    public bool FindNextWinnableObject(bool setWinnableItem = false)
    {
        string bagWinItem = string.Empty;

        if (string.IsNullOrEmpty(m_NextBlueprintToUnlock))
        {
            m_NextBlueprintToUnlock = SaveManager.Instance.Load("NextBluePrintToUnlock", string.Empty);
            m_NextWinnableObjectIndex = SaveManager.Instance.Load("CurrentWinnableObjectIndex", 0);
        }

        // True means every item from the cursor onward is already rewarded, so the blueprint is
        // dropped and a new one is chosen below.
        if (TryIncreasingNextWinnableObjectIndex() == true)
        {
            m_NextBlueprintToUnlock = string.Empty;
            m_NextWinnableObjectIndex = 0;
        }

        if (string.IsNullOrEmpty(m_NextBlueprintToUnlock) && string.IsNullOrEmpty(m_NextBlueprintToUnlock))
        {
            FindNextBluePrintToUnlock();
        }

        if (string.IsNullOrEmpty(m_NextBlueprintToUnlock))
        {
            for (int i = 0; i < Global.Blueprints.NonBlueprintItems.Count; i++)
            {
                string currentItemEnumName = Global.Blueprints.NonBlueprintItems[i];

                if (GenericFunctions.IsItemLockedInStore(currentItemEnumName))
                {
                    continue;
                }

                if (!GenericFunctions.IsItemRewarded(currentItemEnumName.EnumToAssetName()))
                {
                    bagWinItem = currentItemEnumName;
                    break;
                }
            }
        }

        if (string.IsNullOrEmpty(m_NextBlueprintToUnlock) && string.IsNullOrEmpty(bagWinItem))
        {
            return false;
        }

        if (setWinnableItem)
        {
            if (!string.IsNullOrEmpty(m_NextBlueprintToUnlock))
            {
                // bagWinItem is only searched when no blueprint is left, so exactly one of the two
                // is set by this point.
                m_WinnableItem =
                    Global.Blueprints.BlueprintsRequirements[m_NextBlueprintToUnlock][m_NextWinnableObjectIndex]
                        .EnumToAssetName();
            }
            else if (!string.IsNullOrEmpty(bagWinItem))
            {
                m_WinnableItem = bagWinItem.EnumToAssetName();
            }

            if (!string.IsNullOrEmpty(m_WinnableItem))
            {
                // Names that are members of eEngineId become TRAIN_SKIN; any other name becomes
                // TOY_TRACK.
                if (Enum.IsDefined(typeof(GameEnums.eEngineId), m_WinnableItem.AssetNameToEnum()))
                {
                    Instance.RewardType = GameEnums.eRewardType.TRAIN_SKIN;
                }
                else
                {
                    Instance.RewardType = GameEnums.eRewardType.TOY_TRACK;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Sets WinnableItem to the train skin mapped to blueprintId in TrainSkinPerBluePrint and
    /// returns its asset name. The cursor is not touched.
    /// </summary>
    public string FindNextBlueprintReward(string blueprintId)
    {
        // It's only train skin for now
        m_WinnableItem = Global.Blueprints.TrainSkinPerBluePrint[blueprintId].EnumToAssetName();
        Instance.RewardType = GameEnums.eRewardType.TRAIN_SKIN;

        return m_WinnableItem;
    }

    /// <summary>
    /// Advances the saved cursor after an item is won. When the blueprint's remaining items are all
    /// rewarded, onBlueprintUnlocked runs with its id before the cursor is cleared, so the callback
    /// still sees m_NextBlueprintToUnlock set. The index is then saved as 0. With no blueprint set,
    /// both keys are saved empty and 0.
    /// </summary>
    public void ProgressToNextWinnableObjectIndex(Action<string> onBlueprintUnlocked = null)
    {
        if (!string.IsNullOrEmpty(m_NextBlueprintToUnlock))
        {
            List<string> currentListOfObjectsInABlueprint =
            Global.Blueprints.BlueprintsRequirements[m_NextBlueprintToUnlock];
            
            if(TryIncreasingNextWinnableObjectIndex())
            {
                if (onBlueprintUnlocked != null)
                {
                    onBlueprintUnlocked.Invoke(m_NextBlueprintToUnlock);
                }
                
                m_NextWinnableObjectIndex = 0;
                m_NextBlueprintToUnlock = string.Empty;
                SaveManager.Instance.Save("NextBluePrintToUnlock", string.Empty);
            }

            SaveManager.Instance.Save("CurrentWinnableObjectIndex", m_NextWinnableObjectIndex);
        }
        else
        {
            SaveManager.Instance.Save("NextBluePrintToUnlock", string.Empty);
            SaveManager.Instance.Save("CurrentWinnableObjectIndex", 0);
        }
    }
    
    /// <summary>
    /// Unlocks the level after the pack's current one: current level 1 unlocks the id ending in 2.
    /// </summary>
    public void UnlockNextBluprint(string packId)
    {
        int packLevel = Global.Blueprints.CurrentBlueprintLevel(packId);
        string bluePrint = $"{packId}{Global.Blueprints.BlueprintBaseID}{packLevel + 1}";
        UnlockBluePrint(bluePrint);
    }
    
    /// <summary>
    /// Grants everything the player can currently reach. It marks all three levels and the
    /// requirements of each bought or free pack, then all store-available NonBlueprintItems, and
    /// finally recomputes the finished flag. Packs that are neither bought nor free are left
    /// untouched.
    /// </summary>
    public void UnlockUntilUpsell()
    {
        List<string> blueprintAssetsInStore = Global.Blueprints.BlueprintIds;
        List<string> assetsThatNeedToBeSavedTrue = new List<string>();
        
        for (int i = 0; i < blueprintAssetsInStore.Count; i++)
        {
            string packId = blueprintAssetsInStore[i].Replace("_Blueprint", string.Empty).Replace("1", string.Empty).Replace("2", string.Empty).Replace("3", string.Empty);

            if (InAppStore.Instance.IsProductUnlocked(packId) || GenericFunctions.IsPackFree(packId))
            {
                for (int ii = 0; ii < POSSIBLE_BLUEPRINT_ENDINGS_COUNT; ii++)
                {
                    UnlockBlueprintByPack(packId, ii);
                }
                
                List<string> currentListOfObjectsInABlueprint =
                    Global.Blueprints.BlueprintsRequirements[blueprintAssetsInStore[i]];

                for (int iii = 0; iii < currentListOfObjectsInABlueprint.Count; iii++)
                {
                    string currentAssetName = currentListOfObjectsInABlueprint[iii].EnumToAssetName();

                    if (Instance.Exceptions.ContainsKey(currentAssetName))
                    {
                        assetsThatNeedToBeSavedTrue = Instance.AssetToExceptions[Instance.Exceptions[currentAssetName]];

                        for (int iiii = 0; iiii < assetsThatNeedToBeSavedTrue.Count; iiii++)
                        {
                            SaveManager.Instance.Save(assetsThatNeedToBeSavedTrue[iiii], true);
                        }
                    }
                    else
                    {
                        SaveManager.Instance.Save(currentAssetName, true);
                    }

                    // Runs after each saved requirement so the cursor follows it. Refresh then
                    // reapplies the free items and flushes the save.
                    ProgressToNextWinnableObjectIndex();
                    Refresh();
                }
            }
        }

        //Making sure the ItemsThatCanBeEarned that are also blueprints are rewarded
        for (int i = 0; i < Global.Blueprints.NonBlueprintItems.Count; i++)
        {
            string currentItemEnumName = Global.Blueprints.NonBlueprintItems[i];
            
            if (GenericFunctions.IsItemLockedInStore(currentItemEnumName))
            {
                continue;
            }

            if (!GenericFunctions.IsItemRewarded(currentItemEnumName.EnumToAssetName()))
            {
                GenericFunctions.SaveUnlockedItem(currentItemEnumName.EnumToAssetName());
            }
        }

        Instance.UpdateIsGameFinished();
    }

    /// <summary>
    /// Returns the stored lists object itself, not a copy, so any edits change this manager's data.
    /// </summary>
    public FreeAndBaggedLists GetAllPackItems(string packName)
    {
        return m_FreeAndPackagedDefinitions[packName];
    }

    /// <summary>
    /// Accepts either form of name. A name with no underscore that is not all upper case, like
    /// StandardLoopVertical, is kept as an asset name. Anything else, such as STANDARD_SPIN_RAIL or
    /// a single all-caps word, goes through EnumToAssetName. The result is added only if it is not
    /// already listed and IsItemRewarded confirms it.
    /// </summary>
    public void AddUnlockedItem(string itemName)
    {
        string enumName;

        if (!itemName.Contains("_") && itemName.ToUpper() != itemName) // Not enum name
        {
            enumName = itemName;
        }
        else
        {
            enumName = itemName.EnumToAssetName();
        }
        
        if(m_FreeAndUnlockedItems.Contains(enumName))
            return;
        
        if(GenericFunctions.IsItemRewarded(enumName))
            m_FreeAndUnlockedItems.AddIfNewAndValid(enumName);
    }

    /// <summary>
    /// Loads the pack lists, reshapes COUNTRYSIDE, builds the pack dictionary and writes the free
    /// items. It then hooks Refresh to store events and grants starting items. Later steps depend
    /// on the dictionary built here.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        // Resources.Load returns null when no asset exists at JSON_PATH, and reading .text would
        // then throw.
        var textAsset = Resources.Load<TextAsset>(JSON_PATH);
        m_Packs = JsonUtility.FromJson<PACKS>(textAsset.text);

        GameEnums.eProgressionSpeedConfigurationType currentProgressionSpeedConfig =
            GameEnums.eProgressionSpeedConfigurationType.NONE;

        // The setting defaults to A. Enum.Parse throws ArgumentException for a value that is not a
        // member name of the enum.
        string configValue = ConfigurationManager.Instance.GetStringValue("LockedItemsInCountrySide",
            GameEnums.eProgressionSpeedConfigurationType.A.ToString());

        currentProgressionSpeedConfig =
            (GameEnums.eProgressionSpeedConfigurationType) Enum.Parse(
                typeof(GameEnums.eProgressionSpeedConfigurationType), configValue);      
        
        // Every COUNTRYSIDE item is first merged into Free, so the JSON's own Bagged split is
        // replaced by the table.
        for (int i = 0; i < m_Packs.COUNTRYSIDE.Bagged.Count; i++)
        {
            m_Packs.COUNTRYSIDE.Free.AddIfNewAndValid(m_Packs.COUNTRYSIDE.Bagged[i]);
        }

        List<string> currentLockedItemsInCs = new List<string>();

        // NONE skips the table, leaving Bagged empty and all COUNTRYSIDE items Free. For A or B,
        // the nine names listed under that key move from Free to Bagged.
        if (currentProgressionSpeedConfig != GameEnums.eProgressionSpeedConfigurationType.NONE)
        {
            currentLockedItemsInCs = LOCKED_COUNTRYSIDE_ITEM_BASED_ON_CONFIG[currentProgressionSpeedConfig];
        }

        m_Packs.COUNTRYSIDE.Bagged.Clear();

        for (int i = 0; i < currentLockedItemsInCs.Count; i++)
        {
            m_Packs.COUNTRYSIDE.Bagged.AddIfNewAndValid(currentLockedItemsInCs[i]);
            m_Packs.COUNTRYSIDE.Free.RemoveIfExists(currentLockedItemsInCs[i]);
        }

        // These keys are passed as pack ids to IsPackLockedInStore and IsPackFree throughout the
        // class.
        m_FreeAndPackagedDefinitions = new Dictionary<string, FreeAndBaggedLists>()
        {
            { "COUNTRYSIDE", m_Packs.COUNTRYSIDE },
            { "WINTER_WONDERLAND", m_Packs.WINTER_WONDERLAND },
            { "SPOOKY_FOREST", m_Packs.SPOOKY_FOREST },
            { "AQUA_PARK", m_Packs.AQUA_PARK },
            { "JURASSIC_COVE", m_Packs.JURASSIC_COVE },
            { "CITY_BLOCK", m_Packs.CITY_BLOCK },
            { "MINI_PACK_1", m_Packs.MINI_PACK_1 },
            { "MINI_PACK_2", m_Packs.MINI_PACK_2 },
            { "MINI_PACK_3", m_Packs.MINI_PACK_3 },
            { "MINI_PACK_4", m_Packs.MINI_PACK_4 },
        };

        // Needs the dictionary above; saves the free items of available packs as unlocked.
        InitializeFreeItems();

        // Refresh is hooked only when the store instance already exists at this point.
        if (!InAppStore.IsInstanceNull)
        {
            InAppStore.Instance.m_PurchaseSucceeded += Refresh;
            InAppStore.Instance.m_RestoreSucceeded += Refresh;
        }
        
        // These three names also appear in both lock-table lists. They are granted here on every
        // Initialize.
        GenericFunctions.SaveUnlockedItem("STANDARD_BOOST_VERTICAL".EnumToAssetName());
        GenericFunctions.SaveUnlockedItem("KNAPFORD_STATION_ROOF_TUNNEL_VERTICAL".EnumToAssetName());
        GenericFunctions.SaveUnlockedItem("STANDARD_SPIN_RAIL".EnumToAssetName());
        
        // After FTUX_COMPLETED is set, the LORVOLIA_SPOOKY engine is granted once; the Load check
        // stops it being saved again.
        if (SaveManager.Instance.Load("FTUX_COMPLETED", false))
        {
            string halloweenAssetName = GameEnums.eEngineId.LORVOLIA_SPOOKY.ToString().EnumToAssetName();
            if (!SaveManager.Instance.Load(halloweenAssetName, false))
                GenericFunctions.SaveUnlockedItem(halloweenAssetName);
        }
    }

    /// <summary>
    /// Moves the index past rewarded items of the current blueprint. It returns false with the
    /// index unchanged if the current item is not rewarded. It returns false with the index on the
    /// first later unrewarded item. It returns true, index on the last item, when everything from
    /// the index onward is rewarded. Example with [X, Y, Z], index 0, X and Y rewarded but not Z:
    /// the index stops at 2 and false is returned. If Z is rewarded too, true is returned.
    /// </summary>
    protected bool TryIncreasingNextWinnableObjectIndex()
    {
        if (!string.IsNullOrEmpty(m_NextBlueprintToUnlock))
        {
            List<string> currentListOfObjectsInABlueprint =
                Global.Blueprints.BlueprintsRequirements[m_NextBlueprintToUnlock];

            if (!GenericFunctions.IsItemRewarded(currentListOfObjectsInABlueprint[m_NextWinnableObjectIndex]
                .EnumToAssetName()))
            {
                return false;
            }

            bool foundNextWinnableObject = false;

            while (!foundNextWinnableObject)
            {
                if (m_NextWinnableObjectIndex + 1 < currentListOfObjectsInABlueprint.Count)
                {
                    m_NextWinnableObjectIndex += 1;
                    string nextWinnableObject = currentListOfObjectsInABlueprint[m_NextWinnableObjectIndex];

                    if (!GenericFunctions.IsItemRewarded(nextWinnableObject.EnumToAssetName()))
                    {
                        foundNextWinnableObject = true;
                    }
                }
                else
                {
                    foundNextWinnableObject = true;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Removes the handlers added in Initialize, if the store instance still exists.
    /// </summary>
    ~WinnableObjectManager()
    {
        if (!InAppStore.IsInstanceNull)
        {
            InAppStore.Instance.m_PurchaseSucceeded -= Refresh;
            InAppStore.Instance.m_RestoreSucceeded -= Refresh;   
        }
    }

    /// <summary>
    /// Packs that are not locked, or are free, get every Free item saved true. Nothing is set false
    /// here, so repeated calls only add.
    /// </summary>
    public void InitializeFreeItems()
    {
        foreach (string packName in m_FreeAndPackagedDefinitions.Keys)
        {
            if (!GenericFunctions.IsPackLockedInStore(packName) || GenericFunctions.IsPackFree(packName))
            {
                foreach (string enumName in m_FreeAndPackagedDefinitions[packName].Free)
                {
                    SaveManager.Instance.Save(enumName.EnumToAssetName(), true);
                }
            }
        }
        
        SaveManager.Instance.Save();
    }

    /// <summary>
    /// Tries level 1 ids first, then level 2, then level 3, so a higher level is tried only when no
    /// lower blueprint is uncompleted in an unlocked pack. The index starts at 0 and is moved past
    /// already rewarded items before both values are saved.
    /// </summary>
    private bool FindNextBluePrintToUnlock()
    {
        m_NextBlueprintToUnlock = string.Empty;
        TrySetBlueprint(Global.Blueprints.LEVEL_1_BLUEPRINTS);
        
        if (string.IsNullOrEmpty(m_NextBlueprintToUnlock))
        {
            TrySetBlueprint(Global.Blueprints.LEVEL_2_BLUEPRINTS);
        }

        if (string.IsNullOrEmpty(m_NextBlueprintToUnlock))
        {
            TrySetBlueprint(Global.Blueprints.LEVEL_3_BLUEPRINTS);
        }

        m_NextWinnableObjectIndex = 0;

        if (!string.IsNullOrEmpty(m_NextBlueprintToUnlock))
        {
             TryIncreasingNextWinnableObjectIndex();
        }
        
        SaveManager.Instance.Save("CurrentWinnableObjectIndex", m_NextWinnableObjectIndex);
        SaveManager.Instance.Save("NextBluePrintToUnlock", m_NextBlueprintToUnlock);
        
        if (!string.IsNullOrEmpty(m_NextBlueprintToUnlock))
        {
            return true;
        }

        return false;
    }

    private void TrySetBlueprint(List<string> blueprintsfromSameLevel)
    {
        List<string> uncompletedBlueprints = GetUncompletedBlueprints(blueprintsfromSameLevel);

        // Random.Range with int arguments excludes the upper bound, so any index from 0 to Count-1
        // can be picked. With none left, m_NextBlueprintToUnlock keeps the empty value
        // FindNextBluePrintToUnlock set.
        if (uncompletedBlueprints.Count > 0)
        {
            // Get next ending from random for this blueprint ID
            m_NextBlueprintToUnlock = uncompletedBlueprints[UnityEngine.Random.Range(0, uncompletedBlueprints.Count)];
        }
    }

    /// <summary>
    /// Keeps the blueprints whose requirements are not completed and whose pack is not locked in
    /// the store.
    /// </summary>
    private List<string> GetUncompletedBlueprints(List<string> blueprints)
    {
        List<string> returnList = new List<string>();

        for (int i = 0; i < blueprints.Count; i++)
        {
            if (!Global.Blueprints.BlueprintRequirementsCompleted(blueprints[i]))
            {
                string basePackID = string.Empty;

                int index = blueprints[i].LastIndexOf('_');

                if (index < 0)
                {
                    // Ids without an underscore are logged and left out of the result.
                    Debudge.LogError("Blueprint is invalid as it does not contain an underscore! Blueprint: " +
                                     blueprints[i]);
                }
                else
                {
                    // TrimEnd removes trailing characters found anywhere in the suffix, treating
                    // it as a set. For CITY_BLOCK_Blueprint2 the suffix is _Blueprint2, trimming
                    // stops at K, and the result is CITY_BLOCK.
                    string subString = blueprints[i].Substring(index);
                    basePackID = blueprints[i].TrimEnd(subString.ToCharArray());

                    if (!GenericFunctions.IsPackLockedInStore(basePackID))
                    {
                        returnList.Add(blueprints[i]);
                    }
                }
            }
        }

        return returnList;
    }

    /// <summary>
    /// level is zero-based: 0 builds the id ending in 1.
    /// </summary>
    private void UnlockBlueprintByPack(string packId, int level)
    {
        string bluePrint = $"{packId}{Global.Blueprints.BlueprintBaseID}{level + 1}";
        UnlockBluePrint(bluePrint);
    }

    /// <summary>
    /// Saves every requirement of the blueprint as won, expanding variant groups. It calls Refresh
    /// after each requirement, which rewrites the free items and flushes the save each time.
    /// </summary>
    private void UnlockBluePrint(string blueprintId)
    {
        List<string> currentListOfObjectsInABlueprint = Global.Blueprints.BlueprintsRequirements[blueprintId];
        
        for (int i = 0; i < currentListOfObjectsInABlueprint.Count; i++)
        {
            string currentAssetName = currentListOfObjectsInABlueprint[i].EnumToAssetName();
            List<string> assetsThatNeedToBeSavedTrue = new List<string>();

            if (Instance.Exceptions.ContainsKey(currentAssetName))
            {
                assetsThatNeedToBeSavedTrue = Instance.AssetToExceptions[Instance.Exceptions[currentAssetName]];

                for (int ii = 0; ii < assetsThatNeedToBeSavedTrue.Count; ii++)
                {
                    SaveManager.Instance.Save(assetsThatNeedToBeSavedTrue[ii], true);
                }
            }
            else
            {
                SaveManager.Instance.Save(currentAssetName, true);
            }

            Refresh();
        }
    }
    
    /// <summary>
    /// Only IsPackLockedInStore decides which packs contribute their Free items here.
    /// </summary>
    private List<string> GetFreeItems()
    {
        List<string> result = new List<string>();

        foreach (string packId in m_FreeAndPackagedDefinitions.Keys)
        {
            if(GenericFunctions.IsPackLockedInStore(packId))
                continue;
            
            foreach (string assetNameEnum in m_FreeAndPackagedDefinitions[packId].Free)
            {
                string itemName = assetNameEnum.EnumToAssetName();
                result.AddIfNewAndValid(itemName);
            }
        }
        
        return result;           
    }

    /// <summary>
    /// Reads m_FreeItems, so LoadWinnableItems must fill that first. A Bagged item counts when its
    /// pack is available, the item is not locked in the store and it is rewarded. The free items
    /// are appended after them.
    /// </summary>
    private List<string> GetFreeAndUnlockedItems()
    {
        List<string> result = new List<string>();

        foreach (string packId in m_FreeAndPackagedDefinitions.Keys)
        {
            if(GenericFunctions.IsPackLockedInStore(packId))
                continue;
            
            // Logs each available pack at error level on every rebuild.
            Debug.LogError($"Pack {packId} is UNLOCKED/FREE"); 
            foreach (string assetNameEnum in m_FreeAndPackagedDefinitions[packId].Bagged)
            {
                if(!GenericFunctions.IsItemLockedInStore(assetNameEnum) && GenericFunctions.IsItemRewarded(assetNameEnum.EnumToAssetName()))
                    result.AddIfNewAndValid(assetNameEnum.EnumToAssetName());
            }
        }
        
        result.AddRange(m_FreeItems);
        
        return result;
    }
}
