using System.Collections.Generic;
using TelraTia.Extensions;
using TelraTia.Voiceovers;
using UnityEngine;
using ResourceAssetLoader;

/// <summary>
/// Basically the same as a GridObject, but this object can occupy multiple tiles on the grid
/// e.g. 2x2 structure, taking up four blocks instead.
/// 
/// Right now multiple tiles is assumed to "fit" in a square – basically the object can dynamically
/// append tiles either horizontally or vertically in one direction (which is actually done using
/// 'TileAnchors' – additional objects that are parented to the Multi-Grid-Object in the prefab.)
/// </summary>
public class MultiGridObject : GridObject
{
    [Header("Multi Grid Object Components")]
    [SerializeField] protected List<Transform> m_TileAnchors = new List<Transform>();
    /// <summary>
    /// Every tile this object covers, not only its anchor tile. SnappedObject is cleared on each of
    /// them on deletion or removal, so the list must hold every tile that points back at this
    /// object.
    /// </summary>
    [SerializeField, ReadOnly] protected List<Tile> m_AssociatedTiles = new List<Tile>();

    public List<Tile> AssociatedTiles => m_AssociatedTiles;

    public List<Transform> TileAnchors => m_TileAnchors;

    public override bool IsWithinGridBounds
    {
        get
        {
            // Checks the main anchor through the base class first, then checks each extra tile
            // anchor. The object counts as in bounds only when all of them are.
            bool isWithinBound = base.IsWithinGridBounds;
            if (isWithinBound == false)
                return isWithinBound;

            //Check the tile anchors, as well
            for (int i = 0; i < m_TileAnchors.Count; i++)
            {
                if (m_BuilderMode.GridHandler.IsPointWithinGridBound(m_TileAnchors[i].position, true) == false)
                    return false;
            }
            return true;
        }
    }

    public class GridObjectBounds
    {
        public Vector3 m_MinBounds;
        public Vector3 m_MaxBounds;
    }

    /// <summary>
    /// Bounds come from the local positions of the tile anchors and the object anchor, taken as
    /// tile centers.
    /// </summary>
    public GridObjectBounds GetGridObjectBounds()
    {
        List<Transform> allObjects = new List<Transform>();
        allObjects.AddRange(m_TileAnchors);
        allObjects.Add(m_ObjectAnchor);

        Vector3 minBounds = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 maxBounds = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        GridObjectBounds boundValueContainer = new GridObjectBounds();

        for (int i = 0; i < allObjects.Count; i++)
        {
            if (allObjects[i].localPosition.x < minBounds.x)
                minBounds.x = allObjects[i].localPosition.x;

            if (allObjects[i].localPosition.y < minBounds.y)
                minBounds.y = allObjects[i].localPosition.y;

            if (allObjects[i].localPosition.z < minBounds.z)
                minBounds.z = allObjects[i].localPosition.z;

            if (allObjects[i].localPosition.x > maxBounds.x)
                maxBounds.x = allObjects[i].localPosition.x;

            if (allObjects[i].localPosition.y > maxBounds.y)
                maxBounds.y = allObjects[i].localPosition.y;

            if (allObjects[i].localPosition.z > maxBounds.z)
                maxBounds.z = allObjects[i].localPosition.z;
        }

        // Widens the bounds by half a tile on x and z so they cover whole tiles. For example,
        // anchors at local x 0 and 1 give bounds from -0.5 to 1.5. Y is not padded.
        boundValueContainer.m_MinBounds = minBounds - new Vector3(0.5f, 0, 0.5f);
        boundValueContainer.m_MaxBounds = maxBounds + new Vector3(0.5f, 0, 0.5f);
        return boundValueContainer;
    }

    public override void StartDeletionProcess(bool destroyImmmediately)
    {
        base.StartDeletionProcess(destroyImmmediately);

        //Remove all associated tiles
        for (int i = 0; i < m_AssociatedTiles.Count; i++)
        {
            // Tiles still listed here would otherwise keep pointing at the deleted object. Only
            // this object's own tiles are cleared; the main tile is left to the base class.
            m_AssociatedTiles[i].SnappedObject = null;
        }
    }

