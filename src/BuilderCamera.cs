/*
 * Drives the builder camera: it frames placed grid objects automatically, zooms on a pinch, pans
 * while objects are dragged or the screen is swiped, and orbits the build in an idle showcase.
 * Every move is a DOTween tween of the camera toward a target transform, either
 * m_CameraMovingAnchor or m_CameraShowCaseAnchor. That target is a look-at point pushed back along
 * the anchor's forward axis by a zoom distance. Auto framing, pinch and showcase share the same
 * state (item count, XZ bounds, m_LookAtPos, m_CurrentCameraZoom, m_CurrentZoomRatio), so each
 * path starts from where the last one stopped. InitializeCamera must run first. An inactivity
 * timer ticked in Update opens showcase mode, and a touch notification from the blocker brings the
 * camera back to build mode.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Observes the TouchShowCaseBlocker it registers with in InitializeCamera; its notifications
/// arrive in OnNotify.
/// </summary>
public class BuilderCamera : SubjectObserver
{
    #region Variables
    #region Constantes
    /// <summary>
    /// Tween speed, in units per second, for pinch-zoom moves in UpdateCamera. It is also the bound
    /// distance at which the horizontal-layout settings reach a zoom ratio of 1.
    /// </summary>
    protected const float  MAX_DISTANCE                  = 8.0f  ;
    /// <summary>
    /// Bound distance for the other tray layout; with it, objects 3.5 apart give a distance ratio
    /// of 0.5.
    /// </summary>
    protected const float  MAX_DISTANCE_IPHONE           = 7.0f  ;
    /// <summary>
    /// Used twice: as the smallest finger-distance change a pinch reacts to, and as the step scale
    /// applied to pan deltas.
    /// </summary>
    protected const float  CAMERA_DRAG_MOVE_INCREMENT    = 0.05f ;
    /// <summary>
    /// Base tween speed for panning and auto zoom; the swipe pan multiplies it by the speed
    /// factor's magnitude.
    /// </summary>
    protected const float  CAMERA_DRAG_MOVE_SPEED        = 4.0f  ;
    protected const float  CAMERA_ZOOM_SPEED             = 4.0f  ;
    /// <summary>
    /// Ratios below this use offset A. From here up to CAP_B they use offset B. For example, a
    /// ratio of 0.7 picks offset B with a lerped zoom.
    /// </summary>
    protected const float  DISTANCE_RATIO_CAP_A          = 0.6f  ;
    /// <summary>
    /// At or above this ratio the camera switches to the fixed full-view position and zoom instead
    /// of lerping. Pinch ratios are also capped here.
    /// </summary>
    protected const float  DISTANCE_RATIO_CAP_B          = 0.85f ;
    
    /// <summary>
    /// Length handed to the inactivity timer; when it runs out the timer calls GoToShowCaseMode.
    /// </summary>
    private   const float  INACTIF_TIME                  = 22.5f ;
    /// <summary>
    /// Anchor pitch during showcase; the shallower angle shows more of the build while orbiting.
    /// </summary>
    private static readonly Vector3 SHOWCASE_CAMERA_ANGLE      = new Vector3(40, 0, 0);
    /// <summary>
    /// Anchor pitch used when the showcase anchor is recomputed on leaving showcase.
    /// </summary>
    private static readonly Vector3 NON_SHOWCASE_CAMERA_ANGLE  = new Vector3(68, 0, 0);

    /// <summary>
    /// Converts a change in finger distance into a zoom-ratio change. Spreading the fingers 40
    /// apart lowers the ratio by 0.2, which zooms in.
    /// </summary>
    private const float PINCH_PRECISION = 0.005f;

    /// <summary>
    /// Extra pull-back in showcase: a zoom distance of 8 puts the anchor 9.2 back along its forward
    /// axis.
    /// </summary>
    private const float SHOWCASE_OFFSET_FACTOR = 1.15f;
    /// <summary>
    /// Multiplied by Current01ZoomRatio and applied along the anchor's up axis. Being negative, it
    /// lowers the showcase view more the further out the zoom is.
    /// </summary>
    private const float SHOWCASE_UP_OFFSET_FACTOR_IPAD  = -4f;
    private const float SHOWCASE_UP_OFFSET_FACTOR_IPHONE = -3f;

    /// <summary>
    /// Offsets subtracted from the look-at point for the many-object cases, so the camera sits
    /// slightly behind the framed centre on z.
    /// </summary>
    protected readonly Vector3 MANY_TILE_CAMERA_OFFSET_A      = new Vector3(0.0f, 0.0f, 0.5f);
    protected readonly Vector3 MANY_TILE_CAMERA_OFFSET_B      = new Vector3(0.0f, 0.0f, 1.25f);
    protected readonly Vector3 FULL_VIEW_CAMERA_OFFSET        = new Vector3(0.0f, 0.0f, 2f);
    protected readonly Vector3 IPHONE_MANY_TILE_CAMERA_OFFSET_A      = new Vector3(0.0f, 0.0f, 0.4f);
    protected readonly Vector3 IPHONE_MANY_TILE_CAMERA_OFFSET_B      = new Vector3(0.0f, 0.0f, 0.6f);
    protected readonly Vector3 IPHONE_FULL_VIEW_CAMERA_OFFSET        = new Vector3(0f, 0f, 1.5f);
    #endregion

    #region Params
    [Header("Camera Settings")]
    [SerializeField]
    protected Camera                    m_BuilderCamera              ;

    /// <summary>
    /// The moving anchor is the camera's build-mode target. The camera also copies its rotation
    /// when leaving showcase.
    /// </summary>
    [Header("Camera Components")]
    [SerializeField]
    protected Transform                 m_CameraMovingAnchor         ;
    [SerializeField]
    protected BuilderCameraDragArea     m_DragArea                   ;

    /// <summary>
    /// Each side has two transforms: the edge at minimum zoom and the edge at maximum zoom. Pan
    /// clamps interpolate between them using the current zoom.
    /// </summary>
    [Header("Limits")]
    [SerializeField]
    protected Transform                 m_LeftLimit                  ;
    [SerializeField]
    protected Transform                 m_LeftLimitZoomedOut         ;
    [SerializeField]
    protected Transform                 m_RightLimit                 ;
    [SerializeField]
    protected Transform                 m_RightLimitZoomedOut        ;
    [SerializeField]
    protected Transform                 m_UpLimit                    ;
    [SerializeField]
    protected Transform                 m_UpLimitZoomedOut           ;
    [SerializeField]
    protected Transform                 m_DownLimit                  ;
    [SerializeField]
    protected Transform                 m_DownLimitZoomedOut         ;

    /// <summary>
    /// These values are copied into m_Settings once by InitializeCameraSettings; changing them
    /// afterwards does not affect the camera.
    /// </summary>
    [Header("IPad Settings")]
    [SerializeField]
    protected float                     m_IPadMinZoomValue = 4f;
    [SerializeField]
    protected float                     m_IPadMaxZoomValue = 13f;
    [SerializeField]
    protected float                     m_IPadFullViewZoomValue = 12f;
    [SerializeField]
    protected Vector3                   m_IPadFullViewCameraOffset = new Vector3(0f, 0f, 2f);

    [Header("IPhone Settings")]
    [SerializeField]
    protected float                     m_IPhoneMinZoomValue = 4f;
    [SerializeField]
    protected float                     m_IPhoneMaxZoomValue = 13f;
    [SerializeField]
    protected float                     m_IPhoneFullViewZoomValue = 12f;
    [SerializeField]
    protected Vector3                   m_IPhoneFullViewCameraOffset = new Vector3(0f, 0f, 3f);

    [Header("DragHandler")]
    [SerializeField]
    protected BuilderCameraTouchHandler m_BuilderCameraTouchHandler  ;

    [Header("HighLighted Layer Camera")]
    [SerializeField]
    protected Camera                    m_HighLightedLayerCamera     ;

    [Header("Other Components")]
    [SerializeField]
    protected AudioListenerHandler      m_AudioListenerHandler       ;
    [SerializeField]
    protected ColorRampBlendHandler     m_ColorRampBlendHandler      ;

    protected Grid                      m_Grid                       ;
    protected GridHandler               m_GridHandler                ;

    /// <summary>
    /// The bound calculations write only x and z, so y keeps its starting zero and distances
    /// between the bounds are measured on the ground plane.
    /// </summary>
    protected Vector3                   m_MinBounds                  = Vector3.zero;
    protected Vector3                   m_MaxBounds                  = Vector3.zero;

    /// <summary>
    /// True when the framing is at full view. While it is set, drag and swipe panning are skipped.
    /// </summary>
    protected bool                      m_IsMaxZoomOut               ;
    /// <summary>
    /// Count of snapped objects from the last bound calculation, nulls included. It selects the 0,
    /// 1 or many case in GetCameraZoom and GetCameraPos.
    /// </summary>
    protected int                       m_ItemCount                  ;

    protected DG.Tweening.Tweener       m_CameraMoveTween            ;
    protected DG.Tweening.Tweener       m_GridTween                  ;

    private BuilderCameraSettings       m_Settings                   ;


    /// <summary>
    /// Set while a drag-driven pan is running; while it is set, swipe panning in ManualDragCamera
    /// is ignored.
    /// </summary>
    protected bool                      m_IsDoingDragging            ;
    protected List <GridObject>         m_GridObjects                ;
    protected GridObject                m_CurrentDraggedObject       ;

    /// <summary>
    /// Zoom distance last applied. The pan limits and Current01ZoomRatio read it.
    /// </summary>
    private float                       m_CurrentCameraZoom          ;
    /// <summary>
    /// True while an auto-zoom tween runs; the tween's OnKill clears it. It blocks swipe panning.
    /// </summary>
    private bool                        m_IsZooming                  ;

    [SerializeField]
    protected Transform                 m_CameraShowCaseAnchor       ;
    [SerializeField]
    protected TouchShowCaseBlocker      m_TouchBlocker               ;
    protected DG.Tweening.Tweener       m_CameraShowCaseTween        ;

    /// <summary>
    /// When set, Update orbits the camera around m_LookAtPos.
    /// </summary>
    private bool                        m_Rotate                     ;
    private bool                        m_IsShowCase                 ;
    /// <summary>
    /// Set by GoToPayoffMode; while true, a showcase touch does not return to build mode.
    /// </summary>
    private bool                        m_IsBluePrintPayoff          ;
                                        
    /// <summary>
    /// Ground point the camera frames. Auto framing, pinch midpoints and payoff mode each overwrite
    /// it.
    /// </summary>
    protected Vector3                   m_LookAtPos                  ;


    /// <summary>
    /// Cleared while ResetCameraToMaxZoomOut tweens with a callback, so pans and auto zooms cannot
    /// interrupt that move.
    /// </summary>
    private bool m_ManualManipulationEnabled = true;
    
    // Pinch Zoom
    protected TouchEvent                m_FirstFinger                ;
    /// <summary>
    /// Latest touch for each pinch finger, replaced in OnPinchUpdate by matching fingerId.
    /// </summary>
    protected TouchEvent                m_SecondFinger               ;
    protected float                     m_CurrentDistance            ;
    protected float                     m_InitDistance               ;
    protected float                     m_DistanceMax                ;
    protected bool                      m_InitPinchZoom              ;
    protected bool                      m_IsPinchZooming             ;
    protected bool                      m_NeedUpdateZoom             ;
    /// <summary>
    /// Number of matching finger updates since the last processed pinch step; a step runs once it
    /// reaches two.
    /// </summary>
    protected int                       m_fingerCount                ;
    /// <summary>
    /// Zoom ratio in 0..1 shared by pinch and auto framing; GetDistanceRatio and UpdateCamera both
    /// write it.
    /// </summary>
    protected float                     m_CurrentZoomRatio           ;
    protected DG.Tweening.Tweener       m_PinchZoomTween             ;
    protected float                     m_DeltaDistance              ;

    /// <summary>
    /// Invoked at the end of ReturnToBuildMode.
    /// </summary>
    public System.Action                m_OnBuildModeReturn          ;


    /// <summary>
    /// Idle timer. InitializeCamera wires its completion to GoToShowCaseMode, and it only advances
    /// in Update under the conditions checked there.
    /// </summary>
    protected Timer                     m_InactifTimer               = new Timer(INACTIF_TIME);
    /// <summary>
    /// Zero-length timer used by ResetCameraToMaxZoomOut to delay its callback when the camera is
    /// already in place.
    /// </summary>
    protected Timer                     m_OnResetToMaxZoomOutTimer   = new Timer(0.0f);
    protected System.Action             m_ResetToMaxZoomOutAction    ;
    #endregion

    #region Properties
    public Camera   Camera                      { get { return m_BuilderCamera; } }
    public Camera   HighlightCamera             { get { return m_HighLightedLayerCamera; } }
    public TouchEvent  FirstFinger               { get{ return m_FirstFinger; }set{ m_FirstFinger = value; } }
    public TouchEvent  SecondFinger              { get{ return m_SecondFinger; }set { m_SecondFinger = value; } }
    public bool IsPinchZooming                   { get { return m_IsPinchZooming; } }
    /// <summary>
    /// Reading this recomputes the zoom through GetCameraZoom, which can change m_IsMaxZoomOut and
    /// m_CurrentZoomRatio.
    /// </summary>
    public float CurrentZoom                     { get { return GetCameraZoom(); } }
    public bool IsInShowCase                     { get { return m_IsShowCase; } }
    public BuilderCameraTouchHandler BuilderCameraTouchHander { get { return m_BuilderCameraTouchHandler; } }
    public TouchShowCaseBlocker TouchShowcaseBlocker { get { return m_TouchBlocker; } }
    /// <summary>
    /// Maps the zoom distance onto min-to-full-view. With min 4 and full view 12, a zoom of 8 gives
    /// 0.5. A zoom past full view, such as 13, gives 1.125.
    /// </summary>
    public float Current01ZoomRatio              { get { return (m_CurrentCameraZoom - m_Settings.m_MinZoomValue) / (m_Settings.m_FullViewZoomValue - m_Settings.m_MinZoomValue); } }
    public ColorRampBlendHandler ColorRampBlendHandler    { get { return m_ColorRampBlendHandler; } }
    #endregion
    #endregion

    #region Functions
    /// <summary>
    /// Drops callbacks and kills every tween so DOTween callbacks and the blocker no longer reach
    /// this object after destruction.
    /// </summary>
    protected override void OnDestroy()
    {
        if (m_BuilderCameraTouchHandler != null)
            m_BuilderCameraTouchHandler.m_OnDragged = null;

        if (m_TouchBlocker != null)
            m_TouchBlocker.UnregisterObserver(this);

        if (m_CameraMoveTween != null)
        {
            m_CameraMoveTween.Kill();
            m_CameraMoveTween = null;
        }

        if (m_GridTween != null)
        {
            m_GridTween.Kill();
            m_GridTween = null;
        }
        if (m_CameraShowCaseTween != null)
        {
            m_CameraShowCaseTween.Kill();
            m_CameraShowCaseTween = null;
        }

        if (m_PinchZoomTween != null)
        {
            m_PinchZoomTween.Kill();
            m_PinchZoomTween = null;
        }
        if (m_GridObjects != null)
        {
            m_GridObjects.Clear();
            m_GridObjects = null;
        }
        m_OnBuildModeReturn = null;

        // Showcase mode pauses voiceovers, so they are resumed here when the manager still exists.
        if (!SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.IsInstanceNull)
            VOController.ResumeVOs();

        base.OnDestroy();
}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	public void Update()
    { 
        // Runs each frame. While the game is paused, nothing happens: no look-at, no orbit and no
        // timer ticks.
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
            return;

        // During showcase the camera is re-aimed every frame so it keeps facing the look-at point
        // while the position tween and orbit move it.
        if (m_IsShowCase)
	    {
            m_BuilderCamera.transform.LookAt(m_LookAtPos);
	    }
	    if (m_Rotate)
	    {
            // Orbits at 10 degrees per second around the vertical axis through the look-at point.
            m_BuilderCamera.transform.RotateAround(m_LookAtPos, Vector3.up, 10 * Time.deltaTime);
	    }
	
        // The idle timer advances only outside blueprint mode, when AR is supported but not
        // active, and while no gear-collection sequence plays.
        if (!ToolProvider.GetCurrentBuilderMode().IsBlueprint && !ARController.IsInstanceNull && ARController.Instance.IsSupported && !ARController.Instance.IsActive && !Global.UpsellHelper.IsPlayingGearCollectionSequence)
        {
            m_InactifTimer.Update();
        }

        m_OnResetToMaxZoomOutTimer.Update();
    }

    public void CleanUpCallbacks()
    {
        m_OnBuildModeReturn = null;
    }

    /// <summary>
    /// Must run before any other camera call. It stores the grid and builds the device settings,
    /// and GetZoomedOutCameraPosition relies on both.
    /// </summary>
    public void InitializeCamera(Grid grid, GridHandler gridHandler)
    {
        m_Grid = grid;
        m_GridHandler = gridHandler;
        m_DragArea.SetActive(false);
        // The settings must exist before the zoomed-out position below is computed.
        InitializeCameraSettings();
        m_BuilderCameraTouchHandler.Initialize();
        m_BuilderCameraTouchHandler.m_OnDragged = ManualDragCamera;
        m_HighLightedLayerCamera.enabled = false;
        // Camera and anchor start together at the full-view spot, so the first auto zoom begins
        // from a consistent position.
        m_BuilderCamera.transform .position = GetZoomedOutCameraPosition();
        m_CameraMovingAnchor.position = GetZoomedOutCameraPosition();
        m_IsMaxZoomOut = true;
        m_TouchBlocker.RegisterObserver(this);
        m_TouchBlocker.gameObject.SetActive(false);
        m_InactifTimer.IsHandlingPauseManager = true;
        // Both timers follow the pause manager. The idle timer opens showcase mode, and the reset
        // timer runs the stored reset callback.
        m_InactifTimer.m_OnDone = GoToShowCaseMode;
        m_OnResetToMaxZoomOutTimer.IsHandlingPauseManager = true;
        m_OnResetToMaxZoomOutTimer.m_OnDone = OnResetToMaxZoomOutAfterDelay;
    }

    /// <summary>
    /// Auto-framing entry point. It computes bounds from the snapped objects, then tweens toward
    /// the framing. It does nothing when the builder mode disables auto zoom or the camera is
    /// inactive.
    /// </summary>
    public void UpdateCamera(List<GridObject> snappedObjects, float customSpeedRatio = -1)
    {
        if (!ToolProvider.GetCurrentBuilderMode().IsCameraAutoZooming)
            return;

        if (!gameObject.activeInHierarchy || !m_BuilderCamera.enabled)
            return;

        CalculateMinMaxBounds(snappedObjects);
        ZoomCamera(customSpeedRatio);
    }

    /// <summary>
    /// Pinch-zoom entry point. It maps a ratio to a zoom distance and target, then tweens the
    /// camera there at MAX_DISTANCE units per second. The idle timer stays stopped until the tween
    /// completes.
    /// </summary>
    public void UpdateCamera(float zoomRatio)
    {
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
            return;

        // The previous pinch tween is killed first so consecutive pinch steps do not fight each
        // other.
        if (m_PinchZoomTween != null)
        {
            m_PinchZoomTween.Kill();
        }
        if (!gameObject.activeInHierarchy || !m_BuilderCamera.enabled)
            return;

        m_IsZooming = false; 

        float zoom;
        Vector3 newPos = m_LookAtPos;
        // With iPad defaults (min 4, max 13), a ratio of 0.9 jumps to full view with zoom 12. A
        // ratio of 0.5 gives zoom 8.5 and shifts the target by offset A.
        if (zoomRatio >= DISTANCE_RATIO_CAP_B)
        {
            newPos = (m_Grid.GridMiddlePoint - m_Settings.m_FullViewOffset);
            m_IsMaxZoomOut = true;
            zoom = m_Settings.m_FullViewZoomValue;
        }
        else
        {
            m_IsMaxZoomOut = false;
            zoom = Mathf.Lerp(m_Settings.m_MinZoomValue, m_Settings.m_MaxZoomValue, zoomRatio);
            if (zoomRatio >= DISTANCE_RATIO_CAP_A)
            {
                newPos += (m_Settings.m_ManyTileOffsetB * -1.0f);
            }
            else
            {
                newPos += (m_Settings.m_ManyTileOffsetA * -1.0f);
            }
        }
        m_CurrentCameraZoom = zoom;
        // The ratio is stored clamped to 0..1, and the next pinch step starts from this value.
        m_CurrentZoomRatio  = Mathf.Clamp01(zoomRatio);
        m_CameraMovingAnchor.transform.position = newPos;
        m_CameraMovingAnchor.transform.forward.Normalize();
        // Moves the anchor back along its forward axis by the zoom distance, so the camera looks
        // at newPos from zoom units away.
        Vector3 translation = (m_CameraMovingAnchor.transform.forward * -zoom);
        m_CameraMovingAnchor.transform.position += translation;

        // Reset by the tween's OnKill, which with DOTween's default auto-kill also runs after
        // completion.
        m_IsPinchZooming = true;
        m_InactifTimer.Stop();
        m_PinchZoomTween = m_BuilderCamera.transform.DOMove(m_CameraMovingAnchor.transform.position, MAX_DISTANCE).SetSpeedBased().SetEase(Ease.OutQuad).OnKill(()=> { m_IsPinchZooming = false; }).OnComplete(m_InactifTimer.Start);
    }
	
	/// <summary>
	/// Stores the dragged objects so swipe panning knows a drag is under way. It only tries an edge
	/// pan when at least one object exists and the view is not at full zoom-out.
	/// </summary>
	public void DragCamera  (int gridObjectCount, List<GridObject> draggedObjects)
    { 

        if (!gameObject.activeInHierarchy || !m_BuilderCamera.enabled)
            return;
            
        m_GridObjects = draggedObjects;

        if (gridObjectCount >= 1 && !m_IsMaxZoomOut)
        {
            TryCameraPan(draggedObjects); 
        }
    }

    /// <summary>
    /// Ends drag panning: it clears the flag, hides the drag area and kills the pan and grid
    /// tweens.
    /// </summary>
    public void StopCameraDrag()
    {
        m_IsDoingDragging = false;
        m_DragArea.SetActive(false);

        if (m_CameraMoveTween != null)
        {
            m_CameraMoveTween.Kill();
        }

        if (m_GridTween != null)
            m_GridTween.Kill();
    }

    /// <summary>
    /// Computes the full-view camera position without moving anything: the grid middle minus the
    /// full-view offset, pushed back by the full-view zoom.
    /// </summary>
    public Vector3 GetZoomedOutCameraPosition()
    {
        Vector3 pos;
        float zoom;
        pos = (m_Grid.GridMiddlePoint - m_Settings.m_FullViewOffset);
        zoom = m_Settings.m_FullViewZoomValue;
        m_CameraMovingAnchor.transform.forward.Normalize();
        Vector3 translation = (m_CameraMovingAnchor.transform.forward * -zoom);
        pos = pos + translation;
        return pos;
    }

    public Vector3 GetMiddleTilePos()
    {
        return m_LookAtPos;
    }

    /// <summary>
    /// Turning the highlight camera on is refused unless the current view is the builder view;
    /// turning it off is always allowed.
    /// </summary>
    public void SetHighLightedCameraStatus(bool isActivated)
    {
        if (isActivated && !(FlowManager.Instance.CurrentView is BuilderView))
            return;

        if (m_HighLightedLayerCamera != null)
            m_HighLightedLayerCamera.enabled = isActivated;
    }

    /// <summary>
    /// Tweens the camera linearly to the full-view position over the given duration, then runs
    /// OnEnd. If the camera is already there, OnEnd runs at once or after the duration.
    /// </summary>
    public void ResetCameraToMaxZoomOut(float duration, System.Action OnEnd, bool forceTransitionDuration = false)
    {
        if (m_CameraMoveTween != null)
        {
            m_CameraMoveTween.Kill();
            m_CameraMoveTween = null;
        }

        // Unity's Vector3 equality is approximate, so a camera within a tiny distance of the
        // target counts as already there.
        if (m_BuilderCamera.transform.position == GetZoomedOutCameraPosition())
        { 
            if (forceTransitionDuration)
            {
                // The callback is stored and run by OnResetToMaxZoomOutAfterDelay when the reset
                // timer finishes.
                m_ResetToMaxZoomOutAction = OnEnd;
                m_OnResetToMaxZoomOutTimer.Start(duration);
            }
            else
            {
                if (OnEnd != null)
                    OnEnd();
            }
        }
        else
        {
            // Manual pans and auto zooms are locked out until this reset tween completes, but only
            // when a callback is waiting.
            if (OnEnd != null)
                m_ManualManipulationEnabled = false;
            
            m_CameraMoveTween = m_BuilderCamera.transform.DOMove(GetZoomedOutCameraPosition(), duration).SetEase(Ease.Linear).OnComplete(() =>
            {
                m_ManualManipulationEnabled = true;
                if (OnEnd != null)
                    OnEnd();
            });
        }
    }

    /// <summary>
    /// Runs the stored reset callback once, then clears it so a later timer completion cannot run
    /// it again.
    /// </summary>
    protected void OnResetToMaxZoomOutAfterDelay()
    {
        if (m_ResetToMaxZoomOutAction != null)
            m_ResetToMaxZoomOutAction();
        m_ResetToMaxZoomOutAction = null;
    }

    #region Pich Zoom
    /// <summary>
    /// Starts a pinch. It records both fingers, syncs the anchor to the camera and keeps their
    /// starting distance. The zoom then centres on the ground point between the fingers.
    /// </summary>
    public void InitPinchZoom (TouchEvent firstFinger, TouchEvent secondFinger)
    {
        m_FirstFinger       = firstFinger;
        m_SecondFinger      = secondFinger;
        m_IsPinchZooming    = true;

        m_DeltaDistance     = 0;
        m_CameraMovingAnchor.transform.position = m_BuilderCamera.transform.position;
        m_CurrentDistance   = Vector3.Distance(m_FirstFinger.position, m_SecondFinger.position);

        SetPinchZoomLookAt(m_FirstFinger, m_SecondFinger);

        // Stops the tray scroll hint when a pinch begins.
        ToolProvider.GetGameUIController().TrayController.ScrollItemController.StopHint(false);
    }

    /// <summary>
    /// Called for each finger update. A zoom step runs only after two updates have matched either
    /// pinch finger (any mix of the two), and only if the distance changed by at least 0.05.
    /// </summary>
    public void OnPinchUpdate   (TouchEvent touch)
    {
        if (touch.fingerId == m_FirstFinger.fingerId)
        {
            m_FirstFinger = touch;
            m_fingerCount++;
        }
        else if (touch.fingerId == m_SecondFinger.fingerId)
        {
            m_SecondFinger = touch;
            m_fingerCount++;
        }

        if (m_fingerCount < 2)
        {
            return;
        }

        m_fingerCount = 0;
        float currentDistance = Vector3.Distance(m_FirstFinger.position, m_SecondFinger.position);
        if (Mathf.Abs(m_CurrentDistance - currentDistance) < CAMERA_DRAG_MOVE_INCREMENT  )
        {
            return;
        }

        // Example: the distance grows from 100 to 140, so the delta is 40, and a ratio of 0.5
        // becomes 0.3, zooming in.
        m_DeltaDistance = currentDistance - m_CurrentDistance;
        m_CurrentDistance = currentDistance;

        float newZoomRatio = m_CurrentZoomRatio - (m_DeltaDistance * PINCH_PRECISION);
        // Clamps the stored ratio to 0..0.85; the new ratio computed above is what goes to
        // UpdateCamera.
        m_CurrentZoomRatio = Mathf.Clamp(m_CurrentZoomRatio, 0f, DISTANCE_RATIO_CAP_B);


        // On the first real step of a pinch, the look-at point is recomputed from the current
        // finger positions.
        if (!m_InitPinchZoom)
        {
            m_InitPinchZoom = true;
            SetPinchZoomLookAt(m_FirstFinger, m_SecondFinger);
        }
        
        UpdateCamera(newZoomRatio);
    }

    /// <summary>
    /// Raycasts both screen points onto the GridHandler layer through the build mode's camera. It
    /// flattens the hits to y = 0 and uses their midpoint as the look-at point.
    /// </summary>
    public void SetPinchZoomLookAt(TouchEvent finger1, TouchEvent finger2)
    {
        Ray ray = ToolProvider.GetCurrentBuilderMode().GridHandler.BuildCamera.ScreenPointToRay(new Vector3(finger1.position.x, finger1.position.y));
        RaycastHit hit;
        // Layer mask built from the layer index, so the ray only hits grid colliders.
        int layerMask = 1 << LayerMask.NameToLayer("GridHandler");
        Physics.Raycast(ray, out hit, float.MaxValue, layerMask);
        Vector3 firstPos = hit.point;
        firstPos.y = 0f;


        ray =  ToolProvider.GetCurrentBuilderMode().GridHandler.BuildCamera.ScreenPointToRay(new Vector3(finger2.position.x, finger2.position.y));
        Physics.Raycast(ray, out hit, float.MaxValue, layerMask);
        Vector3 secondPos = hit.point;
        secondPos.y = 0f;

        m_LookAtPos = (secondPos + firstPos) / 2.0f;
    }

    /// <summary>
    /// Ends a pinch: it kills the tween, which leaves the camera where the tween reached, and
    /// clears the pinch flags. If the ratio reached the cap, it snaps to the full view.
    /// </summary>
    public void StopPinchZoom()
    {
        if (m_PinchZoomTween != null)
        {
            m_PinchZoomTween.Kill();
        }

        m_InitPinchZoom = false;
        m_IsZooming = false; 
        m_IsPinchZooming = false;

        if (m_CurrentZoomRatio >= DISTANCE_RATIO_CAP_B)
        {
            // The full-view point becomes the look-at point before UpdateCamera, so later pinches
            // start from the grid-centred view.
            m_LookAtPos = (m_Grid.GridMiddlePoint - m_Settings.m_FullViewOffset);
            UpdateCamera(m_CurrentZoomRatio);
        }
    }
    #endregion

    /// <summary>
    /// Recomputes the bounds for the given objects and returns their centre. It also updates
    /// m_ItemCount, the bounds and m_LookAtPos as a side effect.
    /// </summary>
    public Vector3 GetLookAtPosition(List<GridObject> snappedObects)
    {
        CalculateMinMaxBounds(snappedObects);
        return m_LookAtPos;
    }

    public void ForceRegisterAudioListener() 
    {
        if (m_AudioListenerHandler != null)
            m_AudioListenerHandler.RegisterAudioListener(true);
    }

    /// <summary>
    /// Leaves showcase at once without tweening: it stops the orbit, recomputes the showcase anchor
    /// and puts the camera on the build-mode anchor.
    /// </summary>
    public void ForceStopShowcase()
    {
        if (m_CameraShowCaseTween != null)
        {
            m_CameraShowCaseTween.Kill();
            m_CameraShowCaseTween = null;
        }
        if (m_GridTween != null)
            m_GridTween.Kill();
        m_Rotate = false;
        m_IsShowCase = false;
        UpdateShowCaseCamerasAnchor(false);
        m_BuilderCamera.transform.position = m_CameraMovingAnchor.position;
        m_BuilderCamera.transform.localEulerAngles = m_CameraMovingAnchor.localEulerAngles;
    }
    #endregion

    /// <summary>
    /// Swipe handler set in InitializeCamera. It pans only when no object drag or pan is running,
    /// the view is not fully zoomed out, no zoom or pinch is in progress, and build mode is active.
    /// </summary>
    protected void ManualDragCamera(Vector2 direction, Vector2 speedFactor)
    {
        if (!gameObject.activeInHierarchy || !m_BuilderCamera.enabled)
            return;

        if (!m_IsDoingDragging)
        {
            if (m_GridObjects == null || m_GridObjects.Count <= 0 )
            {
                if (!m_IsMaxZoomOut && !m_IsZooming && !m_IsPinchZooming && ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().IsBuildModeActive)
                {
                    DoCameraPan(direction, speedFactor);
                }
            }
        }
    }

    /// <summary>
    /// Edge pan while dragging objects. While any object is out of the tray but not yet past half
    /// the screen, the drag area stays hidden and nothing pans. Otherwise the first object touching
    /// the drag area drives one pan step.
    /// </summary>
    protected void TryCameraPan(List<GridObject> draggedObjects)
    {
        m_IsDoingDragging = false;
        for (int i = 0; i < draggedObjects.Count; i++)
        {
            if (draggedObjects[i].IsDraggedOutOfTray && !draggedObjects[i].IsDraggedOutOfHalfScreen)
            {
                if (m_DragArea.IsDragAreaActive)
                {
                    m_DragArea.SetActive(false);
                }
                return;
            }
        }

        if (!m_DragArea.IsDragAreaActive)
        {
            m_DragArea.SetActive(true);
        }
        
        for(int i = 0; i < draggedObjects.Count; ++i)
		{
			if(m_DragArea.IsInTouchArea(draggedObjects[i].CurrentTouchEvent.position))
			{
                DoCameraPan(draggedObjects[i], draggedObjects);
				break;
			}	
		}
    }

    /// <summary>
    /// One drag-driven pan step. It offsets the anchor by the drag area's delta scaled by 0.05 and
    /// clamps it to the zoom-dependent limits. Then it tweens the camera and, on completion, calls
    /// TryCameraPan again, so panning continues while the finger stays in the area.
    /// </summary>
    protected void DoCameraPan(GridObject gridObject, List<GridObject> draggedObjects)
    {
        if (m_ManualManipulationEnabled)
        {
            m_IsDoingDragging = true;
            m_CurrentDraggedObject = gridObject;


            if (m_CameraMoveTween != null)
            {
                m_CameraMoveTween.Kill();
            }

            Vector2 dragDelta = m_DragArea.GetDeltaVector();
            dragDelta *= CAMERA_DRAG_MOVE_INCREMENT;
            // The drag delta's y feeds the world z axis, and the anchor's height is kept.
            Vector3 newDirection = new Vector3(m_CameraMovingAnchor.position.x + dragDelta.x, m_CameraMovingAnchor.position.y, m_CameraMovingAnchor.position.z + dragDelta.y);

             


            // Each limit interpolates between its zoomed-in and zoomed-out edge. With min 4, max
            // 13 and zoom 8.5 the factor is 0.5, so the left limit lies halfway between the two
            // left transforms.
            float zoomLimitLeft  = m_LeftLimit.position.x  + ((m_LeftLimitZoomedOut.position.x  - m_LeftLimit.position.x) * ((m_CurrentCameraZoom - m_Settings.m_MinZoomValue) / (m_Settings.m_MaxZoomValue - m_Settings.m_MinZoomValue)) );
            float zoomLimitRight = m_RightLimit.position.x + ((m_RightLimitZoomedOut.position.x - m_RightLimit.position.x) * ((m_CurrentCameraZoom - m_Settings.m_MinZoomValue) / (m_Settings.m_MaxZoomValue - m_Settings.m_MinZoomValue)) );
            float zoomLimitUp    = m_UpLimit.position.z    + ((m_UpLimitZoomedOut.position.z    - m_UpLimit.position.z) * ((m_CurrentCameraZoom - m_Settings.m_MinZoomValue) / (m_Settings.m_MaxZoomValue - m_Settings.m_MinZoomValue)) );
            float zoomLimitDown  = m_DownLimit.position.z  + ((m_DownLimitZoomedOut.position.z  - m_DownLimit.position.z) * ((m_CurrentCameraZoom - m_Settings.m_MinZoomValue) / (m_Settings.m_MaxZoomValue - m_Settings.m_MinZoomValue)) );

            newDirection.x = Mathf.Clamp(newDirection.x, zoomLimitLeft, zoomLimitRight);
            newDirection.z = Mathf.Clamp(newDirection.z, zoomLimitDown, zoomLimitUp);

            m_CameraMovingAnchor.position = newDirection;

            // Each tween step lets the dragged object follow the moving camera.
            m_CameraMoveTween = m_BuilderCamera.transform.DOMove(m_CameraMovingAnchor.transform.position, CAMERA_DRAG_MOVE_SPEED * 1).SetSpeedBased().SetEase(Ease.Linear).OnComplete(() => { TryCameraPan(draggedObjects); }).OnUpdate(() => { gridObject.UpdateCameraDragging(); });
        }
    }

    /// <summary>
    /// One swipe pan step. It moves the anchor 0.05 along the normalized direction, scales each
    /// axis by the speed factor, clamps the result to the zoom-dependent limits and tweens there.
    /// </summary>
    protected void DoCameraPan(Vector2 direction, Vector2 speedFactor)
    {
        if (m_ManualManipulationEnabled)
        {
            if (m_CameraMoveTween != null)
                m_CameraMoveTween.Kill();

            // A zero speed factor stops the pan: the running tween has already been killed, and no
            // new one starts.
            if (speedFactor.magnitude <= 0)
                return;
            Vector2 newMove = direction.normalized;
            newMove *= CAMERA_DRAG_MOVE_INCREMENT;
            newMove.x *= speedFactor.x;
            newMove.y *= speedFactor.y;
            // For example, direction (1,0) with speed factor (2,2) moves x by 0.1, and the tween
            // speed is 4 × 2.83, about 11.3.
            Vector3 newPosition = new Vector3(m_CameraMovingAnchor.position.x + newMove.x, m_BuilderCamera.transform.position.y , m_CameraMovingAnchor.position.z + newMove.y);




            float zoomLimitLeft = m_LeftLimit.position.x + ((m_LeftLimitZoomedOut.position.x - m_LeftLimit.position.x) * ((m_CurrentCameraZoom - m_Settings.m_MinZoomValue) / (m_Settings.m_MaxZoomValue - m_Settings.m_MinZoomValue)));
            float zoomLimitRight = m_RightLimit.position.x + ((m_RightLimitZoomedOut.position.x - m_RightLimit.position.x) * ((m_CurrentCameraZoom - m_Settings.m_MinZoomValue) / (m_Settings.m_MaxZoomValue - m_Settings.m_MinZoomValue)));
            float zoomLimitUp = m_UpLimit.position.z + ((m_UpLimitZoomedOut.position.z - m_UpLimit.position.z) * ((m_CurrentCameraZoom - m_Settings.m_MinZoomValue) / (m_Settings.m_MaxZoomValue - m_Settings.m_MinZoomValue)));
            float zoomLimitDown = m_DownLimit.position.z + ((m_DownLimitZoomedOut.position.z - m_DownLimit.position.z) * ((m_CurrentCameraZoom - m_Settings.m_MinZoomValue) / (m_Settings.m_MaxZoomValue - m_Settings.m_MinZoomValue)));

            newPosition.x = Mathf.Clamp(newPosition.x, zoomLimitLeft, zoomLimitRight);
            newPosition.z = Mathf.Clamp(newPosition.z, zoomLimitDown, zoomLimitUp);

            m_CameraMovingAnchor.position = newPosition;

            m_CameraMoveTween = m_BuilderCamera.transform.DOMove(m_CameraMovingAnchor.transform.position, CAMERA_DRAG_MOVE_SPEED * speedFactor.magnitude).SetSpeedBased().SetEase(Ease.Linear);
        }
    }

    /// <summary>
    /// Finds the XZ extent of the snapped objects and sets the look-at point to its centre. Null
    /// entries are skipped but still counted in m_ItemCount.
    /// </summary>
    protected void CalculateMinMaxBounds(List<GridObject> snappedObjects)
    {
        m_ItemCount = snappedObjects.Count;
        float xMin = float.MaxValue;
        float xMax = float.MinValue;
        float zMin = float.MaxValue;
        float zMax = float.MinValue;

        // With no objects the bounds collapse to zero and the view targets the full-view grid
        // point.
        if (m_ItemCount == 0)
        {
            xMin = 0.0f;
            xMax = 0.0f;
            zMin = 0.0f;
            zMax = 0.0f;

            m_MinBounds.x = xMin;
            m_MinBounds.z = zMin;
            m_MaxBounds.x = xMax;
            m_MaxBounds.z = zMax;
            m_LookAtPos = (m_Grid.GridMiddlePoint - m_Settings.m_FullViewOffset);

        }
        else
        {
            for (int i = snappedObjects.Count - 1; i >= 0; i--)
            {
                GridObject obj = snappedObjects[i];
                if (obj != null)
                {
                    float objPosX = obj.transform.position.x;
                    float objPosZ = obj.transform.position.z;

                    if (objPosX > xMax)
                        xMax = objPosX;

                    if (objPosX < xMin)
                        xMin = objPosX;

                    if (objPosZ > zMax)
                        zMax = objPosZ;

                    if (objPosZ < zMin)
                        zMin = objPosZ;
                }
            }

            m_MinBounds.x = xMin;
            m_MinBounds.z = zMin;
            m_MaxBounds.x = xMax;
            m_MaxBounds.z = zMax;

            // For example, objects at x 0 and 4 and z 2 and 6 give a centre of (2, 0, 4).
            m_LookAtPos = (m_MinBounds + m_MaxBounds) / 2.0f;
        }
    }

    /// <summary>
    /// Takes the two corners as given, without reordering them, and looks at their midpoint.
    /// </summary>
    protected void CalculateMinMaxBounds(Vector3 firstPos, Vector3 seconPos)
    {
        m_MinBounds.x = firstPos.x;
        m_MinBounds.z = firstPos.z;
        m_MaxBounds.x = seconPos.x;
        m_MaxBounds.z = seconPos.z;

        m_LookAtPos = (m_MinBounds + m_MaxBounds) / 2.0f;
    }

    /// <summary>
    /// Auto-framing tween. It derives zoom and target from the current bounds, places the anchor
    /// zoom units back from the target and tweens the camera there. While the tween runs, the
    /// zooming flag blocks swipe pans.
    /// </summary>
    protected void ZoomCamera(float customSpeedRatio = -1)
    {
        if (m_ManualManipulationEnabled)
        {
            if (m_CameraMoveTween != null)
                m_CameraMoveTween.Kill();

            m_IsZooming = false;

            m_CameraMovingAnchor.transform.position = m_BuilderCamera.transform.position;

            float zoom = GetCameraZoom();
            Vector3 newPos = GetCameraPos();

            m_CurrentCameraZoom = zoom;
            m_CameraMovingAnchor.transform.position = newPos;
            m_CameraMovingAnchor.transform.forward.Normalize();
            Vector3 translation = (m_CameraMovingAnchor.transform.forward * -zoom);
            m_CameraMovingAnchor.transform.position += translation;


            m_IsZooming = true;

            // -1 means no custom ratio, so the speed stays 4; a ratio of 0.5 gives 2.
            float speedRatio = CAMERA_DRAG_MOVE_SPEED;
            if (customSpeedRatio != -1f)
            {
                speedRatio *= customSpeedRatio;
            }
            m_CameraMoveTween = m_BuilderCamera.transform.DOMove(m_CameraMovingAnchor.transform.position, speedRatio).SetSpeedBased().SetEase(Ease.OutQuad).OnKill(() => { m_IsZooming = false; });
        }
        
    }

    /// <summary>
    /// Bound diagonal over the device's maximum distance, capped at 1. With bounds 3 by 4 apart the
    /// distance is 5; with a maximum of 8 the ratio is 0.625. The result is also stored in
    /// m_CurrentZoomRatio.
    /// </summary>
    protected float GetDistanceRatio()
    {
        float currentDistance = Vector3.Distance(m_MinBounds, m_MaxBounds);
        currentDistance = Mathf.Clamp(currentDistance, 0, m_Settings.m_MaxDistance);
        m_CurrentZoomRatio = currentDistance / m_Settings.m_MaxDistance;

        return m_CurrentZoomRatio;
    }

    /// <summary>
    /// Zoom distance for the current item count: full view for none, the minimum for one, and for
    /// several either full view at ratio 0.85 or more or a lerp. A ratio of 0.625 gives 4 + 9 ×
    /// 0.625 = 9.625.
    /// </summary>
    protected float GetCameraZoom()
    {
        float result = 0.0f;
       
        if (m_ItemCount == 0)
        {
            m_IsMaxZoomOut = true;
            result = m_Settings.m_FullViewZoomValue;
        }
        else if (m_ItemCount == 1)
        {
            m_IsMaxZoomOut = false;
            result = m_Settings.m_MinZoomValue;
        }
        else
        {
            float ratio = GetDistanceRatio();
            if (ratio >= DISTANCE_RATIO_CAP_B)
            {
                m_IsMaxZoomOut = true;
                result = m_Settings.m_FullViewZoomValue;
            }
            else
            {
                m_IsMaxZoomOut = false;
                result = Mathf.Lerp(m_Settings.m_MinZoomValue, m_Settings.m_MaxZoomValue, ratio);
            }
        }

        return result;
    }

    /// <summary>
    /// Camera target for the current item count. No objects give the full-view point, one object
    /// gives its position, and several give the bounds centre offset back on z, or the full-view
    /// point at high ratios.
    /// </summary>
    protected Vector3 GetCameraPos()
    {
        Vector3 result = Vector3.zero;
        
        if (m_ItemCount == 0)
        {
            result = m_Grid.GridMiddlePoint - m_Settings.m_FullViewOffset;
        }
        else if (m_ItemCount == 1)
        {
            result = m_MaxBounds;
        }
        else
        {
            float ratio = GetDistanceRatio();
            if (ratio >= DISTANCE_RATIO_CAP_B)
            {
                result = m_Grid.GridMiddlePoint - m_Settings.m_FullViewOffset;
            }
            else
            {
                result = m_LookAtPos;

                // if X is bigger than Z
                var maxDistanceX = Mathf.Abs(m_MaxBounds.x - m_MinBounds.x);
                var maxDistanceZ = Mathf.Abs(m_MaxBounds.z - m_MinBounds.z);
                // Adding one to force slightly toward x
                float zOffsetMultiplier = (maxDistanceX + 1) > maxDistanceZ ? -0.5f : -1;

                // For example, an x extent of 4 and a z extent of 3 give a multiplier of -0.5, so
                // only half of the offset is applied.
                if (ratio >= DISTANCE_RATIO_CAP_A)
                {
                    result += (m_Settings.m_ManyTileOffsetB * zOffsetMultiplier);
                }
                else
                {
                    result += (m_Settings.m_ManyTileOffsetA * zOffsetMultiplier);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Computes the showcase anchor from the snapped objects, using the same zoom and target as
    /// auto framing, then tilts, pulls back and lowers it. It also refreshes the bounds, look-at
    /// point and current zoom.
    /// </summary>
    protected void UpdateShowCaseCamerasAnchor(bool Show = true)
    {
        CalculateMinMaxBounds(ToolProvider.GetCurrentBuilderMode().SnapGridObjects);

        m_CameraShowCaseAnchor.transform.position = m_BuilderCamera.transform.position;

        float zoom = GetCameraZoom();
        Vector3 newPos = GetCameraPos();

        m_CurrentCameraZoom = zoom;
        m_CameraShowCaseAnchor.transform.position = newPos;
        m_CameraShowCaseAnchor.localEulerAngles = Show ? SHOWCASE_CAMERA_ANGLE : NON_SHOWCASE_CAMERA_ANGLE ;
        m_CameraShowCaseAnchor.transform.forward.Normalize();
        // For example, a zoom of 8 moves the anchor back 9.2 along its tilted forward axis.
        Vector3 translation = (m_CameraShowCaseAnchor.transform.forward * -zoom) * SHOWCASE_OFFSET_FACTOR;
        m_CameraShowCaseAnchor.transform.position += translation;

        // The horizontal tray layout uses the -4 factor and other layouts use -3. Scaled by a zoom
        // ratio of 0.5625, the first lowers the anchor by 2.25.
        float upFactor = (int)Global.Device.BuilderTrayLayoutMode == (int)Device.ETrayLayoutOrientation.Horizontal ? SHOWCASE_UP_OFFSET_FACTOR_IPAD : SHOWCASE_UP_OFFSET_FACTOR_IPHONE;
        m_CameraShowCaseAnchor.transform.position += m_CameraShowCaseAnchor.transform.up * upFactor * Current01ZoomRatio;
    }

    /// <summary>
    /// Showcase needs at least one snapped object, the saved FTUX_COMPLETED flag and the builder
    /// view on screen.
    /// </summary>
    public bool CanGoToShowCaseMode()
    {
        return (ToolProvider.GetCurrentBuilderMode().SnapGridObjects.Count >= 1 && SaveManager.Instance.Load("FTUX_COMPLETED", false) && FlowManager.Instance.CurrentView as BuilderView != null);
    }

    /// <summary>
    /// Called when the idle timer finishes. It blocks touches, switches the UI, tweens the camera
    /// to the showcase anchor over 2 and starts the orbit. It also stops hints, pauses voiceovers
    /// and hides the white grid lines.
    /// </summary>
    public void GoToShowCaseMode()
    {
        if (CanGoToShowCaseMode())
        {
            {
                m_TouchBlocker.gameObject.SetActive(true);
                m_BuilderCameraTouchHandler.DeactivateTouch();
                ToolProvider.GetGameUIController().GoToShowCaseMode();
                if (m_CameraShowCaseTween != null)
                {
                    m_CameraShowCaseTween.Kill();
                }
                if (m_GridTween != null)
                    m_GridTween.Kill();

                UpdateShowCaseCamerasAnchor();

                m_Rotate = true;
                m_IsShowCase = true;
                m_CameraShowCaseTween = m_BuilderCamera.transform.DOMove(m_CameraShowCaseAnchor.position, 2).SetEase(Ease.OutQuad);
                ToolProvider.GetGameUIController().TrayController.ScrollItemController.StopHint(true);

                VOController.PauseVOs();

                ToolProvider.GetCurrentBuilderMode().GridMeshChanger.SetShowWhiteLines(false);
            }
        }
        else
        {
            // When showcase is not allowed yet, the idle timer is restarted so the check runs
            // again after another full wait.
            m_InactifTimer.Start();
        }
    }

    /// <summary>
    /// Payoff showcase. Unlike GoToShowCaseMode it has no precondition check; it also fades the
    /// grid and marks payoff mode, so touches do not return to build mode.
    /// </summary>
    public void GoToPayoffMode()
    {
        m_TouchBlocker.gameObject.SetActive(true);
        m_BuilderCameraTouchHandler.DeactivateTouch();
        
        if (ToolProvider.GetGameUIController() != null)
            ToolProvider.GetGameUIController().GoToShowCaseMode();
        
        if (m_CameraShowCaseTween != null)
        {
            m_CameraShowCaseTween.Kill();
        }
        if (m_GridTween != null)
            m_GridTween.Kill();

        UpdatePayoffCameraPosition();

        m_Rotate = true;
        m_IsShowCase = true;
        m_IsBluePrintPayoff = true;
        m_CameraShowCaseTween = m_BuilderCamera.transform.DOMove(m_CameraShowCaseAnchor.position, 2).SetEase(Ease.OutQuad);

        Renderer renderer = ToolProvider.GetCurrentBuilderMode().Grid.GridVisual;
        if (renderer != null)
        {
            // Fades the grid material's alpha to 0 over 0.7. The shared material is changed, so
            // every renderer using it fades.
            m_GridTween = renderer.sharedMaterial.DOFade(0f, "_Color", 0.7f);
        }
    }

    /// <summary>
    /// Places the showcase anchor for payoff: a 20-degree pitch, pulled back by the plain zoom (the
    /// stored zoom gets the extra 25). It then looks 1.5 above the grid middle.
    /// </summary>
    protected void UpdatePayoffCameraPosition()
    {
        CalculateMinMaxBounds(ToolProvider.GetCurrentBuilderMode().SnapGridObjects);

        m_CameraShowCaseAnchor.transform.position = m_BuilderCamera.transform.position;

        float zoom = GetCameraZoom();
        Vector3 newPos = GetCameraPos();

        m_CurrentCameraZoom = zoom + 25; // to help when camera pans, otherwise it hits limits when only one pillar
        m_CameraShowCaseAnchor.transform.position = newPos;
        m_CameraShowCaseAnchor.localEulerAngles = new Vector3(20, 0, 0);
        m_CameraShowCaseAnchor.transform.forward.Normalize();
        Vector3 translation = (m_CameraShowCaseAnchor.transform.forward * -zoom);
        m_CameraShowCaseAnchor.transform.position += translation;

        m_LookAtPos = m_Grid.GridMiddlePoint + new Vector3(0, 1.5f, 0);
    }

    /// <summary>
    /// Leaves showcase or payoff. It restores grid alpha and white lines, resumes voiceovers and
    /// puts the camera back on the build-mode anchor with its rotation. Then it re-enables touch,
    /// restarts the idle timer, re-frames with ZoomCamera and finally calls m_OnBuildModeReturn.
    /// </summary>
    public void ReturnToBuildMode()
    {
        if (m_GridTween != null)
            m_GridTween.Kill();
        
        Renderer renderer = ToolProvider.GetCurrentBuilderMode().Grid.GridVisual;
        if (renderer != null)
        {
            // Alpha is reset directly rather than tweened, since the fade tween was killed above.
            Color gridColor = renderer.sharedMaterial.GetColor("_Color");
            gridColor.a = 1f;
            renderer.sharedMaterial.SetColor("_Color", gridColor);
        }

        if (m_CameraShowCaseTween != null)
        {
            m_CameraShowCaseTween.Kill();
        }

        VOController.ResumeVOs();

        // Recomputing with the non-showcase angle also refreshes the bounds and look-at point
        // before ZoomCamera runs below.
        UpdateShowCaseCamerasAnchor(false);
        ToolProvider.GetCurrentBuilderMode().GridMeshChanger.SetShowWhiteLines(true);

        m_Rotate = false;
        m_BuilderCamera.transform.position = m_CameraMovingAnchor.position;
        m_BuilderCamera.transform.localEulerAngles = m_CameraMovingAnchor.localEulerAngles;
        m_TouchBlocker.gameObject.SetActive(false);
        ToolProvider.GetGameUIController().GotoBuildMode();
        m_BuilderCameraTouchHandler.ActivateTouch();
        m_IsShowCase = false;

        m_InactifTimer.Start();

        // Runs after the showcase flag is cleared and touch is back, so the re-framing tween
        // starts from the build-mode anchor.
        ZoomCamera();
        if (m_OnBuildModeReturn != null)
        {
            m_OnBuildModeReturn();
        }
    }

    /// <summary>
    /// Builds the device settings once. Later calls keep the first choice even if the tray layout
    /// changes.
    /// </summary>
    protected void InitializeCameraSettings()
    {
        if (m_Settings == null)
        {
            // The horizontal tray layout takes the iPad values and MAX_DISTANCE; any other layout
            // takes the iPhone values and MAX_DISTANCE_IPHONE.
            if ((int)Global.Device.BuilderTrayLayoutMode == (int)Device.ETrayLayoutOrientation.Horizontal)
            {
                m_Settings = new BuilderCameraSettings(m_IPadMinZoomValue, m_IPadMaxZoomValue, m_IPadFullViewZoomValue, MANY_TILE_CAMERA_OFFSET_A, MANY_TILE_CAMERA_OFFSET_B, m_IPadFullViewCameraOffset, MAX_DISTANCE);
            }
            else
            {
                m_Settings = new BuilderCameraSettings(m_IPhoneMinZoomValue, m_IPhoneMaxZoomValue, m_IPhoneFullViewZoomValue, IPHONE_MANY_TILE_CAMERA_OFFSET_A, IPHONE_MANY_TILE_CAMERA_OFFSET_B, m_IPhoneFullViewCameraOffset, MAX_DISTANCE_IPHONE);
            }

        }
    }

	/// <summary>
	/// Handles blocker notifications. A showcase touch returns to build mode unless in payoff. The
	/// inactivity keys start, stop or restart the idle timer only while not in showcase.
	/// </summary>
	public override void OnNotify (ISubject subject, object args)
	{
        base.OnNotify(subject, args);

        if (args is sNotification)
        {
            sNotification notif = (sNotification)args;
            if (notif.Key == "ShowCaseTouched" && !m_IsBluePrintPayoff)
            {
                ReturnToBuildMode();
            }

            // Inside showcase the inactivity keys are ignored, so the idle timer cannot restart
            // showcase while it is already running.
            if (!m_IsShowCase)
            {
                if (notif.Key == "StartInactivity")
                {
                    m_InactifTimer.Start();
                }
                if (notif.Key == "StopInactivity")
                {
                    m_InactifTimer.Stop();
                }
                if (notif.Key == "RestartInactivity")
                {
                    m_InactifTimer.Stop();
                    m_InactifTimer.Start();
                }
            }
        }
	}

    /// <summary>
    /// Per-device zoom values, framing offsets and maximum bound distance, filled once by
    /// InitializeCameraSettings and read by every framing calculation.
    /// </summary>
    private class BuilderCameraSettings
    {
        public float m_MaxDistance;
        public float m_MinZoomValue;
        public float m_MaxZoomValue;
        public float m_FullViewZoomValue;
        public Vector3 m_ManyTileOffsetA;
        public Vector3 m_ManyTileOffsetB;
        public Vector3 m_FullViewOffset;

        public BuilderCameraSettings(float minZoom, float maxZoom, float fullZoom, Vector3 manyOffsetA, Vector3 manyOffsetB, Vector3 fullViewOffset, float maxDistance)
        {
            m_MaxDistance = maxDistance;
            m_MinZoomValue = minZoom;
            m_MaxZoomValue = maxZoom;
            m_FullViewZoomValue = fullZoom;
            m_ManyTileOffsetA = manyOffsetA;
            m_ManyTileOffsetB = manyOffsetB;
            m_FullViewOffset = fullViewOffset;
        }
    }
}
