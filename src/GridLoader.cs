/*
 * Saves and restores a builder mode's grid as JSON: objects snapped to tiles, objects placed
 * freely, trains and gear progress. SaveGrid gathers all of these from the BuilderMode into one
 * Hashtable, encodes it and writes it to a file named after the mode id. LoadGrid clears the
 * scene, picks the JSON source for the id's category, decodes it and hands it to LoadData, which
 * builds tile objects, free objects and trains, and then puts spawned gears back. Loaded objects
 * report to this loader as observer; once the visuals-loaded reports reach the number of tile
 * objects counted during the load, GRID_LOADED is sent. For blueprints, the original layout is
 * first laid down as ghosts and the player's saved copy is placed on top.
 */
using TelraTia.JsonUtilities;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class GridLoader : SubjectObserver
{
    protected const string BUILD_MODE_ID_KEY = "BuilderModeId";

    protected const string SAVE_GRID_PATH = "SavedGrids/";
    /// <summary>
    /// These strings are the persisted key format, so renaming them stops older save files from
    /// loading. Each tile is stored under TILE_INDEX_KEY plus the tile's index, for example
    /// "TileIndex7", as a nested hash that holds SNAP_OBJECT_KEY and the terrain keys.
    /// </summary>
    protected const string GRID_WIDTH_KEY = "GridWidth";
    protected const string GRID_DEPTH_KEY = "GridDepth";
    protected const string TILE_KEY = "Tile";
    protected const string TILE_INDEX_KEY = "TileIndex";
    protected const string SNAP_OBJECT_KEY = "SnapObject";

    protected const string MULTI_GRID_OBJECT_KEY = "IsMultiGridObject";
    /// <summary>
    /// Holds only the Y angle of a snapped object; the other axes are not stored for tiles.
    /// </summary>
    protected const string SNAP_OBJECT_ORIENTATION_KEY = "SnapObjectOrientation";

    /// <summary>
    /// Each free object is stored under FREE_GRID_OBJECT_INDEX_KEY plus its position in the
    /// free-object list, as a nested hash with its id, position and rotation. The list length is
    /// stored under the count key.
    /// </summary>
    protected const string FREE_GRID_OBJECT_KEY = "RoamingObject";
    protected const string FREE_GRID_OBJECT_INDEX_KEY = "RoamingIndex";
    protected const string FREE_GRID_OBJECT_INDEX_COUNT_KEY = "RoamingIndexCount";
    protected const string FREE_GRID_OBJECT_POS_X_KEY = "RoamingObjectPosX";
    protected const string FREE_GRID_OBJECT_POS_Y_KEY = "RoamingObjectPosY";
    protected const string FREE_GRID_OBJECT_POS_Z_KEY = "RoamingObjectPosZ";
    protected const string FREE_GRID_OBJECT_ROTATION_X_KEY = "RoamingObjectPRotationX";
    protected const string FREE_GRID_OBJECT_ROTATION_Y_KEY = "RoamingObjectRotationY";
    protected const string FREE_GRID_OBJECT_ROTATION_Z_KEY = "RoamingObjectRotationZ";

    protected const string BLUEPRINT_OBJECT_IS_REVEALED_KEY = "BlueprintObjectIsRevealed";

    /// <summary>
    /// OBJECT_TYPE stores the eGridObjectType as an int. The terrain keys are used bare for
    /// single-tile objects and with "_" plus a slot number for multi-tile ones, such as
    /// "TerrainType_0". NONE_KEY marks a tile with no object.
    /// </summary>
    protected const string OBJECT_TYPE = "ObjectType";
    protected const string TERRAIN_TYPE = "TerrainType";
    protected const string IS_TERRAIN_ACTIVE = "IsTerrainActive";
    protected const string NONE_KEY = "None";    

    /// <summary>
    /// Notification key sent to observers once all counted tile objects have reported their visuals
    /// as loaded.
    /// </summary>
    public const string GRID_LOADED = "GridLoaded";

    /// <summary>
    /// Each train is stored under TRAIN_INDEX_KEY plus its list index. SaveTrains and LoadTrain
    /// write and read only the Y rotation key.
    /// </summary>
    public const string TRAIN_OBJECT_ID_KEY="TrainObjectType";
    public const string TRAIN_ID_KEY="TrainId";
    public const string TRAIN_POS_X_KEY="TrainPosX";
    public const string TRAIN_POS_Y_KEY="TrainPosY";
    public const string TRAIN_POS_Z_KEY="TrainPosZ";
    public const string TRAIN_ROTATION_X_KEY="TrainRotationX";
    public const string TRAIN_ROTATION_Y_KEY="TrainRotationY";
    public const string TRAIN_ROTATION_Z_KEY="TrainRotationZ";
    public const string TRAIN_INDEX_KEY="TrainIndex";
    public const string TRAIN_COUNT_KEY="TrainCount";
    
    public const string GEARS_NEEDED = "GearsNeeded";
    public const string GEARS_COLLECTED = "GearsCollected";
    /// <summary>
    /// The gear count is stored under GEAR_SPAWNED_NUMBER, and each gear's tile index under the
    /// prefix plus the gear's index, for example "GearSpawnedTileNumber0".
    /// </summary>
    public const string GEAR_SPAWNED_NUMBER = "GearSpawnedNumber";
    public const string GEAR_SPAWNED_TILE_PREFIX = "GearSpawnedTileNumber";

    [SerializeField]
    protected BuilderMode m_BuilderMode;
    /// <summary>
    /// Static, so every loader shares it, and filled only once by InitializeItemToTrayDictionary.
    /// Its order is the order GetTrayForItem searches in.
    /// </summary>
    private static List<GameEnums.eGridObjectType> m_ItemKeys = new List<GameEnums.eGridObjectType>();
    /// <summary>
    /// Maps each tray type to the list of item ids read for it from the trays definition config.
    /// </summary>
    private static Dictionary<GameEnums.eGridObjectType, ArrayList> m_ItemPaths = new Dictionary<GameEnums.eGridObjectType, ArrayList>();

    /// <summary>
    /// Incremented in LoadData for each tile object created; ValidateLoadedVisualCount compares the
    /// loaded count against it.
    /// </summary>
    private int m_GridObjectToLoadCount;
    private int m_GridObjectLoadedCount;
    private bool m_Loaded;
    private bool m_VisualLoaded;
    private bool m_IsBlueprint;
    /// <summary>
    /// Filled by GetBlueprintOriginalJson while GetBuilderModeData runs, and decoded in LoadGrid
    /// only when m_IsBlueprint is set.
    /// </summary>
    private string m_BlueprintOriginalJsonstring = string.Empty;
    /// <summary>
    /// Holds only tile-snapped objects. Free objects and trains register as observed but are not
    /// added here, so ClearGrid and OnDestroy do not unregister from them.
    /// </summary>
    private List<GridObject> m_ObservedGridObjects = new List<GridObject>();

    /// <summary>
    /// Both flags are needed: m_Loaded alone is set before the visuals finish, and ClearGrid resets
    /// only m_Loaded.
    /// </summary>
    public bool IsVisualLoaded => m_VisualLoaded && m_Loaded;
    public bool IsBlueprint => m_IsBlueprint;

    /// <summary>
    /// Unregisters from every tile object still observed and nulls the list; ClearGrid checks for
    /// null, so it skips this step after destruction.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (m_ObservedGridObjects != null)
        {
            for (int i = 0; i < m_ObservedGridObjects.Count; i++)
            {
                if (m_ObservedGridObjects[i] != null)
                {
                    m_ObservedGridObjects[i].UnregisterObserver(this);
                }
            }
            m_ObservedGridObjects.Clear();
            m_ObservedGridObjects = null;
        }
    }

    /// <summary>
    /// The order of these steps sets the key layout of the file. Saving has side effects:
    /// SaveFreeGridObjects starts deleting free objects that lie outside the grid bounds, and
    /// SaveGearInfo writes gear progress to SaveManager. The file for the mode id is overwritten
    /// each time.
    /// </summary>
    public void SaveGrid(bool saveGearInfo = true)
    {
        Hashtable saveHash = new Hashtable();

        saveHash.Add(GRID_WIDTH_KEY, m_BuilderMode.GridHandler.Grid.GridSizeParameters.GridWidth);
        saveHash.Add(GRID_DEPTH_KEY, m_BuilderMode.GridHandler.Grid.GridSizeParameters.GridDepth);
        SaveTiles(ref saveHash);
        SaveFreeGridObjects(ref saveHash);
        SaveTrains(ref saveHash);
        // With saveGearInfo false, a spawned count of 0 is written, so the next load restores no
        // gears.
        SaveGearInfo(saveGearInfo, ref saveHash);

        string json = TelraTia.JsonUtilities.SolnoLin.jsonEncode(saveHash, true);
        string path = GetCustomFilePath(m_BuilderMode.ID);
        File.WriteAllText(path, json);
    }

    /// <summary>
    /// Marks the loader as fully loaded with nothing to wait for, so IsVisualLoaded becomes true.
    /// It does not touch the grid and does not send GRID_LOADED.
    /// </summary>
    public void LoadEmptyGrid()
    {
        m_Loaded = true;
        m_IsBlueprint = false;
        m_VisualLoaded = true;
        m_GridObjectLoadedCount = 0;
        m_GridObjectToLoadCount = 0;
    }

    /// <summary>
    /// Does nothing if already loaded, unless forceReload is set. A reload clears every object
    /// first, so anything unsaved is lost.
    /// </summary>
    public void LoadGrid(bool forceReload = false, bool firstInstallBlueprintSetup = false, bool unloadUnusedAssets = true)
    {
        GenericFunctions.CheckForOverflow(5);

        if (m_Loaded && forceReload == false)
            return;

        // GetTrayForItem in LoadTile depends on this cache.
        InitializeItemToTrayDictionary();
        // ClearGrid sets m_Loaded to false; it is set true again only at the end of this method.
        ClearGrid(unloadUnusedAssets);

        m_GridObjectLoadedCount = 0;
        m_GridObjectToLoadCount = 0;
        m_VisualLoaded = false;

        // Must run before m_IsBlueprint is read below, because it sets that flag and, for
        // blueprints, the original JSON. It returns null for a blueprint with no saved file. For
        // an id outside every known category, File.ReadAllText throws if the file is missing.
        string builderModedata = GetBuilderModeData(m_BuilderMode.ID);

        Hashtable loadHash = null;
        if (!string.IsNullOrEmpty(builderModedata))
        {
            loadHash = TelraTia.JsonUtilities.SolnoLin.jsonDecode(builderModedata) as Hashtable;
        }

        // The original blueprint is loaded first, with grid initialisation and as ghosts. On first
        // install it is loaded a second time as real objects on top of the same grid, without
        // regenerating it.
        if (m_IsBlueprint)
        {            
            var blueprintOriginalLoadHash = TelraTia.JsonUtilities.SolnoLin.jsonDecode(m_BlueprintOriginalJsonstring) as Hashtable;
            LoadData(blueprintOriginalLoadHash, initialzeGrid: true, ghost: true, unloadUnusedAssets);
            if(firstInstallBlueprintSetup)
            {
                LoadData(blueprintOriginalLoadHash, initialzeGrid: false, ghost: false, unloadUnusedAssets);
            }
        }

        if(loadHash != null)
        {
            // For blueprints the grid was already generated from the original, so the saved data
            // is laid onto it without resizing.
            LoadData(loadHash, initialzeGrid: !IsBlueprint, ghost: false, unloadUnusedAssets: true);
        }

        // Example: 3 needed and 1 collected gives 2 to spawn. A saved count of 3 is clamped to 2,
        // so only GearSpawnedTileNumber0 and 1 are read. If more were collected than needed, the
        // count goes negative and the loop does not run.
        if (!Singleton<WinnableObjectManager>.Instance.IsGameFinished())
        {
            int gearsCollected = SaveManager.Instance.Load("GearCollected", 0);
            int gearsNeeded = SaveManager.Instance.Load("GearNeeded", 3);
            int gearsToSpawn = gearsNeeded - gearsCollected;
            if (loadHash != null && loadHash.ContainsKey(GEAR_SPAWNED_NUMBER))
            {
                int gearsSpawned = System.Convert.ToInt32(loadHash[GEAR_SPAWNED_NUMBER]);
                if (gearsSpawned > gearsToSpawn)
                {
                    gearsSpawned = gearsToSpawn;
                }

                for (int i = 0; i < gearsSpawned; i++)
                {
                    string tileIndexSaveKey = GetGearTileIndexSaveKey(i);
                    if (loadHash.ContainsKey(tileIndexSaveKey))
                    {
                        int tileIndex = System.Convert.ToInt32(loadHash[tileIndexSaveKey]);
                        var desiredTile = m_BuilderMode.GetTileByIndex(tileIndex);

                        var gear = m_BuilderMode.GearSpawner.GetRandomUnSpawnedGear();
                        // A gear is skipped when its saved tile index no longer maps to a tile, or
                        // when the spawner has no unspawned gear left.
                        if (gear != null && desiredTile != null)
                        {
                            gear.InitializeWithoutAnimation(desiredTile.AttachedObjectsAnchor.position, tileIndex);
                        }
                    }
                }
            }
        }

        m_Loaded = true;
        // if nothing new is visually loaded set it to visual loaded
        if (m_GridObjectToLoadCount <= 0)
        {
            ValidateLoadedVisualCount(null);
        }
    }


    /// <summary>
    /// Removes everything LoadData created: it stops observing tile objects, destroys free objects
    /// and trains, empties the track list without destroying anything, and lets the grid clear its
    /// tiles. Unity's Destroy runs at the end of the frame, so destroyed objects still exist until
    /// then. The load counters are not reset here; LoadGrid resets them.
    /// </summary>
    public void ClearGrid(bool unloadUnusedAssets = true)
    {
        m_Loaded = false;

        if(m_ObservedGridObjects != null)
        { 
            for (int i = 0; i < m_ObservedGridObjects.Count; i++)
            {
                if(m_ObservedGridObjects[i] != null)
                {
                    m_ObservedGridObjects[i].UnregisterObserver(this);
                }
            }
            m_ObservedGridObjects.Clear();
        }

        if (m_BuilderMode.FreeGridObjects != null)
        {
            for (int i = 0; i < m_BuilderMode.FreeGridObjects.Count; i++)
            {
                if (m_BuilderMode.FreeGridObjects[i] != null)
                {
                    UnityEngine.Object.Destroy(m_BuilderMode.FreeGridObjects[i].gameObject);
                }
            }
            m_BuilderMode.FreeGridObjects.Clear();
        }

        if (m_BuilderMode.TrainController.TrainsOnGrid != null)
        {
            for (int i = 0; i < m_BuilderMode.TrainController.TrainsOnGrid.Count; i++)
            {
                if (m_BuilderMode.TrainController.TrainsOnGrid[i] != null)
                {
                    UnityEngine.Object.Destroy(m_BuilderMode.TrainController.TrainsOnGrid[i].gameObject);
                }
            }
            m_BuilderMode.TrainController.TrainsOnGrid.Clear();
        }

        if (m_BuilderMode.TrainController.TrainsOnTrack != null)
        {
            m_BuilderMode.TrainController.TrainsOnTrack.Clear();
        }

        m_BuilderMode.GridHandler.Grid.ClearGrid(unloadUnusedAssets);
        
    }

    /// <summary>
    /// Showcase, FTUX and blueprint ids count as existing because they have built-in data, unless
    /// customFileOnly asks whether a saved file exists for them. For every other id only the file
    /// counts.
    /// </summary>
    public static bool DoesBuilderModeIdExist(string builderModeId, bool customFileOnly = false)
    {
        if(Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Contains(builderModeId) ||
            builderModeId == Global.FTUXData.FtuxMapName ||
            Global.Blueprints.BlueprintIds.Contains(builderModeId))
        {
            if(!customFileOnly)
            {
                return true;
            }
        }

        string path = GetCustomFilePath(builderModeId);
        return File.Exists(path);
    }
    
    /// <summary>
    /// File.Delete does not throw when the file is already absent.
    /// </summary>
    public static void DeleteSaveFile(string builderModeId)
    {
        string path = GetCustomFilePath(builderModeId);
        File.Delete(path);
    }

    /// <summary>
    /// Reads the comma-joined list written by SaveBuilderModeIds. RemoveEmptyEntries drops the
    /// empty piece after the trailing comma, so "a,b," gives [a, b], and an empty string gives an
    /// empty list.
    /// </summary>
    public static List<string> LoadSavedBuilderModeIds()
    {
        List<string> modeIds = new List<string>();
        string source = SaveManager.Instance.Load("SavedBuilderModeData", string.Empty);
        modeIds.AddRange(source.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
        return modeIds;
    }

    /// <summary>
    /// Each id is followed by a comma, so an id that contains a comma would be split in two when
    /// loaded.
    /// </summary>
    public static void SaveBuilderModeIds(List<string> ids)
    {
        string saveString = string.Empty;
        for (int i = 0; i < ids.Count; ++i)
        {
            saveString += ids[i] + ",";
        }
        SaveManager.Instance.Save("SavedBuilderModeData", saveString);
    }

    /// <summary>
    /// Goes through GetBuilderModeData, so calling it also resets m_IsBlueprint and, for blueprint
    /// ids, overwrites the stored original JSON.
    /// </summary>
    public string GetBuilderModeSaveData(string builderModeId)
    {
        return GetBuilderModeData(builderModeId);
    }    

    /// <summary>
    /// Convert.ToInt32 returns 0 for a missing key, so a hash without sizes loads no tiles and
    /// missing count keys load no free objects or trains. Example: width 10 and depth 8 give 80
    /// tiles, loaded as indices 1 to 80.
    /// </summary>
    protected void LoadData(Hashtable loadHash, bool initialzeGrid = true, bool ghost = false, bool unloadUnusedAssets = true)
    {
        int gridWidth = System.Convert.ToInt32(loadHash[GRID_WIDTH_KEY]);
        int gridDepth = System.Convert.ToInt32(loadHash[GRID_DEPTH_KEY]);
        int maxTiles = gridWidth * gridDepth;

        // Resizes and regenerates the grid to the saved dimensions, then restores collected gear
        // counts from SaveManager, so the controller and the VO counter start from the stored
        // value.
        if (initialzeGrid)
        {
            m_BuilderMode.GridHandler.Grid.GridSizeParameters.GridDepth = gridDepth;
            m_BuilderMode.GridHandler.Grid.GridSizeParameters.GridWidth = gridWidth;

            m_BuilderMode.GridHandler.Grid.GenerateGrid(unloadUnusedAssets);
            m_BuilderMode.GridHandler.Setup();

            m_BuilderMode.GearController.CollectedGears = SaveManager.Instance.Load("GearCollected", 0);
            m_BuilderMode.GearController.GearsCollectedConfirmed = m_BuilderMode.GearController.CollectedGears;

            VOController.GearCollectedVOCounter = m_BuilderMode.GearController.CollectedGears;
        }
        
        //load all grid snapped objects.
        for (int i = 1; i <= maxTiles; i++)
        {
            if(LoadTile(i, loadHash, ghost))
            {
                m_GridObjectToLoadCount++;
            }
        }

        //load all free grid objects.
        int freeGridObjectCount = System.Convert.ToInt32(loadHash[FREE_GRID_OBJECT_INDEX_COUNT_KEY]);
        for (int i = 0; i < freeGridObjectCount; i++)
        {
            LoadFreeGridObject(i, loadHash, ghost);
        }

        int trainCount = System.Convert.ToInt32(loadHash[TRAIN_COUNT_KEY]);
        for(int i = 0; i<trainCount; i++)
        {
            LoadTrain(i,loadHash);
        }
    }

    /// <summary>
    /// Creates the object stored for one tile, places and rotates it on the tile, restores its
    /// terrain, applies the ghost state or the terrain visibility, and then calls LoadToGrid.
    /// Returns true only when an object was created, which is what LoadData counts.
    /// </summary>
    protected bool LoadTile(int index, Hashtable loadHash, bool ghost = false)
    {
        string thisTileKey = TILE_INDEX_KEY + index;

        Tile tile = m_BuilderMode.GridHandler.Grid.GetTileFromIndex(index);

        Hashtable tileHash = (Hashtable)loadHash[thisTileKey];

        string snappedObjectId = System.Convert.ToString(tileHash[SNAP_OBJECT_KEY]);
        if (snappedObjectId != NONE_KEY)
        {           
            // Finds the tray by searching the cached id lists. An id that no tray lists gives
            // NONE; if the item paths have no entry for the tray, a warning is logged and the tile
            // stays empty.
            GameEnums.eGridObjectType trayForItem = GetTrayForItem(snappedObjectId);
            if(!Global.TrayItemData.TRAY_ITEM_PATHS.ContainsKey(trayForItem))
            {
                Debug.LogWarning($"<color=red>Could not find snappedObjectId : {snappedObjectId} in {nameof(Global.TrayItemData.TRAY_ITEM_PATHS)} dictionary.</color>");
                return false;
            }            

            GridObject gridObject = BuilderItemLoader.LoadGridObject(snappedObjectId, Global.TrayItemData.TRAY_ITEM_PATHS[trayForItem].PrefabFolderPath, false);
            gridObject.BuilderMode = m_BuilderMode;

            gridObject.transform.position = tile.transform.position;
                       
            gridObject.transform.localEulerAngles = Vector3.up * System.Convert.ToSingle(tileHash[SNAP_OBJECT_ORIENTATION_KEY]);
            gridObject.RegisterObserver(this); 
            m_ObservedGridObjects.Add(gridObject);


            // These defaults apply to tiles saved without terrain keys: short green grass,
            // visible.
            GameEnums.eTerrainType terrainType = GameEnums.eTerrainType.SHORT_GREEN_GRASS;

            bool isTerrainActive = true;
            if(tileHash.ContainsKey(TERRAIN_TYPE))
            {
                terrainType = (GameEnums.eTerrainType)System.Convert.ToInt32(tileHash[TERRAIN_TYPE]);
            }

            if (tileHash.ContainsKey(IS_TERRAIN_ACTIVE))
            {
                isTerrainActive = (bool)tileHash[IS_TERRAIN_ACTIVE];  

            }

            

            bool setTerrain = false;
            // For a multi-tile object, each terrain slot i reads "TerrainType_i" and
            // "IsTerrainActive_i". A temporary terrain clone supplies the component for
            // UpdateTerrain, and its TerrainComponent reference is cleared before the clone is
            // destroyed at once. If any slot key is found, setTerrain stops the single-terrain
            // path below from also running.
            if (gridObject is MultiGridObject)
            {
                MultiTerrainComponent multiTerrainComponent = (MultiTerrainComponent)((MultiGridObject)gridObject).TerrainComponent;
                int terrainCount = multiTerrainComponent.Terrains.Count;
                for (int i = 0; i < terrainCount; i++)
                {
                    string key = TERRAIN_TYPE + "_" + i;
                    string activeKey = IS_TERRAIN_ACTIVE + "_" + i;
                    if (tileHash.ContainsKey(key))
                    {
                        terrainType = (GameEnums.eTerrainType)System.Convert.ToInt32(tileHash[key]);

                        bool mTerrainIsActive = true;
                        if (tileHash.ContainsKey(activeKey))
                        {
                            mTerrainIsActive = (bool)tileHash[activeKey];

                        }

                        GridObject temp = TerrainHelper.GetTerrainGridObjectClone(terrainType);
                        multiTerrainComponent.UpdateTerrain(temp.TerrainComponent, i);
                        multiTerrainComponent.Terrains[i].gameObject.SetActive(mTerrainIsActive);
                        temp.TerrainComponent = null;
                        GameObject.DestroyImmediate(temp.gameObject);

                        setTerrain = true;
                    }
                }
            }



            // For a single terrain, the component is swapped only when the saved type differs from
            // the prefab's, using a temporary clone that is destroyed at the end of the frame.
            if (gridObject.TerrainComponent.TerrainType != terrainType && setTerrain == false)
            {
                GridObject temp = TerrainHelper.GetTerrainGridObjectClone(terrainType);
                gridObject.UpdateTerrain(temp.GetGridComponent<TerrainComponent>());
                GameObject.Destroy(temp.gameObject);
            }
            

            // Ghost objects keep their terrain visibility as it is. For real objects the saved
            // visibility is applied, except for multi-terrain components, whose slots were already
            // set one by one above.
            if(ghost)
            {
                gridObject.SetToGhostState();
            }
            else
            {                
                if (!(gridObject.TerrainComponent is MultiTerrainComponent))
                {
                    gridObject.TerrainComponent.gameObject.SetActive(isTerrainActive);
                }
            }

            // Called last, so the object joins the grid with its final transform and terrain.
            gridObject.LoadToGrid();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The saved count includes entries skipped during save, so indices can have gaps. For example,
    /// the list [A, null, B] saves RoamingIndex0 and RoamingIndex2 with a count of 3, and at i = 1
    /// this returns false. When the type is missing, TERRAIN's prefab folder is used.
    /// </summary>
    protected bool LoadFreeGridObject(int index, Hashtable loadHash, bool ghost = false)
    {
        string thisFreeObjectKey = FREE_GRID_OBJECT_INDEX_KEY + index;

        Hashtable freeObjectHash = (Hashtable)loadHash[thisFreeObjectKey];

        if(freeObjectHash == null || !freeObjectHash.ContainsKey(FREE_GRID_OBJECT_KEY))
        {
            return false;
        }
        string snappedObjectId = System.Convert.ToString(freeObjectHash[FREE_GRID_OBJECT_KEY]);

        GameEnums.eGridObjectType objectType = GameEnums.eGridObjectType.TERRAIN;
        if (freeObjectHash.ContainsKey(OBJECT_TYPE))
        {
            objectType = (GameEnums.eGridObjectType)System.Convert.ToInt32(freeObjectHash[OBJECT_TYPE]);
        }

        GridObject gridObject = BuilderItemLoader.LoadGridObject(snappedObjectId, Global.TrayItemData.TRAY_ITEM_PATHS[objectType].PrefabFolderPath, false);
        gridObject.BuilderMode = m_BuilderMode;

        // The JSON numbers go through decimal to float; a missing key converts to 0.
        float x = (float)System.Convert.ToDecimal(freeObjectHash[FREE_GRID_OBJECT_POS_X_KEY]);
        float y = (float)System.Convert.ToDecimal(freeObjectHash[FREE_GRID_OBJECT_POS_Y_KEY]);
        float z = (float)System.Convert.ToDecimal(freeObjectHash[FREE_GRID_OBJECT_POS_Z_KEY]);

        // The position is set before LoadToGrid and the rotation after it, so the saved rotation
        // is what remains.
        gridObject.transform.position = new Vector3(x,y,z);

        gridObject.RegisterObserver(this);
        gridObject.LoadToGrid();


        x = (float)System.Convert.ToDecimal(freeObjectHash[FREE_GRID_OBJECT_ROTATION_X_KEY]);
        y = (float)System.Convert.ToDecimal(freeObjectHash[FREE_GRID_OBJECT_ROTATION_Y_KEY]);
        z = (float)System.Convert.ToDecimal(freeObjectHash[FREE_GRID_OBJECT_ROTATION_Z_KEY]);

        gridObject.transform.eulerAngles = new Vector3(x, y, z);

        // Ghost and placement checks apply only to blueprints. Ghost objects come from the
        // original layout; real ones are passed to BlueprintController so their placement is
        // checked against the blueprint.
        if (ghost && m_IsBlueprint)
        {
            gridObject.SetToGhostState();
        }
        else if (!ghost && m_IsBlueprint)
        {
            SingletonComponent<BlueprintController>.Instance.CheckToyPlacement(gridObject);
        }

        return true;
    }

    /// <summary>
    /// Trains are never loaded in blueprint mode. Missing or skipped indices return false, as with
    /// free objects. When the type is missing, TRAIN's prefab folder is used.
    /// </summary>
    protected bool LoadTrain(int index, Hashtable loadHash)
    {
        if(m_BuilderMode.IsBlueprint)
        {
            return false;
        }
        string thisTrainKey = TRAIN_INDEX_KEY+ index;

        Hashtable trainHash = (Hashtable)loadHash[thisTrainKey];

        if(trainHash == null || !trainHash.ContainsKey(TRAIN_OBJECT_ID_KEY))
        {
            return false;
        }

        string trainObjectId = System.Convert.ToString(trainHash[TRAIN_OBJECT_ID_KEY]);

        GameEnums.eGridObjectType objectType = GameEnums.eGridObjectType.TRAIN;
        if (trainHash.ContainsKey(OBJECT_TYPE))
        {
            objectType = (GameEnums.eGridObjectType)System.Convert.ToInt32(trainHash[OBJECT_TYPE]);
        }
        GridObject gridObject = BuilderItemLoader.LoadGridObject(trainObjectId, Global.TrayItemData.TRAY_ITEM_PATHS[objectType].PrefabFolderPath, false);
        
        gridObject.BuilderMode = m_BuilderMode;

        string trainId = System.Convert.ToString(trainHash[TRAIN_ID_KEY]);
        
        (gridObject as GridObjectVehicle).InitializeTrain(trainId);

        //position
        float x = (float)System.Convert.ToDecimal(trainHash[TRAIN_POS_X_KEY]);
        float y = (float)System.Convert.ToDecimal(trainHash[TRAIN_POS_Y_KEY]);
        float z = (float)System.Convert.ToDecimal(trainHash[TRAIN_POS_Z_KEY]);

        //rotation
        float yRotation = (float)System.Convert.ToDecimal(trainHash[TRAIN_ROTATION_Y_KEY]);

        //set transform
        gridObject.transform.position = new Vector3(x,y,z);
        // Trains keep only a Y rotation, matching what SaveTrains writes.
        gridObject.transform.eulerAngles = Vector3.up * yRotation;

        gridObject.RegisterObserver(this);
        // After joining the grid, the train is snapped, and its last savable coordinates are
        // refreshed from where it now stands.
        gridObject.LoadToGrid(false, true);
        (gridObject as GridObjectVehicle).SnapToGrid(false);
        (gridObject as GridObjectVehicle).Train.UpdateLastSavableCoordinates();

        // The saved pose is applied again, so the train ends at the stored position and Y angle
        // even if the snap above moved it.
        gridObject.transform.position = new Vector3(x,y,z);
        gridObject.transform.eulerAngles = Vector3.up * yRotation;

        // A train whose saved position lies outside the current grid bounds is loaded and then
        // deleted.
        if(!m_BuilderMode.GridHandler.IsPointWithinGridBound(gridObject.transform.position))
        {
            gridObject.StartDeletionProcess(true);
        }
        return true;
    }

    #region Path management

    /// <summary>
    /// For example, the id "MyPark" maps to persistentDataPath + "/MyPark.json".
    /// </summary>
    protected static string GetCustomFilePath(string buildModeID)
    {
        return Application.persistentDataPath + "/" + buildModeID + ".json";
    }   

    #endregion    

    #region Save

    /// <summary>
    /// Writes one entry per tile, keyed by the tile's TileIndex, so LoadTile finds a hash for each
    /// index. ignoreTiles collects the tiles that a multi-tile object covers besides its anchor
    /// tile. Those tiles are saved as None, so the object is recreated once, from its anchor.
    /// </summary>
    private void SaveTiles(ref Hashtable saveHash)
    {
        List<Tile> tileList = m_BuilderMode.GridHandler.Grid.TileList;
        List<int> ignoreTiles = new List<int>();

        for (int i = 0; i < tileList.Count; i++)
        {
            Tile thisTile = tileList[i];
            string snapObjectName = thisTile.SnappedObject != null ? thisTile.SnappedObject.ObjectID : NONE_KEY;
            string tileIndex = thisTile.TileIndex.ToString();
            if(ignoreTiles.Contains(thisTile.TileIndex))
            {
                snapObjectName = NONE_KEY;
            }
            
            Hashtable tileHash = new Hashtable();
            if (thisTile.SnappedObject != null && snapObjectName != NONE_KEY)
            {
                SaveSnappedObject(ref snapObjectName, ref thisTile, thisTile.SnappedObject, ref tileHash, ref ignoreTiles);
                // Ghost objects outside blueprint mode are saved as empty tiles, although the
                // type, orientation and terrain keys were already added to the tile's hash.
                if(thisTile.IsInGhostState && !m_BuilderMode.IsBlueprint)
                {
                    snapObjectName = NONE_KEY;
                }

                
            }

            tileHash.Add(SNAP_OBJECT_KEY, snapObjectName);

            saveHash.Add(TILE_INDEX_KEY + tileIndex, tileHash);
        }
    }

    /// <summary>
    /// Adds the object type, the Y orientation and the terrain state to the tile's hash, and may
    /// change the name to None through the ref parameter. For a multi-tile object, a covered tile
    /// that is not the anchor is set to None here, even when it comes before the anchor in the list
    /// and is not yet in ignoreTiles.
    /// </summary>
    private void SaveSnappedObject(ref string snapObjName, ref Tile tile, GridObject snappedObject, ref Hashtable tileHash, ref List<int> ignoreTiles)
    {
        tileHash.Add(OBJECT_TYPE, (int)snappedObject.GridObjectType);
        tileHash.Add(SNAP_OBJECT_ORIENTATION_KEY, snappedObject.transform.localEulerAngles.y);

        
        if (snappedObject is MultiGridObject)
        {            
            if(snappedObject.AssociatedTile.TileIndex != tile.TileIndex)
            {
                snapObjName = NONE_KEY;
            }

            List<Tile> tiles = ((MultiGridObject)snappedObject).AssociatedTiles;

            for (int i = 0; i < tiles.Count; i++)
            {
                if (snappedObject.AssociatedTile.TileIndex != tiles[i].TileIndex)
                {
                    ignoreTiles.Add(tiles[i].TileIndex);
                }
            }            

            MultiTerrainComponent comp = (MultiTerrainComponent)((MultiGridObject)snappedObject).TerrainComponent;
            List<TerrainComponent> terrains = comp.Terrains;
            for (int i = 0; i < terrains.Count; i++)
            {
                tileHash.Add(TERRAIN_TYPE + "_" + i, (int)terrains[i].TerrainType);
                // isActiveAndEnabled is false when the component is disabled or its object, or any
                // parent, is inactive. LoadTile turns this value into SetActive on the terrain
                // object.
                tileHash.Add(IS_TERRAIN_ACTIVE + "_" + i, terrains[i].isActiveAndEnabled);
            }
        }
        else if(snappedObject.TerrainComponent != null)
        {
            tileHash.Add(TERRAIN_TYPE, (int)snappedObject.TerrainComponent.TerrainType);
            tileHash.Add(IS_TERRAIN_ACTIVE, snappedObject.TerrainComponent.isActiveAndEnabled);

            
        }
        
    }

    /// <summary>
    /// Saves only free objects that exist, are not ghosts and lie within the grid bounds.
    /// Out-of-bounds objects are also sent to deletion. Entries keep their list index and the count
    /// is the full list length, which is how gaps arise that LoadFreeGridObject skips.
    /// </summary>
    private void SaveFreeGridObjects(ref Hashtable saveHash)
    {
        List<GridObject> freeGridObjects = m_BuilderMode.FreeGridObjects;
        for (int i = 0; i < freeGridObjects.Count; i++)
        {
            bool isFreeGridObjectNull = freeGridObjects[i] == null;
            bool isFreeObjectInGhostState = !isFreeGridObjectNull && freeGridObjects[i].IsInGhostState;
            bool isWithinGridBounds = false;

            if (!isFreeGridObjectNull)
            {
                isWithinGridBounds = m_BuilderMode.GridHandler.IsPointWithinGridBound(freeGridObjects[i].transform.position);
                if (!isWithinGridBounds)
                {
                    freeGridObjects[i].StartDeletionProcess(true);
                }
            }

            if(!isFreeGridObjectNull && isWithinGridBounds && !isFreeObjectInGhostState)
            {
                Hashtable gridObjectHash = new Hashtable();
                gridObjectHash.Add(FREE_GRID_OBJECT_KEY, freeGridObjects[i].ObjectID);
                gridObjectHash.Add(OBJECT_TYPE, (int)freeGridObjects[i].GridObjectType);

                gridObjectHash.Add(FREE_GRID_OBJECT_POS_X_KEY, freeGridObjects[i].transform.position.x);
                gridObjectHash.Add(FREE_GRID_OBJECT_POS_Y_KEY, freeGridObjects[i].transform.position.y);
                gridObjectHash.Add(FREE_GRID_OBJECT_POS_Z_KEY, freeGridObjects[i].transform.position.z);

                gridObjectHash.Add(FREE_GRID_OBJECT_ROTATION_X_KEY, freeGridObjects[i].transform.eulerAngles.x);
                gridObjectHash.Add(FREE_GRID_OBJECT_ROTATION_Y_KEY, freeGridObjects[i].transform.eulerAngles.y);
                gridObjectHash.Add(FREE_GRID_OBJECT_ROTATION_Z_KEY, freeGridObjects[i].transform.eulerAngles.z);

                gridObjectHash.Add(BLUEPRINT_OBJECT_IS_REVEALED_KEY, !freeGridObjects[i].IsInGhostState);

                saveHash.Add(FREE_GRID_OBJECT_INDEX_KEY + i, gridObjectHash);
            }
        }

        saveHash.Add(FREE_GRID_OBJECT_INDEX_COUNT_KEY, freeGridObjects.Count);
    }

    /// <summary>
    /// Null entries and wagons are skipped, but the full count is still written, so skipped indices
    /// become gaps that LoadTrain rejects. The last savable position and rotation are stored rather
    /// than the train's current transform.
    /// </summary>
    private void SaveTrains(ref Hashtable saveHash)
    {
        List<BasicTrain> trainsOnGrid = m_BuilderMode.TrainController.TrainsOnGrid;

        for (int i = 0; i < trainsOnGrid.Count; i++)
        {
            if(trainsOnGrid[i] == null || trainsOnGrid[i] is Wagon)
            {
                continue;
            }

            Hashtable trainHash = new Hashtable();
            trainHash.Add(TRAIN_OBJECT_ID_KEY, trainsOnGrid[i].GridObject.ObjectID);
            trainHash.Add(TRAIN_ID_KEY, trainsOnGrid[i].TrainId);
            trainHash.Add(OBJECT_TYPE, (int)trainsOnGrid[i].GridObject.GridObjectType);
            
            //position
            trainHash.Add(TRAIN_POS_X_KEY, trainsOnGrid[i].LastSavablePosition.x);
            trainHash.Add(TRAIN_POS_Y_KEY, trainsOnGrid[i].LastSavablePosition.y);
            trainHash.Add(TRAIN_POS_Z_KEY, trainsOnGrid[i].LastSavablePosition.z);

            //rotation
            trainHash.Add(TRAIN_ROTATION_Y_KEY, trainsOnGrid[i].LastSavableEulerRotation);



            saveHash.Add(TRAIN_INDEX_KEY + i, trainHash);
        }

        saveHash.Add(TRAIN_COUNT_KEY, trainsOnGrid.Count);
    }

    /// <summary>
    /// Gear collected and needed counts go to SaveManager keys shared by every mode, and LoadGrid
    /// reads them from there. The spawned count comes from the spawner, and each gear's tile is
    /// keyed by its index in GearsOnGrid.
    /// </summary>
    private void SaveGearInfo( bool saveGearInfo, ref Hashtable saveHash)
    {
        // save gear info
        if (saveGearInfo)
        {
            SaveManager.Instance.Save("GearCollected", m_BuilderMode.GearController.GearsCollectedConfirmed);
            SaveManager.Instance.Save("GearNeeded", m_BuilderMode.GearController.GearsNeeded);
            saveHash.Add(GEAR_SPAWNED_NUMBER, m_BuilderMode.GearSpawner.GearsSpawned);

            List<Gear>  spawnedGears = m_BuilderMode.GearSpawner.GearsOnGrid;
            for (int i = 0; i < spawnedGears.Count; i++)
            {
                saveHash.Add(GetGearTileIndexSaveKey(i), spawnedGears[i].GridTileIndex);
            }
        }
        else
        {
            saveHash.Add(GEAR_SPAWNED_NUMBER, 0);            
        }
    }
    #endregion

    #region Load

    /// <summary>
    /// Each object is unregistered as it reports, so the same object does not report twice.
    /// Example: with 3 tile objects counted, the third report makes the count 3, which is at least
    /// 3, so GRID_LOADED is sent and the visual flag is set.
    /// </summary>
    private void ValidateLoadedVisualCount(GridObject loadedGridObject)
    {
        if (loadedGridObject != null)
        {
            loadedGridObject.UnregisterObserver(this);
        }

        m_GridObjectLoadedCount++;
        if (m_GridObjectLoadedCount >= m_GridObjectToLoadCount)
        {
            NotifyObservers(new sNotification(GRID_LOADED));
            m_VisualLoaded = true;
        }
    }


    /// <summary>
    /// Picks the JSON for an id by category and sets m_IsBlueprint on the way. A saved file takes
    /// priority for showcase, FTUX, blueprint and store ids. Intro ids always use their config. Any
    /// other id must have a saved file.
    /// </summary>
    private string GetBuilderModeData(string builderModeId)
    {
        m_IsBlueprint = false;
        if (Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Contains(builderModeId))
        {
            if (DoesBuilderModeIdExist(builderModeId, true))
            {
                string path = GetCustomFilePath(builderModeId);
                string file = File.ReadAllText(path);
                return file;
            }

            JSONFile json = ScriptableObject.CreateInstance<JSONFile>();
            json.Initialize(Global.BuilderModeSaveData.ShowCaseMapPath + builderModeId);
            
            return json.ToJson(false);
        }
        else if(builderModeId == Global.FTUXData.FtuxMapName)
        {
            if (DoesBuilderModeIdExist(builderModeId, true))
            {
                string path = GetCustomFilePath(builderModeId);
                string file = File.ReadAllText(path);
                return file;
            }

            JSONFile json = ScriptableObject.CreateInstance<JSONFile>();
            json.Initialize(Global.FTUXData.FtuxMapPath);

            return json.ToJson(false);
        }
        else if(Global.Blueprints.BlueprintIds.Contains(builderModeId)) //Blueprint    
        {
            // A blueprint always loads its original JSON into the field. It returns the saved file
            // when one exists, otherwise null, and LoadGrid then builds from the original alone.
            m_IsBlueprint = true;
            if (DoesBuilderModeIdExist(builderModeId, true))
            {
                string path = GetCustomFilePath(builderModeId);
                string file = File.ReadAllText(path);
                GetBlueprintOriginalJson(builderModeId);
                return file;
            }
            else
            {
                GetBlueprintOriginalJson(builderModeId);
                return null;
            }
        }
        else if(Global.BuilderModeSaveData.INTRO_BUILDER_MODE_IDS.Contains(builderModeId))
        {
            JSONFile json = ScriptableObject.CreateInstance<JSONFile>();
            json.Initialize(Global.BuilderModeSaveData.IntroMapPath + builderModeId);

            return json.ToJson(false);
        }
        else if (builderModeId.Contains("BUILDER_STORE"))
        {
            if (DoesBuilderModeIdExist(builderModeId, true))
            {
                string path = GetCustomFilePath(builderModeId);
                string file = File.ReadAllText(path);
                return file;
            }
            else
            {
                return GetBuilderStoreOriginalJson(builderModeId);
            }
        }
        else
        {
            string path = GetCustomFilePath(builderModeId);
            string file = File.ReadAllText(path);
            return file;
        }
        
    }

    /// <summary>
    /// Stores its result in m_BlueprintOriginalJsonstring instead of returning it; LoadGrid reads
    /// it from there.
    /// </summary>
    private void GetBlueprintOriginalJson(string builderModeId)
    {        
        JSONFile json = ScriptableObject.CreateInstance<JSONFile>();
        string path = Global.BuilderModeSaveData.BlueprintMapPath + builderModeId;
        json.Initialize(path);
        m_BlueprintOriginalJsonstring = json.ToJson(false);
    }

    /// <summary>
    /// Store maps without a saved file come from the config named after the id in the
    /// BuilderStoreMaps folder.
    /// </summary>
    private string GetBuilderStoreOriginalJson(string builderModeId)
    {
        JSONFile json = ScriptableObject.CreateInstance<JSONFile>();
        string path = "Configs/BuilderStoreMaps/" + builderModeId;
        json.Initialize(path);

        return json.ToJson(false);
    }

    /// <summary>
    /// Fills the static cache only while it is empty, so it runs once for all loaders. NONE and
    /// WAGON have no tray and are skipped.
    /// </summary>
    private void InitializeItemToTrayDictionary()
    {
        if (m_ItemKeys.Count == 0)
        {            
            GameEnums.eGridObjectType[] trayItemsValues = (GameEnums.eGridObjectType[])System.Enum.GetValues(typeof(GameEnums.eGridObjectType));
            for(int i = 0; i < trayItemsValues.Length; ++i)
            {
                if(trayItemsValues[i] == GameEnums.eGridObjectType.NONE || trayItemsValues[i] == GameEnums.eGridObjectType.WAGON)
                {
                    continue;
                }

                string keys = Global.TrayItemData.TRAYS_DEFINITION_KEYS[trayItemsValues[i]];                
 
                m_ItemPaths.Add(trayItemsValues[i], Global.Utilities.JsonUtilities.GetArrayListFromJson("Configs/TraysDefinition", keys));
                m_ItemKeys.Add(trayItemsValues[i]);
            }
        }
    }

    /// <summary>
    /// A linear search over each tray's ids, in enum order. The first tray that lists the id wins,
    /// and NONE is returned when none does.
    /// </summary>
    private GameEnums.eGridObjectType GetTrayForItem(string itemId)
    {        
        for (int i = 0; i < m_ItemKeys.Count; i++)
        {
            GameEnums.eGridObjectType key = m_ItemKeys[i];
            ArrayList assets = m_ItemPaths[key];
            for (int j = 0; j < assets.Count; j++)
            {
                string id = (string)assets[j];
                
                if (id == itemId)
                {
                    return key;
                }
            }
        }

        return GameEnums.eGridObjectType.NONE;
    }

    /// <summary>
    /// For example, gear index 2 gives "GearSpawnedTileNumber2".
    /// </summary>
    private string GetGearTileIndexSaveKey(int gearIndex)
    {
        return GEAR_SPAWNED_TILE_PREFIX + gearIndex;
    }
    #endregion

    #region Observer Response

    /// <summary>
    /// Only reports from grid objects are handled. The args must be an sNotification whose first
    /// argument is the object whose visuals have finished loading.
    /// </summary>
    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        if (subject is GridObject)
        {
            sNotification notificationInfo = (sNotification)args;

            if (string.Equals(notificationInfo.Key, "GRID_OBJECT_VISUALS_LOADED"))
            {
                ValidateLoadedVisualCount((GridObject)notificationInfo.args[0]);
            }
        }

    }

    #endregion


}
