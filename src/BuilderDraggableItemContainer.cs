/*
 * A tray item that works in two modes. With no grid object it acts as a normal draggable
 * container, and a short touch counts as a click. Once CreateGridObject has built a live grid
 * object under it, touches are passed to that object. A click can open the store for a locked
 * item, remove or spawn a train engine, or scroll the terrain tray. The touch methods share
 * m_IsTouched, m_TouchMovedDistance and m_GridObjectOnTouchBegun across one gesture. The highlight
 * and shake-hint tweens are kept in fields, so each restart first kills the previous tween.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using TelraTia;
using TelraTia.Extensions;
using TelraTia.PackDefinitionModule;

public class BuilderDraggableItemContainer : DraggableItemContainer
{
    /// <summary>
    /// Total finger travel at or below this counts as a tap in OnTouchEnded. For example, moves of
    /// 8 and 10 add up to 18, which is still a click; one more move of 5 makes 23, and the touch
    /// becomes a drag.
    /// </summary>
    private const float TOUCH_CLICK_DISTANCE_THRESHOLD = 20f;
    /// <summary>
    /// Distance in the XZ plane below which SpawnTrainOnGrid treats a track piece as already taken
    /// by a train.
    /// </summary>
    protected const float MINIMUM_SPACE_TO_SPAWN_TRAIN = 0.5f;

    #region Protected Fields
    /// <summary>
    /// Set by CreateGridObject and placed under this container. While it is non-null, every touch
    /// handler sends the touch to it instead of the base container.
    /// </summary>
    protected GridObject m_GridObject;
    #endregion

    #region Public Properties
    public GridObject DraggedGridObject
    {
        get
        {
            return m_GridObject;
        }
    }

    public bool GridObjectOnTouchBegun
    {
        get
        {
            return m_GridObjectOnTouchBegun;
        }
    }
    #endregion

    #region Private Fields
    /// <summary>
    /// True only for a gesture that began with no grid object. It is cleared on touch end, or when
    /// dragging out is not allowed.
    /// </summary>
    private bool m_IsTouched;
    private float m_TouchMovedDistance;
    /// <summary>
    /// Whether the grid object has had OnTouchBegan in the current gesture. OnTouchMoved uses it to
    /// send that call once, before any moves.
    /// </summary>
    private bool m_GridObjectOnTouchBegun;
    private Tweener m_HighlightTweener;
    private Sequence m_ShakeHintSequence;
    /// <summary>
    /// Taken from the BuilderScrollDataItem in Start if nothing is assigned.
    /// </summary>
    public NewItemEffect m_NewItemEffect;
    #endregion

    #region Public Methods
    protected override void Start()
    {
        base.Start();
        if(m_NewItemEffect == null)
        {
            m_NewItemEffect = (m_ScrollDataItem as BuilderScrollDataItem).m_NewItemEffect;
        }
    }

    protected override void OnDestroy()
    {
        // Stops the highlight tween so it does not go on animating a transform that is being
        // destroyed.
        if (m_HighlightTweener != null)
        {
            m_HighlightTweener.Kill();
            m_HighlightTweener = null;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Loads the item's grid object, places it at the container origin and hides the tray icon. It
    /// then turns on dragging mode, with the third flag true only on the terrain tray, and gives
    /// vehicles on the train tray their engine. If loading fails it returns null and does no
    /// further setup.
    /// </summary>
    public GridObject CreateGridObject(string folderPath)
    {
        m_GridObject = BuilderItemLoader.LoadGridObject(m_ItemId, folderPath);

        if (m_GridObject == null)
        {
            return null;
        }

        m_GridObject.transform.parent = transform;
        m_GridObject.transform.localPosition = Vector3.zero;
        Item.SetActive(false);
        gameObject.transform.gameObject.layer = 10;
        GameEnums.eGridObjectType currentTab = ToolProvider.GetGameUIController().CurrentTrayID;
        m_GridObject.SetInDraggingMode(true, true, currentTab == GameEnums.eGridObjectType.TERRAIN?true:false);

        switch (ToolProvider.GetGameUIController().CurrentTrayID)
        {
            case (GameEnums.eGridObjectType.TRAIN):
                if (m_GridObject as GridObjectVehicle != null)
                {
                    GridObjectVehicle currVehicle = (m_GridObject as GridObjectVehicle);
                    currVehicle.InitializeTrain(m_ItemId.AssetNameToEnum());
                }
                break;
            default:
                break;
        }

        return m_GridObject;
    }

    public virtual void Highlight()
    {
        if (m_HighlightTweener != null)
        {
            m_HighlightTweener.Kill();
            // GetComponentsInChildren lists this container's own transform first, so index 1 is
            // the first child. Its scale is reset because a killed punch tween leaves it part-way
            // through.
            GetComponentsInChildren<Transform>()[1].localScale = Vector3.one;
        }

        // A single punch (vibrato 1, elasticity 0) lasting 0.45 seconds.
        m_HighlightTweener = GetComponentsInChildren<Transform>()[1].DOPunchScale(Vector3.one * 1.2f, 0.45f, 1, 0);
    }

    public void SetGridObjectAsHint(bool isHint)
    {
        if (m_GridObject != null)
        {
            m_GridObject.SetAsHandHint(isHint);
        }
    }

    public void PlayShakeHint()
    {
        // Stopping first keeps tweens from stacking and starts the icon from rest.
        StopShakeHint();

        if (m_ScrollDataItem != null && Item != null)
        {
            m_ShakeHintSequence = DOTween.Sequence();
            // Join makes the scale punch run at the same time as the 15-degree rotation punch,
            // both over one second.
            m_ShakeHintSequence.Append(Item.transform.DOPunchRotation(new Vector3(0f, 0f, 15f), 1f, 3, 1f));
            m_ShakeHintSequence.Join(Item.transform.DOPunchScale(new Vector3(0.35f, 0.35f, 0f), 1f, 2, 0.15f));
        }
    }

    public void StopShakeHint()
    {
        if (m_ShakeHintSequence != null)
        {
            m_ShakeHintSequence.Kill();
            m_ShakeHintSequence = null;
        }

        if (m_ScrollDataItem != null && Item != null)
        {
            // A killed punch tween leaves the icon rotated and scaled mid-animation, so both
            // values are put back by hand.
            Item.transform.localEulerAngles = Vector3.zero;
            Item.transform.localScale = Vector3.one;
        }
    }

    public void SetItemAvailability(bool isAvailable)
    {
        // Passing true also tints inactive sprites, so they show the right color when enabled
        // later.
        List<BudgeSprite> sprites = new List<BudgeSprite>(GetComponentsInChildren<BudgeSprite>(true));

        if (isAvailable)
        {
            sprites.ForEach(x => x.color = BuilderScrollDataItem.ITEM_AVAILABLE_COLOR);
            (m_ScrollDataItem as BuilderScrollDataItem).m_IsDraggable = true;
            (m_ScrollDataItem as BuilderScrollDataItem).IsDisabled = false;
        }
        else
        {
            sprites.ForEach(x => x.color = BuilderScrollDataItem.ITEM_UNAVAILABLE_COLOR);
            (m_ScrollDataItem as BuilderScrollDataItem).m_IsDraggable = false;
            (m_ScrollDataItem as BuilderScrollDataItem).IsDisabled = true;
        }
    }

    public override bool OnTouchBegan(TouchEvent evt)
    {
		// Touches are refused while the camera is moving.
		if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().IsCameraTransitionning) {
			return false;
		}

        StopShakeHint();


        BuilderScrollDataItem data = null;
        if (m_ScrollDataItem != null)
        {
            data = m_ScrollDataItem as BuilderScrollDataItem;
        }
        var engineID = GameEnums.eEngineId.NONE;
        if (data != null)
        {
            // The engine checks below run only if the item id parses to an engine id other than
            // NONE.
            GenericFunctions.TryParse(data.RealItemId.AssetNameToEnum(), out engineID);
        }
        if(engineID != GameEnums.eEngineId.NONE)
        {
            if (GenericFunctions.IsItemLockedInStore(engineID.ToString()))
            {
                return false;
            }

            var currBMode = ToolProvider.GetCurrentBuilderMode();
            // Caps the grid at three engines. A fourth is refused unless one of the trains already
            // on the track has this engine's id.
            if ((currBMode.TrainController.EnginesOnGridIds.Count >= 3) && !currBMode.TrainController.TrainsOnTrack.Find(x => x.TrainId == engineID.ToString()))
            {
                return false;
            }
        }

        // Without a grid object, the touch starts click detection and goes to the base container.
        // With one, the touch goes to the grid object and is marked as begun.
        if (m_GridObject == null)
        {
            // Record touch information
            m_IsTouched = true;
            m_TouchMovedDistance = 0f;
            return base.OnTouchBegan(evt);
        }
        else
        {
            m_GridObjectOnTouchBegun = true;
            return m_GridObject.OnTouchBegan(evt);
        }
    }

    public override void OnTouchMoved(TouchEvent evt)
    {
        // Just used for determining if the user clicks on the item without touching
        if (m_IsTouched)
        {
            m_TouchMovedDistance += evt.deltaPosition.magnitude;
        }

        BuilderScrollDataItem data = null;
        if (m_ScrollDataItem != null)
        {
            data = m_ScrollDataItem as BuilderScrollDataItem;
        }

		// If we're not allowed to drag items at the current time, prevent this function from being called
		if (!TrayController.CanDragOutBuilderItem) {
			m_IsTouched = false;
			return;
		}

        // Continues only if the item can be cloned or already has a grid object. Items on the
        // terrain tray are never dragged out here.
        if(data != null && (data.IsAvailableToClone || m_GridObject != null))
        {
            if ( ToolProvider.GetGameUIController().CurrentTrayID != GameEnums.eGridObjectType.TERRAIN && IsCloneable())
            {
                if (m_GridObject == null)
                {                
                    base.OnTouchMoved(evt);
                }
                else
                {
                    // The first move after a grid object exists sends it OnTouchBegan. It also
                    // lights the ghost objects and plays the snap sound. FTUX ghost highlights are
                    // updated only when this object is not the scroll controller's hint object.
                    if (!m_GridObjectOnTouchBegun)
                    {
                        m_GridObject.OnTouchBegan(evt);
                        m_GridObjectOnTouchBegun = true;
                        ToolProvider.GetCurrentBuilderMode().HighlightGhostObjects(m_GridObject.ObjectID, m_GridObject.GridObjectType);
                        if ((m_ScrollController as BuilderScrollItemController).HintGridObject == null
                            || (m_ScrollController as BuilderScrollItemController).HintGridObject != m_GridObject)
                        {
                            ToolProvider.GetBuilderModeFtuxController().UpdateGhostGridObjectHighlights(m_GridObject.ObjectID, true);
                        }
                        AudioManager.Instance.PlaySFX("TRSB_Builder_FingerSnap");
                    }
                    else
                    {
                        m_GridObject.OnTouchMoved(evt);
                    }
                }
            }
        }
    }

    public override void OnTouchEnded(TouchEvent evt)
    {
        // Handle the case where the object is deleted
        if (this == null)
        {
            return;
        }

        // Falls back to the GUI camera if no camera has been assigned.
        if (!m_AssignedCamera)
            m_AssignedCamera = CameraManager.Instance.GUICamera;

        if (m_GridObject == null)
        {
            // Check for touch end for regular container
            if (m_IsTouched && m_TouchMovedDistance <= TOUCH_CLICK_DISTANCE_THRESHOLD)
            {
                OnContainerClicked();
                m_IsTouched = false;
                m_TouchMovedDistance = 0f;
            }

            m_IsTouched = false;
            m_GridObjectOnTouchBegun = false;

            base.OnTouchEnded(evt);
        }
        else
        {
            // Undoes what the first move did: removes this object's highlight and calls
            // HighlightGhostObjects with "HideMe". It turns the FTUX ghost highlights off under
            // the same hint-object check.
            m_GridObject.OnTouchEnded(evt);
            ToolProvider.GetCurrentBuilderMode().RemoveHighlightedGridObject(m_GridObject);
            ToolProvider.GetCurrentBuilderMode().HighlightGhostObjects("HideMe", m_GridObject.GridObjectType);
            if ((m_ScrollController as BuilderScrollItemController).HintGridObject == null
                || (m_ScrollController as BuilderScrollItemController).HintGridObject != m_GridObject)
            {
                ToolProvider.GetBuilderModeFtuxController().UpdateGhostGridObjectHighlights(m_GridObject.ObjectID, false);
            }
            m_GridObjectOnTouchBegun = false;
            base.OnTouchEnded(evt);
        }
    }
    #endregion

    #region Protected Methods
    protected override void OnScrollDataItemChanged(ScrollDataItem dataItem)
    {
        base.OnScrollDataItemChanged(dataItem);
        // A recycled container must not keep shaking for the new item it now shows.
        StopShakeHint();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Handles a tap. On the train tray, a store-locked engine logs telemetry and opens the store.
    /// An engine already on the grid is removed only after FTUX is complete and in build mode.
    /// Otherwise a train is spawned. On other trays, a locked item opens the store, and the terrain
    /// tray scrolls to the tapped item.
    /// </summary>
    private void OnContainerClicked()
    {
        if (ToolProvider.GetGameUIController() == null || m_ScrollDataItem == null || ToolProvider.GetCurrentBuilderMode() == null)
        {
            return;
        }

        if (ToolProvider.GetGameUIController().CurrentTrayID == GameEnums.eGridObjectType.TRAIN)
        {
            string realItemId = (m_ScrollDataItem as BuilderScrollDataItem).RealItemId;
            // Enum.Parse throws if the item id is not a valid engine name.
            GameEnums.eEngineId engineID = (GameEnums.eEngineId)Enum.Parse(typeof(GameEnums.eEngineId), realItemId.AssetNameToEnum());
            if (GenericFunctions.IsItemLockedInStore(realItemId.AssetNameToEnum()))
            {
                if (!FlowManager.IsInstanceNull)
                {
                    // Report telemetry
                    Telemetry.EngineShelf_TrainLocked_Clicked(realItemId);

                    // Show the store
                    GoToStore(realItemId);
                }
            }
            else
            {
                if (ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnGridIds.Contains(engineID))
                {
                    if (SaveManager.Instance.Load("FTUX_COMPLETED", false) && ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.BUILD_MODE)
                    {
                        ToolProvider.GetCurrentBuilderMode().TrainController.RemoveEngineFromGrid(engineID);
                    }
                }
                else
                {
                    SpawnTrainOnGrid();
                }
            }
        }
        else
        {
            string realItemId = (m_ScrollDataItem as BuilderScrollDataItem).RealItemId;
            if (GenericFunctions.IsItemLockedInStore(realItemId.AssetNameToEnum()))
            {
                GoToStore(realItemId);
            }
            else
            {
                // Snap to this element
                switch (ToolProvider.GetGameUIController().CurrentTrayID)
                {
                    case (GameEnums.eGridObjectType.TERRAIN):
                        (m_ScrollController as BuilderScrollItemController).ScrollTo(1500f, realItemId, true, false);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    private void GoToStore(string itemId)
    {
        // The item id is mapped to its pack, and the pack's Name is used as the store key. The
        // store is shown with the builder camera and the tray tabs, then every panel is hidden.
        if (!string.IsNullOrEmpty(itemId.AssetNameToEnum()))
        {
            string assetname = itemId.AssetNameToEnum();
            Pack pack = PackDefinition.Instance.GetPackForItem(assetname);
            string storeKey = pack.Name;
            if (!string.IsNullOrEmpty(storeKey))
            {
                Dictionary<string, object> additionalParams = new Dictionary<string, object>();
                additionalParams.Add("StoreItemKey", storeKey);
                GenericFunctions.ShowStore(storeKey, ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera, ToolProvider.GetGameUIController().TrayTabsController.gameObject);
                ToolProvider.GetGameUIController().HideAllPanels();
            }
        }
    }

    /// <summary>
    /// Clones this container and builds a train from it. It gathers every track piece that is not
    /// within MINIMUM_SPACE_TO_SPAWN_TRAIN of a train, drops the train on one of them, and then
    /// destroys this container.
    /// </summary>
    private void SpawnTrainOnGrid()
    {
        string folderPath = Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TRAIN].PrefabFolderPath;

        ItemContainersManager.Clone(gameObject);

        GridObjectVehicle trainPrefab = (GridObjectVehicle)CreateGridObject(folderPath);
        if (trainPrefab == null)
        {
            return;
        }
        trainPrefab.BuilderMode = ToolProvider.GetCurrentBuilderMode();

        // Find an available track location with no trains on it
        List<Tile> tiles = ToolProvider.GetCurrentBuilderMode().GridHandler.Grid.TileList;
        List<TrackPieceComponent> availableTrackSegments = new List<TrackPieceComponent>();
        Vector3 finalTrackSpawnPosition = Vector3.zero;
        List<BasicTrain> trainsAlreadyOnGrid = ToolProvider.GetCurrentBuilderMode().TrainController.TrainsOnTrack;
        int trackTilesCount = 0;

        for (int i = 0; i < tiles.Count; ++i)
        {
            if (tiles[i].SnappedObject != null)
            {
                // Tiles whose snapped object has no TrackPieceComponent are skipped and are not
                // counted as track.
                TrackPieceComponent trackObject = (TrackPieceComponent)(tiles[i].SnappedObject.GetGridComponent(typeof(TrackPieceComponent)));
                if (trackObject != null)
                {
                    bool isValidForAdding = true;
                    for (int j = 0; j < trainsAlreadyOnGrid.Count; j++)
                    {
                        if (trainsAlreadyOnGrid[j] != null)
                        {
                            // For example, a track piece at x 2, z 3 and a train at x 2.3, z 3.2
                            // are sqrt(0.09 + 0.04) ≈ 0.36 apart. That is below 0.5, so the piece
                            // is excluded.
                            if (Vector2.Distance(new Vector2(trackObject.gameObject.transform.position.x, trackObject.gameObject.transform.position.z), new Vector2(trainsAlreadyOnGrid[j].transform.position.x, trainsAlreadyOnGrid[j].transform.position.z)) < MINIMUM_SPACE_TO_SPAWN_TRAIN)
                            {
                                isValidForAdding = false;
                                break;
                            }
                        }
                    }
                    if (isValidForAdding)
                    {
                        availableTrackSegments.AddIfNewAndValid(trackObject);
                    }

                    trackTilesCount++;
                }
            }
        }

        // Only spawn if there are more track tiles than trains already on the grid
        if (availableTrackSegments.Count > 0 && trackTilesCount > trainsAlreadyOnGrid.Count)
        {
            int randomIndex = UnityEngine.Random.Range(0, availableTrackSegments.Count);
            var spawnTrackSegment = availableTrackSegments[randomIndex];
            var finalSpawnTrackSegment = spawnTrackSegment;
            // Before FTUX is complete, the second free segment is used instead of the random one
            // whenever there are at least two.
            if (!SaveManager.Instance.Load("FTUX_COMPLETED", false))
            {
                if (availableTrackSegments.Count > 1)
                {
                    finalSpawnTrackSegment = availableTrackSegments[1];
                }
            }
            finalTrackSpawnPosition = finalSpawnTrackSegment.transform.position;

            trainPrefab.transform.position = finalTrackSpawnPosition + (Vector3.up * 0.5f);

            TouchEvent tEvt = new TouchEvent();
            tEvt.position = trainPrefab.transform.position;
            // A made-up end-of-touch at the spawn point drops the train just as a finished drag
            // would.
            trainPrefab.OnTouchEnded(tEvt);
        }

        // Runs whether or not a spot was found. It is skipped only when the grid object failed to
        // load.
        Destroy(gameObject);
    }

    /// <summary>
    /// Limits dragging only when no grid object exists yet. While a hint plays, one dragged object
    /// (the hint's) is allowed, otherwise none. For example, with a count of 1 this returns true
    /// during a hint and false without one.
    /// </summary>
    private bool IsCloneable()
    {
        bool isCloneable = true;
        if (m_GridObject == null && ToolProvider.GetGameUIController() != null)
        {
            if (ToolProvider.GetGameUIController().TrayController.ScrollItemController.HintIsPlaying)
            {
                if (ToolProvider.GetCurrentBuilderMode().DraggedGridObjectsCount > 1)
                {
                    isCloneable = false;
                }
            }
            else
            {
                if (ToolProvider.GetCurrentBuilderMode().DraggedGridObjectsCount > 0)
                {
                    isCloneable = false;
                }
            }
        }
        return isCloneable;
    }
    #endregion
}

/// <summary>
/// Thrown with an empty message.
/// </summary>
public class DraggableItemContainerException : Exception
{
    #region Public Methods
    public DraggableItemContainerException()
        : base(string.Empty)
    {
    }
    #endregion
}
