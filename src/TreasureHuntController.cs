/*
 * Runs an AR treasure hunt over the builder's snapped grid objects. It decides whether a hunt may
 * start, places a treasure on a random anchor of an eligible grid object, and then, each frame,
 * casts from the AR camera to tell whether the screen centre rests on a treasure. Init must run
 * first: it clones the fader material, initialises the treasures, payoff and showcase, and caches
 * the AR tool references that Update and the casts read. OnARActivation starts a hunt, OnIntroDone
 * enables the per-frame check, and the progression UI's completion calls OnTreasureFound, which
 * ends the hunt and starts the payoff. Screen-centre results and fader completions go out through
 * the public Action fields, which OnDestroy clears.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;


public class TreasureHuntController : MonoBehaviour
{
  //Constants
  protected const int MIN_TREASURE_ANCHORS_COUNT = 1;
  protected const float HUNT_RESTART_DELAY = 10f;

  /// <summary>
  /// Sphere-cast radius used when the camera world scale Ratio is 0; Init derives the radius for
  /// Ratio 1 from it.
  /// </summary>
  protected const float MIN_SPHERE_CAST_RADIUS = 0.5f;


  //Events
  public Action m_OnTreasureAnchored;
  public Action m_OnDarkFaderShown;
  public Action m_OnDarkFaderHidden;
  /// <summary>
  /// These two are raised on every frame the check runs, not only when the result changes.
  /// </summary>
  public Action m_OnScreenCenterOnTreasureArea;
  public Action m_OnScreenCenterOutsideTreasureArea;


  //Inspector
  [SerializeField] protected List<Treasure> m_Treasures;
  /// <summary>
  /// Initialised in Init and shrunk to zero scale there, so it starts invisible.
  /// </summary>
  [SerializeField] protected Treasure        m_ShowCaseTreasure;
  [SerializeField] protected TreasurePayoff  m_TreasurePayoff;

  /// <summary>
  /// The cast mask decides what the physics queries can hit; a hit counts as a treasure only if its
  /// layer is also in m_TreasureLayer, so an object on a cast layer can block the line to a
  /// treasure.
  /// </summary>
  [SerializeField] protected LayerMask m_TreasureLayer;
  [SerializeField] protected LayerMask m_RayCastLayerMask;

  /// <summary>
  /// Init gives this renderer its own copy of its material, so alpha changes made through
  /// DarkFaderAlpha do not reach other users of the original asset.
  /// </summary>
  [SerializeField] protected Renderer m_FaderRenderer;


  //Cached references
  protected ARTreasureHuntProgressionUI m_ARTreasureHuntProgressionUI;
  protected ARCameraWorldScale          m_ARCameraWorldScale;
  protected ARHitController             m_ARHitController;

  //Runtime variables
  protected bool m_IsInit;
  /// <summary>
  /// Update runs the check only when m_IsHuntPossible holds; CanCheckForTreasure then also needs an
  /// active hunt and a finished intro.
  /// </summary>
  protected bool m_IsHuntPossible;
  protected bool m_IsHuntActive;
  protected bool m_IsIntroDone;

  /// <summary>
  /// Last treasure confirmed at screen centre, or null after a miss; OnTreasureFound uses it to
  /// choose the grid object and the payoff target.
  /// </summary>
  protected Treasure m_CurrentTreasureOnScreen;

  /// <summary>
  /// Computed once in Init from the minimum radius.
  /// </summary>
  protected float m_MaxSphereCastRadius;
  protected float m_MinSphereCastRadius = MIN_SPHERE_CAST_RADIUS;

  /// <summary>
  /// Grid objects that currently hold a placed treasure. SpawnChests appends to it;
  /// OnTreasureFound, OnARDeactivation and the destroyed-object cleanup remove from it.
  /// </summary>
  protected List<GridObject> m_ChosenGridObjects          = new List<GridObject>();
  /// <summary>
  /// Rebuilt by UpdatePotentialGridObjects; SpawnChests removes each pick so the same grid object
  /// is not chosen twice in one spawn.
  /// </summary>
  protected List<GridObject> m_PotentionalTreasureGridObjects = new List<GridObject>();

  /// <summary>
  /// Killed before a new fade starts, so two tweens never drive the alpha at once.
  /// </summary>
  protected Tweener m_DarkFaderTween;

  public bool                IsTreasureActive       => (m_ChosenGridObjects.Count > 0);
  public List<Treasure>      Treasures              => m_Treasures;
  public TreasurePayoff      TreasurePayoff         => m_TreasurePayoff;
  public Treasure            ShowCaseTreasure       => m_ShowCaseTreasure;
  public GridObject          ChosenGridObject       => (m_ChosenGridObjects.Count == 0 ? null : m_ChosenGridObjects[0]);
  /// <summary>
  /// Only the alpha channel changes; the setter keeps red, green and blue.
  /// </summary>
  public float               DarkFaderAlpha         { get { return m_FaderRenderer.sharedMaterial.color.a; } set { Color color = m_FaderRenderer.sharedMaterial.color; color.a = value; m_FaderRenderer.sharedMaterial.color = color; } }
  public bool                IsHuntPossible         => m_IsHuntPossible;


  /// <summary>
  /// Returns the first non-null activated treasure in list order, or null if none is activated.
  /// </summary>
  public Treasure RandomActivatedChest
  {
    get
    {
      for (int i = 0; i < m_Treasures.Count; i++)
      {
        if (m_Treasures[i] != null && m_Treasures[i].IsActivated)
        {
          return m_Treasures[i];
        }
      }

      return null;
    }
  }


  
  //MonoBehaviour methods
  protected void Update()
  {
    // IsInstanceNull is tested first so Instance is read only when a pause manager exists.
    if (PauseManager.IsInstanceNull == false && PauseManager.Instance.IsPaused)
      return;

    if (m_IsHuntPossible && CanCheckForTreasure())
    {
      CheckScreenCenterForTreasure();
    }
  }


  protected void OnDestroy()
  {
    // Drops every subscriber so listeners are neither called nor kept referenced after
    // destruction.
    m_OnTreasureAnchored              = null;
    m_OnDarkFaderShown                = null;
    m_OnDarkFaderHidden               = null;
    m_OnScreenCenterOnTreasureArea    = null;
    m_OnScreenCenterOutsideTreasureArea = null;

    // Stops the tween so its setter and OnComplete callback do not run against a destroyed object.
    if (m_DarkFaderTween != null)
    {
      m_DarkFaderTween.Kill();
      m_DarkFaderTween = null;
    }
  }


  protected void OnGUI()
  {
  }


  //Public methods
  public void Init()
  {
    // Guard so repeated calls do not clone the material again or re-initialise the treasures.
    if (m_IsInit)
      return;

    m_IsInit = true;

    if (m_FaderRenderer != null)
    {
      m_FaderRenderer.sharedMaterial = new Material(m_FaderRenderer.sharedMaterial);

      Color color = m_FaderRenderer.sharedMaterial.color;
      color.a = 0f;
      m_FaderRenderer.sharedMaterial.color = color;

      // Stays hidden until ShowDarkFader enables it; OnDarkFaderHidden disables it again.
      m_FaderRenderer.enabled = false;
    }

    for (int i = 0; i < m_Treasures.Count; i++)
    {
      m_Treasures[i].Init(this);
    }

    m_TreasurePayoff.Init(this);
    m_ShowCaseTreasure.Init(this);
    m_ShowCaseTreasure.transform.localScale = Vector3.zero;

    m_ARHitController             = ARController.Instance.ARToolsController.ARHitController;
    m_ARTreasureHuntProgressionUI = ARController.Instance.ARUIController.ARTreasureHuntProgressionUI;
    m_ARCameraWorldScale          = ARController.Instance.ARToolsController.ARCameraWorldScale;

    // Example: if MIN_ZOOM were half of MAX_ZOOM, the max radius would be 0.25, and
    // CheckSphereCast would lerp from 0.5 down to 0.25 as Ratio rises.
    m_MaxSphereCastRadius = m_MinSphereCastRadius * (ARCameraWorldScale.MIN_ZOOM / ARCameraWorldScale.MAX_ZOOM);
  }


  public void OnARActivation()
  {
    m_IsIntroDone  = false;
    // CheckIfHuntPossible also sets m_IsHuntPossible, which Update reads; the hunt starts only if
    // the treasure panel is already shown.
    m_IsHuntActive = CheckIfHuntPossible() && ARController.Instance.IsTreasurePanelShown;
    
    if(m_IsHuntActive)
    {
      StartHunt();
    }
  }


  public void OnARDeactivation()
  {
    if(m_Treasures != null)
    {
      for (int i = 0; i < m_Treasures.Count; i++)
      {
        if(m_Treasures[i] != null)
        {
          m_Treasures[i].Deactivate();
        }
      }
    }

    if(m_ChosenGridObjects != null)
    {
      for (int i = 0; i < m_ChosenGridObjects.Count; i++)
      {
        if(m_ChosenGridObjects[i] != null)
          m_ChosenGridObjects[i].OnTreasureUnanchored();
      }

      // Emptying the list makes IsTreasureActive false and ChosenGridObject null.
      m_ChosenGridObjects.Clear();
    }

    m_ARTreasureHuntProgressionUI.Deactivate();
  }


  public void OnGridObjectContainingTreasureDestroyed(TreasureAnchorComponent treasureAnchorComponent)
  {
    Treasure matchedTreasure = null;

    for (int i = 0; i < m_Treasures.Count; i++)
    {
      // The break leaves only this inner loop, so the scan continues over later treasures, and
      // matchedTreasure ends as the last treasure whose anchor belongs to the component.
      for (int j = 0; j < treasureAnchorComponent.TreasureAnchors.Count; j++)
      {
        if (m_Treasures[i].TreasureAnchor != null &&  m_Treasures[i].TreasureAnchor == treasureAnchorComponent.TreasureAnchors[j])
        {
          matchedTreasure = m_Treasures[i];
          break;
        }
      }
    }

    if (matchedTreasure != null)
    {
      matchedTreasure.Deactivate();
    }

    // Walks backwards so that RemoveAt does not shift entries not yet visited; entries comparing
    // equal to null are dropped.
    for (int i = m_ChosenGridObjects.Count - 1; i >= 0; i--)
    {
      if(m_ChosenGridObjects[i] == null)
      {
        m_ChosenGridObjects.RemoveAt(i);
      }
    }
  }


  public bool CheckIfHuntPossible()
  {
    GameEnums.eGameMode gameMode = ToolProvider.GetGameUIController().GameMode;

    // A hunt is possible only in build or AR mode, with at least one snapped grid object, the
    // FTUX_COMPLETED save flag set, the grid painter idle, at least one candidate grid object and
    // ARHelper allowing a chest.
    if (gameMode == GameEnums.eGameMode.BUILD_MODE || gameMode == GameEnums.eGameMode.AR_MODE)
    {
      // The && chain short-circuits, so AreEnoughTreasureAnchorsExist, which rebuilds the
      // candidate list, runs only if the earlier checks pass.
      if (ToolProvider.GetCurrentBuilderMode().SnapGridObjects.Count >= MIN_TREASURE_ANCHORS_COUNT && 
           SaveManager.Instance.Load("FTUX_COMPLETED", false) &&
          !ToolProvider.GridPainter.IsPainting && 
           AreEnoughTreasureAnchorsExist() &&
           Global.ARHelper.CanSpawnARChest)
      {
        // Blueprint builds also need AreAllObjectsPlacedByTray to pass for the remaining unplaced
        // objects of type TERRAIN.
        if (!ToolProvider.GetCurrentBuilderMode().IsBlueprint ||
            BlueprintController.Instance.AreAllObjectsPlacedByTray(SingletonComponent<BlueprintController>.Instance.GetRemainingUnplacedObjects(), GameEnums.eGridObjectType.TERRAIN))
        {
          m_IsHuntPossible = true;
          return m_IsHuntPossible;
        }
      }
    }

    m_IsHuntPossible = false;
    // On failure, an active hunt or a shown panel is torn down by clearing the flag and hiding the
    // icon panel; placed treasures are left as they are.
    if (m_IsHuntActive || ARController.Instance.ARUIController.IsTeasurePanelShown)
    {
      m_IsHuntActive = false;
      ARController.Instance.ARUIController.HideTreasureIconPanel();
    }

    return m_IsHuntPossible;
  }

    
  public void OnIntroBegin()
  {
    m_IsIntroDone = false;
    SetAnchoredChestVisual(false);
  }


  public void OnIntroDone()
  { 
    SetAnchoredChestVisual(true);
    m_ARTreasureHuntProgressionUI.Activate();
    // Set last, after visuals and the progression UI are on, because this flag lets Update start
    // checking.
    m_IsIntroDone = true;
  }


  public void SetAnchoredChestVisual(bool isActive)
  {
    for (int i = 0; i < m_Treasures.Count; i++)
    {
      if (m_Treasures[i].TreasureAnchor != null)
      {
        m_Treasures[i].SetVisualStatus(isActive, true);
      }
    }
  }


  public void ShowDarkFader()
  {
    if (m_DarkFaderTween != null)
    {
      m_DarkFaderTween.Kill();
    }

    m_FaderRenderer.enabled = true;
    // Fades linearly from the current alpha to 0.75 over 0.5 s, so an interrupted fade-out
    // reverses from where it stopped; Kill without completing means the previous tween's
    // OnComplete does not run.
    m_DarkFaderTween = DG.Tweening.DOTween.To(() => DarkFaderAlpha,  x => DarkFaderAlpha = x, 0.75f, 0.5f).SetEase(Ease.Linear).OnComplete(OnDarkFaderShown);
  }


  public void HideDarkFader()
  {
    if (m_DarkFaderTween != null)
    {
      m_DarkFaderTween.Kill();
    }

    // The renderer stays enabled here; OnDarkFaderHidden disables it once the alpha reaches 0.
    m_DarkFaderTween = DG.Tweening.DOTween.To(() => DarkFaderAlpha,  x => DarkFaderAlpha = x, 0.00f, 0.5f).SetEase(Ease.Linear).OnComplete(OnDarkFaderHidden);
  }


  //Protected methods
  protected void StartHunt()
  {
    if (m_IsHuntActive)
    { 
      UpdatePotentialGridObjects();
      // Gears still missing; for example, 5 needed with 3 collected gives 2.
      int gearsNeeded = ToolProvider.GetCurrentBuilderMode().GearController.GearsNeeded - ToolProvider.GetCurrentBuilderMode().GearController.CollectedGears;
      int treasuresToSpawn = 0;

      //Roll amount of treasures
      if (gearsNeeded == 3 && m_PotentionalTreasureGridObjects.Count >= 6)
      {
        treasuresToSpawn = 3;
      }
      else if (gearsNeeded == 2 && m_PotentionalTreasureGridObjects.Count >= 4)
      {
        treasuresToSpawn = 2;
      }
      else if (m_PotentionalTreasureGridObjects.Count >= 1)
      {
        treasuresToSpawn = 1;
      }
      // Chests are placed only while at least one gear is still needed, and one chest is placed.
      if (gearsNeeded > 0)
      {
        treasuresToSpawn = 1;
        SpawnChests(treasuresToSpawn);
        // Unsubscribing first means repeated hunts never register OnTreasureFound twice.
        m_ARTreasureHuntProgressionUI.m_OnProgressionDone -= OnTreasureFound;
        m_ARTreasureHuntProgressionUI.m_OnProgressionDone += OnTreasureFound;
      }
    }
  }


  protected void UpdatePotentialGridObjects()
  {
    // Rebuilt from the current builder's snapped grid objects that report CanContainsTreasure.
    m_PotentionalTreasureGridObjects.Clear();
    List<GridObject> snapGridObjects = ToolProvider.GetCurrentBuilderMode().SnapGridObjects;

    for (int i = 0; i < snapGridObjects.Count; i++)
    {
      if (snapGridObjects[i].CanContainsTreasure)
      {
        m_PotentionalTreasureGridObjects.Add(snapGridObjects[i]);
      }
    }
  }


  protected void SpawnChests(int numberOfTreasures)
  { 
    // Every treasure is deactivated first; m_ChosenGridObjects is appended to, not cleared, here.
    for (int i = 0; i < m_Treasures.Count; i++)
    {
      m_Treasures[i].Deactivate();
    }

    for (int i = 0; i < numberOfTreasures; i++)
    {
      // Random.Range with int arguments excludes the upper bound, so both indices stay inside
      // their lists.
      GridObject gridObject = m_PotentionalTreasureGridObjects[UnityEngine.Random.Range(0, m_PotentionalTreasureGridObjects.Count)];
      TreasureAnchorComponent.TreasureAnchor treasureAnchor = gridObject.TreasureAnchorComponent.TreasureAnchors[UnityEngine.Random.Range(0, gridObject.TreasureAnchorComponent.TreasureAnchors.Count)];

      // Treasure i is activated only if it exists; the grid object is anchored and moved to the
      // chosen list either way.
      if (m_Treasures.Count > i)
      {
        m_Treasures[i].ActivateInBuilderMode(treasureAnchor);
      }

      gridObject.OnTreasureAnchored(treasureAnchor);
      m_PotentionalTreasureGridObjects.Remove(gridObject);
      m_ChosenGridObjects.Add(gridObject);
    }
  }
  

  protected void OnHuntDelayTimerDone()
  {
    GameEnums.eGameMode gameMode = ToolProvider.GetGameUIController().GameMode;

    // In build mode this only rechecks and shows the treasure icon panel; in AR mode it sets the
    // hunt active and starts it without rechecking.
    if (gameMode == GameEnums.eGameMode.BUILD_MODE)
    {
      m_IsHuntActive = CheckIfHuntPossible();

      if (m_IsHuntActive)
      {
        ARController.Instance.ARUIController.ShowTreasureIconPanel();
      }
    }
    else if (gameMode == GameEnums.eGameMode.AR_MODE)
    {
      m_IsHuntActive = true;
      StartHunt();
    }
  }


  protected bool AreEnoughTreasureAnchorsExist()
  {
    // Rebuilds the candidate list as a side effect, and StartHunt and SpawnChests later use that
    // list.
    UpdatePotentialGridObjects();
    return m_PotentionalTreasureGridObjects.Count >= MIN_TREASURE_ANCHORS_COUNT;
  }


  protected bool CanCheckForTreasure()
  {
    // The hit controller must be locked, and no payoff may be playing.
    return m_IsHuntActive && m_IsIntroDone && m_TreasurePayoff.IsPlayingPayoff == false && m_ARHitController.IsLocked == true;
  }


  protected void CheckScreenCenterForTreasure()
  {
    if (m_IsHuntActive)
    {
      // Two stages: a wide sphere cast finds a candidate treasure, then a straight ray towards it
      // confirms that nothing on the cast mask stands in front.
      Treasure secondToLastfoundTreasure = CheckSphereCast();

      if (secondToLastfoundTreasure != null)
      {
        Treasure finalFoundTreasure = CheckRayCast(secondToLastfoundTreasure);
        if (finalFoundTreasure != null)
        {
          OnRaycastOnTreasure(finalFoundTreasure);
        }
        else
        {
          OnRaycastOutsideTreasure();
        }
      }
      else
      {
        OnRaycastOutsideTreasure();
      }
    }
  }


  protected Treasure CheckSphereCast()
  {
    // Mathf.Lerp clamps Ratio to 0..1, so Ratio 0 gives the minimum radius and 1 gives the
    // maximum.
    float sphereCastRadius = Mathf.Lerp(m_MinSphereCastRadius, m_MaxSphereCastRadius, m_ARCameraWorldScale.Ratio);
    // SphereCastAll results are not sorted by distance, so the first treasure in array order wins.
    RaycastHit[] raycastHits = Physics.SphereCastAll(m_ARCameraWorldScale.MatrixPosition, sphereCastRadius, m_ARCameraWorldScale.transform.forward, 1000.0f, m_RayCastLayerMask);

    for (int i = 0; i < raycastHits.Length; i++)
    {
      // Turns the layer index into its mask bit; for example, layer 8 becomes 256, which is then
      // tested against the treasure mask.
      int layer = 1 << raycastHits[i].collider.gameObject.layer;

      if ((m_TreasureLayer.value & layer) > 0)
      {
        for (int j = 0; j < m_Treasures.Count; j++)
        {
          if (raycastHits[i].collider.gameObject == m_Treasures[j].gameObject)
          {
            return m_Treasures[j];
          }
        }
      }
    }

    return null;
  }


  protected Treasure CheckRayCast(Treasure treasure)
  {
    RaycastHit raycastHit = new RaycastHit();
    Vector3 direction = (treasure.transform.position - m_ARCameraWorldScale.MatrixPosition).normalized;

    // Only the first thing the ray hits counts; if it is not on a treasure layer, or not a listed
    // treasure, the result is null.
    if (Physics.Raycast(m_ARCameraWorldScale.MatrixPosition, direction, out raycastHit, 1000.0f, m_RayCastLayerMask))
    {
      int layer = 1 << raycastHit.collider.gameObject.layer;

      if ((m_TreasureLayer.value & layer) > 0)
      {
        for (int j = 0; j < m_Treasures.Count; j++)
        {
          if (m_Treasures[j].gameObject == raycastHit.collider.gameObject)
          {
            return m_Treasures[j];
          }
        }

        return null;
      }


      return null;
    }

    return null;
  }


  protected void OnRaycastOnTreasure(Treasure foundTreasure)
  {
    m_CurrentTreasureOnScreen = foundTreasure;

    // Fires every frame while the centre stays on a treasure.
    if (m_OnScreenCenterOnTreasureArea != null)
    {
      m_OnScreenCenterOnTreasureArea();
    }
  }


  protected void OnRaycastOutsideTreasure()
  {
    m_CurrentTreasureOnScreen = null;

    if (m_OnScreenCenterOutsideTreasureArea != null)
    {
      m_OnScreenCenterOutsideTreasureArea();
    }
  }


  protected void OnPayoffDone()
  {
    // The handler removes itself, so each payoff subscription fires once.
    m_TreasurePayoff.m_OnPayoffDone -= OnPayoffDone;
  }


  protected void OnTreasureFound()
  {
    int snapGridID;
    // Telemetry reports "Freeform" when the builder mode ID parses as an int, otherwise
    // "Blueprint"; it reads the first chosen grid object's ID, so it expects at least one entry.
    Telemetry.AR_Chest_Found(int.TryParse(ToolProvider.GetCurrentBuilderMode().ID, out snapGridID) ? "Freeform" : "Blueprint", m_ChosenGridObjects[0].ObjectID);

    m_ARTreasureHuntProgressionUI.m_OnProgressionDone -= OnTreasureFound;
    m_IsHuntActive = false;
    ARController.Instance.ARUIController.HideTreasureIconPanel();

    GridObject gridObjectWithCurrentTreasure = null;

    // Finds the chosen grid object whose anchors include the anchor of the treasure at screen
    // centre; that object is notified and removed.
    for (int i = 0; i < m_ChosenGridObjects.Count; i++)
    {
      if(m_ChosenGridObjects[i] != null && m_ChosenGridObjects[i].TreasureAnchorComponent.TreasureAnchors.Contains(m_CurrentTreasureOnScreen.TreasureAnchor))
      {
        gridObjectWithCurrentTreasure = m_ChosenGridObjects[i];
        break;
      }
    }

    if(gridObjectWithCurrentTreasure != null)
    {
      gridObjectWithCurrentTreasure.OnTreasureFound();
      m_ChosenGridObjects.Remove(gridObjectWithCurrentTreasure);
    }

    // Hides every treasure except the one found.
    SetOtherTreasureVisible(m_CurrentTreasureOnScreen, false);

    m_ARTreasureHuntProgressionUI.Hide();
    // Subscribes before starting, so a payoff that ends during StartPayoff still reaches
    // OnPayoffDone.
    m_TreasurePayoff.m_OnPayoffDone += OnPayoffDone;
    m_TreasurePayoff.StartPayoff(m_CurrentTreasureOnScreen);
  }


  protected void SetOtherTreasureVisible(Treasure selectedTreasure, bool turnOthersVisible)
  {
    for (int i = 0; i <  m_Treasures.Count; i++)
    {
      if(m_Treasures[i] != selectedTreasure)
      {
        m_Treasures[i].SetVisualStatus(turnOthersVisible, true);
      }
    }
  }


  protected void OnDarkFaderShown()
  {
    if (m_OnDarkFaderShown != null)
    {
      m_OnDarkFaderShown();
    }
  }


  protected void OnDarkFaderHidden()
  {
    // The renderer is disabled once fully transparent, before listeners are told.
    m_FaderRenderer.enabled = false;

    if (m_OnDarkFaderHidden != null)
    {
      m_OnDarkFaderHidden();
    }
  }
}
