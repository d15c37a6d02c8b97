/*
 * Drops pooled gears onto builder-grid tiles on a repeating timer and periodically pulses one
 * already on the grid as a reminder. Initialize must run first: it reads the durations from
 * configuration, builds the spawn and reminder timers and creates three inactive grid gears plus
 * one animation gear, and Update ticks the timers only after that. When the spawn timer fires,
 * SpawnGear checks the game state, GetSpawnTileIndex picks a free tile, and SpawnGearAtTile drops
 * either an unspawned gear or one already on the grid, then restarts both timers. Collecting or
 * cancelling a gear stops the timers and returns it to the pool. Game-mode switches reported by
 * the UI controller pause or resume the spawn timer.
 */
using System.Collections.Generic;
using TelraTia.Extensions;
using TelraTia.Voiceovers.VoiceoverResources;
using DG.Tweening;
using UnityEngine;

public class GearSpawner : MonoBehaviour
{
	private const float COLLECT_GEAR_HINT_TIME = 45f;

	private const float POST_FTUX_SPAWN_WAIT_TIME = 2.5f;

	private const float GEAR_SPAWN_ON_TRACK_ODDS = 0.5f;

	/// <summary>
	/// Retry delay in seconds, used instead of the full duration when a spawn is not possible yet,
	/// so conditions are checked again sooner.
	/// </summary>
	private const float SHORTENED_GEAR_SPAWN_DURATION = 10f;

	/// <summary>
	/// Punch amount for the reminder tween; z is zero, so the pulse scales only x and y.
	/// </summary>
	public static readonly Vector3 PULSE_VECTOR = new Vector3(0.4f, 0.4f, 0f);

	public static readonly Vector3 POSITION_OFFSET = new Vector3(0f, 10f, 0f);

	[Header("BuilderMode")]
	[SerializeField]
	private BuilderMode m_BuilderMode;

	[Header("Gears Prefabs"), SerializeField]
	private GameObject m_GearForGridPrefab;

	[SerializeField]
	private GameObject m_GearForAnimPrefab;

	/// <summary>
	/// Created from m_GearForAnimPrefab in Initialize and kept inactive under this object; exposed
	/// through GearForAnim.
	/// </summary>
	private GameObject m_GearForAnim;

	private GameUIController m_GameUIController;

	/// <summary>
	/// Running reminder punch tween; it is killed before a new one starts and in OnDestroy.
	/// </summary>
	private DG.Tweening.Tweener m_ReminderAnimation;

	/// <summary>
	/// Scratch candidate list reused by GetSpawnTileIndex, which clears it on every call.
	/// </summary>
	private List<int> m_ValidTiles;

	/// <summary>
	/// Default durations in seconds; Initialize overwrites these three from configuration, keeping
	/// these values as fallbacks.
	/// </summary>
	private float m_GearSpawnTimerDuration = 45f;

	private float m_UpsellGearSapwnTimerDuration = 60f;

	private float m_BlueprintGearSpawnTimerDuration = 60f;

	/// <summary>
	/// Fires SpawnGear when done.
	/// </summary>
	private Timer m_SpawnTimer;

	/// <summary>
	/// Fires SpawnReminder; built with a 10-second duration.
	/// </summary>
	private Timer m_ReminderTimer;

	/// <summary>
	/// Set only when Initialize completes; Update, StartTimer and RestartTimer do nothing while it
	/// is false.
	/// </summary>
	private bool m_IsInit;

	/// <summary>
	/// Gear whose landing is awaited; OnGearLanded unsubscribes from it.
	/// </summary>
	private Gear m_CurrentGearToSpawn;

	/// <summary>
	/// Fixed pool of three gears filled in Initialize; entries are reused, not removed.
	/// </summary>
	private List<Gear> m_GearsForGrid = new List<Gear>();

	/// <summary>
	/// Invoked when a drop starts; m_OnGearSpawned is invoked later, when that gear lands.
	/// </summary>
	public System.Action m_OnGearSpawn;

	public System.Action m_OnGearSpawned;

