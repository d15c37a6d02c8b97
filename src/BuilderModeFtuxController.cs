/*
 * Runs the builder-mode first-time tutorial as a chain of step behaviours held in a serialized
 * list. Initialize reads the saved step type and picks the matching behaviour, and it marks free,
 * unlocked and default-pack items as tried. StartFtuxBehaviour must be called after Initialize,
 * because it reads m_CurrentBehaviour.FtuxType, then stores the UI controllers and activates that
 * step. Each active step reports its end through m_OnBehaviourEnded with the next step type. The
 * controller then saves that type and the grid and activates the next step, or, on NONE, completes
 * the tutorial, restores input and raises m_OnFtuxCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelraTia.Extensions;
using TelraTia.PackDefinitionModule;
using TelraTia.IxteLio;
using UnityEngine;

public class BuilderModeFtuxController : MonoBehaviour
{
	public Action m_OnFtuxCompleted;

	[Header("Other Components")]
	[SerializeField]
	private FtuxProgressionPanel m_FtuxProgressionPanel;
	/// <summary>
	/// Null until Initialize finds a behaviour matching the saved type, and null again after
	/// CompleteFtux; FtuxActivated, CurrentFtuxType and dropped-object validation all depend on it.
	/// </summary>
	private BaseBuilderModeFtuxBehaviour m_CurrentBehaviour;
	private GameUIController m_GameUIController;
	private BuilderScrollItemController m_BuilderScrollItemController;
	/// <summary>
	/// Updated each time a step ends; until the first step ends in this session it holds the enum's
	/// default value.
	/// </summary>
	private GameEnums.eBuilderModeFTUXType m_LastCompletedFtuxTypeInThisGameSession;

	[Header ("Builder Mode FTUX Behaviours")]
	[SerializeField]
	private List<BaseBuilderModeFtuxBehaviour> m_FtuxBehaviours = new List<BaseBuilderModeFtuxBehaviour>();

	public bool FtuxActivated
	{
		get
		{
			return m_CurrentBehaviour != null;
		}
	}

	public BaseBuilderModeFtuxBehaviour CurrentFtuxBehaviour
	{
		get
		{
			return m_CurrentBehaviour;
		}
	}

	public GameEnums.eBuilderModeFTUXType CurrentFtuxType
	{
		get
		{
			if (FtuxActivated)
			{
				return m_CurrentBehaviour.FtuxType;
			}
			return GameEnums.eBuilderModeFTUXType.NONE;
		}
	}

	public GameUIController GameUIController
	{
		get
		{
			return m_GameUIController;
		}
	}

	public BuilderScrollItemController BulderScrollItemController
	{
		get
		{
			return m_BuilderScrollItemController;
		}
	}

	/// <summary>
	/// This and OpenTrayOnStart dereference the current behaviour, so read them only while
	/// FtuxActivated is true.
	/// </summary>
	public GameEnums.eGridObjectType InitialTrayType
	{
		get
		{
			return m_CurrentBehaviour.InitialTrayType;
		}
	}

	public bool OpenTrayOnStart
	{
		get
		{
			return m_CurrentBehaviour.OpenTrayOnStart;
		}
	}

	public GameEnums.eBuilderModeFTUXType LastCompletedFtuxBehaviourTypeThisGameSession
	{
		get { return m_LastCompletedFtuxTypeInThisGameSession; }
	}

	public FtuxProgressionPanel FtuxProgressionPanel
	{
		get{ return m_FtuxProgressionPanel; }
	}

	/// <summary>
	/// Clears the completion delegate so this destroyed component keeps no references to its
	/// subscribers.
	/// </summary>
	protected void OnDestroy()
	{
		m_OnFtuxCompleted = null;
	}

	public void Initialize()
	{
		// Falls back to PLACE_ENGINE when nothing is saved, so a fresh save starts at that step;
		// the parse ignores case and throws if the stored text names no member.
		string text = SaveManager.Instance.Load("LastSavedFtuxBehaviourType", GameEnums.eBuilderModeFTUXType.PLACE_ENGINE.ToString());
		GameEnums.eBuilderModeFTUXType type = (GameEnums.eBuilderModeFTUXType)Enum.Parse(typeof(GameEnums.eBuilderModeFTUXType), text, true);
		// Every behaviour gets a back-reference to this controller. If two share the saved type,
		// the later one in the list wins.
		for (int i = 0; i < m_FtuxBehaviours.Count; i++)
		{
			m_FtuxBehaviours[i].FtuxController = this;
			if (m_FtuxBehaviours[i].FtuxType == type)
			{
				m_CurrentBehaviour = m_FtuxBehaviours[i];
			}
		}
		IList<string> freeAndUnlockedItems = Singleton<WinnableObjectManager>.Instance.FreeAndUnlockedItems;
		IList<string> packItems = GetPackItems("DEFAULT_TERRAINS_AND_TRACKS");
		// Adds the classic engine's asset name so that it is also marked as tried.
		freeAndUnlockedItems.Add(GameEnums.eEngineId.LORVOLIA_CLASSIC.ToString().EnumToAssetName());
		for (int j = 0; j < freeAndUnlockedItems.Count; j++)
		{
			// The tried key is the item name plus "BuilderItemTried". Free and unlocked names are
			// used as stored, while pack names pass through EnumToAssetName first.
			SaveManager.Instance.Save(freeAndUnlockedItems[j] + "BuilderItemTried", true);
		}
		for (int k = 0; k < packItems.Count; k++)
		{
			SaveManager.Instance.Save(packItems[k].EnumToAssetName() + "BuilderItemTried", true);
		}
	}

	public void StartFtuxBehaviour(GameUIController gameUIController, BuilderScrollItemController builderScrollItemController)
	{
		// The FTUX_STARTED flag makes the start telemetry fire once per save, not again when a
		// later step is resumed.
		if (!SaveManager.Instance.Load("FTUX_STARTED", false))
		{
			SaveManager.Instance.Save("FTUX_STARTED", true);
			Telemetry.FTUX_Started();
		}
		m_GameUIController = gameUIController;
		m_BuilderScrollItemController = builderScrollItemController;
		ActivateFtuxBehaviour(m_CurrentBehaviour.FtuxType);
		ToolProvider.GetCurrentBuilderMode().SetActiveTouchHandler(false);
		ToolProvider.GetGameUIController().TrainSpeedControlPanel.SetDisableState(true);
		// When resuming at any step past PLACE_ENGINE without a classic engine on the track, one
		// is spawned onto the grid.
		if (!ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnTrackIds.Contains(GameEnums.eEngineId.LORVOLIA_CLASSIC) && m_CurrentBehaviour.FtuxType != GameEnums.eBuilderModeFTUXType.PLACE_ENGINE)
		{
			SpawnNewTrainOnGrid(GameEnums.eEngineId.LORVOLIA_CLASSIC.ToString());
		}
		ToolProvider.GetGameUIController().GearPanel.Bag.PlayBagGlowAnimation(false, true);
	}

	/// <summary>
	/// Objects on a ghost-state tile pass without asking the step, and so does everything when no
	/// step is current; preValidate is passed through unchanged.
	/// </summary>
	public bool ValidateDroppedGridObject(GridObject droppedGridObject, bool preValidate = false)
	{
		if ((droppedGridObject.AssociatedTile == null || !droppedGridObject.AssociatedTile.IsInGhostState) && m_CurrentBehaviour != null)
		{
			return m_CurrentBehaviour.ValidateDroppedGridObject(droppedGridObject, preValidate);
		}
		return true;
	}

	public void UpdateGhostGridObjectHighlights(string gridObjectId, bool isActivated)
	{
		// Only track-drag steps have ghost tiles to highlight; for other steps this does nothing.
		if (m_CurrentBehaviour != null && m_CurrentBehaviour as BaseTrackDragFtuxBehaviour != null)
		{
			(m_CurrentBehaviour as BaseTrackDragFtuxBehaviour).SetGhostTilesHighlight(gridObjectId, isActivated);
		}
	}

	/// <summary>
	/// Loads the train prefab and puts it in dragging mode, then drops it on a tile that holds a
	/// track piece by simulating a touch end at that spot. Finally it marks the train as tried in
	/// the tray.
	/// </summary>
	public void SpawnNewTrainOnGrid(string trainId)
	{
		string prefabFolderPath = Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TRAIN].PrefabFolderPath;
		GridObjectVehicle gridObjectVehicle = (GridObjectVehicle)BuilderItemLoader.LoadGridObject(trainId, prefabFolderPath, false);
		gridObjectVehicle.BuilderMode = ToolProvider.GetCurrentBuilderMode();
		gridObjectVehicle.SetInDraggingMode(true, true, false);
		gridObjectVehicle.InitializeTrain(trainId);
		List<Tile> tileList = ToolProvider.GetCurrentBuilderMode().GridHandler.Grid.TileList;
		List<TrackPieceComponent> list = new List<TrackPieceComponent>();
		Vector3 zero = Vector3.zero;
		for (int i = 0; i < tileList.Count; i++)
		{
			if (tileList[i].SnappedObject != null)
			{
				TrackPieceComponent trackPieceComponent = (TrackPieceComponent)tileList[i].SnappedObject.GetGridComponent(typeof(TrackPieceComponent));
				if (trackPieceComponent != null)
				{
					list.AddIfNewAndValid(trackPieceComponent);
				}
			}
		}
		// With no track pieces on the grid, the train stays where it was loaded, still in dragging
		// mode, and no touch end is sent.
		if (list.Count > 0)
		{
			// The integer Random.Range excludes its upper bound. With 3 pieces it returns index 0
			// or 1; with 1 piece, Range(0, 0) returns 0. The train is lifted 0.5 units above the
			// chosen piece.
			gridObjectVehicle.transform.position = list[UnityEngine.Random.Range(0, list.Count - 1)].transform.position + Vector3.up * 0.5f;
			TouchEvent touchEvent;
			touchEvent = default (TouchEvent);
			touchEvent.position = gridObjectVehicle.transform.position;
			gridObjectVehicle.OnTouchEnded(touchEvent);
		}
		ToolProvider.GetGameUIController().TrayController.ScrollItemController.SetItemTriedValue(trainId.EnumToAssetName(), true);
	}

	public void CompleteFtux()
	{
		// Clearing the current step first makes FtuxActivated false before the flags are saved and
		// listeners are called.
		m_CurrentBehaviour = null;
		SaveManager.Instance.Save("FTUX_COMPLETED", true);
		Telemetry.FTUX_Completed();
		Marketing.IsFirstLoopCompleted = true;
		Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION = true;
		ToolProvider.GetCurrentBuilderMode().SetActiveTouchHandler(true);
		ToolProvider.GetGameUIController().TrainSpeedControlPanel.SetDisableState(false);
		ToolProvider.GetGameUIController().TrayTabsController.UnlockTabPanel(GameEnums.eGridObjectType.NONE);
		ToolProvider.GetGameUIController().TrayTabsController.AddAllInteractableTabs();
		ToolProvider.GetGameUIController().GearPanel.Bag.HideBagGlow();
		if (m_OnFtuxCompleted != null)
		{
			m_OnFtuxCompleted();
		}
	}

	/// <summary>
	/// Returns the item names of the pack found for the given name, or an empty list when no pack
	/// is found.
	/// </summary>
	private static IList<string> GetPackItems(string packName)
	{
		IList<string> list = new List<string>();
		Pack packForItem = Singleton<PackDefinition>.Instance.GetPackForItem(packName);
		if (packForItem != null)
		{
			foreach (PackItem item in packForItem.Items)
			{
				list.Add(item.Name);
			}
		}
		return list;
	}

	/// <summary>
	/// If no behaviour matches, m_CurrentBehaviour is left unchanged. A matching step is
	/// initialized before its end handler is hooked.
	/// </summary>
	private void ActivateFtuxBehaviour(GameEnums.eBuilderModeFTUXType behaviourType)
	{
		for (int i = 0; i < m_FtuxBehaviours.Count; i++)
		{
			m_FtuxBehaviours[i].FtuxController = this;
			if (m_FtuxBehaviours[i].FtuxType == behaviourType)
			{
				m_CurrentBehaviour = m_FtuxBehaviours[i];
				m_CurrentBehaviour.Initialize();
				m_CurrentBehaviour.m_OnBehaviourEnded = OnCurrentFtuxBehaviourEnded;
			}
		}
	}

	private void OnCurrentFtuxBehaviourEnded(GameEnums.eBuilderModeFTUXType nextFtuxType)
	{
		// Unhooked first so that the finished step cannot report its end a second time.
		m_CurrentBehaviour.m_OnBehaviourEnded = null;
		m_LastCompletedFtuxTypeInThisGameSession = m_CurrentBehaviour.FtuxType;
		Telemetry.FTUX_Steps(m_LastCompletedFtuxTypeInThisGameSession.ToString());
		if (nextFtuxType != GameEnums.eBuilderModeFTUXType.NONE)
		{
			// The next type is saved before it is activated, so a restart resumes there. The grid
			// is saved only while a builder mode exists.
			SaveManager.Instance.Save("LastSavedFtuxBehaviourType", nextFtuxType.ToString());
			if (ToolProvider.GetCurrentBuilderMode() != null)
			{
				ToolProvider.GetCurrentBuilderMode().SaveGrid(false, true);
			}
			ActivateFtuxBehaviour(nextFtuxType);
		}
		else
		{
			CompleteFtux();
		}
	}
}