    public List<Vector3> GetAllGridPositions()
    {
        List<Vector3> allGridPositions = new List<Vector3>();
        for (int i = 0; i < m_TileAnchors.Count; i++)
        {
            allGridPositions.Add(m_TileAnchors[i].position);
        }
        // The object's own position is appended last, after the anchor positions, so the list
        // covers the main tile as well as the anchor tiles.
        allGridPositions.Add(transform.position);

        return allGridPositions;
    }

    public override bool SnapToGrid(bool force = false, bool consideredAsPreplaced = false)
    {
        if (BuilderMode.IsBlueprint)
        {
            return BlueprintSnapToGrid(force);
        }

        // A null tile means the position is off the grid. In that case the object is dropped below
        // instead of being snapped.
        Tile tile = m_BuilderMode.GridHandler.GetTileFromWorldPosition(transform.position);
        //It's within bounds and doesn't already have an attach object..
        if (tile != null)
        {
            //..then assign it to this piece!          
            transform.position = tile.AttachedObjectsAnchor.position;

            //Associate !
            List<Tile> tiles = new List<Tile>();
            List<GridObject> conflictingObjects = new List<GridObject>();

            //Check which tiles the grid object will come into contact with its anchors
            List<Vector3> allGridPositions = GetAllGridPositions();

            //Check if any of the tile anchors are outside the boundaries of the grid
            if (IsMultiGridObjectOnGrid(allGridPositions) == false)
            {
                // Rejects the whole placement if any anchor falls outside the grid. A partly
                // placed multi-tile object is never attached.
                StartDeletionProcess(false);
                VOController.PlayVoiceOver("HINT_INVALID_BLOCK");

                // HACK - Making Multiblock drop sound play for 2x2 track pieces for Artistic touches for 50 build update.
                AudioManager.Instance.PlaySFX("TRSB_Builder_TileFall");

                return false;
            }

            //Check what the object is going to overlap on the grid, and save it
            for (int i = 0; i < allGridPositions.Count; i++)
            {
                Vector3 allGridPosition = allGridPositions[i];
                if (m_BuilderMode.GridHandler.IsPointWithinGridBound(allGridPosition, false) == false)
                {
                    continue; //Ignore tiles that are outside the grid
                }

                Tile inGridTile = m_BuilderMode.GridHandler.GetTileFromWorldPosition(allGridPosition);          
                GridObject detectedObject = inGridTile != null ? inGridTile.SnappedObject : null;
                // Checks what already sits on each covered tile. Terrain found there is copied
                // into this object's terrain before the old object is deleted.
                if (inGridTile != null && detectedObject != null)
                {
                    //Check if this is terrain that we are overlapping
                    if (detectedObject.TerrainComponent != null)
                    {
                        TerrainComponent newTerrain = detectedObject.TerrainComponent;
                        if (newTerrain is MultiTerrainComponent)
                        {
                            // For a multi-tile terrain, only the piece under this exact grid
                            // position is taken, not the whole object.
                            newTerrain = (newTerrain as MultiTerrainComponent).
                                GetTerrainFromWorldPosition(allGridPosition, true);
                        }
                        else
                        {
                            // Detaches a single terrain from the object being replaced, so
                            // deleting that object doesn't also destroy the terrain now handed
                            // over.
                            detectedObject.TerrainComponent = null;
                        }
                        
                        //HACK - Ok had to do this to make sure that the streets terrain and terrain pieces 
                        //aren't corrupted. We should change this in the main development branch to make it
                        //more modular.
                        MultiTerrainComponent terrain = (MultiTerrainComponent)m_TerrainComponent;
                        terrain.UpdateTerrains(newTerrain, true);
                    }
                    conflictingObjects.Add(detectedObject);
                }
                // The tile is added even when nothing is snapped on it. Every in-grid position
                // joins the associated tiles.
                tiles.Add(inGridTile);

                //HACK - Ok had to do this to make sure that the streets terrain and terrain pieces aren't corrupted
                TrackPieceComponent trackComponent = (TrackPieceComponent)GetGridComponent(typeof(TrackPieceComponent));
                if (trackComponent != null)
                {
                    trackComponent.RefreshConnectingBumpers();
                }
            }

            //Let all the objects overlapped by this one know that they should delete themselves
            for (int i = 0; i < conflictingObjects.Count; i++)
            {
                //We're forcing immediate destruction - any destruction call after the current one is invalid.
                //The reason why, is because otherwise the old piece
                //will only be destroyed after the end of the current frame, which might introduce bugs.
                conflictingObjects[i].StartDeletionProcess(true);
            }

            //Let those tiles know they have been snapped onto this object
            for (int i = 0; i < tiles.Count; i++)
            {
                tiles[i].SnappedObject = this;  
                m_AssociatedTiles.Add(tiles[i]);
            }

            //Attach to grid
            tile.SnappedObject = this;
            m_AssociatedTile = tile;
            // Ghost previews take the grid position but don't notify the builder mode or run
            // component placement.
            if (m_InGhostState == false)
            {
                ToolProvider.GetCurrentBuilderMode().OnGridObjectAttachedToGrid(this);
                HandleComponentsPlacing();
            }                
            SendTelemetryEventItemUsed();
        }  
        else
        {
            //Remove itself from the grid - drop it
            StartDeletionProcess();
        }

        return true;
    }

