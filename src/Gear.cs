/*
 * Drives one collectible gear on the builder grid. Initialize zooms the builder camera out, then
 * the gear either flies in from a screen side and falls or, if already spawned, jumps up over the
 * middle tile and drops onto its target position. Each animation stage is a DOTween sequence whose
 * OnComplete starts the next stage, ending in Land, which plays effects and notifies the track
 * helper and m_OnGearLanded; ActivateCollider then starts the idle spin and re-enables the
 * trigger. Collection comes through the attached TrackEvent calling CollectGear, or from a
 * distance check made right after landing. OnDestroy kills every live tween without completing it,
 * so no stage callback runs on a destroyed object.
 */
using System;
using System.Collections.Generic;

using DG.Tweening;

using UnityEngine;

public class Gear : MonoBehaviour
{
    /// <summary>
    /// Trigger whose enter callback is CollectGear; its collider object is switched off during the
    /// spawn animations and turned back on in ActivateCollider.
    /// </summary>
    [SerializeField] protected TrackEvent m_TrackEvent;
    [SerializeField] protected ParticleSystem m_Land;
    [SerializeField] protected ParticleSystem m_Smoke;
    [SerializeField] protected ParticleSystem m_IdleParticles;
    [SerializeField] protected ParticleSystem m_BurstParticles;
    [SerializeField] protected TrailRenderer m_TrailRenderer;
    /// <summary>
    /// Child that carries the visible gear; it spins during flight and gets the fixed grid rotation
    /// once landed.
    /// </summary>
    [SerializeField] protected Transform m_VisualAnchor;
    [SerializeField] protected Collider m_Collider;
    [SerializeField] protected Collider m_TrackEventCollider;
    /// <summary>
    /// Chooses the path in ShowGear: false flies in from the side, true jumps from the middle tile.
    /// ShowGear sets it to true after either path starts.
    /// </summary>
    protected bool m_IsAlreadySpawned;

    /// <summary>
    /// Invoked from Land after the track helper has been told about the gear; cleared in OnDestroy.
    /// </summary>
    public Action m_OnGearLanded;

    protected Vector3 m_InitialScale = Vector3.one;
    protected Vector3 m_StartPosition = Vector3.zero;
    /// <summary>
    /// Target of the fall and the jump: the position passed to Initialize raised by SPAWN_OFFSET,
    /// one unit up.
    /// </summary>
    protected Vector3 m_FallingPosition = Vector3.zero;

    protected const float ROTATE_IDLE_TIME = 2.0f;
    public static readonly Vector3 ROTATE_VECTOR = new Vector3(0f, 180f, 0f);
    protected static readonly Vector3 SPAWN_LEFT_POSITION = new Vector3(2.5f, 7.65f, -1.81f);
    protected static readonly Vector3 SPAWN_RIGHT_POSITION = new Vector3(4.18f, 7.65f, -1.81f);
    protected static readonly Vector3 SPAWN_ANGLE = new Vector3(78.66f, 0, 0);
    protected static readonly Vector3 SPAWN_OFFSET = new Vector3(0f, 1f, 0f);
    protected const float MOVE_LEFT_POS_X = 3.2f;
    protected const float MOVE_RIGHT_POS_X = 3.8f;
    protected const float ZOOM_OUT_TIME = 0.25f;
    protected const float COMPLETED_LOOP_TIME = 0.5f;
    protected const float MOVE_IN_SCREEN_TIME = 0.5f;
    protected const float FALLING_TIME = 1.0f;
    public static readonly Vector3 PUNCH_VECTOR = new Vector3(1.2f, 0.0f, 0.8f);
    protected const float LANDING_PUCH_SCALE_TIME = 1f;
    protected const float JUMP_TIME = 0.5f;
    protected const float JUMP_HEIGHT = 4f;
    /// <summary>
    /// Adds 361 degrees about X per loop; with Incremental loops each pass continues from where the
    /// previous one ended.
    /// </summary>
    protected static readonly Vector3 INFINIT_LOOP = new Vector3(361f, 0f, 0f);
    protected bool m_IsFromLeft = true;

    protected static readonly Vector3 BASE_ROTATION_ON_GRID = new Vector3(0, 90, 0);

    /// <summary>
    /// Holds whichever flight stage is live (the slide in, the fall, the jump up or the drop), each
    /// replacing the last, so OnDestroy kills the current one.
    /// </summary>
    private Sequence m_GearFallAnimation = null;

    private Sequence m_GearLandAnimation = null;

    private Tweener m_GearHoverAnimation = null;

    private Tweener m_GearStretchAnimation = null;

    private Tweener m_GearRotation = null;

