using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelraTia.Extensions;

/// <summary>
/// Handles location logic for anything placed on the grid.
/// </summary>
public class TerrainComponent : GridObjectComponent
{
	#region Constants
	/// <summary>
	/// The effect is placed 90% of the way from the build camera to the drag point, so with the
	/// camera 20 units away it sits 18 units out, just in front of the dragged tile.
	/// </summary>
	private const float DRAG_OUT_EFFECT_OFFSET_RATIO	= 0.9f;
	private const float DRAG_OUT_EFFECT_CLAMP_MAX		= 1f;
	/// <summary>
	/// Zoom ratios below 0.67 are raised to 0.67 so the effect scale never drops under 0.67 * 1.5 =
	/// 1.0; the top clamp caps it at 1.5.
	/// </summary>
	private const float DRAG_OUT_EFFECT_CLAMP_MIN		= 0.67f;
	private const float DRAG_OUT_EFFECT_ADJUSTED_FACTOR	= 1.5f;

	private const string GHOST_TERRAIN_COMPONENT_PATH	= "Prefabs/GridObjects/Terrain/Ghost";
	private const float WATER_TILES_GHOST_HEIGHT		= 0.28f;
	#endregion

	#region Fields
	/// <summary>
	/// Anchor where visuals are loaded
	/// </summary>
	[SerializeField]
	protected Transform m_ObjectAnchor;

	[SerializeField]
	protected Collider m_Collider = null;

	[SerializeField]
	protected Transform m_TerrainVisualAnchor;

	[SerializeField]
	protected WeatherComponent m_WeatherComponent;

	/// <summary>
	/// The mesh handler for this terrain.
	/// </summary>
	[SerializeField]
	protected TerrainMeshHandler m_TerrainMeshHandler;

	/// <summary>
	/// Reference to the particle effect that should turn on with the terrain gets dragged.
	/// </summary> 
	[SerializeField]
	protected ParticleSystem m_ParticleSystemOnDrag;

    [SerializeField]
    protected GameObject m_DragOutOfTrayEffect;

	[SerializeField]
	public bool m_IsHalfTile;

	[SerializeField]
	protected GameEnums.eTerrainType		m_TerrainType	= GameEnums.eTerrainType.SHORT_GREEN_GRASS;
	/// <summary>
	/// Only initialised here; nothing in this class adds to or reads the list.
	/// </summary>
	protected List<Renderer>				m_DragGFXRenderers	= new List<Renderer>();					// Cache renderers for the 2d drag image

	protected GridObject			m_WeatherPreviewGridObject;
	/// <summary>
	/// Not assigned anywhere in this class.
	/// </summary>
	protected GhostTerrain			m_GhostObject; 									// 2d image ghost game object that follows touch input around
	#endregion

	#region Properties
	public Transform TerrainVisualAnchor { get { return m_TerrainVisualAnchor; } }
	public Collider Collider { get { return m_Collider; } }

	public Transform ObjectAnchor
	{
		get 
		{ 
			return m_ObjectAnchor; 
		}
	}

	/// <summary>
	/// Child component with weather controller
	/// </summary>
	protected WeatherComponent WeatherComponent
	{
		get
		{
			return m_WeatherComponent;
		}
	}

	/// <summary>
	/// Type of terrain component
	/// </summary>
	public GameEnums.eTerrainType TerrainType
	{
		get
		{
			return m_TerrainType;
		}
		set
		{
			m_TerrainType = value;
		}
	}

	public bool  DeactivateOnVisualsLoaded
	{
		get;
		set;
	}

	#endregion Properties

	#region Base Methods
	public override void SetParentGridObject(GridObject gridObject)
	{
		base.SetParentGridObject(gridObject);

		if(m_WeatherComponent != null)
		{
			m_WeatherComponent.SetParentGridObject(gridObject);
		}
	}