    protected override void AttachToTile(Tile targetTile, bool showTerrain = true, bool forced = false)
    {
        // Starts from an empty list, since the tiles are rebuilt from the target tile and the
        // anchors below.
        m_AssociatedTiles.Clear();

        bool originalShowTerrain = showTerrain;
        if (m_BuilderMode.IsBlueprint && GridObjectType != GameEnums.eGridObjectType.TERRAIN && forced == false)
        {
            m_BuilderMode.BlueprintGridObjectPlacementParticleSystem.transform.position =
                transform.position + (Vector3.up * 0.5f);
            m_BuilderMode.BlueprintGridObjectPlacementParticleSystem.Play();
        }
        
        bool showTerrainForRemainder = showTerrain;
        MultiTerrainComponent terrainComponent = TerrainComponent as MultiTerrainComponent;
        for (int i = 0; i < terrainComponent.Terrains.Count; i++)
        {
            Tile tile = m_BuilderMode.GridHandler.
                GetTileFromWorldPosition(terrainComponent.Terrains[i].transform.position);
            
            GridObject snappedObject = tile.SnappedObject;
            // Each terrain piece is decided on its own. By default it is hidden unless the tile
            // underneath supplies terrain or the caller asked for terrain to be shown.
            showTerrainForRemainder = false;
            if (snappedObject != null && snappedObject.GridObjectType == GameEnums.eGridObjectType.TERRAIN)
            {
                TerrainComponent newTerrain = snappedObject.TerrainComponent;
                if (newTerrain is MultiTerrainComponent)
                {
                    newTerrain = (newTerrain as MultiTerrainComponent).GetTerrainFromWorldPosition(
                        tile.AttachedObjectsAnchor.position, true);
                }
                else
                {
                    snappedObject.TerrainComponent = null;
                }

                //HACK - Ok had to do this to make sure that the streets terrain and terrain pieces aren't corrupted
                MultiTerrainComponent terrain = (MultiTerrainComponent)m_TerrainComponent;
                terrain.UpdateTerrains(newTerrain, true);
                showTerrainForRemainder = true;
            }
            else if (originalShowTerrain == true)
            {
                // When terrain display is requested and the tile has no terrain, the piece only
                // stays visible if it already was.
                showTerrainForRemainder = terrainComponent.Terrains[i].isActiveAndEnabled;
            }
            // A real terrain piece and the ghost piece at the same spot are shown in opposite
            // states, so exactly one of them is visible per tile.
            terrainComponent.Terrains[i].gameObject.SetActive(showTerrainForRemainder);

            MultiTerrainComponent ghostTerrainComponent = targetTile.GhostObject.TerrainComponent as MultiTerrainComponent;
            ghostTerrainComponent.GetTerrainFromWorldPosition(terrainComponent.Terrains[i].transform.position, false).
                gameObject.SetActive(!showTerrainForRemainder);
        }

        targetTile.SnappedObject = this;
        transform.position = targetTile.AttachedObjectsAnchor.position;
        m_AssociatedTile = targetTile;

        // AddIfNewAndValid keeps the list free of duplicates when the target tile and an anchor
        // resolve to the same tile.
        m_AssociatedTiles.AddIfNewAndValid(targetTile);
        for (int i = 0; i < m_TileAnchors.Count; i++)
        {            
            Tile anchorTile = ToolProvider.GetCurrentBuilderMode().
                GridHandler.GetTileFromWorldPosition(m_TileAnchors[i].position);
            // Anchors that fall off the grid are skipped instead of failing, so they are simply
            // left out of the association.
            if (anchorTile != null)
            {
                anchorTile.SnappedObject = this;
                m_AssociatedTiles.AddIfNewAndValid(anchorTile);
            } 
        }
    }

