using TelraTia.Extensions;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GridPainter : MonoBehaviour, ITouchable
{
#region SFX
	protected const string PAINTER_LAYER_ID    = "GridPainter";
	protected const string PAINTER_SFX_LOOP_TAG = "PainterSFXLoopTag";
	protected static readonly Dictionary<GameEnums.eTerrainType, AudioManager.LoopingSFXHelper> TERRAIN_CREATION_SFXS = new Dictionary<GameEnums.eTerrainType, AudioManager.LoopingSFXHelper>()
	{
		{ GameEnums.eTerrainType.WATER,             new AudioManager.LoopingSFXHelper("TRSB_Builder_WaterTile_START",            "TRSB_Builder_WaterTile_LOOP",            "TRSB_Builder_WaterTile_END",            PAINTER_SFX_LOOP_TAG) },
		{ GameEnums.eTerrainType.BEACH_WATER,       new AudioManager.LoopingSFXHelper("TRSB_Builder_WaterTile_START",            "TRSB_Builder_WaterTile_LOOP",            "TRSB_Builder_WaterTile_END",            PAINTER_SFX_LOOP_TAG) },

		{ GameEnums.eTerrainType.SHORT_GREEN_GRASS, new AudioManager.LoopingSFXHelper("TRSB_Builder_GrassTile_START",            "TRSB_Builder_GrassTile_LOOP",            "TRSB_Builder_GrassTile_END",            PAINTER_SFX_LOOP_TAG) },
		{ GameEnums.eTerrainType.LONG_DARK_GRASS,   new AudioManager.LoopingSFXHelper("TRSB_Builder_GrassTile_START",            "TRSB_Builder_GrassTile_LOOP",            "TRSB_Builder_GrassTile_END",            PAINTER_SFX_LOOP_TAG) },

		{ GameEnums.eTerrainType.WHITE_SNOW,        new AudioManager.LoopingSFXHelper("TRSB_Builder_SnowTile_START",             "TRSB_Builder_SnowTile_LOOP",             "TRSB_Builder_SnowTile_END",             PAINTER_SFX_LOOP_TAG) },
		{ GameEnums.eTerrainType.ICE,               new AudioManager.LoopingSFXHelper("TRSB_Builder_IceTile_START",              "TRSB_Builder_IceTile_LOOP",              "TRSB_Builder_IceTile_END",              PAINTER_SFX_LOOP_TAG) },

		{ GameEnums.eTerrainType.DEAD_LEAVES,       new AudioManager.LoopingSFXHelper("TRSB_Builder_LeavesTile_START",           "TRSB_Builder_LeavesTile_LOOP",           "TRSB_Builder_LeavesTile_END",           PAINTER_SFX_LOOP_TAG) },
		{ GameEnums.eTerrainType.GREEN_SWAMP,       new AudioManager.LoopingSFXHelper("TRSB_Builder_SwampTile_START",            "TRSB_Builder_SwampTile_LOOP",            "TRSB_Builder_SwampTile_END",            PAINTER_SFX_LOOP_TAG) },

		{ GameEnums.eTerrainType.WASTELAND,         new AudioManager.LoopingSFXHelper("TRSB_Builder_SandTile_START",             "TRSB_Builder_SandTile_LOOP",             "TRSB_Builder_SandTile_END",             PAINTER_SFX_LOOP_TAG) },
		{ GameEnums.eTerrainType.LAVA,              new AudioManager.LoopingSFXHelper("TRSB_Builder_LavaTile_START",             "TRSB_Builder_LavaTile_LOOP",             "TRSB_Builder_LavaTile_END",             PAINTER_SFX_LOOP_TAG) },

		{ GameEnums.eTerrainType.COBBLESTONE,       new AudioManager.LoopingSFXHelper("TRSB_Builder_CobblestoneTile_START",      "TRSB_Builder_CobblestoneTile_LOOP",      "TRSB_Builder_CobblestoneTile_END",      PAINTER_SFX_LOOP_TAG) },
		{ GameEnums.eTerrainType.ASPHALT,           new AudioManager.LoopingSFXHelper("TRSB_Builder_AsphaltTile_START",          "TRSB_Builder_AsphaltTile_LOOP",          "TRSB_Builder_AsphaltTile_END",          PAINTER_SFX_LOOP_TAG) },

		{ GameEnums.eTerrainType.SAND,              new AudioManager.LoopingSFXHelper("TRSB_Builder_SandTile_START",             "TRSB_Builder_SandTile_LOOP",             "TRSB_Builder_SandTile_END",             PAINTER_SFX_LOOP_TAG) }
	};
#endregion

	/// <summary>
	/// Screen-space offset in pixels added to plain touches. For example, a touch at (500, 300) is
	/// tested at (455, 350).
	/// </summary>
	protected static readonly Vector2 NON_HINT_PAINTER_OFFSET              = new Vector2(-45f, 50f);
	protected const          float         ROAMING_OBJECT_ANIMATION_DURATION = 0.2f;

	public Action m_OnPaintingStarted;
	public Action m_OnPaintingStopped;
	public Action m_OnPaintingObjectChanged;

//Properties
	public bool IsPainterActive { get { return m_IsActive;   } }
	public bool IsPainting      { get { return m_IsPainting; } }

//Inspector
	[SerializeField] protected Collider                m_Collider        = null;
	[SerializeField] protected Transform               m_SourceContainer = null;
	[SerializeField] protected GridPainterTouchEffect  m_TouchEffect     = null;

//Privates
	protected BuilderMode  m_BuilderMode;
	protected GridObject   m_PaintedGridObject;
	protected TouchableComponent m_TouchComponent;
	protected Tile         m_CurrentTile;
	protected bool         m_IsActive;
	protected bool         m_IsPainting;
	protected string       m_PaitingObjectId;
	protected bool         m_IsPaitingHint;
	protected bool		  m_IsComingFromHint;
	protected Dictionary<int, GridObject> m_HintTileIndexToGridObjects = new Dictionary<int, GridObject>();

//Lifecycle
	protected void Start()
	{
		m_TouchEffect.StopEffect();
	}

	protected void OnDestroy()
	{
		CleanUp();

		if (m_HintTileIndexToGridObjects != null)
		{
			m_HintTileIndexToGridObjects.Clear();
			m_HintTileIndexToGridObjects = null;
		}
	}

	protected void LateUpdate()
	{
		if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
		{
			return;
		}

		//Note: Calling TryTriggerTouchDraggingOverCollider here to work around in existing logic which doesn't consider the case for touches that consist of just TouchDown and TouchReleased.
		//      Calling TryTriggerTouchDraggingOverCollider from a common state to allow TouchDown and TouchReleased to originate from different game objects
		//      Also need to ensure this is only triggered when we are not already in a paiting state, otherwise in certain cases when moving from one state to the other the painter might triger a double state of 1 tile
		if (m_IsActive && !m_IsPainting)
		{
			// Runs only while active and not already painting. Firing during a paint stroke would
			// simulate a release and press in the middle of the stroke and paint one tile twice.
			TryTriggerTouchDraggingOverCollider();
		}
	}

//Methods
	public void Initialize(BuilderMode builderMode)
	{
		RegisterTouchComponent();
		m_BuilderMode               = builderMode;

		ToolProvider.GridPainter = this;

		m_HintTileIndexToGridObjects.Clear();
		m_IsPaitingHint     = false;
		m_IsComingFromHint  = false;
	}

	public void CleanUp()
	{
		UnregisterTouchComponent();

		m_HintTileIndexToGridObjects.Clear();

		// Clears every subscriber, so listeners must subscribe again after Initialize.
		m_OnPaintingStarted       = null;
		m_OnPaintingObjectChanged = null;
		m_OnPaintingStopped       = null;
	}

	public void StartPainting(string itemID, bool isTerrain = false)
	{
		// The preview object is reloaded only when the item changes. Repeated calls with the same
		// id only reactivate the painter.
		if (m_PaitingObjectId != itemID)//The paiting item changed
		{
			m_PaitingObjectId = itemID;

			if (m_PaintedGridObject != null)
			{
				// DestroyImmediate is used so the old source is gone before the new one is loaded
				// under the same container.
				DestroyImmediate(m_PaintedGridObject.gameObject);
				m_PaintedGridObject = null;
			}

			//Load the object we want to paint
			m_PaintedGridObject = BuilderItemLoader.LoadGridObject(itemID, CollectionData.GetPrefabPathFromTrayType(GameEnums.eGridObjectType.TERRAIN), true);
			// The source is parked far from the grid. It is only a template for GetClone and must
			// not sit over a tile.
			m_PaintedGridObject.transform.position = new Vector3(-1000, 0, 0);
			m_PaintedGridObject.transform.parent   = m_SourceContainer;
			m_TouchEffect.UpdateEffect(itemID);

			//Notify the GridPainter UI that things have changed
			if (m_OnPaintingObjectChanged != null)
			{
				m_OnPaintingObjectChanged.Invoke();
			}

			m_BuilderMode.UpdateStorePackDatas();
		}

		ActivatePainter(true);
	}

	public void StopPainting()
	{
		ActivatePainter(false);
		if (m_PaintedGridObject != null)
		{
			Destroy(m_PaintedGridObject.gameObject);
			m_PaintedGridObject = null;
			// The id is cleared only with the object, so the next StartPainting with the same id
			// loads it again.
			m_PaitingObjectId   = string.Empty;
		}

		if (m_TouchEffect != null)
		{
			m_TouchEffect.StopEffect();
		}
	}

//Hint helpers
	public void OnHintTouchStarted(TouchEvent touchEvent)
	{
		m_IsPaitingHint     = true;
		m_IsComingFromHint  = true;

		OnTouchBegan(touchEvent);
	}

	public void OnHintTouchMoved(TouchEvent touchEvent)
	{
		m_IsPaitingHint     = true;
		m_IsComingFromHint  = true;

		OnTouchMoved(touchEvent);
	}

	/// <summary>
	/// The previews are removed before OnTouchEnded, while the flags still mark this as a hint
	/// touch.
	/// </summary>
	public void OnHintTouchEnded(TouchEvent touchEvent)
	{
		m_IsPaitingHint     = true;
		m_IsComingFromHint  = true;

		RemoveHintTerrains();
		OnTouchEnded(touchEvent);
	}

//Painting
	protected bool Draw(Tile tile)
	{
		return DrawTerrain(tile);
	}

	protected bool DrawTerrain(Tile tile)
	{
		bool hasDrawn = false;

		if (m_BuilderMode.IsBlueprint)
		{
			//Blueprint mode
			if (tile.GhostObject != null && tile.GhostObject.TerrainComponent != null)
			{ //Draw on a blueprint terrain tile
				if (tile.SnappedObject == null)
				{
					MultiTerrainComponent multiTerrain = tile.GhostObject.TerrainComponent as MultiTerrainComponent;
					if (multiTerrain != null)
					{
						List<TerrainComponent> allTerrains = multiTerrain.Terrains;
						for (int i = 0; i < allTerrains.Count; i++)
						{
							// The slot counts only if this part of the multi terrain lies on the
							// touched tile and its type matches the brush. Several matching parts
							// can each place a clone on the same tile.
							if (m_BuilderMode.GridHandler.GetTileFromWorldPosition(allTerrains[i].transform.position) == tile && allTerrains[i].TerrainType == m_PaintedGridObject.TerrainComponent.TerrainType)
							{
								GridObject clone = m_PaintedGridObject.GetClone();
								clone.transform.position = tile.transform.position;
								clone.SnapToGrid(false);

								hasDrawn = true;
							}
						}
					}
					else
					{
						//Draw on a blueprint single terrain slot
						if (tile.GhostObject.TerrainComponent.TerrainType == m_PaintedGridObject.TerrainComponent.TerrainType)
						{
							GridObject clone = m_PaintedGridObject.GetClone();
							clone.transform.position = tile.transform.position;
							clone.SnapToGrid(false);

							hasDrawn = true;
						}
					}
				}
				else//Draw on a filled blueprint terrain slot
				{
					MultiTerrainComponent multiTerrain = tile.GhostObject.TerrainComponent as MultiTerrainComponent;

					if (tile.SnappedObject is MultiGridObject && multiTerrain != null)
					{
						List<TerrainComponent> allTerrains = multiTerrain.Terrains;
						for (int i = 0; i < allTerrains.Count; i++)
						{
							if (m_BuilderMode.GridHandler.GetTileFromWorldPosition(allTerrains[i].transform.position) == tile && allTerrains[i].TerrainType == m_PaintedGridObject.TerrainComponent.TerrainType)
							{
								GridObject clone = m_PaintedGridObject.GetClone();
								clone.transform.position = tile.transform.position;

								clone.DoTerrainSwap(tile.SnappedObject);

								// Every swap that fills a blueprint slot is followed by a
								// completion check.
								SingletonComponent<BlueprintController>.Instance.CheckCompletion();

								hasDrawn = true;
							}
						}
					}
					else
					{
						// Only a filled slot that is not terrain is swapped. A plain terrain
						// already on the slot is kept.
						if (tile.SnappedObject.GridObjectType != GameEnums.eGridObjectType.TERRAIN && tile.GhostObject.TerrainComponent.TerrainType == m_PaintedGridObject.TerrainComponent.TerrainType)
						{
							GridObject clone = m_PaintedGridObject.GetClone();
							clone.transform.position = tile.transform.position;

							clone.DoTerrainSwap(tile.SnappedObject);

							SingletonComponent<BlueprintController>.Instance.CheckCompletion();

							hasDrawn = true;
						}
					}
				}
			}
		}
		else//Classic mode
		{
			//Build an item / Swap terrain while in Classic mode
			if (tile.SnappedObject != null)
			{
				if (tile.SnappedObject.TerrainComponent != null)
				{//Destroy the previous terrain and replace it
					// A tile that already has the same single terrain is left alone. Multi-terrain
					// objects are always swapped, because the type check reads only the component
					// on the snapped object.
					if (tile.SnappedObject.TerrainComponent.TerrainType != m_PaintedGridObject.TerrainComponent.TerrainType || tile.SnappedObject is MultiGridObject)
					{
						GridObject clone = m_PaintedGridObject.GetClone();
						clone.transform.position = tile.transform.position;
						clone.DoTerrainSwap(tile.SnappedObject);

						// Runs after the swap, so roaming objects take their height from the
						// anchor of the new terrain.
						RepositionRoamingObjects(tile);

						hasDrawn = true;
					}
				}
			}
			else
			{//Snap a terrain on an empty slot
				GridObject clone = m_PaintedGridObject.GetClone();
				clone.transform.position = tile.transform.position;
				clone.SnapToGrid(false);

				hasDrawn = true;
			}
		}

		return hasDrawn;
	}

	protected void RepositionRoamingObjects(Tile tile)
	{
		if (tile.SnappedObject == null || tile.SnappedObject.TerrainComponent == null || tile.SnappedObject.TerrainComponent.ObjectAnchor == null)
		{
			return;
		}
		
		//Adjust all the roaming objects on the painted tile
		List<GridObject> gridObjects = m_BuilderMode.FreeGridObjects;
		for (int i = 0; i < gridObjects.Count; ++i)
		{
			if (gridObjects[i] == null)
			{
				continue;
			}

			if (tile == m_BuilderMode.GridHandler.GetTileFromWorldPosition(gridObjects[i].transform.position))
			{
				gridObjects[i].transform.DOLocalMoveY(tile.SnappedObject.TerrainComponent.ObjectAnchor.position.y, ROAMING_OBJECT_ANIMATION_DURATION);
			}
		}
	}

	protected void DrawHintTerrain(Tile tile)
	{
		var keys = m_HintTileIndexToGridObjects.Keys.ToList();
		for (int i = 0; i < keys.Count; i++)
		{
			int key = keys[i];
			// A tile that already has a preview is skipped. Without this, Add below would throw on
			// the duplicate TileIndex key.
			if (key == tile.TileIndex && m_HintTileIndexToGridObjects[key] != null)
			{
				return;
			}
		}

		// In blueprint mode there is no preview on a ghost slot of another terrain, matching the
		// rule in DrawTerrain.
		if (ToolProvider.GetCurrentBuilderMode().IsBlueprint && tile.GhostObject != null && tile.GhostObject.TerrainComponent != null && tile.GhostObject.TerrainComponent.TerrainType != m_PaintedGridObject.TerrainComponent.TerrainType)
		{
			return;
		}

		//Instantiate terrain
		GridObject clone = m_PaintedGridObject.GetClone();

		// The terrain under the preview is hidden so the preview does not overlap it.
		// RemoveHintTerrains turns it back on.
		clone.transform.position = tile.AttachedObjectsAnchor.position;

		if (tile.SnappedObject != null && tile.SnappedObject.TerrainComponent != null)
		{
			//Check for multi terrain
			if (tile.SnappedObject.TerrainComponent is MultiTerrainComponent)
			{
				MultiTerrainComponent mlti = tile.SnappedObject.TerrainComponent as MultiTerrainComponent;
				for (int k = 0; k < mlti.Terrains.Count; k++)
				{
					// Exact vector equality finds the part that sits on this tile. A part offset
					// even slightly stays visible.
					if (mlti.Terrains[k].transform.position == tile.transform.position)
					{
						mlti.Terrains[k].TerrainVisualAnchor.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				tile.SnappedObject.TerrainComponent.TerrainVisualAnchor.gameObject.SetActive(false);
			}
		}
		else if (ToolProvider.GetCurrentBuilderMode().IsBlueprint && tile.GhostObject != null && tile.GhostObject.TerrainComponent != null && tile.GhostObject.TerrainComponent.TerrainVisualAnchor != null)
		{
			tile.GhostObject.TerrainComponent.TerrainVisualAnchor.gameObject.SetActive(false);
		}

		// The key is the tile index, so RemoveHintTerrains can find the tile again and restore its
		// visuals.
		m_HintTileIndexToGridObjects.Add(tile.TileIndex, clone);
	}

	protected void RemoveHintTerrains()
	{
		if (m_HintTileIndexToGridObjects != null && m_HintTileIndexToGridObjects.Count > 0 && ToolProvider.GetCurrentBuilderMode() != null)
		{
			var keys = m_HintTileIndexToGridObjects.Keys.ToList();
			for (int i = 0; i < keys.Count; i++)
			{
				int key = keys[i];
				var tile = ToolProvider.GetCurrentBuilderMode().GetTileByIndex(key);
				if (tile != null && tile.SnappedObject != null && tile.SnappedObject.TerrainComponent != null)
				{
					//Check for multi terrain
					if (tile.SnappedObject.TerrainComponent is MultiTerrainComponent)
					{
						MultiTerrainComponent mlti = tile.SnappedObject.TerrainComponent as MultiTerrainComponent;
						// Every part of a multi terrain is shown again, not only the one that was
						// hidden.
						for (int k = 0; k < mlti.Terrains.Count; k++)
						{
							if (mlti.Terrains[k] != null)
							{
								var multiComponent = mlti.Terrains[k];
								if (multiComponent != null)
								{
									multiComponent.TerrainVisualAnchor.gameObject.SetActive(true);
								}
							}
						}
					}
					else if (tile.SnappedObject.TerrainComponent.TerrainVisualAnchor != null)
					{
						tile.SnappedObject.TerrainComponent.TerrainVisualAnchor.gameObject.SetActive(true);
					}
				}
				else if (ToolProvider.GetCurrentBuilderMode().IsBlueprint && tile != null && tile.GhostObject != null && tile.GhostObject.TerrainComponent != null && tile.GhostObject.TerrainComponent.TerrainVisualAnchor != null)
				{
					tile.GhostObject.TerrainComponent.TerrainVisualAnchor.gameObject.SetActive(true);
				}

				if (m_HintTileIndexToGridObjects[key] != null)
				{
					Destroy(m_HintTileIndexToGridObjects[key].gameObject);
					m_HintTileIndexToGridObjects.Remove(key);
				}
			}
			// Clears entries whose preview object was already destroyed, since those were skipped
			// by the Remove above.
			m_HintTileIndexToGridObjects.Clear();
		}
	}

	protected void RegisterTouchComponent()
	{
		// Swallowing, single touch and high priority keep other handlers from getting the same
		// touch while painting.
		m_TouchComponent = new TouchableComponent(this, true);
		m_TouchComponent.getTouchHandler().m_swallowsTouches = true;
		m_TouchComponent.getTouchHandler().m_HandleMultipleTouch = false;
		m_TouchComponent.getTouchHandler().priority = TouchHandler.Priority.High;
		m_TouchComponent.RegisterTouchComponent();
	}

	protected void UnregisterTouchComponent()
	{
		if (m_TouchComponent != null)
		{
			m_TouchComponent.UnregisterTouchComponent();
		}
	}

	protected void ActivatePainter(bool isActive)
	{
		// Activation is refused during the gear collection sequence. Deactivation always goes
		// through.
		if (isActive && Global.UpsellHelper.IsPlayingGearCollectionSequence)
		{
			return;
		}
		m_IsActive = isActive;

		if (!isActive)
		{
			m_IsPainting = false;
		}

		if (m_Collider != null)
		{
			m_Collider.enabled = isActive;
		}
	}

	protected bool CheckForDraw(TouchEvent evt)
	{
		Ray ray           = m_BuilderMode.BuilderCamera.Camera.ScreenPointToRay(evt.position);
		RaycastHit rayHit = new RaycastHit();
		// The raycast hits only the GridPainter layer. On a miss, rayHit.point stays at its
		// default, and the bounds check decides.
		int layerNumber   = 1 << LayerMask.NameToLayer(PAINTER_LAYER_ID);
		Physics.Raycast(ray, out rayHit, float.MaxValue, layerNumber);

		if (m_BuilderMode.GridHandler.IsPointWithinGridBound(rayHit.point))
		{
			Tile tile = m_BuilderMode.GridHandler.GetTileFromWorldPosition(rayHit.point);
			if (tile != null)
			{
				if (!m_IsPaitingHint)
				{
					Draw(tile);
				}
				else
				{
					DrawHintTerrain(tile);
				}

				return true;
			}
		}

		return false;
	}

	//Note: The following section is a workaround in existing logic which doesn't consider the case for touches that consist of just TouchDown and TouchReleased.
	//      This allows TouchDown and TouchReleased to originate from different game objects or areas of the screen, and still allow the painting of tiles. TouchMoved
	//      will be triggered for all cases (sometimes even reporting TouchDown as TouchMoved).
	protected void TryTriggerTouchDraggingOverCollider()
	{
		//Simulate a touch over the screen. Note that currently dragging across the screen from the tray will only return TouchReleased and not touch moved (if ended over the collider). Detect a "touch moved" by ending the current touch attempt, and starting a new one
		Vector3 touchPosition = Vector3.zero;
		// Real touches are checked first. The mouse branch is used only when no touch is present,
		// so a device that has both does not simulate twice in one frame.
		if (Input.touchCount > 0)
		{
			Touch[] touches = Input.touches;
			for (int i = 0; i < touches.Length; ++i)
			{
				if (touches[i].phase == TouchPhase.Stationary || touches[i].phase == TouchPhase.Moved)//Detect if we are still touching the screen (TouchPhase.Stationary) or if the touch moved across the screen (touch position changed)
				{
					touchPosition = touches[i].position;

					//Check colliders
					Ray ray           = m_BuilderMode.BuilderCamera.Camera.ScreenPointToRay(touchPosition);
					RaycastHit rayHit = new RaycastHit();
					int layerNumber   = 1 << LayerMask.NameToLayer(PAINTER_LAYER_ID);
					Physics.Raycast(ray, out rayHit, float.MaxValue, layerNumber);

					if (m_BuilderMode.GridHandler.IsPointWithinGridBound(rayHit.point))
					{
						// Setting i past the end ends the loop after the first touch found over
						// the grid, so the release and press are simulated at most once per frame.
						i = touches.Length;//Break from purposefully nested for loops (we found a touch over the grid that is "stationary" or "moved")

						//Note: This is in place to allow for setups where TOUCH_BEGAN and TOUCH_ENDED might occur on different game objects
						(SingletonComponent<TouchManager>.Instance as CustomTouchManager).SimulateTouchReleaseAndTouchDown();//This is a very manual way of handling things, but the general logic is a bit all over the place so a lot of special cases have to be noted and handled
					}
				}
			}
		}
		else if (Input.GetMouseButton(0))
		{
			touchPosition = Input.mousePosition;

			Ray ray           = m_BuilderMode.BuilderCamera.Camera.ScreenPointToRay(touchPosition);
			RaycastHit rayHit = new RaycastHit();
			int layerNumber   = 1 << LayerMask.NameToLayer(PAINTER_LAYER_ID);
			Physics.Raycast(ray, out rayHit, float.MaxValue, layerNumber);

			if (m_BuilderMode.GridHandler.IsPointWithinGridBound(rayHit.point))
			{
				//Note: This is in place to allow for setups where TOUCH_BEGAN and TOUCH_ENDED might occur on different game objects
				(SingletonComponent<TouchManager>.Instance as CustomTouchManager).SimulateTouchReleaseAndTouchDown();//This is a very manual way of handling things, but the general logic is a bit all over the place so a lot of special cases have to be noted and handled
			}
		}
	}

	/// <summary>
	/// Called at the start of every touch handler. A hint-driven call only resets the flag, so the
	/// next non-hint touch clears the hint state and destroys the preview tiles.
	/// </summary>
	protected void TryInterruptHint()
	{
		if (m_IsComingFromHint)
		{
			m_IsComingFromHint = false;
			return;// We don't want to interrupt the hint if we are comping from the hint pipeline. Else, we want to interrupt the hint
		}
		m_IsPaitingHint     = false;
		m_IsComingFromHint  = false;//In case we were entering HINT mode from touch input (check TOP ToolHintController.cs for more information)
		RemoveHintTerrains();
	}

//Touches
	public virtual bool OnTouchBegan(TouchEvent evt)
	{
		if (!m_IsActive || Global.UpsellHelper.IsPlayingGearCollectionSequence)
		{
			return false;
		}

		// Hint-driven positions are used as they are. Plain input is shifted by
		// NON_HINT_PAINTER_OFFSET, so the painted tile sits up and to the left of the finger. This
		// happens before TryInterruptHint clears the flag.
		if (!m_IsComingFromHint)
		{
			evt.position += NON_HINT_PAINTER_OFFSET;//In some special cases we come here from the ToolHint state, so we need to get out of it
		}

		TryInterruptHint();

		// A locked item still starts the touch effect and sound below and still returns true. Only
		// the drawing is skipped, and m_IsPainting stays false.
		if (GenericFunctions.IsItemLockedInStore(m_PaitingObjectId.AssetNameToEnum()))
		{//We don't want to paint locked items
		}
		else if (CheckForDraw(evt))
		{
			m_IsPainting = true;

			if (m_OnPaintingStarted != null && !m_IsPaitingHint)
			{
				m_OnPaintingStarted();
			}
		}

		if (!m_IsPaitingHint)
		{
			m_TouchEffect.ActivateEffect(evt.position);
		}

		//Terrain sound fx
		if (m_PaintedGridObject != null && m_PaintedGridObject.TerrainComponent != null && TERRAIN_CREATION_SFXS.ContainsKey(m_PaintedGridObject.TerrainComponent.TerrainType) && !AudioManager.Instance.IsLoopingSFXPlaying(PAINTER_SFX_LOOP_TAG) && !m_IsPaitingHint)
		{ 
			TERRAIN_CREATION_SFXS[m_PaintedGridObject.TerrainComponent.TerrainType].PlayLoopingSFX();
		}

		// Always returns true once active, so the touch is claimed even when nothing was drawn or
		// the point missed the grid.
		return true;
	}

	public virtual void OnTouchMoved(TouchEvent evt)
	{
		if (!m_IsComingFromHint)
		{
			evt.position += NON_HINT_PAINTER_OFFSET;//In some special cases we come here from the ToolHint state, so we need to get out of it
		}

		TryInterruptHint();

		// Unlike OnTouchBegan, a move sets no m_IsPainting. It only draws and raises
		// m_OnPaintingStarted again on each successful draw, so listeners can receive it many
		// times in one stroke.
		if (m_IsActive && !GenericFunctions.IsItemLockedInStore(m_PaitingObjectId.AssetNameToEnum()))
		{
			if (CheckForDraw(evt))
			{
				if (m_OnPaintingStarted != null && !m_IsPaitingHint)
				{
					m_OnPaintingStarted();
				}
			}
		}

		// The touch effect follows the finger only when active and not hinting. The else branch
		// also stops the loop sound whenever the painter is inactive, not only when a hint is
		// running.
		if (!m_IsPaitingHint && m_IsActive)
		{
			// Show the touch effect above the finger.
			m_TouchEffect.ActivateEffect(evt.position);
		}
		else
		{// Stop terrain sound when hint is triggered
			if (AudioManager.Instance.IsLoopingSFXPlaying(PAINTER_SFX_LOOP_TAG))
			{
				AudioManager.Instance.StopLoopingSFX(PAINTER_SFX_LOOP_TAG, false);
			}
		}
	}

	public virtual void OnTouchEnded(TouchEvent evt)
	{
		TryInterruptHint();
		// Hint flags are reset only while active. When inactive they keep their values until the
		// next touch runs TryInterruptHint.
		if (m_IsActive)
		{
			m_IsPainting = false;

			if (m_OnPaintingStopped != null && !m_IsPaitingHint)
			{
				m_OnPaintingStopped();
			}

			if (!m_IsPaitingHint && m_TouchEffect != null && m_TouchEffect.gameObject != null)
			{
				m_TouchEffect.MoveEffect(evt.position);
				m_TouchEffect.StopEffect();
			}

			m_IsPaitingHint     = false;
			m_IsComingFromHint  = false;
		}

		// The sound is stopped even when inactive, so a loop started before deactivation does not
		// keep playing.
		if (AudioManager.Instance.IsLoopingSFXPlaying(PAINTER_SFX_LOOP_TAG))
		{// Stop terrain sound fx when stop painting
			AudioManager.Instance.StopLoopingSFX(PAINTER_SFX_LOOP_TAG, false);
		}
	}
}