	public override void OnGridObjectPlaced(GridHandler gridHandler)
	{
		if(m_TerrainVisualAnchor != null && m_TerrainVisualAnchor.gameObject != null)
        {
			m_TerrainVisualAnchor.gameObject.SetActive(true);
        }

		base.OnGridObjectPlaced(gridHandler);

		if(m_WeatherComponent != null)
		{
			m_WeatherComponent.OnGridObjectPlaced(gridHandler);
		}

		// The anchor was already shown above; this second pass runs after the base and weather
		// handlers and only for TERRAIN objects, so it puts the visual back if one of them hid it.
		if(m_TerrainVisualAnchor != null && this.GridObject != null && this.GridObject.GridObjectType == GameEnums.eGridObjectType.TERRAIN)
		{
			m_TerrainVisualAnchor.gameObject.SetActive(true);
		}

		if(m_ParticleSystemOnDrag != null)
        {
			// Clearing as well as stopping removes drag particles already in flight, so none are
			// left over the placed tile.
			m_ParticleSystemOnDrag.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

		if(m_DragOutOfTrayEffect != null)
		{
			m_DragOutOfTrayEffect.SetActive(false);
			// The tray effect is only meant for the first drag, so it is destroyed on placement;
			// later drags find it null and skip every effect step.
			GameObject.Destroy(m_DragOutOfTrayEffect);
		}
	}

	public override void OnGridObjectRemoved(GridHandler gridHandler)
	{
		base.OnGridObjectRemoved(gridHandler);

		if(m_WeatherComponent != null)
		{
			m_WeatherComponent.OnGridObjectRemoved(gridHandler);
		}
	}

	/// <summary>
	/// Updates the terrain mesh for the current terrain type.
	/// </summary>
	public virtual void UpdateTerrainMesh()
	{
		if (m_TerrainMeshHandler != null)
		{
			var terrainMeshKey = m_TerrainType.ToString().EnumToAssetName();
			m_TerrainMeshHandler.UpdateTerrainMesh(terrainMeshKey);
		}
	}

	/// <summary>
	/// Sets the in dragging mode.
	/// </summary>
	/// <param name="isDragged">If set to <c>true</c> the terrain is set in dragging mode.</param>
	/// <param name="isSpawnedFromTray">If set to <c>true</c> the piece has been dragged from the tray.</param>
	public override void SetInDraggingMode(bool isDragged, bool isSpawnedFromTray = false)
	{
		base.SetInDraggingMode(isDragged, isSpawnedFromTray);

		// Tiles spawned from the tray get no weather particles here; only tiles picked up from the
		// grid do.
		if(!isSpawnedFromTray)
			TurnOnWeatherParticles();

		//We are are dragging a planted tile out of the tray. Make sure the mesh is disabled until touch is released
        if(isDragged && isSpawnedFromTray && m_TerrainVisualAnchor != null && this.GridObject.GridObjectType == GameEnums.eGridObjectType.TERRAIN)
		{
			m_TerrainVisualAnchor.gameObject.SetActive(false);
		}

        if(m_DragOutOfTrayEffect != null && isSpawnedFromTray)
        {
            // The effect is switched off and back on across a frame boundary rather than just
            // enabled, so its particles start fresh.
            StartCoroutine(TurnOnDragOutEffectWithADelay());
        }
	}

	/// <summary>
	/// Turns on weather particles for this terrain.
	/// </summary>
	public void TurnOnWeatherParticles()
	{
		if(m_ParticleSystemOnDrag != null)
		{
			m_ParticleSystemOnDrag.Play();
		}
	}
	#endregion

	#region Dragging
	public virtual void OnNewTerrainDragged(Vector3 nextPosition)
	{
		// Preview logic only applies to new terrain pulled from the tray; drags of placed tiles
		// and non-terrain objects do nothing here.
		if(this.GridObject == null || !this.GridObject.IsDraggedOutOfTray || this.GridObject.GridObjectType != GameEnums.eGridObjectType.TERRAIN)
			return;

		this.GridObject.BuilderMode.WeatherController.StopWeatherEffects(false);
		Tile tileToCheck = null;

		if(ToolProvider.GetCurrentBuilderMode().GridHandler.IsPointWithinGridBound(nextPosition, true))
		{
			tileToCheck = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(nextPosition);
		}

		if(tileToCheck != null)
		{
			//Handle if the tile we are checking has a snapped object. 
			if(tileToCheck.SnappedObject != null)
			{
				// Dragged onto a different occupied tile: the old preview target is restored
				// first, and the new tile is only picked up on the next call once the preview
				// reference is null.
				if(m_WeatherPreviewGridObject != null && tileToCheck.SnappedObject != m_WeatherPreviewGridObject)
				{
					if(m_WeatherPreviewGridObject.TerrainComponent is MultiTerrainComponent)
					{
						(m_WeatherPreviewGridObject.TerrainComponent as MultiTerrainComponent).ResetTerrains();

						// Multi-terrain targets draw the preview themselves, so this component
						// goes back under its own grid object and stays hidden.
						transform.SetParent(this.GridObject.transform);
						transform.ResetLocalPosition();

						TerrainVisualAnchor.gameObject.SetActive(false);
					}
					else
					{
						m_WeatherPreviewGridObject.TerrainComponent.TerrainVisualAnchor.gameObject.SetActive(true);
					}

					m_WeatherPreviewGridObject = null;
				}
				//This if check is to make sure you don't stop the weather effect on the same tile repeatedly. Stops the visual ghost from spazzing out. 						
				else if (m_WeatherPreviewGridObject == null)
				{
					if(tileToCheck.SnappedObject.TerrainComponent is MultiTerrainComponent)
					{
						m_WeatherPreviewGridObject = tileToCheck.SnappedObject;

						(tileToCheck.SnappedObject.TerrainComponent as MultiTerrainComponent).PreviewTerrains(this);

						transform.SetParent(this.GridObject.transform);
						transform.ResetLocalPosition();

						TerrainVisualAnchor.gameObject.SetActive(false);
					}
					else if(tileToCheck.SnappedObject.TerrainComponent.TerrainVisualAnchor != null)
					{
						m_WeatherPreviewGridObject = tileToCheck.SnappedObject;
						m_WeatherPreviewGridObject.TerrainComponent.TerrainVisualAnchor.gameObject.SetActive(false);

						TerrainVisualAnchor.gameObject.SetActive(true);

						// Over a single-terrain tile the dragged visual takes the placed tile's
						// spot and hides it, so the player sees the result before dropping.
						transform.position = m_WeatherPreviewGridObject.TerrainComponent.transform.position;
						// Parented to the target while previewing; every exit path below must
						// re-parent to this grid object before the target is changed or removed.
						transform.SetParent(m_WeatherPreviewGridObject.transform, true);
					}
				}
			}
			//We have a tile but no placed grid object on this tile
			else if(tileToCheck != null && tileToCheck.SnappedObject == null)
			{
				//Set our current overlapping object back to being visible because we are off it now
				if(m_WeatherPreviewGridObject != null)
				{
					if(m_WeatherPreviewGridObject.TerrainComponent is MultiTerrainComponent)
					{
						(m_WeatherPreviewGridObject.TerrainComponent as MultiTerrainComponent).ResetTerrains();
					}
					else
					{
						m_WeatherPreviewGridObject.TerrainComponent.TerrainVisualAnchor.gameObject.SetActive(true);
					}
					m_WeatherPreviewGridObject = null;
				}

				//Update our position to the same as this terrain tile however don't set it as the parent yet. 
                this.GridObject.transform.position = tileToCheck.transform.position;

				//Move the child back to the actual GridObject
				transform.SetParent(this.GridObject.transform);
				transform.ResetLocalPosition();

				//Make sure we are visible
				TerrainVisualAnchor.gameObject.SetActive(true);
			}
		}
		//Not over any tiles, make sure we stop our weather effect and turn back on the visual tile
		else
		{
			if(m_WeatherPreviewGridObject != null)
			{
				if(m_WeatherPreviewGridObject.TerrainComponent is MultiTerrainComponent)
				{
					(m_WeatherPreviewGridObject.TerrainComponent as MultiTerrainComponent).ResetTerrains();
				}
				else
				{
					m_WeatherPreviewGridObject.TerrainComponent.TerrainVisualAnchor.gameObject.SetActive(true);
				}
				m_WeatherPreviewGridObject = null;
			}

			//Make sure we are parented to the grid object
			transform.SetParent(this.GridObject.transform);
			transform.ResetLocalPosition();

			//And since we are not over a tile, but not off the board we turn off the terrain visual to signify a failed position
			TerrainVisualAnchor.gameObject.SetActive(false);

		}

        // Update drag effect position (if any)
        if( (m_DragOutOfTrayEffect != null) && m_DragOutOfTrayEffect.activeSelf )
        {
            Vector3 dragVector = nextPosition - ToolProvider.GetCurrentBuilderMode().GridHandler.BuildCamera.transform.position;
            // normalized * magnitude equals dragVector, so this is the camera position plus 90% of
            // the offset.
            Vector3 dragOutEffectPosition = ToolProvider.GetCurrentBuilderMode().GridHandler.BuildCamera.transform.position + dragVector.normalized * dragVector.magnitude * DRAG_OUT_EFFECT_OFFSET_RATIO;
            // Height is kept as it was; only X and Z follow the drag.
            m_DragOutOfTrayEffect.transform.position = new Vector3(dragOutEffectPosition.x, m_DragOutOfTrayEffect.transform.position.y, dragOutEffectPosition.z);

            //Clamp the distance to the camera between 1 and .67. Otherwise it will get too large or too small based on camera zoom.
            float scaleBonus = Mathf.Clamp(ToolProvider.GetCurrentBuilderMode().BuilderCamera.Current01ZoomRatio, DRAG_OUT_EFFECT_CLAMP_MIN, DRAG_OUT_EFFECT_CLAMP_MAX) * DRAG_OUT_EFFECT_ADJUSTED_FACTOR;
            m_DragOutOfTrayEffect.transform.localScale = new Vector3(scaleBonus, 1, scaleBonus);
        }
    }

	/// <summary>
	/// Every preview target is restored and the visual hidden on release, whatever tile the touch
	/// ended on.
	/// </summary>
	public virtual void OnNewTerrainGridObjectTouchEnd()
	{
		if(m_WeatherPreviewGridObject != null)
		{
			if(m_WeatherPreviewGridObject.TerrainComponent is MultiTerrainComponent)
			{
				(m_WeatherPreviewGridObject.TerrainComponent as MultiTerrainComponent).ResetTerrains();
			}
			else
			{
				m_WeatherPreviewGridObject.TerrainComponent.TerrainVisualAnchor.gameObject.SetActive(true);
			}
			m_WeatherPreviewGridObject = null;
		}

		if(this.GridObject != null)
		{
			//Move the child back to the actual GridObject
			transform.SetParent(this.GridObject.transform);
			transform.ResetLocalPosition();
		}

		//And turn off the visual version
		TerrainVisualAnchor.gameObject.SetActive(false);

		//Turn off drag effect
		if(m_DragOutOfTrayEffect != null)
        {
			m_DragOutOfTrayEffect.SetActive(false);
		}

        if(this.GridObject != null && this.GridObject.BuilderMode != null && this.GridObject.BuilderMode.WeatherController != null)
        {
            // Weather particles were stopped at the start of each drag step and resume only after
            // the touch ends.
            this.GridObject.BuilderMode.WeatherController.PlayParticulesEffect();
        }
	}
	#endregion

	#region Shadow
	public void EnableTerrainCastShadow()
	{
		if(AllRenderers != null)
		{
			for(int i = 0; i < AllRenderers.Count; i++)
			{
				if(AllRenderers[i] != null)
				{
					AllRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
				}
			}
		}
	}

	public void DisableTerrainCastShadow()
	{
		if(AllRenderers != null)
		{
			for(int i = 0; i < AllRenderers.Count; i++)
			{
				if(AllRenderers[i] != null)
				{
					AllRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				}
			}
		}
	}
	#endregion

    #region Tranform effects

    /// <summary>
    /// Must be started from a live object; the effect must not be null, as the caller checks.
    /// </summary>
    private IEnumerator TurnOnDragOutEffectWithADelay()
    {
        // Turn off particules for one frame
        m_DragOutOfTrayEffect.SetActive(false);

        // Wait for the frame to end
        yield return new WaitForEndOfFrame();

        // Turn on particules
        m_DragOutOfTrayEffect.SetActive(true);
    }
    #endregion
}