	public VoiceoverResource m_GearSpawnRandomClip;

	public VoiceoverResource m_GearSpawnBuildTrackClip;

	public GameObject GearForAnim => m_GearForAnim;

	/// <summary>
	/// True when at least one pooled gear is currently spawned.
	/// </summary>
	public bool GearSpawned => GetRandomSpawnedGear() != null;

	public int GearsSpawned
	{
		get
		{
			int count = 0;
			for (int i = 0; i < m_GearsForGrid.Count; i++)
			{
				if (m_GearsForGrid[i] != null && m_GearsForGrid[i].IsSpawned)
				{
					count++;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Builds a new list on every access, so loops that read it per iteration rebuild it each time.
	/// </summary>
	public List<Gear> GearsOnGrid
	{
		get
		{
			List<Gear> spawnedGears = new List<Gear>();
			for (int i = 0; i < m_GearsForGrid.Count; i++)
			{
				if (m_GearsForGrid[i] != null && m_GearsForGrid[i].IsSpawned)
				{
					spawnedGears.Add(m_GearsForGrid[i]);
				}
			}
			return spawnedGears;
		}
	}

	/// <summary>
	/// True while either timer is running and not paused.
	/// </summary>
	public bool IsGearSpawnerActive
	{
		get
		{
			if (m_SpawnTimer.IsStarted && !m_SpawnTimer.IsPaused)
			{
				return true;
			}
			if (m_ReminderTimer.IsStarted && !m_ReminderTimer.IsPaused)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Upsell takes priority over blueprint mode, which takes priority over the default. With
	/// defaults, a blueprint in upsell gives 60, and a plain build gives 45.
	/// </summary>
	private float CurrentGearSpawnTimerDuration
	{
		get
		{
			if (Global.UpsellHelper.IsInUpsell)
			{
				return m_UpsellGearSapwnTimerDuration;
			}
			if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().IsBlueprint)
			{
				return m_BlueprintGearSpawnTimerDuration;
			}
			return m_GearSpawnTimerDuration;
		}
	}

	/// <summary>
	/// Timers advance only here, so they stop counting while this component is disabled.
	/// </summary>
	protected void Update()
	{
		if (!m_IsInit)
		{
			return;
		}
		if (m_SpawnTimer != null && m_SpawnTimer.IsStarted)
		{
			m_SpawnTimer.Update();
		}
		if (m_ReminderTimer != null && m_ReminderTimer.IsStarted)
		{
			m_ReminderTimer.Update();
		}
	}

	/// <summary>
	/// Drops the tween, lists and subscribers, and unhooks from the mode-switch event so the
	/// controller no longer calls into this destroyed object.
	/// </summary>
	protected void OnDestroy()
	{
		if (m_ReminderAnimation != null)
		{
			m_ReminderAnimation.Kill();
			m_ReminderAnimation = null;
		}
		if (m_ValidTiles != null)
		{
			m_ValidTiles.Clear();
			m_ValidTiles = null;
		}
		m_GearsForGrid.Clear();
		m_GearsForGrid = null;
		m_OnGearSpawn = null;
		m_OnGearSpawned = null;
		if (m_GameUIController != null)
		{
			m_GameUIController.m_OnModeSwitch -= UpdateTimersWithGameMode;
		}
	}

	/// <summary>
	/// Without a current builder mode it leaves m_IsInit false and returns before any timer or gear
	/// is created.
	/// </summary>
	public void Initialize()
	{
		if (!ConfigurationManager.IsInstanceNull)
		{
			m_GearSpawnTimerDuration = ConfigurationManager.Instance.GetFloatValue("GearSpawnTimer", m_GearSpawnTimerDuration);
			m_UpsellGearSapwnTimerDuration = ConfigurationManager.Instance.GetFloatValue("UpsellGearSpawnTimer", m_UpsellGearSapwnTimerDuration);
			m_BlueprintGearSpawnTimerDuration = ConfigurationManager.Instance.GetFloatValue("BlueprintGearSpawnTimer", m_BlueprintGearSpawnTimerDuration);
		}
		if (ToolProvider.GetCurrentBuilderMode() != null)
		{
			m_BuilderMode = ToolProvider.GetCurrentBuilderMode();
		}
		else
		{
			m_IsInit = false;
			return;
		}
		m_ValidTiles = new List<int>();
		m_SpawnTimer = new Timer(CurrentGearSpawnTimerDuration);
		m_ReminderTimer = new Timer(10f);
		// Wire the callbacks that drive the spawn and reminder cycles.
		m_SpawnTimer.m_OnDone = SpawnGear;
		m_SpawnTimer.IsHandlingPauseManager = true;
		m_ReminderTimer.m_OnDone = SpawnReminder;
		m_ReminderTimer.IsHandlingPauseManager = true;
		m_GearForAnim = UnityEngine.Object.Instantiate(m_GearForAnimPrefab);
		m_GearForAnim.transform.SetParent(base.transform);
		m_GearForAnim.transform.ResetLocalValues();
		m_GearForAnim.SetActive(value: false);
		m_GearsForGrid.Clear();
		// Pool of three grid gears, each parented here with reset local values and hidden until
		// spawned.
		for (int i = 0; i < 3; i++)
		{
			Gear gear = UnityEngine.Object.Instantiate(m_GearForGridPrefab).GetComponent<Gear>();
			gear.gameObject.transform.SetParent(base.transform);
			gear.gameObject.transform.ResetLocalValues();
			gear.gameObject.SetActive(value: false);
			m_GearsForGrid.Add(gear);
		}
		UpdateGearsSceneEffects(selfUpdate: true, isGameScene: false);
		m_IsInit = true;
	}

	public void InitializeForGameScene(GameUIController gameUIController)
	{
		if (gameUIController != null)
		{
			m_GameUIController = gameUIController;
			// Removing before adding keeps a single subscription when this is called more than
			// once.
			m_GameUIController.m_OnModeSwitch -= UpdateTimersWithGameMode;
			m_GameUIController.m_OnModeSwitch += UpdateTimersWithGameMode;
		}
	}

	public void CleanupCallbacks()
	{
		m_OnGearSpawn = null;
		m_OnGearSpawned = null;
		if (m_GameUIController != null)
		{
			m_GameUIController.m_OnModeSwitch -= UpdateTimersWithGameMode;
		}
	}

	/// <summary>
	/// Does nothing before initialization or before the FTUX_COMPLETED save flag, and leaves an
	/// already running spawn timer alone. When a spawn is not possible now, it waits the shorter 10
	/// seconds instead of the full duration.
	/// </summary>
	public void StartTimer()
	{
		if (!m_IsInit || !SaveManager.Instance.Load("FTUX_COMPLETED"))
		{
			return;
		}
		if (!m_SpawnTimer.IsStarted)
		{
			UpdateGearsSceneEffects(selfUpdate: true, isGameScene: false);
			if (CanSpawnGear())
			{
				m_SpawnTimer.Start(CurrentGearSpawnTimerDuration);
			}
			else
			{
				m_SpawnTimer.Start(SHORTENED_GEAR_SPAWN_DURATION);
			}
		}
	}

	/// <summary>
	/// Exposed in the component's context menu so a spawn can be triggered from the editor.
	/// </summary>
	[ContextMenu("SpawnGear")]
	public void ForceGearSpawn()
	{
		SpawnGear();
	}

	public void OnReturnButtonFired()
	{
		ClearTimers();
		UpdateGearsSceneEffects(selfUpdate: false, isGameScene: false);
	}

	/// <summary>
	/// Stops both timers, marks the gear unspawned, hides it and moves it back to its start
	/// position so the pool can reuse it. Timers are not restarted here; a later StartTimer or
	/// RestartTimer call does that.
	/// </summary>
	public void CollectGear(Gear gearCollected)
	{
		ClearTimers();
		gearCollected.IsSpawned = false;
		gearCollected.gameObject.SetActive(value: false);
		gearCollected.transform.position = gearCollected.StartPosition;
	}

	public void CancelGearFall(Gear gearCollected)
	{
		ClearTimers();
		gearCollected.IsSpawned = false;
		gearCollected.gameObject.SetActive(value: false);
		gearCollected.transform.position = gearCollected.StartPosition;
	}

	/// <summary>
	/// Destroys the gear objects but leaves their entries in the list; once Unity has destroyed
	/// them they compare equal to null, so the null checks elsewhere skip them.
	/// </summary>
	public void DestroyAllGearOnGrid()
	{
		if (m_GearsForGrid != null && m_GearsForGrid.Count > 0)
		{
			for (int index = m_GearsForGrid.Count - 1; index >= 0; index--)
			{
				if (m_GearsForGrid[index] != null)
				{
					UnityEngine.Object.Destroy(m_GearsForGrid[index].gameObject);
				}
			}
		}
		StopAllGearTimer();
	}

	public void StopAllGearTimer()
	{
		m_SpawnTimer.Stop();
		m_ReminderTimer.Stop();
	}

	/// <summary>
	/// Unlike StartTimer, restarts with the full duration even if the timer is already running.
	/// </summary>
	public void RestartTimer()
	{
		if (m_IsInit && SaveManager.Instance.Load("FTUX_COMPLETED"))
		{
			m_SpawnTimer.Start(CurrentGearSpawnTimerDuration);
		}
	}

	/// <summary>
	/// Does nothing once the game is finished. ShouldSpawnGear decides between dropping a fresh
	/// pooled gear and re-dropping one already on the grid; Initialize receives true in the second
	/// case. If the tile or the gear is missing, nothing happens and the spawn timer is not
	/// restarted.
	/// </summary>
	public void SpawnGearAtTile(int tileIndex)
	{
		if (!Singleton<WinnableObjectManager>.Instance.UpdateIsGameFinished())
		{
			bool shouldSpawn = ShouldSpawnGear();
			Tile tileFromIndex = m_BuilderMode.Grid.GetTileFromIndex(tileIndex);
			m_CurrentGearToSpawn = null;
			if (shouldSpawn)
			{
				m_CurrentGearToSpawn = GetUnSpawnedGearForGrid();
			}
			else
			{
				m_CurrentGearToSpawn = GetRandomSpawnedGear();
			}
			if (tileFromIndex != null && m_CurrentGearToSpawn != null)
			{
				m_CurrentGearToSpawn.m_OnGearLanded += OnGearLanded;
				m_CurrentGearToSpawn.Initialize(tileFromIndex.AttachedObjectsAnchor.position, !shouldSpawn, tileIndex);
				m_SpawnTimer.Stop();
				// Voice lines play only after FTUX, for a fresh gear or while fewer than three are
				// spawned, and when no voice-over is already playing; a roll such as 0.7, which is
				// above 0.5, adds the build-track line.
				if (SaveManager.Instance.Load("FTUX_COMPLETED") && (shouldSpawn || GearsSpawned < 3) && !VOController.IsPlaying)
				{
					if (m_GearSpawnRandomClip != null)
					{
						VOController.PlayVoiceOver(m_GearSpawnRandomClip);
					}
					else
					{
						VOController.PlayVoiceOver("GEAR_SPAWN_RANDOM");
					}
					if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
					{
						if (m_GearSpawnBuildTrackClip != null)
						{
							VOController.PlayVoiceOver(m_GearSpawnBuildTrackClip);
						}
						else
						{
							VOController.PlayVoiceOver("GEAR_SPAWN_BUILD_TRACK");
						}
					}
				}
				// A successful drop resets the reminder and starts a full spawn cycle.
				m_ReminderTimer.Restart();
				m_SpawnTimer.Start(CurrentGearSpawnTimerDuration);
				ToolProvider.GetCurrentBuilderMode().HasBuilderModeChanged = true;
				if (m_OnGearSpawn != null)
				{
					m_OnGearSpawn();
				}
			}
		}
	}

	/// <summary>
	/// UpdateIsGameFinished runs first, before IsGameFinished is read at the end. Spawning needs
	/// the builder view, FTUX completed, the builder camera outside showcase, a game mode other
	/// than AR (or no UI controller) and an unfinished game.
	/// </summary>
	public bool CanSpawnGear()
	{
		Singleton<WinnableObjectManager>.Instance.UpdateIsGameFinished();
		if (!FlowManager.IsInstanceNull && FlowManager.Instance.CurrentView != null && FlowManager.Instance.CurrentView is BuilderView && SaveManager.Instance.Load("FTUX_COMPLETED") && !ToolProvider.GetCurrentBuilderMode().BuilderCamera.IsInShowCase && (ToolProvider.GetGameUIController() == null || ToolProvider.GetGameUIController().GameMode != GameEnums.eGameMode.AR_MODE) && !Singleton<WinnableObjectManager>.Instance.IsGameFinished())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Prefers the first spawned gear whose tile has no snapped object, or a snapped object that is
	/// not gear-spawnable; a random pick happens only when every spawned gear sits on a
	/// gear-spawnable piece. Example: gears on an empty tile 5 and on a spawnable track at tile 9
	/// always give the tile-5 gear.
	/// </summary>
	public Gear GetRandomSpawnedGear()
	{
		List<Gear> spawnedGears = new List<Gear>();
		for (int i = 0; i < m_GearsForGrid.Count; i++)
		{
			if (m_GearsForGrid[i] != null && m_GearsForGrid[i].IsSpawned)
			{
				spawnedGears.Add(m_GearsForGrid[i]);
			}
		}
		if (spawnedGears.Count > 0)
		{
			Gear result = null;
			for (int j = 0; j < spawnedGears.Count; j++)
			{
				Tile tileByIndex = ToolProvider.GetCurrentBuilderMode().GetTileByIndex(spawnedGears[j].GridTileIndex);
				if (tileByIndex.SnappedObject == null || !tileByIndex.SnappedObject.GearSpawnable)
				{
					result = spawnedGears[j];
					break;
				}
			}
			if (result == null)
			{
				result = spawnedGears[UnityEngine.Random.Range(0, spawnedGears.Count)];
			}
			return result;
		}
		return null;
	}

	/// <summary>
	/// Returns the first unspawned gear in pool order, not a random one.
	/// </summary>
	public Gear GetRandomUnSpawnedGear()
	{
		return GetUnSpawnedGearForGrid();
	}

	public void ShowGearVisualOnGrid()
	{
		List<Gear> gearsOnGrid = GearsOnGrid;
		for (int i = 0; i < gearsOnGrid.Count; i++)
		{
			gearsOnGrid[i].ShowVisual();
		}
	}

	public void HideGearOnGrid()
	{
		List<Gear> gearsOnGrid = GearsOnGrid;
		for (int i = 0; i < gearsOnGrid.Count; i++)
		{
			gearsOnGrid[i].HideVisual();
		}
	}

	/// <summary>
	/// Only build mode resumes the spawn timer; every other mode pauses it.
	/// </summary>
	private void UpdateTimersWithGameMode(GameEnums.eGameMode newGameMode)
	{
		if (newGameMode == GameEnums.eGameMode.BUILD_MODE)
		{
			ResumeTimers();
		}
		else
		{
			PauseTimers();
		}
	}

	/// <summary>
	/// Only the spawn timer is paused; the reminder timer keeps running.
	/// </summary>
	private void PauseTimers()
	{
		if (m_SpawnTimer.IsStarted)
		{
			m_SpawnTimer.Pause();
		}
	}

	private void ResumeTimers()
	{
		if (m_SpawnTimer.IsStarted && m_SpawnTimer.IsPaused)
		{
			m_SpawnTimer.Resume();
		}
	}

	/// <summary>
	/// An available AR treasure hunt takes precedence: it shows the treasure panel and restarts the
	/// timer instead of spawning. Otherwise a 50% roll chooses whether occupied tiles come first,
	/// and finding no tile restarts the full cycle. When spawning is blocked, the timer retries
	/// after 10 seconds if FindNextWinnableObject(false) is true, and after the full duration if
	/// not.
	/// </summary>
	private void SpawnGear()
	{
		if (!ARController.IsInstanceNull && ARController.Instance.IsSupported && ARController.Instance.ARToolsController.TreasureHuntController.CheckIfHuntPossible() && !ARController.Instance.IsTreasurePanelShown)
		{
			ARController.Instance.ARUIController.ShowTreasureIconPanel();
			RestartTimer();
		}
		else if (CanSpawnGear())
		{
			bool prioritizeNonEmptyTiles = UnityEngine.Random.Range(0f, 1f) > 0.5f;
			int spawnTileIndex = GetSpawnTileIndex(prioritizeNonEmptyTiles);
			if (spawnTileIndex != -1)
			{
				SpawnGearAtTile(spawnTileIndex);
			}
			else
			{
				RestartTimer();
			}
		}
		else if (Singleton<WinnableObjectManager>.Instance.FindNextWinnableObject(false))
		{
			m_SpawnTimer.Start(SHORTENED_GEAR_SPAWN_DURATION);
		}
		else
		{
			m_SpawnTimer.Start(CurrentGearSpawnTimerDuration);
		}
	}

	/// <summary>
	/// Tile index 0 is never a candidate because every scan starts at 1. In blueprint mode,
	/// candidates are tiles whose ghost or snapped object is gear-spawnable and has a
	/// TrackPieceComponent, with no fallback. Otherwise, when prioritizing, candidates are tiles
	/// with a gear-spawnable snapped object. If that yields none, all tiles count. Tiles already
	/// holding a gear are removed, and -1 means nothing is left. Example: five grid tiles, no
	/// priority and no gears give candidates 1 to 4.
	/// </summary>
	private int GetSpawnTileIndex(bool prioritizeNonEmptyTiles)
	{
		m_ValidTiles.Clear();
		if (ToolProvider.GetCurrentBuilderMode().IsBlueprint)
		{
			for (int i = 1; i < m_BuilderMode.GridHandler.GridTiles.Count; i++)
			{
				Tile tileFromIndex = m_BuilderMode.Grid.GetTileFromIndex(i);
				bool ghostValid = tileFromIndex.GhostObject != null && tileFromIndex.GhostObject.GearSpawnable && tileFromIndex.GhostObject.GetGridComponent(typeof(TrackPieceComponent)) != null;
				bool snappedValid = tileFromIndex.SnappedObject != null && tileFromIndex.SnappedObject.GearSpawnable && tileFromIndex.SnappedObject.GetGridComponent(typeof(TrackPieceComponent)) != null;
				if (ghostValid || snappedValid)
				{
					m_ValidTiles.AddIfNewAndValid(i);
				}
			}
		}
		else if (prioritizeNonEmptyTiles)
		{
			for (int j = 1; j < m_BuilderMode.GridHandler.GridTiles.Count; j++)
			{
				Tile tileFromIndex2 = m_BuilderMode.Grid.GetTileFromIndex(j);
				if (ToolProvider.GetCurrentBuilderMode().IsBlueprint)
				{
					bool ghostValid2 = tileFromIndex2.GhostObject != null && tileFromIndex2.GhostObject.GearSpawnable && tileFromIndex2.GhostObject.GetGridComponent(typeof(TrackPieceComponent)) != null;
					bool snappedValid2 = tileFromIndex2.SnappedObject != null && tileFromIndex2.SnappedObject.GearSpawnable && tileFromIndex2.SnappedObject.GetGridComponent(typeof(TrackPieceComponent)) != null;
					if (ghostValid2 || snappedValid2)
					{
						m_ValidTiles.AddIfNewAndValid(j);
					}
				}
				else if (tileFromIndex2.SnappedObject != null && tileFromIndex2.SnappedObject.GearSpawnable)
				{
					m_ValidTiles.AddIfNewAndValid(j);
				}
			}
		}
		if (m_ValidTiles.Count == 0 && !ToolProvider.GetCurrentBuilderMode().IsBlueprint)
		{
			for (int k = 1; k < m_BuilderMode.GridHandler.GridTiles.Count; k++)
			{
				m_ValidTiles.AddIfNewAndValid(k);
			}
		}
		for (int l = 0; l < GearsOnGrid.Count; l++)
		{
			if (m_ValidTiles.Contains(GearsOnGrid[l].GridTileIndex))
			{
				m_ValidTiles.Remove(GearsOnGrid[l].GridTileIndex);
			}
		}
		if (m_ValidTiles.Count > 0)
		{
			int index = UnityEngine.Random.Range(0, m_ValidTiles.Count);
			return m_ValidTiles[index];
		}
		return -1;
	}

	/// <summary>
	/// With no spawned gear the reminder timer is not restarted, so reminders pause until a later
	/// spawn restarts it. The old tween is killed and the chosen gear's scale reset before three
	/// 0.5-second punches start.
	/// </summary>
	private void SpawnReminder()
	{
		Gear randomSpawnedGear = GetRandomSpawnedGear();
		if (randomSpawnedGear != null)
		{
			if (m_ReminderAnimation != null)
			{
				m_ReminderAnimation.Kill();
				randomSpawnedGear.transform.localScale = Vector3.one;
			}
			m_ReminderAnimation = randomSpawnedGear.transform.DOPunchScale(PULSE_VECTOR, 0.5f, 0, 1f).SetLoops(3);
			m_ReminderTimer.Restart();
		}
	}

	/// <summary>
	/// Null when all three pooled gears are spawned or destroyed.
	/// </summary>
	private Gear GetUnSpawnedGearForGrid()
	{
		for (int i = 0; i < m_GearsForGrid.Count; i++)
		{
			if (m_GearsForGrid[i] != null && !m_GearsForGrid[i].IsSpawned)
			{
				return m_GearsForGrid[i];
			}
		}
		return null;
	}

	private void ClearTimers()
	{
		if (m_SpawnTimer != null)
		{
			m_SpawnTimer.Stop();
		}
		if (m_ReminderTimer != null)
		{
			m_ReminderTimer.Stop();
		}
	}

	private void UpdateGearsSceneEffects(bool selfUpdate, bool isGameScene)
	{
		for (int i = 0; i < m_GearsForGrid.Count; i++)
		{
			if (m_GearsForGrid[i] != null)
			{
				m_GearsForGrid[i].ChangeScene(selfUpdate, isGameScene);
			}
		}
	}

	/// <summary>
	/// Unsubscribes so the same gear does not stack handlers across repeated drops.
	/// </summary>
	private void OnGearLanded()
	{
		m_CurrentGearToSpawn.m_OnGearLanded -= OnGearLanded;
		if (m_OnGearSpawned != null)
		{
			m_OnGearSpawned();
		}
	}

	/// <summary>
	/// No new gear while needed minus confirmed minus spawned is zero or less; for example, 5
	/// needed, 2 confirmed and 1 spawned leave 2 missing, so the check continues. With 0 or 1
	/// completed blueprints it always spawns. With 2, it spawns while fewer than two gears are out.
	/// With more, it spawns only when none are out. Counting stops at four because higher counts
	/// give the same result.
	/// </summary>
	private bool ShouldSpawnGear()
	{
		bool gearsMissing = m_BuilderMode.GearController.GearsNeeded - m_BuilderMode.GearController.GearsCollectedConfirmed - GearsSpawned > 0;
		if (!gearsMissing)
		{
			return gearsMissing;
		}
		int completedBlueprints = 0;
		List<string> blueprintIds = Global.Blueprints.BlueprintIds;
		for (int i = 0; i < blueprintIds.Count; i++)
		{
			if (Global.Blueprints.BlueprintRequirementsCompleted(blueprintIds[i]))
			{
				completedBlueprints++;
				if (completedBlueprints > 3)
				{
					break;
				}
			}
		}
		if (completedBlueprints <= 1)
		{
			return true;
		}
		if (completedBlueprints <= 2 && GearsSpawned < 2)
		{
			return true;
		}
		if (GearsSpawned < 1)
		{
			return true;
		}
		return false;
	}
}