    private int m_GridTileIndex = 0;

    // AUDIO
    [SerializeField] private AudioClip m_GearEnd;
    [SerializeField] private AudioClip m_GearStart;
    [SerializeField] private AudioClip m_GearLoop;

    public Vector3 StartPosition
    {
        get { return this.m_StartPosition; }
    }

    public bool IsSpawned
    {
        get { return this.m_IsAlreadySpawned; }
        set { this.m_IsAlreadySpawned = value; }
    }

    public int GridTileIndex
    {
        get { return this.m_GridTileIndex; }
    }

    /// <summary>
    /// Inspector menu entry that runs the full spawn toward the world origin, landing at (0, 1, 0)
    /// after SPAWN_OFFSET.
    /// </summary>
    [ContextMenu("Gear spawn")]
    protected void ForeceInit()
    {
        this.Initialize(Vector3.zero);
    }

    protected void OnDestroy() {
        // Kill(false) stops each tween without completing it, so handlers such as Fall, Land or
        // ActivateCollider do not run after destruction.
        if (m_GearFallAnimation != null)
        {
            m_GearFallAnimation.Kill(false);
            m_GearFallAnimation = null;
        }

        if (m_GearLandAnimation != null)
        {
            m_GearLandAnimation.Kill(false);
            m_GearLandAnimation = null;
        }

        if (m_GearHoverAnimation != null)
        {
            m_GearHoverAnimation.Kill(false);
            m_GearHoverAnimation = null;
        }

        if (m_GearStretchAnimation != null)
        {
            m_GearStretchAnimation.Kill(false);
            m_GearStretchAnimation = null;
        }

        if (m_GearRotation != null)
        {
            m_GearRotation.Kill(false);
            m_GearRotation = null;
        }

        // Land stops the looping sound normally, so this removes it only for a gear destroyed
        // while still moving.
        if (!AudioManager.IsInstanceNull && AudioManager.Instance.IsLoopingSFXPlaying("GearMoving")) {
            AudioManager.Instance.RemoveLoopingSFX("GearMoving");
        }

        m_OnGearLanded = null;
    }

    // This is being called when validating a saved build.
    public void InitializeWithoutAnimation(Vector3 fallingPos, int tileIndex)
    {
        // Places the gear straight on its tile with no camera zoom or flight; ActivateCollider at
        // the end re-enables the trigger disabled below, starts the idle spin and checks for an
        // engine already in range.
        this.m_IsAlreadySpawned = true;
        this.m_FallingPosition = fallingPos + SPAWN_OFFSET;
        this.transform.position = this.m_FallingPosition;
        this.gameObject.SetActive(true);
        this.RotateFinalAngle();

        m_GridTileIndex = tileIndex;

        if (m_TrackEvent != null)
        {
            m_TrackEvent.Initialize(this.CollectGear, null);
            m_TrackEvent.GetComponent<Collider>().gameObject.SetActive(false);
        }

        this.ActivateCollider();
    }

    public void Initialize(Vector3 fallingPos, bool isGearSpawn = false, int tileIndex = 0)
    {
        this.m_IsAlreadySpawned = isGearSpawn;
        this.m_FallingPosition = fallingPos + SPAWN_OFFSET;
        m_GridTileIndex = tileIndex;

        // Nothing moves here; ShowGear runs only as the camera's completion callback after the
        // zoom-out of ZOOM_OUT_TIME seconds.
        ToolProvider.GetCurrentBuilderMode().BuilderCamera.ResetCameraToMaxZoomOut(ZOOM_OUT_TIME, ShowGear);
    }