    //Blueprint overrides
    protected override bool BlueprintSnapToGrid(bool force = false)
    {
        Tile targetTile = m_BuilderMode.GridHandler.GetTileFromWorldPosition(transform.position);
        // Off-grid in blueprint mode drops the object and reports failure.
        if (targetTile == null)
        {
            StartDeletionProcess();
            return false;
        }

        bool association = true;
        transform.position = targetTile.AttachedObjectsAnchor.position;

        //Ghost state (rendered in a special grey and not associated with the builder progression system)
        if (m_InGhostState) 
        {
            if (targetTile.GhostObject != null)
            {
                // Clears the existing ghost on the target tile before claiming it, so two ghosts
                // never share one tile.
                targetTile.DestroyGhostObjects();
            }
            targetTile.GhostObject = this;

            //Set all of the anchor tile positions to snap to this
            for (int i = 0; i < m_TileAnchors.Count; i++)
            {
                Tile anchorTile = ToolProvider.GetCurrentBuilderMode().
                    GridHandler.GetTileFromWorldPosition(m_TileAnchors[i].position);

                if (anchorTile != null)
                {
                    anchorTile.GhostObject = this;
                }
            }
        }
        else
        {
            //Cannot stack components unless it is terrain
            if (targetTile.SnappedObject != null)
            {
                // Another multi-tile object already sits there, so stacking is refused outright.
                if (targetTile.SnappedObject is MultiGridObject)
                {
                    association = false;
                    StartDeletionProcess();
                }
                else if (targetTile.SnappedObject.GridObjectType == GameEnums.eGridObjectType.TERRAIN)
                {
                    //Track pieces can only be snapped onto terrain
                    TrackPieceComponent targetTrackPiece = targetTile.GhostObject != null ?
                        targetTile.GhostObject.GetGridComponent<TrackPieceComponent>() : null;
                    // Only the same track piece as the ghost blueprint is accepted. Matching is by
                    // component name, so renaming a track prefab breaks blueprint matching.
                    if (targetTrackPiece != null && targetTrackPiece.name == 
                        GetGridComponent<TrackPieceComponent>().name)
                    {
                        targetTrackPiece.TrackPiece.gameObject.SetActive(false);
                        transform.position = targetTile.GhostObject.transform.position;
                        Tile tile = ToolProvider.GetCurrentBuilderMode().GridHandler.
                            GetTileFromWorldPosition(transform.position);
                        // The second argument here is force, which AttachToTile receives as
                        // showTerrain, not as forced.
                        AttachToTile(tile, force);                       
                    }
                    else
                    {
                        association = false;
                        StartDeletionProcess();
                    }
                }
                else
                {
                    association = false;
                    StartDeletionProcess();
                }
            }
            else
            {
                //Now check for terrain that could be snapped over or track pieces
                if (m_GridObjectType != GameEnums.eGridObjectType.TERRAIN) 
                {
                    //Track pieces backup
                    TrackPieceComponent targetTrackPiece = targetTile.GhostObject != null ?
                        targetTile.GhostObject.GetGridComponent<TrackPieceComponent>() : null;
                    if (targetTrackPiece != null && targetTrackPiece.name ==
                        GetGridComponent<TrackPieceComponent>().name)
                    {
                        targetTrackPiece.TrackPiece.gameObject.SetActive(false);
                        transform.position = targetTile.GhostObject.transform.position;
                        Tile tile = ToolProvider.GetCurrentBuilderMode().GridHandler.
                            GetTileFromWorldPosition(transform.position);
                        AttachToTile(tile, force);     
                        targetTile.GhostObject.GetGridComponent<TrackPieceComponent>().TrackPiece.gameObject.SetActive(false);
                    }
                    else
                    {
                        association = false;
                        StartDeletionProcess();
                    }
                }
            }
        }

        // Registration, placement handling and telemetry run only after a successful association.
        // Rejected placements have already started deleting themselves.
        if (association)
        {
            if (m_AssociateToTile == true)
                m_AssociatedTile = targetTile;

            if (m_InGhostState == false)
            {
                ToolProvider.GetCurrentBuilderMode().OnGridObjectAttachedToGrid(this);
                HandleComponentsPlacing();
            }

            SendTelemetryEventItemUsed();
        }            

        //HACK: Check the completion of the process manually
        if (!SingletonComponent<BlueprintController>.IsInstanceNull && m_BuilderMode != null && m_BuilderMode.IsBlueprint)
            SingletonComponent<BlueprintController>.Instance.CheckCompletion();

        return association;
    }

