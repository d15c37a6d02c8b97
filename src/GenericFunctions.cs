/*
 * Static helpers shared across the game: sprite atlas caches loaded on first use, store and
 * age-gate navigation through FlowManager actions, dialog and native popup builders, a full
 * progress reset, and lock, reward and category checks for items, packs and train skins. Item
 * checks first consult WinnableObjectManager's exception groups, which map one key to several
 * piece names, and otherwise test the id itself. Lock state combines PackDefinition's free flag
 * with InAppStore's unlocked products. Reward and skin state are boolean flags read and written
 * through SaveManager, keyed by the item's name. The atlas caches are static fields shared by all
 * callers and filled on first property access.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TelraTia.Extensions;

/// <summary>
/// A container for methods to be used throughout the project that fit none of the local
/// singleton scripts.
/// </summary>
public class GenericFunctions
{
    #region Constants

    #region Localization Constants

    /// <summary>
    /// Localization keys. When a dialog is marked localized they are passed to DialogBuilder as
    /// keys; otherwise they are resolved here through LocalizationManager before display.
    /// </summary>
    private const string CONFIRM_BUTTON_MSG_KEY = "CONFIRM_BUTTON_MSG";

    private const string CANCEL_BUTTON_MSG_KEY = "CANCEL_BUTTON_MSG";

    private const string NO_INTERNET_POPUP_TITLE_KEY = "NO_INTERNET_POPUP_TITLE";

    private const string NO_INTERNET_POPUP_MSG_KEY = "NO_INTERNET_POPUP_MSG";

    private const string FREE_PACK_NAME = "FREE_PACK";

    private const string RESET_GAME_MSG_KEY = "Reset_PopUp";

    private const string RESET_ALL_COMPLETE_KEY = "RESET_ALL_COMPLETE";

    #endregion// END: Localization Constants

    /// <summary>
    /// Price that marks a store product as free in IsSeasonalPack, where the product price is
    /// compared to it exactly.
    /// </summary>
    private const double FREE_PRICE = 0.0;

    #endregion// END: CONSTANTS


    #region Properties

    #region Atlas Data

    /// <summary>
    /// Static caches behind the atlas properties below, shared by every caller for the lifetime of
    /// the class; each stays null until its property is first read.
    /// </summary>
    protected static BudgeSpriteAtlasData m_StuntAtlasData;
    protected static BudgeSpriteAtlasData m_TrainAtlasData;
    protected static BudgeSpriteAtlasData m_ToyAtlasData;
    protected static BudgeSpriteAtlasData m_TerrainAtlasData;
    protected static BudgeSpriteAtlasData m_BagAtlasData;

    /// <summary>
    /// Loads the track sprite atlas from Resources on first access, using the path registered for
    /// TRACK in TRAY_ITEM_PATHS, then returns the cached copy. If the load yields null, the next
    /// access tries again. The stunt, train, toy and terrain properties follow the same pattern
    /// with their own grid object type.
    /// </summary>
    public static BudgeSpriteAtlasData TrackAtlasData
    {
        get
        {
            if(m_TrackAtlasData == null)
            {
                m_TrackAtlasData = Resources.Load<BudgeSpriteAtlasData>(Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TRACK].SpriteAtlasPath);
            }
            return m_TrackAtlasData;
        }
    }

    public static BudgeSpriteAtlasData StuntAtlasData
    {
        get
        {
            if (m_StuntAtlasData == null)
            {
                m_StuntAtlasData = Resources.Load<BudgeSpriteAtlasData>(Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.STUNT].SpriteAtlasPath);
            }
            return m_StuntAtlasData;
        }
    }

    public static BudgeSpriteAtlasData TrainAtlasData
    {
        get
        {
            if (m_TrainAtlasData == null)
            {
                m_TrainAtlasData = Resources.Load<BudgeSpriteAtlasData>(Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TRAIN].SpriteAtlasPath);
            }
            return m_TrainAtlasData;
        }
    }

    public static BudgeSpriteAtlasData ToyAtlasData
    {
        get
        {
            if (m_ToyAtlasData == null)
            {
                m_ToyAtlasData = Resources.Load<BudgeSpriteAtlasData>(Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TOY].SpriteAtlasPath);
            }
            return m_ToyAtlasData;
        }
    }

    public static BudgeSpriteAtlasData TerrainAtlasData
    {
        get
        {
            if (m_TerrainAtlasData == null)
            {
                m_TerrainAtlasData = Resources.Load<BudgeSpriteAtlasData>(Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TERRAIN].SpriteAtlasPath);
            }
            return m_TerrainAtlasData;
        }
    }

    public static BudgeSpriteAtlasData BagAtlasData
    {
        get
        {
            if(m_BagAtlasData == null)
            {
                // Unlike the other atlases, this one is loaded from a fixed resource path instead
                // of a TRAY_ITEM_PATHS entry.
                m_BagAtlasData = Resources.Load<BudgeSpriteAtlasData>("SpriteAtlases/GridObjects/Trains/TrainsAtlas/TrainsAtlasData");
            }
            return m_BagAtlasData;
        }
    }

    #endregion// END: Atlas Data

    #endregion// END: Properties
    
    /// <summary>
    /// Backing cache for TrackAtlasData, null until that property first loads it.
    /// </summary>
    protected static BudgeSpriteAtlasData m_TrackAtlasData=null;

    #region Public Methods

    #region Navigation 

    /// <summary>
    /// Redirects the player to their device's native app store.
    /// </summary>
    public static void ShowStore(string packOrItemId,  Camera camera3d, GameObject toyDestination,bool fromUpsell=false  , Action onStoreShown=null )
    {
        // Collects the arguments the store transition receives, keyed by name.
        Dictionary<string, object> transitionData = new Dictionary<string, object>();

        string packOrItemName = string.Empty;
        // An id that names a pack is used as is; otherwise it is treated as an item id and
        // replaced by the name of the pack that contains it.
        if (!Singleton<TelraTia.PackDefinitionModule.PackDefinition>.Instance.Contains(packOrItemId))
        {
            TelraTia.PackDefinitionModule.Pack pack = Singleton<TelraTia.PackDefinitionModule.PackDefinition>.Instance.GetPackForItem(packOrItemId);
            packOrItemName = pack.Name;
        }
        else
        {
            packOrItemName = packOrItemId;
        }


        // Product is added only for a non-empty pack name whose pack is neither free nor unlocked
        // in InAppStore, so an owned pack opens the store without a preselected product.
        if (packOrItemName != string.Empty
            && GenericFunctions.IsPackLockedInStore(packOrItemName))
        {
            transitionData.Add("Product", packOrItemName);
        }

        // FromUpsell is added only when true; a false value leaves the key out entirely.
        if(fromUpsell)        
            transitionData.Add("FromUpsell", true);
        
        // Camera and ToyDestination are always added, even when null, unlike the optional callback
        // below.
        transitionData.Add("Camera", camera3d);
        transitionData.Add("ToyDestination", toyDestination);
        
        if (onStoreShown != null)
        {
            transitionData.Add("OnStoreShown", onStoreShown);
        }

        // ANDROID_QUALITY holds a Benchmark.BenchmarkQuality stored as an int, and it reads as 0
        // when nothing was saved. On a LOW quality device outside the main menu, the store is reached
        // through a loading transition instead of opening directly.
        int device_quality = TelraTia.Settings.Configurations.UserPreferences.Load<int>("ANDROID_QUALITY", 0);
        Benchmark.BenchmarkQuality quality = (Benchmark.BenchmarkQuality)device_quality;
        if (quality == Benchmark.BenchmarkQuality.LOW && !(FlowManager.Instance.CurrentView is MainMenuView))
        {
            FlowManager.Instance.TriggerAction("GO_TO_STORE_LOADING", transitionData);
        }
        else
        {
            FlowManager.Instance.TriggerAction("GO_TO_STORE", transitionData);
        }
    }

    /// <summary>
    /// Same routing as ShowStore, but the Box object itself is passed as Product with no lock
    /// check, and the tray controller and color ramp handler are added under MainMenuScroller and
    /// ColorRampBlendHandler only when supplied.
    /// </summary>
    public static void ShowStoreWithBox(Box box, Camera camera3d, GameObject toyDestination, BuilderModeTrayController builderModeTrayScroller = null, ColorRampBlendHandler colorRampHandler = null, Action onStoreShown = null)
    {
        Dictionary<string, object> transitionData = new Dictionary<string, object>();

        transitionData.Add("Product", box);
        transitionData.Add("Camera", camera3d);
        transitionData.Add("ToyDestination", toyDestination);

        if (builderModeTrayScroller != null)
            transitionData.Add("MainMenuScroller", builderModeTrayScroller);

        if (colorRampHandler != null)
            transitionData.Add("ColorRampBlendHandler", colorRampHandler);

        if (onStoreShown != null)
        {
            transitionData.Add("OnStoreShown", onStoreShown);
        }

        // Same quality routing as ShowStore.
        int device_quality = TelraTia.Settings.Configurations.UserPreferences.Load<int>("ANDROID_QUALITY", 0);
        Benchmark.BenchmarkQuality quality = (Benchmark.BenchmarkQuality)device_quality;
        if (quality == Benchmark.BenchmarkQuality.LOW && !(FlowManager.Instance.CurrentView is MainMenuView))
        {
            FlowManager.Instance.TriggerAction("GO_TO_STORE_LOADING", transitionData);
        }
        else
        {
            FlowManager.Instance.TriggerAction("GO_TO_STORE", transitionData);
        }
    }

    /// <summary>
    /// Redirects the player to the AgeGate scene if their device will support it.
    /// </summary>
    public static void ShowAgeGate(Action gatePassedCallback = null, string triggeredLocation = "")
    {
        // PARAMETER always carries the callback, even when it is null; LOCATION is added only when
        // the caller passed something other than the empty default.
        Dictionary<string, object> transitionData = new Dictionary<string, object>();
        transitionData.Add("PARAMETER", gatePassedCallback);
        if(triggeredLocation != string.Empty)
        {
            transitionData.Add("LOCATION", triggeredLocation);
        }

        FlowManager.Instance.TriggerAction("GO_TO_AGE_GATE", transitionData);
    }

    #endregion// END: Navigation

    #region Native Popups

    /// <summary>
    /// Untitled overload: forwards with an empty title.
    /// </summary>
    public static void ShowMessageBox(string message, bool isLocalized = false, bool isCloseButtonActive = true)
    {
        ShowMessageBox(string.Empty, message, isLocalized, isCloseButtonActive);
    }

    public static void ShowMessageBox(string title, string message, bool isLocalized = false, bool isCloseButtonActive = true)
    {
        // When isLocalized is true, the confirm label, message and title are all passed as keys
        // for the dialog to resolve. When false, only the confirm label is localized here, and the
        // message and title are shown exactly as given.
        DialogBuilder dialog = new DialogBuilder();
        dialog.IsCloseButtonActive = isCloseButtonActive;
        dialog.IsLocalized = isLocalized;
        if (isLocalized)
        {
            dialog.ConfirmButtonText = CONFIRM_BUTTON_MSG_KEY;
        }
        else
        {
            dialog.ConfirmButtonText = LocalizationManager.Instance.GetLocalizedString(CONFIRM_BUTTON_MSG_KEY);
        }

        dialog.MessageText = message;
        dialog.TitleText = title;

        // Confirming triggers the CLOSE flow action, but only if a FlowManager instance exists.
        dialog.Confirmed += TriggerCloseFlowAction;

        dialog.ShowDialog();
    }

    /// <summary>
    /// Two-button variant shown through the GO_TO_CUSTOM_DIALOG_PROMPT flow action. Confirming
    /// calls FlowManager.ExitToHomeScreen and cancelling triggers CLOSE. The title is always empty.
    /// </summary>
    public static void DisplayCustomMessageBox(string message, bool isLocalized = false, bool isCloseButtonActive = true)
    {
        DialogBuilder dialog = new DialogBuilder();
        dialog.IsCloseButtonActive = isCloseButtonActive;
        dialog.IsLocalized = isLocalized;
        dialog.FlowAction = "GO_TO_CUSTOM_DIALOG_PROMPT";
        if (isLocalized)
        {
            dialog.ConfirmButtonText = CONFIRM_BUTTON_MSG_KEY;
            dialog.CancelButtonText = CANCEL_BUTTON_MSG_KEY;
        }
        else
        {
            dialog.ConfirmButtonText = LocalizationManager.Instance.GetLocalizedString(CONFIRM_BUTTON_MSG_KEY);
            dialog.CancelButtonText = LocalizationManager.Instance.GetLocalizedString(CANCEL_BUTTON_MSG_KEY);
        }

        dialog.MessageText = message;
        dialog.TitleText = string.Empty;

        dialog.Confirmed += TriggerApplicationClose;
        dialog.Cancelled += TriggerCloseFlowAction;

        dialog.ShowDialog();
    }

    /// <summary>
    /// Enum.IsDefined with a string matches declared member names only and is case sensitive. A
    /// numeric string such as "1", a differently cased name or null therefore fails, and result
    /// becomes default(TEnum). Checking first means Enum.Parse only runs on names it accepts.
    /// </summary>
    public static bool TryParse<TEnum>(string value, out TEnum result) where TEnum : struct, IConvertible
    {
        var tryParseSuccess = value != null && Enum.IsDefined(typeof(TEnum), value);

        result = tryParseSuccess ? (TEnum)Enum.Parse(typeof(TEnum), value) : default(TEnum);
        return tryParseSuccess;
    }

    public static void TriggerApplicationClose()
    {
        FlowManager.Instance.ExitToHomeScreen();
    }

    /// <summary>
    /// Does nothing when no FlowManager instance exists, so dialog callbacks that reach here
    /// without one have no effect.
    /// </summary>
    private static void TriggerCloseFlowAction()
    {
        if (!FlowManager.IsInstanceNull)
        {
            FlowManager.Instance.TriggerAction("CLOSE");
        }
    }

    /// <summary>
    /// Shows the platform popup with the no-internet title and message keys and the default confirm
    /// label.
    /// </summary>
    public static void ShowNoWifiPopup()
    {
        ShowNativePopup(NO_INTERNET_POPUP_TITLE_KEY, NO_INTERNET_POPUP_MSG_KEY);
    }

    /// <summary>
    /// Wipes player progress. It deletes saved builder modes, showcase saves and blueprint saves,
    /// clears engine skin, gear, reward and tutorial flags, resets winnable items, and requests a
    /// completion popup whose dismissal goes to GO_TO_INTRO.
    /// </summary>
    public static void Reset()
    {
        List<string> builderModeIds = GridLoader.LoadSavedBuilderModeIds();
        for (int savedBuilderModes = 0; savedBuilderModes < builderModeIds.Count; savedBuilderModes++)
        {
            GridLoader.DeleteSaveFile(builderModeIds[savedBuilderModes]);
        }

        List<string> showCaseIds = Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS;
        for (int savedBuilderModes = 0; savedBuilderModes < showCaseIds.Count; savedBuilderModes++)
        {
            GridLoader.DeleteSaveFile(showCaseIds[savedBuilderModes]);
        }

        // Every engine skin flag is set back to false except those whose asset name contains
        // Classic, which IsTrainSkinUnlocked treats as always unlocked.
        foreach (var engineId in Enum.GetValues(typeof(GameEnums.eEngineId)))
        {
            string asset = ((GameEnums.eEngineId)engineId).ToString().EnumToAssetName();

            if (!asset.Contains("Classic"))
            {
                SaveManager.Instance.Save(asset, false);
            }
        }
        
        // Gear progress restarts at zero collected with three needed.
        SaveManager.Instance.Save("GearCollected", 0);
        SaveManager.Instance.Save("GearNeeded", 3);

        // Clear the winnable objects
        Singleton<WinnableObjectManager>.Instance.ResetAllWinnableItemData();

        // Show the "game reset" popup
        ShowResetCompletedPopup();

        // FTUX_COMPLETED is cleared, and the saved FTUX behaviour type is stored as the
        // PLACE_ENGINE enum name string.
        SaveManager.Instance.Save("FTUX_COMPLETED", false);
        SaveManager.Instance.Save("LastSavedFtuxBehaviourType", GameEnums.eBuilderModeFTUXType.PLACE_ENGINE.ToString());
        // Remove saves for rewarded blue prints with blue printId as key
        List<string> blueprintIds = Global.Blueprints.BlueprintIds;
        // Each blueprint id has three flags, under the plain id and with the Rewarded_ and
        // Aquired_ prefixes, all set to false, and its own grid save file is deleted.
        for (int blueprint = 0; blueprint < blueprintIds.Count; blueprint++)
        {
            SaveManager.Instance.Save(blueprintIds[blueprint], false);
            SaveManager.Instance.Save("Rewarded_" + blueprintIds[blueprint], false);
            SaveManager.Instance.Save("Aquired_" + blueprintIds[blueprint], false);
            GridLoader.DeleteSaveFile(blueprintIds[blueprint]);
        }
        // Remove next blue print
        SaveManager.Instance.Save("NextBluePrintToUnlock", string.Empty);

        SaveManager.Instance.Save("CurrentWinnableObjectIndex", 0);

        SaveManager.Instance.Save("CanSpawnARChest", true);

        SaveManager.Instance.Save("GameWasReset", true);

        SaveManager.Instance.Save("FtuxUnlockedSkin", string.Empty);
    }

    /// <summary>
    /// Both Confirmed and Closed go to the same handler, so either way of dismissing the popup
    /// triggers GO_TO_INTRO. The texts are keys resolved by the localized dialog.
    /// </summary>
    private static void ShowResetCompletedPopup()
    {
        DialogBuilder popup = new DialogBuilder();
        popup.IsLocalized = true;
        popup.ConfirmButtonText = CONFIRM_BUTTON_MSG_KEY;
        popup.MessageText = RESET_ALL_COMPLETE_KEY;

        popup.Confirmed += OnResetCompletedPopupClosed;
        popup.Closed += OnResetCompletedPopupClosed;

        popup.ShowDialog();
    }

    private static void OnResetCompletedPopupClosed()
    {
        FlowManager.Instance.TriggerAction("GO_TO_INTRO");
    }

    /// <summary>
    /// Yes/No dialog whose texts are all localization keys. Both buttons trigger CLOSE;
    /// confirmationAction, when given, is also subscribed to Confirmed, so Yes both closes and runs
    /// it.
    /// </summary>
    public static void ShowYesNoMessageDialogueBuilder(string title, string message, Action confirmationAction = null)
    {
        DialogBuilder dialog = new DialogBuilder();
        dialog.IsLocalized = true;

        dialog.CancelButtonText = "NO_BUTTON_MSG";
        dialog.ConfirmButtonText = "YES_BUTTON_MSG";

        dialog.MessageText = message;
        dialog.TitleText = title;

        dialog.Cancelled += TriggerCloseFlowAction;
        dialog.Confirmed += TriggerCloseFlowAction;

        if (confirmationAction != null)
        {
            dialog.Confirmed += confirmationAction;
        }

        dialog.ShowDialog();
    }

    public static void ShowNativePopup(string titleKey, string messageKey)
    {
        ShowNativePopup(titleKey, messageKey, CONFIRM_BUTTON_MSG_KEY);
    }

    /// <summary>
    /// Resolves the three keys through LocalizationManager. When the title or message comes back
    /// null or empty, the raw key is shown instead, so a missing translation still displays
    /// something. The button text has no such fallback.
    /// </summary>
    public static void ShowNativePopup(string titleKey, string messageKey, string buttonKey)
    {
        string title = LocalizationManager.Instance.GetLocalizedString(titleKey);
        string message = LocalizationManager.Instance.GetLocalizedString(messageKey);
        string confirmButtonText = LocalizationManager.Instance.GetLocalizedString(buttonKey);

        Utils.ShowNativePopup(string.IsNullOrEmpty(title) ? titleKey : title,
            string.IsNullOrEmpty(message) ? messageKey : message, confirmButtonText);
    }

    #endregion// END: Native Popups

    #region Transform Utils

    /// <summary>
    /// Checks if the parent's child structure contains the name.
    /// </summary>
    /// <param name="parent">Parent.</param>
    /// <param name="result">Result.</param>
    /// <param name="name">Name.</param>
    public static void FindChildByName(Transform parent, ref List<Transform> result, string name)
    {
        // Depth-first, parent before children, and parent itself is included. A transform is
        // collected when its name contains both the search text and _child. Example: searching for
        // Wheel adds Wheel_child_1 but not Wheel. result must already be a list.
        if (parent.name.Contains(name) && 
            parent.name.Contains("_child"))
        {
            result.Add(parent);
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            FindChildByName(parent.GetChild(i), ref result, name);
        }
    }

    /// <summary>
    /// Appends a comma after every element, including the last: {"a","b"} becomes "a,b,". A null or
    /// empty array gives an empty string.
    /// </summary>
    public static string ConvertStringArrayToString(string[] stringArray)
    {
        string result = string.Empty;

        if (stringArray != null)
        {
            for (int stringIndex = 0; stringIndex < stringArray.Length; stringIndex++)
            {
                result = result + stringArray[stringIndex] + ",";
            }
        }

        return result;
    }

    /// <summary>
    /// Inverse of ConvertStringArrayToString. Empty entries are dropped, so "a,b," gives {"a","b"}
    /// and "a,,b" also gives two elements. Calling it with a null string throws.
    /// </summary>
    public static string[] ConvertStringToStringArray(string stringValue)
    {
        string[] result = stringValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        return (result);
    }

    #endregion// END: Transform utils

    #region Terrain

    // Checks which pack the terrain belongs to so the background can be changed accordingly.
    public static GameEnums.eTerrainType GetTerrainTypeForItem(string itemId)
    {
        // The item id is converted with AssetNameToEnum before the pack lookup. Packs without an
        // entry in PACK_TERRAIN_TYPES fall back to SHORT_GREEN_GRASS.
        var pack = Singleton<TelraTia.PackDefinitionModule.PackDefinition>.Instance.GetPackForItem(itemId.AssetNameToEnum());
        string packDefName = pack.Name;
        if(Global.BuilderModeSaveData.PACK_TERRAIN_TYPES.ContainsKey(packDefName)){
            return Global.BuilderModeSaveData.PACK_TERRAIN_TYPES[packDefName];
        }
        
        return GameEnums.eTerrainType.SHORT_GREEN_GRASS;
    }

    public static GameEnums.eEngineArcheType GetTrainArchetypeForItem(string itemId)
    {
        // Packs with no entry in PACK_DEFINITION_TRAIN_ARCHETYPE fall back to LORVOLIA.
        var pack = Singleton<TelraTia.PackDefinitionModule.PackDefinition>.Instance.GetPackForItem(itemId.AssetNameToEnum());
        // As in GetTerrainTypeForItem, the id passes through AssetNameToEnum before its pack is
        // looked up.
        string packDefName = pack.Name;

        if(Global.TrainData.PACK_DEFINITION_TRAIN_ARCHETYPE.ContainsKey(packDefName))
        {
            return Global.TrainData.PACK_DEFINITION_TRAIN_ARCHETYPE[packDefName];
        }

        return GameEnums.eEngineArcheType.LORVOLIA;
    }

    #endregion

    #region Item availability

    /// <summary>
    /// A null or empty id counts as locked. If the id's asset name is a key of AssetToExceptions,
    /// the item is unlocked as soon as any listed piece belongs to an unlocked pack, and stays
    /// locked when none does or the list is empty. Any other id returns its own pack's lock state
    /// directly.
    /// </summary>
    public static bool IsItemLockedInStore(string itemId)
    {
        TelraTia.PackDefinitionModule.Pack pack;

        bool isLocked = true;
        if (!String.IsNullOrEmpty(itemId))
        {
            // check exceptions to get an asset
            string assetName = itemId.EnumToAssetName();

            // if the item id is an exeption, search for it and grab: each packs' isLocked or the item itself
            if (Singleton<WinnableObjectManager>.Instance.AssetToExceptions.ContainsKey(assetName))
            {
                List<string> items = Singleton<WinnableObjectManager>.Instance.AssetToExceptions[assetName];
                for (int i = 0; i < items.Count; i++)
                {
                    pack = Singleton<TelraTia.PackDefinitionModule.PackDefinition>.Instance.GetPackForItem(items[i].AssetNameToEnum());
                    if (!IsPackLockedInStore(pack.Name))
                    {
                        isLocked = false;
                        break;
                    }
                }
            } 
            else
            {
                // This branch looks up the pack by the original itemId, while the exception check
                // above used the converted asset name.
                pack = Singleton<TelraTia.PackDefinitionModule.PackDefinition>.Instance.GetPackForItem(itemId);
                return IsPackLockedInStore(pack.Name);
            }
        }

        return isLocked;
    }

    /// <summary>
    /// For an exception key, the item is rewarded if any non-empty listed piece has a saved true
    /// flag. Otherwise, an id in FreeAndUnlockedItems counts as rewarded, and any other non-empty
    /// id reads its own flag, which defaults to false.
    /// </summary>
    public static bool IsItemRewarded(string itemId)
    {
        bool isRewarded = false;

        Debug.LogError("Checking if item " + itemId + " is rewarded");
        // if the id is part of an exception, check all of the items defined in the exception
        if (Singleton<WinnableObjectManager>.Instance.AssetToExceptions.ContainsKey(itemId))
        {
            List<string> items = Singleton<WinnableObjectManager>.Instance.AssetToExceptions[itemId];
            for(int i = 0; i < items.Count; i++)
            {
                if (!string.IsNullOrEmpty(items[i]) && SaveManager.Instance.Load<bool>(items[i], false))
                {
                    isRewarded = true;
                    break;
                }
            }
        }
        else
        {
            if (Singleton<WinnableObjectManager>.Instance.FreeAndUnlockedItems.Contains(itemId))
            {
                Debug.LogError("Item " + itemId + " exists in FreeAndUnlockedItems!");
                return true;
            }

            if (!string.IsNullOrEmpty(itemId))
            {
                return SaveManager.Instance.Load<bool>(itemId, false);
            }
        }

        return isRewarded;
    }

    /// <summary>
    /// A null or empty pack id is reported as not locked. Otherwise a pack is locked only when it
    /// is neither free in PackDefinition nor unlocked in InAppStore.
    /// </summary>
    public static bool IsPackLockedInStore(string packId)
    {
        bool isLocked = false;

        if (!string.IsNullOrEmpty(packId))
        {
            if (!IsPackFree(packId) && !InAppStore.Instance.IsProductUnlocked(packId))
            {
                isLocked = true;
            }
        }

        return isLocked;
    }

    /// <summary>
    /// ORs the result over every pack without stopping early, so it is true when at least one
    /// non-free pack counts as unlocked. IsPackUnlocked also returns true for a pack with no store
    /// product, so such a pack counts here when it is not marked free.
    /// </summary>
    public static bool IsPaidUser()
    {
        bool result = false;

        foreach(var pack in Singleton<TelraTia.PackDefinitionModule.PackDefinition>.Instance.Packs)
        {
            result |= IsPackUnlocked(pack.Name) && !pack.IsFree;
        }

        return result;
    }

    public static bool IsPackFree(string packName)
    {
        return Singleton<TelraTia.PackDefinitionModule.PackDefinition>.Instance.IsPackFree(packName);
    }

    /// <summary>
    /// Returns true if this pack/product is unlocked.
    /// </summary>
    /// <param name="packName"></param>
    /// <returns></returns>
    public static bool IsPackUnlocked(string packName)
    {
        // Base case: Any pack that is normally purchaseable/unlockable by the player
        bool isUnlocked = false;

        // True when the store reports the product unlocked, or when PackDefinition marks the pack
        // free.
        bool isProductUnlocked = InAppStore.Instance.IsProductUnlocked(packName) || GenericFunctions.IsPackFree(packName);

        InAppStoreProduct productFromInAppStore = InAppStore.Instance.GetProduct(packName);

        // Determine if we are dealing with a store product with certain circumstances for unlocking it.
        bool hasProductNamesToUnlock = false;
        // Starts true and ends true only if no listed product stopped the loop. It matters only
        // together with hasProductNamesToUnlock.
        bool isPackAndProductsToUnlockUnlocked = true;
        if (productFromInAppStore != null && productFromInAppStore is UnlockableInAppStoreProduct)
        {
            List<string> productNamesToUnlock = (productFromInAppStore as UnlockableInAppStoreProduct).ProductNamesToUnlock;
            if (productNamesToUnlock != null && productNamesToUnlock.Count > 0)
            {
                // Is there product names to unlock?
                hasProductNamesToUnlock = true;

                // Check each product in the names to unlock are unlocked.
                foreach(string productName in productNamesToUnlock)
                {
                    // Recursive: each listed product is judged by the same rules, including its
                    // own ProductNamesToUnlock.
                    isPackAndProductsToUnlockUnlocked = IsPackUnlocked(productName);
                    // Stop as soon as we have one that is still locked.
                    if(!isPackAndProductsToUnlockUnlocked)
                        break;
                }
            }
        }

        if (productFromInAppStore == null // this is the special case where we have a pack that the player does not buy or unlock: i.e. Classic Year of the Train packs.
            ||
            isProductUnlocked  // This product is known and unlocked by the player.
            // Or the special case where we have {1} pack(s) unlocking {packName}:  Which is the Classic Year of the Train packs requires the main pack to be unlocked as well to allow for Classic packs to unlock.
            || (hasProductNamesToUnlock && isPackAndProductsToUnlockUnlocked))  // by all packs being unlocked.
        {
            // The player cannot buy or unlock this, for now lets say it's unlocked.
            isUnlocked = true;
        }

        return isUnlocked;
    }
    
    #endregion

    #region Store

    /// <summary>
    /// Keeps at most maxLength characters from the start: ("abcdef", 3) gives "abc", and ("abc",
    /// 10) returns "abc" unchanged. A negative maxLength makes Substring throw.
    /// </summary>
    public static string TruncateLongString(string str, int maxLength)
    {
        return str.Substring(0, Math.Min(str.Length, maxLength));
    }

    /// <summary>
    /// Hides the STORE settings section when everything is owned. The disabled list is cleared
    /// first, so a section hidden by an earlier call reappears unless this call adds it back.
    /// </summary>
    public static void UpdateStoreSettingsConfigurations()
    {
        bool isUnlockAllOwned = true;
        
        //This bool should be true if all the packs are owned

        TelraTia.Settings.Configurations.SettingsConfiguration.CustomDisabledSectionIds.Clear();

        // The loop stops at the first deciding product: an owned UNLOCK_ALL keeps the flag true,
        // and a non-free pack that is not unlocked sets it false. If neither is met, the flag
        // keeps its starting value of true.
        foreach (var product in InAppStore.Instance.StoreProducts.Values)
        {
            UnlockableInAppStoreProduct pack = product as UnlockableInAppStoreProduct;
            if (pack.ProductName == "UNLOCK_ALL")
            {
                // If Unlock all pack is owned then there is no need to check other packs
                if (pack.IsUnlocked)
                {
                    isUnlockAllOwned = true;
                    break;
                }
            }
            else
            {
                if (!pack.IsUnlocked && !Singleton<TelraTia.PackDefinitionModule.PackDefinition>.Instance.IsPackFree(pack.ProductName))
                {
                    isUnlockAllOwned = false;
                    break;
                }
            }
            
        }

        if (isUnlockAllOwned)
        {
            TelraTia.Settings.Configurations.SettingsConfiguration.CustomDisabledSectionIds.Add("STORE");
        }
    }


    // To know if a train skin is locked or not.
    public static bool IsTrainSkinUnlocked(GameEnums.eEngineId trainId)
    {
        // Converts the enum name to its asset name, so this check uses the same key as the string
        // overload and SaveUnlockedItem.
        string trainAssetName = trainId.ToString().EnumToAssetName();

        return IsTrainSkinUnlocked(trainAssetName);
    }

    /// <summary>
    /// Any asset name containing Classic counts as unlocked. Every other skin reads its saved flag,
    /// which defaults to false when never written.
    /// </summary>
    public static bool IsTrainSkinUnlocked(string trainAssetName)
    {
        if (// Classic trains are always unlocked.
            trainAssetName.Contains("Classic"))
        {
            return true;
        }

        return SaveManager.Instance.Load<bool>(trainAssetName, false);
    }

    public static bool IsTrainUnlocked(GameEnums.eEngineArcheType train)
    {
        // The pack is found through its classic item, so LORVOLIA looks up "LORVOLIA_CLASSIC".
        string trainPackName = train.ToString() + "_CLASSIC";
        var pack = Singleton<TelraTia.PackDefinitionModule.PackDefinition>.Instance.GetPackForItem(trainPackName);
        
        return !IsPackLockedInStore(pack.Name);
    }

    public static void SaveUnlockedItem(GameEnums.eEngineId trainId)
    {
        string trainAssetName = trainId.ToString().EnumToAssetName();

        SaveUnlockedItem(trainAssetName);
    }
    
    /// <summary>
    /// If the id is a piece listed in Exceptions, it is mapped to its group key and every piece of
    /// that group is saved true. If the id is itself a group key, all its pieces are saved.
    /// Otherwise only the id is saved. Example: with Exceptions mapping A to G and G listing A and
    /// B, saving A also saves B.
    /// </summary>
    public static void SaveUnlockedItem(string itemId)
    {
        if (!String.IsNullOrEmpty(itemId))
        {
            // check if this item has 1 or more corresponding pieces
            if (Singleton<WinnableObjectManager>.Instance.Exceptions.ContainsKey(itemId))
            {
                List<string> items = Singleton<WinnableObjectManager>.Instance.AssetToExceptions[Singleton<WinnableObjectManager>.Instance.Exceptions[itemId]];
                for (int i = 0; i < items.Count; i++)
                {
                    SaveManager.Instance.Save(items[i], true);
                }
            } 
            else if(Singleton<WinnableObjectManager>.Instance.AssetToExceptions.ContainsKey(itemId))
            {
                foreach (var item in Singleton<WinnableObjectManager>.Instance.AssetToExceptions[itemId])
                {
                    SaveManager.Instance.Save(item, true);
                }
            }
            else
            {
                SaveManager.Instance.Save(itemId, true);
            }
        }

        // Runs even for a null or empty id, so the finished state is recomputed on every call.
        Singleton<WinnableObjectManager>.Instance.UpdateIsGameFinished();
    }

    /// <summary>
    /// Clears only this skin's own saved flag; exception groups are not expanded as they are in
    /// SaveUnlockedItem.
    /// </summary>
    public static void DeleteUnlockedTrainSkin(GameEnums.eEngineId trainId)
    {
        string trainAssetName = trainId.ToString().EnumToAssetName();
        SaveManager.Instance.Save(trainAssetName, false);
    }

    #endregion
    
    #endregion// END: PUBLIC METHODS

    #region Private Methods

    #region Copy Util 
    /// <summary>
    /// The copy keeps the source's comparer and starts with its count as capacity. Keys are shared,
    /// while each value is replaced by its Clone() result; a null value makes that call throw.
    /// </summary>
    public static Dictionary<TKey, TValue> CloneDictionaryCloningValues<TKey, TValue>(Dictionary<TKey, TValue> original) where TValue : ICloneable
    {
        Dictionary<TKey, TValue> ret = new Dictionary<TKey, TValue>(original.Count, original.Comparer);
        foreach (KeyValuePair<TKey, TValue> entry in original)
        {
            ret.Add(entry.Key, (TValue)entry.Value.Clone());
        }
        return ret;
    }
    #endregion

    public static void CheckForOverflow(int overflowLimit = 5)
    {
    }
    /// <summary>
    /// GetComponentsInChildren includes obj's own Transform at index 0 and, by default, only active
    /// descendants. The loop starts at 1 to skip obj, which is already set above, and each
    /// descendant recurses into its own subtree.
    /// </summary>
    public static void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;
        Transform[] allChildren = obj.GetComponentsInChildren<Transform>();
        for (int i = 1; i < allChildren.Length; ++i)
        {
            SetLayerRecursively(allChildren[i].gameObject, layer);
        }
    }

    #region Item catagorization
    /// <summary>
    /// Membership is by name in the track atlas's Sprites. An exception key is a track when any
    /// listed piece is in the atlas, and not one when none is or the list is empty; any other id is
    /// checked directly. The toy, stunt, train and terrain checks below repeat this with their own
    /// atlas.
    /// </summary>
    public static bool IsItemATrack(string itemId)
    {
        if (Singleton<WinnableObjectManager>.Instance.AssetToExceptions.ContainsKey(itemId))
        {
            List<string> items = Singleton<WinnableObjectManager>.Instance.AssetToExceptions[itemId];
            foreach (var item in items)
            {
                if (TrackAtlasData.Sprites.Contains(item))
                {
                    return true;
                }
            }
        }
        else
        {
            return TrackAtlasData.Sprites.Contains(itemId);
        }
        return false;
    }

    public static bool IsItemAToy(string itemId)
    {
        if (Singleton<WinnableObjectManager>.Instance.AssetToExceptions.ContainsKey(itemId))
        {
            List<string> items = Singleton<WinnableObjectManager>.Instance.AssetToExceptions[itemId];
            foreach (var item in items)
            {
                if (ToyAtlasData.Sprites.Contains(item))
                {
                    return true;
                }
            }
        }
        else
        {
            return ToyAtlasData.Sprites.Contains(itemId);
        }
        return false;
    }

    public static bool IsItemAStunt(string itemId)
    {
        if (Singleton<WinnableObjectManager>.Instance.AssetToExceptions.ContainsKey(itemId))
        {
            List<string> items = Singleton<WinnableObjectManager>.Instance.AssetToExceptions[itemId];
            foreach (var item in items)
            {
                if (StuntAtlasData.Sprites.Contains(item))
                {
                    return true;
                }
            }
        }
        else
        {
            return StuntAtlasData.Sprites.Contains(itemId);
        }
        return false;
    }

    public static bool IsItemATrain(string itemId)
    {
        if (Singleton<WinnableObjectManager>.Instance.AssetToExceptions.ContainsKey(itemId))
        {
            List<string> items = Singleton<WinnableObjectManager>.Instance.AssetToExceptions[itemId];
            foreach (var item in items)
            {
                if (TrainAtlasData.Sprites.Contains(item))
                {
                    return true;
                }
            }
        }
        else
        {
            return TrainAtlasData.Sprites.Contains(itemId);
        }
        return false;
    }

    public static bool IsItemATerrain(string itemId)
    {
        if (Singleton<WinnableObjectManager>.Instance.AssetToExceptions.ContainsKey(itemId))
        {
            List<string> items = Singleton<WinnableObjectManager>.Instance.AssetToExceptions[itemId];
            foreach (var item in items)
            {
                if (TerrainAtlasData.Sprites.Contains(item))
                {
                    return true;
                }
            }
        }
        else
        {
            return TerrainAtlasData.Sprites.Contains(itemId);
        }
        return false;
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins, so an id found in both the stunt and
    /// track atlases is reported as STUNT. NONE means no atlas lists it. Each check may load its
    /// atlas from Resources on first use.
    /// </summary>
    public static GameEnums.eGridObjectType GetItemType(string itemId)
    {
        if (IsItemAStunt(itemId))
        {
            return GameEnums.eGridObjectType.STUNT;
        }
        else if (IsItemATrack(itemId))
        {
            return GameEnums.eGridObjectType.TRACK;
        }
        else if (IsItemAToy(itemId))
        {
            return GameEnums.eGridObjectType.TOY;
        }
        else if (IsItemATrain(itemId))
        {
            return GameEnums.eGridObjectType.TRAIN;
        }
        else if (IsItemATerrain(itemId))
        {
            return GameEnums.eGridObjectType.TERRAIN;
        }
        return GameEnums.eGridObjectType.NONE;
    }

    /// <summary>
    /// Uses the same order as GetItemType, so both agree on an item's category; returns null when
    /// no atlas contains the id.
    /// </summary>
    public static BudgeSpriteAtlasData GetAtlasDataForItem(string itemId)
    {
        if (IsItemAStunt(itemId))
        {
            return StuntAtlasData;
        }
        else if (IsItemATrack(itemId))
        {
            return TrackAtlasData;
        }
        else if (IsItemAToy(itemId))
        {
            return ToyAtlasData;
        }
        else if (IsItemATrain(itemId))
        {
            return TrainAtlasData;
        }
        else if (IsItemATerrain(itemId))
        {
            return TerrainAtlasData;
        }
        return null;
    }
    
    #endregion// END: item categorization

    /// <summary>
    /// Loads the grid object for trainId from Prefabs/GridObjects/Trains/, initializes it with the
    /// same id, and moves its whole hierarchy to the UI layer.
    /// </summary>
    public static GridObjectVehicle SpawnTrain(string trainId)
    {
        GridObjectVehicle train = (GridObjectVehicle)BuilderItemLoader.LoadGridObject(trainId, "Prefabs/GridObjects/Trains/", false);
        train.InitializeTrain(trainId);
        GenericFunctions.SetLayerRecursively(train.gameObject, LayerMask.NameToLayer("UI"));

        return train;
    }

    /// <summary>
    /// Requires all three conditions: internet reachable, product initialized online, and price
    /// equal to FREE_PRICE. A null product returns false without checking reachability.
    /// </summary>
    public static bool IsSeasonalPack(InAppStoreProduct product)
    {
        bool seasonsPackActive = false;

        if(product != null)
        {
            // The Season Pack has expired if the device is connected to the internet AND
            // the store says the pack is initialized online and is free (has a price of 0)
            seasonsPackActive = BudgeInternetReachability.Instance.IsInternetReachable;
            seasonsPackActive &= product.IsInitializedOnline;
            seasonsPackActive &= product.Price == FREE_PRICE;
        }

        return seasonsPackActive;
    }

    /// <summary>
    /// Returns false when no InAppStore instance exists. Otherwise the named product goes through
    /// the checks above, and a null product also gives false.
    /// </summary>
    public static bool IsSeasonalPack(string productName)
    {
        bool seasonsPackActive = false;

        if(!InAppStore.IsInstanceNull)
        {
            InAppStoreProduct seasonPack = InAppStore.Instance.GetProduct(productName);
            seasonsPackActive = IsSeasonalPack(seasonPack);
        }

        return seasonsPackActive;
    }
    
    /// <summary>
    /// Returns true if two Vector3's are of similar values. Useful for replacement for the == operator
    /// The == operator is not accurate due to a Vector3 having float values.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool AreVectorSimilar(Vector3 a, Vector3 b, bool ignoreY = false, float margingOfError = 0.001f)
    {
        // Compares each axis on its own, not the distance between the points. (0,0,0) and
        // (0.0009,0.0009,0.0009) count as similar with the default margin, although their distance
        // is larger than it. With ignoreY, the y values may differ by any amount.
        if (!AreFloatSimilar(a.x, b.x, margingOfError)) { return false; }
        if (!ignoreY && !AreFloatSimilar(a.y, b.y, margingOfError)) { return false; }
        if (!AreFloatSimilar(a.z, b.z, margingOfError)) { return false; }

        return true;
    }

    /// <summary>
    /// Returns true if two float values are of similar values. Useful when replacing the == operator
    /// The == operator is not accurate due to float precision.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool AreFloatSimilar(float a, float b, float marginOfError = .001f)
    {
        // The margin is inclusive: a difference exactly equal to it still counts as similar.
        // Example: 1.0 and 1.0005 pass with the default 0.001, while 1.0 and 1.01 do not.
        return Mathf.Abs(b - a) <= marginOfError;
    }

    #endregion// END: Private Methods
}