    public void CollectGear(BasicTrain train, TrackEvent trackEvent)
    {
        // A finished game hides the gear and skips every collection effect and notification.
        Singleton<WinnableObjectManager>.Instance.UpdateIsGameFinished();
        if (Singleton<WinnableObjectManager>.Instance.IsGameFinished())
        {
            this.HideVisual();
            return;
        }

        if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetGameUIController() != null)
        {
            GameUIController gameUIController = ToolProvider.GetGameUIController();
            // In case of Navigation mode, check if the engine ID is matching, if not, return.
            if (gameUIController.GameMode == GameEnums.eGameMode.NAVIGATION_MODE)
            {
                // In this mode a non-Engine train, or an engine other than the one being
                // navigated, is ignored.
                if (train as Engine == null || (train as Engine).EngineId != gameUIController.CurrentNavigationModeEngineId) { return; }
            }

            // The track helper is notified before the gear controller starts collection; both
            // receive this gear.
            ToolProvider.TrackHelper.OnGearCollected(this);
            ToolProvider.GetCurrentBuilderMode().GearController.StartGearCollection(this);

            VOController.PlayGearCollectedVO();

			AudioManager.Instance.PlaySFX("TRSB_Gear_Collect");
			AudioManager.Instance.StopMusic();
			AudioManager.Instance.PlayMusicClipOnce("TM_Gear_Collection_Payoff");

            // Until the saved FTUX_COMPLETED flag is true (read as false when absent), collecting
            // also sets the train's target speed to zero.
            if (!SaveManager.Instance.Load("FTUX_COMPLETED", false))
            {
                ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(0f);

            }
        }
    }

    /* This will be common for both build and game */
    public void ChangeScene(bool selfUpdate=true, bool isGameScene=false)
    {
        // The trail shows when self-updating inside the builder view, or when selfUpdate is false
        // and the caller passes the game scene flag; otherwise it is hidden.
        if ((selfUpdate && FlowManager.Instance.CurrentView is BuilderView) || (!selfUpdate && isGameScene))
        {
            m_TrailRenderer.enabled = true;
        }
        else
        {
            m_TrailRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Mirror of HideVisual: both toggle the same visual, particles and both colliders together.
    /// </summary>
    public void ShowVisual()
    {
        m_VisualAnchor.gameObject.SetActive(true);
        m_IdleParticles.Play();
        m_BurstParticles.Play();
        m_Collider.enabled = true;
        m_TrackEventCollider.enabled = true;
    }

    public void HideVisual()
    {
        m_VisualAnchor.gameObject.SetActive(false);
        m_IdleParticles.Stop();
        m_BurstParticles.Stop();
        m_Collider.enabled = false;
        m_TrackEventCollider.enabled = false;
    }

    #region Animations
    private void ShowGear()
    {
        // One looping gear-moving sound covers both flight paths; Land stops it.
        AudioManager.Instance.PlayLoopingSFX("GearMoving", m_GearStart, m_GearLoop, m_GearEnd, 1f, false);
        if (!m_IsAlreadySpawned)
        {
            // Targets at or left of the middle tile's x enter from the right and others from the
            // left. For example, with the middle tile at x = 3, a target at x = 2 gives 2 <= 3, so
            // the gear starts at SPAWN_RIGHT_POSITION and slides to x = 3.8.
            this.m_IsFromLeft = true;
            if (this.m_FallingPosition.x <= ToolProvider.GetCurrentBuilderMode().BuilderCamera.GetMiddleTilePos().x)
            {
                this.m_IsFromLeft = false;
            }
            
            this.transform.position = this.m_IsFromLeft ? SPAWN_LEFT_POSITION : SPAWN_RIGHT_POSITION;
            this.transform.eulerAngles = SPAWN_ANGLE;
            this.m_VisualAnchor.eulerAngles = Vector3.zero;
            this.gameObject.SetActive(true);

            if (m_TrackEvent != null)
            {
                m_TrackEvent.Initialize(this.CollectGear, null);
                // The trigger stays off during flight; ActivateCollider turns it on after the
                // landing punch.
                m_TrackEvent.GetComponent<Collider>().gameObject.SetActive(false);
            }

            if (m_GearHoverAnimation != null) { m_GearHoverAnimation.Kill(false); }
            if (m_GearRotation != null) { m_GearRotation.Kill(false); }

            transform.localScale = Vector3.one;
            m_TrailRenderer.enabled = false;

            m_GearFallAnimation = DOTween.Sequence();

            // Endless spin of the visual anchor, independent of the movement sequence;
            // RotateFinalAngle kills it on landing.
            this.m_GearRotation = this.m_VisualAnchor.DORotate(INFINIT_LOOP, COMPLETED_LOOP_TIME, RotateMode.LocalAxisAdd).SetEase(Ease.InQuart).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
            // The first stage moves only X, to 3.2 or 3.8, over half a second; its completion
            // starts Fall.
            m_GearFallAnimation.Append(this.transform.DOMoveX(this.m_IsFromLeft ? MOVE_LEFT_POS_X : MOVE_RIGHT_POS_X, MOVE_IN_SCREEN_TIME).SetEase(Ease.InQuad));
            m_GearFallAnimation.OnComplete(Fall);
            m_GearFallAnimation.Play();
        }
        else
        {
            if (m_GearHoverAnimation != null) { m_GearHoverAnimation.Kill(false); }
            this.Jumps();
        }

        // Marks the gear spawned for IsSpawned readers once either path has started.
        this.m_IsAlreadySpawned = true;
    }

    private void Fall()
    {
        // Turns the gear to face its target before the one-second eased fall; RotateFinalAngle in
        // Land resets this rotation.
        transform.LookAt(this.m_FallingPosition);
        m_GearFallAnimation = DOTween.Sequence();
        m_GearFallAnimation.Append(this.transform.DOMove(this.m_FallingPosition, FALLING_TIME).SetEase(Ease.InQuad));
        m_GearFallAnimation.OnComplete(Land);
        m_GearFallAnimation.Play();
    }

    private void RotateFinalAngle()
    {
        if (m_GearRotation != null)
        {
            m_GearRotation.Kill(false);
            m_GearRotation = null;
        }

        // Final pose: visual anchor at 90 degrees about Y and body rotation cleared, undoing
        // SPAWN_ANGLE and LookAt.
        this.m_VisualAnchor.localEulerAngles = BASE_ROTATION_ON_GRID;
        this.transform.localEulerAngles = Vector3.zero;
    }

    private void Land()
    {
        // Without a track helper the gear spawner cancels this gear, and no effects, collider
        // activation or landed callback follow.
        if (ToolProvider.TrackHelper != null)
        {
            m_GearLandAnimation = DOTween.Sequence();
            // A one-second punch scale with zero vibrato and elasticity 1; its completion, not the
            // landing itself, enables the trigger.
            m_GearLandAnimation.Append(this.transform.DOPunchScale(PUNCH_VECTOR, LANDING_PUCH_SCALE_TIME, 0, 1f));
            m_GearLandAnimation.OnComplete(ActivateCollider);
            m_GearLandAnimation.Play();
            m_Land.Play();
            m_Smoke.Play();
            m_TrailRenderer.enabled = false;
            this.RotateFinalAngle();
            AudioManager.Instance.StopLoopingSFX("GearMoving", false);
            AudioManager.Instance.PlaySFX("TRSB_Gear_Lands");

            ToolProvider.TrackHelper.OnGearPlacedOnGrid(this);

            if (m_OnGearLanded != null)
            {
                m_OnGearLanded();
            }
        }
        else
        {
            ToolProvider.GetCurrentBuilderMode().GearSpawner.CancelGearFall(this);
        }
    }

    private void ActivateCollider()
    {
        if (m_TrackEvent != null)
        {
            m_TrackEvent.GetComponent<Collider>().gameObject.SetActive(true);
        }

        m_Land.Stop();
        m_Smoke.Stop();
        // The idle spin adds 180 degrees about Y every two seconds, looping forever; OnUpdate
        // clears any X and Z rotation so only yaw remains.
        m_GearHoverAnimation = transform.DORotate(ROTATE_VECTOR, ROTATE_IDLE_TIME, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
        m_GearHoverAnimation.OnUpdate(() =>
        {
            this.transform.localEulerAngles = new Vector3(0, this.transform.localEulerAngles.y, 0);
        });

        // Collects at once for any engine already within range when the trigger comes on.
        InstantCheckIfCollected();
    }

    private void InstantCheckIfCollected()
    {
        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            List<BasicTrain> trains = ToolProvider.GetCurrentBuilderMode().TrainController.TrainsOnTrack;
            for (int i = 0; i < trains.Count; i++)
            {
                if (trains[i] != null)
                {
                    Engine engine = trains[i] as Engine;
                    if (engine != null)
                    {
                        float distance = Vector3.Distance(engine.transform.position, this.transform.position);
                        // Half a unit between engine and gear centres counts as touching; crashed
                        // engines are skipped, and several engines in range each call CollectGear.
                        if (distance < .5f && engine.CurrentState != BasicTrain.eTrainState.CRASHED)
                        {
                            CollectGear(engine, m_TrackEvent);
                        }
                    }
                }
            }
        }
    }

    private void Jumps()
    {
        m_GearFallAnimation = DOTween.Sequence();
        // Rises to 4 units above the builder camera's middle tile in half a second, then
        // JumpDownToPosition drops the gear onto its target and calls Land.
        m_GearFallAnimation.Append(this.transform.DOMove(ToolProvider.GetCurrentBuilderMode().BuilderCamera.GetMiddleTilePos() + Vector3.up * JUMP_HEIGHT, JUMP_TIME).SetEase(Ease.OutExpo));
        m_GearFallAnimation.OnComplete(this.JumpDownToPosition);
        m_GearFallAnimation.Play();
    }

    private void JumpDownToPosition()
    {
        m_GearFallAnimation = DOTween.Sequence();
        m_GearFallAnimation.Append(this.transform.DOMove(this.m_FallingPosition, JUMP_TIME).SetEase(Ease.InExpo));
        m_GearFallAnimation.OnComplete(Land);
        m_GearFallAnimation.Play();
    }

    #endregion
}