    //HACK - Terrain operations mean something in a ghost state, so this cannot be in the main class
    public override void UpdateTerrain(TerrainComponent newTerrain, bool disableAutoLoader = true)
    {
        MultiTerrainComponent terrainComponent = (MultiTerrainComponent)m_TerrainComponent;
        // Passes false where the snapping paths pass true. Ghost terrain is updated here with that
        // other flag.
        terrainComponent.UpdateTerrains(newTerrain, false);
    }

    protected bool IsMultiGridObjectOnGrid(List<Vector3> allGridPositions)
    {
        for (int i = 0; i < allGridPositions.Count; i++)
        {
            Vector3 gridPos = allGridPositions[i];
            if (ToolProvider.GetCurrentBuilderMode().GridHandler.IsPointWithinGridBound(gridPos, false) == false)
                return false;
        }
        return true;
    }

    protected override void OnRemovedFromGrid()
    {
        base.OnRemovedFromGrid();

        for (int i = 0; i < m_AssociatedTiles.Count; i++)
        {
            m_AssociatedTiles[i].SnappedObject = null;
        }
        m_AssociatedTiles.Clear();
    }

    protected override void AddHighlight()
    {     
        // Red or valid coloring depends only on every anchor being inside the grid, not on what
        // the covered tiles already hold.
        bool associationCheck = true;

        if (ToolProvider.GetCurrentBuilderMode().GridHandler.IsPointWithinGridBound(transform.position, false) == false)
            associationCheck = false;

        for (int i = 0; i < m_TileAnchors.Count; i++)
        {
            Vector3 gridPos = m_TileAnchors[i].position;
            if (ToolProvider.GetCurrentBuilderMode().GridHandler.IsPointWithinGridBound(gridPos, false) == false)
            {
                associationCheck = false;
                break; //One is wrong, so no need to check the others
            }
        }

        Color highlightColor = ToolProvider.GetCurrentBuilderMode().GetHighlightColor(associationCheck);
        for (int i = 0; i < m_GridObjectComponents.Count; i++)
        {           
            //Refresh the highlight with the current color
            m_GridObjectComponents[i].AddHighlight(highlightColor, true);
        }

        if (m_TerrainComponent != null)
            m_TerrainComponent.AddHighlight(highlightColor, true);
    }

    /// <summary>
    /// Editor helper from the context menu. It instantiates each AutoLoader's visual so it can be
    /// previewed without running the game.
    /// </summary>
    [ContextMenu("Load Visuals")]
    private void LoadVisuals()
    {
        List<AutoLoader> allAutoLoaders = new List<AutoLoader>(GetComponentsInChildren<AutoLoader>());

        for (int i = 0; i < allAutoLoaders.Count; i++)
        {
            string resourceToLoad = allAutoLoaders[i].ResourceToLoad;

            //This is going to fetch the Loader with the AutoLoader name
            Loader loader = allAutoLoaders[i].GetComponent<Loader>();

            //Let's see how it was loaded in
            string resourcesPath = string.Empty;
            for (int j = 0; j < loader.m_AssetPathList.Count; j++)
            {
                if (loader.m_AssetPathList[j].key == resourceToLoad)
                {
                    // Keeps the text before the first dot, giving a Resources path without the
                    // file extension. If no key matches, the path stays empty.
                    resourcesPath = loader.m_AssetPathList[j].AssetPath.Split('.')[0];
                }
            }

            GameObject visualPrefab = Instantiate(Resources.Load<GameObject>(resourcesPath));
            if (allAutoLoaders[i].ForcePrefabToParentScaleAndPosition)
            {
                visualPrefab.transform.position = allAutoLoaders[i].transform.position;
                visualPrefab.transform.eulerAngles = allAutoLoaders[i].transform.eulerAngles;
                visualPrefab.transform.localScale = allAutoLoaders[i].transform.lossyScale;
            }
        }
    } 
}
