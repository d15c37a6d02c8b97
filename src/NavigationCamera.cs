/*
 * Drives a third-person camera that follows one selected train and changes its framing as the
 * train's event handler reports bumps, face-offs, jumps, spins, grinds, whirlpool tubes and
 * skyscrapers. OnNotify and the public entry points only change m_CurrentState. LateUpdate does
 * the motion: UpdateCamera damps the position and slerps the rotation toward anchors that the
 * state picks, then UpdateFOV eases the field of view toward a target set by the state or by train
 * speed. SetCameraReady or SetCameraForIntro must bind a train and its anchors before
 * ActivateCamera turns the view on. DOTween tweens for the intro smoothing, the title presentation
 * and the tint fades are kept in fields and killed on destroy.
 */
using UnityEngine;
using System.Linq;
using DG.Tweening;
using System.Collections.Generic;

public class NavigationCamera : SubjectObserver
{
    /// <summary>
    /// Each value selects which move, look-at and FOV steps UpdateCamera runs each frame; NONE has
    /// no case there, so the camera holds its last pose.
    /// </summary>
    public enum eThirdPersoneCameraState
    {
        NONE = 0,
        AUTO,
        MANUAL,
        BUMPING,
        JUMPING,
        SPINNING,
		SPINNING_UPWARD,
		GRIND,
		SKYSCRAPER,
		WHIRLPOOL_TUBE,
        INTRO_INTRO,
        INTRO_THIRD_PERSON,
        TITLE_PRESENTATION
    }

    /// <summary>
    /// Smooth times in seconds passed to SmoothDamp by SmoothMove, SmoothJumpMove and
    /// SmoothGrindMove, roughly how long the camera takes to catch its target; JUMPING at 0.5 lags
    /// more than AUTO at 0.15. The intro states have no entry because their move step reads
    /// m_IntroSmoothMove instead.
    /// </summary>
    public static readonly Dictionary<eThirdPersoneCameraState, float> SMOOTH_TIMES = new Dictionary<eThirdPersoneCameraState, float>()
    { { eThirdPersoneCameraState.AUTO, 0.15f},
        { eThirdPersoneCameraState.MANUAL, 0.15f},
        { eThirdPersoneCameraState.BUMPING, 0.15f},
        { eThirdPersoneCameraState.JUMPING, 0.5f},
        { eThirdPersoneCameraState.SPINNING, 0.15f},
        { eThirdPersoneCameraState.SPINNING_UPWARD, 0.3f},
        { eThirdPersoneCameraState.GRIND, 0.3f},
        { eThirdPersoneCameraState.SKYSCRAPER, 0.15f},
        { eThirdPersoneCameraState.WHIRLPOOL_TUBE, 0.3f},
        { eThirdPersoneCameraState.TITLE_PRESENTATION, 2},
    };

    /// <summary>
    /// Per-second factors multiplied by Time.deltaTime to give each frame's Slerp fraction. At 7.5
    /// and 60 frames per second the camera closes 0.125 of the remaining angle per frame, while
    /// GRIND at 2 closes about 0.033. Using FASTEST_SMOOTH_LOOKAT_INTRO before its declaration
    /// compiles because it is a const.
    /// </summary>
    public static readonly Dictionary<eThirdPersoneCameraState, float> ROTATION_SPEEDS = new Dictionary<eThirdPersoneCameraState, float>()
    { { eThirdPersoneCameraState.AUTO, FASTEST_SMOOTH_LOOKAT_INTRO},
        { eThirdPersoneCameraState.MANUAL, FASTEST_SMOOTH_LOOKAT_INTRO},
        { eThirdPersoneCameraState.BUMPING, FASTEST_SMOOTH_LOOKAT_INTRO},
        { eThirdPersoneCameraState.JUMPING, 4},
        { eThirdPersoneCameraState.SPINNING, FASTEST_SMOOTH_LOOKAT_INTRO},
        { eThirdPersoneCameraState.SPINNING_UPWARD, 15},
        { eThirdPersoneCameraState.GRIND, 2 },
        { eThirdPersoneCameraState.SKYSCRAPER, FASTEST_SMOOTH_LOOKAT_INTRO},
        { eThirdPersoneCameraState.WHIRLPOOL_TUBE, 15},
        { eThirdPersoneCameraState.TITLE_PRESENTATION, 2},
    };

    public enum eCameraFilterTypes
    {
        NONE = 0,
        UNDERWATER,
    }

    /// <summary>
    /// Target tint colors for the overlay renderer; NONE is white with zero alpha, so a fade to it
    /// leaves the overlay invisible before DisableCameraFilter switches it off.
    /// </summary>
    public static readonly Dictionary<eCameraFilterTypes, Color> CAMERA_FILTERS = new Dictionary<eCameraFilterTypes, Color>()
    { { eCameraFilterTypes.NONE, new Color(1f, 1f, 1f, 0f) },
        { eCameraFilterTypes.UNDERWATER, new Color(0.53f, 0.84f, 0.89f, 0.35f)},
    };

    /// <summary>
    /// Fixed pitch in degrees that SmoothManualLookAt uses while the player steers the yaw.
    /// </summary>
    protected const float MANUAL_CAMERA_TILT = 6.66f;
    /// <summary>
    /// Read by IsDirectionNearFront; a dot product at or below -0.99 means two unit directions are
    /// within about 8 degrees of being opposite, since the arc cosine of 0.99 is about 8.1 degrees.
    /// </summary>
    protected const float DOT_PRODUCT_THRESHOLD = -0.99f;
    /// <summary>
    /// Range in degrees that UpdateTargetFOVByTrainSpeed interpolates across; MIN_FOV is also the
    /// value ResetFOV restores.
    /// </summary>
    protected const float MIN_FOV = 60;
    protected const float MAX_FOV = 105;
    /// <summary>
    /// End values of the intro tweens: the move smooth time eases toward 0.15 seconds, and the
    /// look-at factor rises first to 2 and then to 7.5, the factor most gameplay states use.
    /// </summary>
    protected const float FASTEST_SMOOTH_MOVE_INTRO = 0.15f;
    protected const float SLOWEST_SMOOTH_LOOKAT_INTRO = 2f;
    protected const float FASTEST_SMOOTH_LOOKAT_INTRO = 7.5f;

    [Header("Components")]
    [SerializeField]
    protected Camera m_NavigationCamera;
    [SerializeField]
    protected AudioListener m_AudioListener;

    /// <summary>
    /// Velocity carried between frames by every Vector3.SmoothDamp call here; because states share
    /// it, a state switch keeps the camera's momentum, and ResetAllCameraVariables zeroes it.
    /// </summary>
    protected Vector3 m_CurrentVelocity = Vector3.zero;
    /// <summary>
    /// Only the y component is read, as the manual yaw in degrees; the first drag seeds it from the
    /// camera's local angles, and it is zeroed on return to AUTO.
    /// </summary>
    protected Vector3 m_CurrentRotation = Vector3.zero;

    /// <summary>
    /// Speed cap in units per second passed to SmoothDamp; only the title presentation lowers it,
    /// and nothing in this class raises it again.
    /// </summary>
    protected float m_MaxSpeed = 5f;

    /// <summary>
    /// The selected train must be an Engine, since its anchors are read through that cast and every
    /// follow state depends on them.
    /// </summary>
    protected BasicTrain m_SelectedBasicTrain = null;
    protected TrainCameraAnchors m_TrainCameraAnchors = null;
    protected bool m_IsInit = false;
    protected bool m_IsNavigationModeActive = false;
    /// <summary>
    /// When set, the end of an action returns the camera to INTRO_THIRD_PERSON instead of AUTO.
    /// </summary>
    protected bool m_InIntroMode = false;
    /// <summary>
    /// When set, drags can no longer switch the view to MANUAL; the intro sets it.
    /// </summary>
    protected bool m_IgnoreTouch = false;
    /// <summary>
    /// Set by GoToTitlePresentation so that train notifications can no longer pull the camera out
    /// of TITLE_PRESENTATION.
    /// </summary>
    protected bool m_IgnoreEvents = false;

    protected eThirdPersoneCameraState m_CurrentState = eThirdPersoneCameraState.NONE;

    /// <summary>
    /// Overlay whose material color carries the tint; ChangeCameraFilter does nothing if it is
    /// unassigned.
    /// </summary>
    [SerializeField]
    protected Renderer m_CameraFilter;

    /// <summary>
    /// True from the first drag of a touch until release; while it is set, LateUpdate does not
    /// return MANUAL to AUTO.
    /// </summary>
    protected bool m_ScreenTouchDragged = false;

    /// <summary>
    /// FOV that UpdateFOV eases toward each frame over m_FOVSmoothTime seconds, with
    /// m_FOVCurrentVelocity carrying its rate of change.
    /// </summary>
    protected float m_TargetFOV = MIN_FOV;
    protected float m_FOVCurrentVelocity;
    protected float m_FOVSmoothTime = 0.3f;

    /// <summary>
    /// Intro smoothing values that tweens animate instead of the tables supplying them; both start
    /// at 0, which freezes the intro move and look-at until a tween raises them.
    /// </summary>
    protected float m_IntroSmoothMove = 0;
    protected float m_IntroSmoothLookAt = 0;
    /// <summary>
    /// Target transform and length in seconds of the title presentation, both set by
    /// GoToTitlePresentation.
    /// </summary>
    protected Transform m_TitlePresentationCameraAnchor = null;
    protected float m_TitlePresentationPresentationDuration = 0;
    /// <summary>
    /// Tween that slides the title look-at anchor, kept so that OnDestroy can kill it.
    /// </summary>
    protected Tweener m_CameraLookAtAnchorMovementToCenterForIntro = null;
    [SerializeField]
    protected Transform m_CameraLookAtAnchorForTitle = null;

    [SerializeField]
    protected DictionaryOfCrashWallParticles m_CrashWallsParticles = new DictionaryOfCrashWallParticles();
    protected eCameraFilterTypes m_CurrentFilterType = eCameraFilterTypes.NONE;
    /// <summary>
    /// Running tweens are kept in fields so that each can be killed before it is replaced and again
    /// in OnDestroy.
    /// </summary>
    protected Tweener m_CameraFilterTweener = null;
    protected Tweener m_IntroSmoothMoveTweener = null;
    protected Tweener m_IntroSmoothLookAtTweener = null;

    //------------------------------------------------------------------------//
    // GETTERS                                                                //
    //------------------------------------------------------------------------//
    public BasicTrain SelectedTrain
    {
        get
        {
            return m_SelectedBasicTrain;
        }
    }

    public bool IsNavigationModeActive
    {
        get
        {
            return m_IsNavigationModeActive;
        }
    }

    public Camera Camera
    {
        get
        {
            return m_NavigationCamera;
        }
    }

    //------------------------------------------------------------------------//
    // GENERIC METHODS                                                        //
    //------------------------------------------------------------------------//
    protected void Awake()
    {
        // Set material
        m_CameraFilter.material.color = new Color(1f, 1f, 1f, 0f);
        // Hidden until ChangeCameraFilter enables it; the transparent white above matches
        // CAMERA_FILTERS[NONE], so a first fade starts from an invisible overlay.
        m_CameraFilter.enabled = false;
    }

    /// <summary>
    /// Kills each stored tween so that none keeps writing to this object's fields or transforms
    /// after destruction, then runs the base observer teardown.
    /// </summary>
    protected override void OnDestroy()
    {
        if (m_CameraLookAtAnchorMovementToCenterForIntro != null)
        {
            m_CameraLookAtAnchorMovementToCenterForIntro.Kill();
            m_CameraLookAtAnchorMovementToCenterForIntro = null;
        }
        if (m_CameraFilterTweener != null)
        {
            m_CameraFilterTweener.Kill();
            m_CameraFilterTweener = null;
        }
        if (m_IntroSmoothMoveTweener != null)
        {
            m_IntroSmoothMoveTweener.Kill();
            m_IntroSmoothMoveTweener = null;
        }
        if (m_IntroSmoothLookAtTweener != null)
        {
            m_IntroSmoothLookAtTweener.Kill();
            m_IntroSmoothLookAtTweener = null;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Runs after Update so that the camera follows where the train ended up this frame; nothing
    /// moves while paused, before Initialize, or while the camera component is disabled.
    /// </summary>
    protected void LateUpdate()
    {
        // IsInstanceNull is checked first so that the pause query is skipped when no PauseManager
        // exists.
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
        {
            return;
        }

        if (m_IsInit && m_NavigationCamera.enabled)
        {
            // Hands control from MANUAL back to AUTO once the player has released the screen and
            // the camera again faces along the anchor line, clearing the manual yaw.
            if (m_CurrentState == eThirdPersoneCameraState.MANUAL && !m_ScreenTouchDragged && IsDirectionNearFront())
            {
                m_CurrentRotation = Vector3.zero;
                m_CurrentState = eThirdPersoneCameraState.AUTO;
            }

            // Position and rotation come first because several states set m_TargetFOV inside
            // UpdateCamera, and UpdateFOV should ease toward this frame's value.
            UpdateCamera();

            UpdateFOV();
        }
    }

    //------------------------------------------------------------------------//
    // METHODS                                                                //
    //------------------------------------------------------------------------//
    public void Initialize()
    {
        // Lets LateUpdate run but leaves the camera disabled; ActivateCamera turns it on once a
        // train is bound.
        m_IsInit = true;
        Deactivate();
    }

    public void SetCameraReady(BasicTrain basicTrain)
    {
        // Clears crash-wall particles left from the previous train before switching.
        StopParticles();

        // Reset previous train
        if (m_SelectedBasicTrain != null)
        {
            // Unregistering first keeps the old train's events from still changing this camera's
            // state.
            m_SelectedBasicTrain.TrainEventHandler.UnregisterObserver(this);
        }

        // Set new train
        m_SelectedBasicTrain = basicTrain;
        // Throws if the train is not an Engine, because the cast then yields null.
        m_TrainCameraAnchors = (m_SelectedBasicTrain as Engine).TrainCameraAnchors;

        // Subscribe new train's events
        m_SelectedBasicTrain.TrainEventHandler.RegisterObserver(this);

        // Starts from AUTO with zero velocity and no filter, so the switch below only has to place
        // the camera.
        ResetAllCameraVariables();

        // Places the camera to match what the train is doing now. Example: a train already
        // mid-jump takes the ACTION branch, gets its speed-based FOV at once and enters JUMPING
        // directly, without easing in from AUTO.
        switch (m_SelectedBasicTrain.CurrentState)
        {
            case BasicTrain.eTrainState.NONE:
            case BasicTrain.eTrainState.DRIVING:
                // When cruising, the FOV snaps to MIN_FOV and the camera jumps to its anchor
                // instead of sweeping there.
                ResetFOV(false);
                SnapCameraToward();
                break;
            case BasicTrain.eTrainState.TURN:
                ResetFOV(false);
                // A turning train gets the bump framing, which lasts until an AttachOnTrackEvent
                // arrives.
                PlayBumpCamera();
                break;
            case BasicTrain.eTrainState.ACTION:
                UpdateTargetFOVByTrainSpeed();
                // Assigned directly so that the view does not zoom from whatever FOV it had.
                m_NavigationCamera.fieldOfView = m_TargetFOV;
                OnActivationWithTrainInAction();
                break;
        }
    }

    public void ActivateCamera()
    {
        // Without a bound train there are no anchors to follow, so the camera stays off.
        if (m_SelectedBasicTrain == null)
        {
            return;
        }

        m_NavigationCamera.enabled = true;
        m_IsNavigationModeActive = true;
    }

    public void SetCameraForIntro(BasicTrain basicTrain)
    {
        // Initialize deactivates the camera and clears the filter before the intro binds its
        // train.
        Initialize();

        // Intro mode sends action-end handlers to INTRO_THIRD_PERSON, and ignoring touch keeps
        // drags from switching to MANUAL.
        m_InIntroMode = true;
        m_IgnoreTouch = true;

        // Set new train
        m_SelectedBasicTrain = basicTrain;
        m_TrainCameraAnchors = (m_SelectedBasicTrain as Engine).TrainCameraAnchors;

        // Subscribe new train's events
        m_SelectedBasicTrain.TrainEventHandler.RegisterObserver(this);

        ResetAllCameraVariables();

        // Put camera stuff to default
        ActivateCamera();
        // Set after ResetAllCameraVariables, which would otherwise leave the state at AUTO.
        m_CurrentState = eThirdPersoneCameraState.INTRO_INTRO;

        // An earlier look-at tween is killed so that two tweens do not write the same field.
        if (m_IntroSmoothLookAtTweener != null)
        {
            m_IntroSmoothLookAtTweener.Kill();
            m_IntroSmoothLookAtTweener = null;
        }
        // The look-at factor climbs to 2 over 4 seconds after a 1.2 second delay, so the camera
        // holds its heading briefly and then turns toward the train. The move smooth time is not
        // tweened here, so in INTRO_INTRO the camera only rotates unless an earlier intro left
        // that value above 0.
        m_IntroSmoothLookAtTweener = DOTween.To(() => m_IntroSmoothLookAt, x => m_IntroSmoothLookAt = x, SLOWEST_SMOOTH_LOOKAT_INTRO, 4).SetEase(Ease.InOutQuad).SetDelay(1.2f);
    }

    public void TransitionCameraForIntroToThirdPerson()
    {
        // Switching the state does not move the camera; the tweens below then raise the move
        // smooth time and the look-at factor.
        m_CurrentState = eThirdPersoneCameraState.INTRO_THIRD_PERSON;

        if (m_IntroSmoothMoveTweener != null)
        {
            m_IntroSmoothMoveTweener.Kill();
            m_IntroSmoothMoveTweener = null;
        }
        if (m_IntroSmoothLookAtTweener != null)
        {
            m_IntroSmoothLookAtTweener.Kill();
            m_IntroSmoothLookAtTweener = null;
        }
        // The move smooth time eases to 0.15 seconds over 8 seconds, starting from 0 on a first
        // run; once it rises above 0, SmoothMoveIntro starts pulling the camera toward its anchor,
        // quickly at first because the smooth time is tiny, with m_MaxSpeed capping the pull.
        m_IntroSmoothMoveTweener = DOTween.To(() => m_IntroSmoothMove, x => m_IntroSmoothMove = x, FASTEST_SMOOTH_MOVE_INTRO, 8).SetEase(Ease.InOutQuad);
        // Eases to 7.5 over 5 seconds, the AUTO rotation speed, by the time the intro hands over.
        m_IntroSmoothLookAtTweener = DOTween.To(() => m_IntroSmoothLookAt, x => m_IntroSmoothLookAt = x, FASTEST_SMOOTH_LOOKAT_INTRO, 5).SetEase(Ease.InOutQuad);
    }

    protected void OnActivationWithTrainInAction()
    {
        // Each branch snaps the camera to where that action's follow state leads, then calls the
        // matching start handler. SetCameraReady calls this after ResetAllCameraVariables has set
        // AUTO, so the MANUAL guard in those handlers does not block.
        if (m_SelectedBasicTrain.CurrentActionType == BasicTrain.eActionType.JUMP)
        {
            // Uses the far anchor's x and z with the height recorded at the jump's start, the same
            // target SmoothJumpMove tracks.
            m_NavigationCamera.transform.position = new Vector3(m_TrainCameraAnchors.FarCameraPositionAnchor.position.x, (m_SelectedBasicTrain as Engine).OnJumpStartFarCameraPosition.y, m_TrainCameraAnchors.FarCameraPositionAnchor.position.z);
            m_NavigationCamera.transform.LookAt(m_TrainCameraAnchors.TrainCenterAnchor.position);
            OnJumpStart();
        }
        else if (m_SelectedBasicTrain.CurrentActionType == BasicTrain.eActionType.SPIN)
        {
            m_NavigationCamera.transform.position = m_TrainCameraAnchors.CameraPositionAnchor.position;
            m_NavigationCamera.transform.LookAt(m_TrainCameraAnchors.AnticipatedCameraLookAtAnchorPlusOffset);
            OnSpinStart(false);
        }
		else if (m_SelectedBasicTrain.CurrentActionType == BasicTrain.eActionType.SPIN_UPWARD)
		{
			m_NavigationCamera.transform.position = m_TrainCameraAnchors.CameraPositionAnchor.position;
			// Passing the train's up axis lets the camera roll with the train as it climbs, as
			// SmoothSpinUpwardLookAt does later.
			m_NavigationCamera.transform.LookAt(m_TrainCameraAnchors.AnticipatedCameraLookAtAnchorPlusOffsetUpward, m_TrainCameraAnchors.TrainCenterAnchor.up);
			OnSpinStart(true);
		}
        else if (m_SelectedBasicTrain.CurrentActionType == BasicTrain.eActionType.WHIRLPOOL_TUBE)
        {
			m_NavigationCamera.transform.position = m_TrainCameraAnchors.CameraPositionAnchor.position;
			m_NavigationCamera.transform.LookAt(m_TrainCameraAnchors.AnticipatedCameraLookAtAnchorPlusOffset);
            // The tint is applied at once so that activation shows no fade; the fade in the start
            // handler then begins at its target color.
            ChangeCameraFilter(eCameraFilterTypes.UNDERWATER, 0f);
            OnWhirlpoolTubeStart();
        }
		else if (m_SelectedBasicTrain.CurrentActionType == BasicTrain.eActionType.SKYSCRAPER)
        {
			m_NavigationCamera.transform.position = m_TrainCameraAnchors.CameraPositionAnchor.position;
			m_NavigationCamera.transform.LookAt(m_TrainCameraAnchors.AnticipatedCameraLookAtAnchorPlusOffsetUpward, m_TrainCameraAnchors.TrainCenterAnchor.up);
            OnSkyscraperStart();
        }
		else if (m_SelectedBasicTrain.CurrentActionType == BasicTrain.eActionType.GRIND)
		{
			// Same far placement as the jump branch but with the height recorded at grind start,
			// which SmoothGrindMove keeps tracking.
			m_NavigationCamera.transform.position = new Vector3(m_TrainCameraAnchors.FarCameraPositionAnchor.position.x, (m_SelectedBasicTrain as Engine).OnGrindStartFarCameraPosition.y, m_TrainCameraAnchors.FarCameraPositionAnchor.position.z);
			m_NavigationCamera.transform.LookAt(m_TrainCameraAnchors.TrainCenterAnchor.position);
			OnGrindStart();
		}
    }

    public void Deactivate()
    {
        // Turns off the view and audio and drops the drag and navigation flags; the filter is
        // cleared at once so that a reactivated camera starts with no tint.
        m_NavigationCamera.enabled = false;
        m_AudioListener.enabled = false;

        m_ScreenTouchDragged = false;
        m_IsNavigationModeActive = false;

        ChangeCameraFilter(eCameraFilterTypes.NONE, 0f);
    }

    public void OnSameTrainReselected()
    {
        // Reset camera if player click on the same train
        if (m_CurrentState == eThirdPersoneCameraState.MANUAL)
        {
            // Only a manual view is reset; this also returns the state to AUTO and clears any tint
            // at once.
            ResetAllCameraVariables();
        }
    }

    public void OnScreenTouchDown(Vector2 touchPosition)
    {

    }

    public void OnScreenDragged(float yAngle)
    {
        // Drags count only in the follow state or a view that is already manual, so action
        // framings and intros cannot be steered.
        if (m_CurrentState == eThirdPersoneCameraState.AUTO || m_CurrentState == eThirdPersoneCameraState.MANUAL)
        {
            if (!m_IgnoreTouch)
            {
                // The first drag of a touch seeds the yaw from the camera's current angles, so the
                // view turns from where it is instead of jumping to zero.
                if (!m_ScreenTouchDragged)
                {
                    m_ScreenTouchDragged = true;
                    m_CurrentState = eThirdPersoneCameraState.MANUAL;
                    m_CurrentRotation = m_NavigationCamera.transform.localEulerAngles;
                }

                // yAngle is added in degrees on each call; drags of 10 and then -4 leave the yaw 6
                // degrees from its seed.
                m_CurrentRotation += new Vector3(0f, yAngle, 0f);
            }
        }
    }

    public void OnScreenRelease(Vector2 touchPosition)
    {
        // Clearing this lets LateUpdate return to AUTO once the view faces forward again.
        m_ScreenTouchDragged = false;
    }

    //------------------------------------------------------------------------//
    // SUBJECT OBSERVER VIRTUAL METHODS                                       //
    //------------------------------------------------------------------------//
    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        // Only TrainEventHandler notifications are handled, and none while m_IgnoreEvents is set.
        if (subject as TrainEventHandler != null)
        {
            if (!m_IgnoreEvents && args is sNotification)
            {
                sNotification notification = (sNotification)args;

                // Keys are compared as exact strings, and an unmatched key is ignored. Start keys
                // switch to an action state unless the view is MANUAL; end keys revert only if
                // their own action state is still current.
                if (notification.Key == "BumperTrigger")
                {
                    // The first argument must be a Bumper for this cast; OnBumperCollision does
                    // not read it and plays the bump framing.
                    OnBumperCollision((Bumper)notification.args[0]);
                }
                else if (notification.Key == "FaceOffEvent")
                {
                    OnFaceOff();
                }
                else if (notification.Key == "JumpTrigger")
                {
                    OnJumpStart();
                }
                else if (notification.Key == "JumpEndTrigger")
                {
                    OnJumpEnd();
                }
                else if (notification.Key == "AttachOnTrackEvent")
                {
                    // Reattaching ends a bump only; in any other state the event is ignored.
                    if (m_CurrentState == eThirdPersoneCameraState.BUMPING)
                    {
                        OnTrainAttachToTrack();
                    }
                }
                else if (notification.Key == "SpinTrigger")
                {
                    OnSpinStart(false);
                }
                else if (notification.Key == "SpinEndTrigger")
                {
                    OnSpinEnd();
                }
				else if (notification.Key == "SpinUpwardTrigger")
				{
					// Upward spins share the spin handlers, and the flag selects SPINNING_UPWARD.
					OnSpinStart(true);
				}
				else if (notification.Key == "SpinUpwardEndTrigger")
				{
					OnSpinEnd();
				}
                else if (notification.Key == "WhirlpoolTubeTrigger")
                {
                    OnWhirlpoolTubeStart();
                }
                else if (notification.Key == "WhirlpoolTubeEndTrigger")
                {
                    OnWhirlpoolTubeEnd();
                }
                else if (notification.Key == "SkyscraperTrigger")
                {
                    OnSkyscraperStart();
                }
                else if (notification.Key == "SkyscraperEndTrigger")
                {
                    OnSkyscraperEnd();
                }
				else if (notification.Key == "GrindTrigger")
				{
					OnGrindStart();
				}
				else if (notification.Key == "GrindEndTrigger")
				{
					OnGrindEnd();
				}
			}
		}
	}

    public virtual void PlayParticlesAnimation(GameEnums.eCrashWallType crashWallType)
    {
        // All particles stop first so that only this wall type's effect plays; nothing plays while
        // navigation mode is off or for a type with no entry.
        StopParticles();

        if (m_IsNavigationModeActive)
        {
            if (m_CrashWallsParticles.ContainsKey(crashWallType))
            {
                m_CrashWallsParticles[crashWallType].Play();
            }
        }
    }

    public virtual void StopParticles()
    {
        // Stops and clears every entry, looking each one up by its position in a fresh list of the
        // keys.
        for (int i = 0; i < m_CrashWallsParticles.Count; ++i)
        {
            m_CrashWallsParticles[m_CrashWallsParticles.Keys.ToList()[i]].Stop();
            m_CrashWallsParticles[m_CrashWallsParticles.Keys.ToList()[i]].Clear();
        }
    }

    public void OnBumperCollision(Bumper bumper = null)
    {
        PlayBumpCamera();
    }

    public void OnFaceOff()
    {
        PlayBumpCamera();
    }

    public void GoToTitlePresentation(Transform positionAnchor, float duration)
    {
        m_TitlePresentationCameraAnchor = positionAnchor;
        m_TitlePresentationPresentationDuration = duration;

        // Max speed is halved at once, then ReduceMaxSpeedToHalf tweens from that value down to
        // half again; from the starting 5 the cap drops to 2.5 at once and eases to 1.25 over a
        // quarter of the duration.
        m_MaxSpeed = m_MaxSpeed / 2;
        ReduceMaxSpeedToHalf();
        // From here on, train notifications are ignored, so action states cannot replace the
        // presentation.
        m_IgnoreEvents = true;

        m_CurrentState = eThirdPersoneCameraState.TITLE_PRESENTATION;
        // The title look-at anchor starts at the train's look-at point and slides only if that
        // chain of references exists; otherwise it stays where it was.
        if (m_SelectedBasicTrain != null && (m_SelectedBasicTrain as Engine).TrainCameraAnchors != null && (m_SelectedBasicTrain as Engine).TrainCameraAnchors.AnticipatedCameraLookAtAnchor != null)
        {
            m_CameraLookAtAnchorForTitle.position = (m_SelectedBasicTrain as Engine).TrainCameraAnchors.AnticipatedCameraLookAtAnchor.position;
            // The slide takes the duration minus one second, so the aim settles before the
            // presentation ends; a 6 second presentation gives a 5 second slide.
            m_CameraLookAtAnchorMovementToCenterForIntro = m_CameraLookAtAnchorForTitle.DOMove(new Vector3(4f, 0f, 2.5f), m_TitlePresentationPresentationDuration - 1).SetEase(Ease.InOutQuad);
        }
    }

    public void OnIntroSkip()
    {
        // With the train and anchors dropped every follow step stops, and NONE has no case in
        // UpdateCamera, so the camera holds its last pose.
        m_SelectedBasicTrain = null;
        m_TrainCameraAnchors = null;
        m_CurrentState = eThirdPersoneCameraState.NONE;
    }

    //------------------------------------------------------------------------//
    // PRIVATE METHODS                                                        //
    //------------------------------------------------------------------------//
    protected void ReduceMaxSpeedToHalf()
    {
        // Tweens m_MaxSpeed from its current value to half of it over a quarter of the title
        // duration; a duration of 8 gives 2 seconds.
        DOTween.To(() => m_MaxSpeed, x => m_MaxSpeed = x, m_MaxSpeed / 2, m_TitlePresentationPresentationDuration / 4).SetEase(Ease.InOutQuad);
    }

    protected void ResetAllCameraVariables()
    {
        // Returns to the default follow state, clears the drag and the momentum and removes the
        // tint at once; position and FOV are left for callers to set.
        m_CurrentState = eThirdPersoneCameraState.AUTO;
        m_ScreenTouchDragged = false;
        m_CurrentVelocity = Vector3.zero;
        m_CurrentRotation = Vector3.zero;

        ChangeCameraFilter(eCameraFilterTypes.NONE, 0f);
    }

    protected void SnapCameraToward()
    {
        // Resets state and momentum so that leftover velocity does not pull the camera off the
        // pose it is snapped to.
        ResetAllCameraVariables();

        if (m_NavigationCamera != null)
        {
            m_NavigationCamera.transform.position = m_TrainCameraAnchors.CameraPositionAnchor.position;
            m_NavigationCamera.transform.LookAt(m_TrainCameraAnchors.AnticipatedCameraLookAtAnchorPlusOffset);
        }
    }

    protected void UpdateCamera()
    {
        // Each state picks a move step, a look-at step and an FOV rule. BUMPING moves nothing,
        // since PlayBumpCamera already placed the camera, and only turns toward the train; intro
        // and title states leave the FOV alone.
        switch (m_CurrentState)
        {
            case eThirdPersoneCameraState.AUTO:
                SmoothMove();
                SmoothLookAt();
                UpdateTargetFOVByTrainSpeed();
                break;
            case eThirdPersoneCameraState.MANUAL:
                SmoothMove();
                SmoothManualLookAt();
                // While the player steers, the view eases back to the base FOV instead of widening
                // with speed.
                ResetFOV(true);
                break;
            case eThirdPersoneCameraState.BUMPING:
                SmoothLookAtTrain();
                // The FOV is held at MIN_FOV on every frame of a bump.
                ResetFOV(false);
                break;
            case eThirdPersoneCameraState.JUMPING:
                SmoothJumpMove();
                SmoothLookAtTrain();
                UpdateTargetFOVByTrainSpeed();
                break;
            case eThirdPersoneCameraState.SPINNING:
                SmoothMove();
                SmoothLookAt();
                UpdateTargetFOVByTrainSpeed();
                break;
			case eThirdPersoneCameraState.SPINNING_UPWARD:
				SmoothMove();
				SmoothSpinUpwardLookAt();
				UpdateTargetFOVByTrainSpeed();
				break;
            case eThirdPersoneCameraState.WHIRLPOOL_TUBE:
                SmoothMove();
                SmoothLookAt();
                UpdateTargetFOVByTrainSpeed();
                break;
            case eThirdPersoneCameraState.SKYSCRAPER:
                SmoothMove();
				SmoothSpinUpwardLookAt();
				UpdateTargetFOVByTrainSpeed();
				break;
			case eThirdPersoneCameraState.GRIND:
				SmoothGrindMove();
				SmoothLookAtTrain();
				UpdateTargetFOVByTrainSpeed();
				break;
            case eThirdPersoneCameraState.INTRO_INTRO:
                SmoothMoveIntro();
                SmoothLookAtIntro();
                break;
            case eThirdPersoneCameraState.INTRO_THIRD_PERSON:
                SmoothMoveIntro();
                SmoothLookAtIntro();
                break;
            case eThirdPersoneCameraState.TITLE_PRESENTATION:
                SmoothMoveToMapPresentation();
                SmoothLookAtTitle();
                break;
        }
    }

    protected void SmoothMove()
    {
        // Eases toward the anchor with the state's smooth time, never faster than m_MaxSpeed; with
        // AUTO at 0.15 and a cap of 5, a camera 10 units away moves at most 5 units per second
        // until it is close.
        if (m_TrainCameraAnchors != null)
        {
            m_NavigationCamera.transform.position = Vector3.SmoothDamp(
               m_NavigationCamera.transform.position,
               m_TrainCameraAnchors.CameraPositionAnchor.position,
               ref m_CurrentVelocity,
               SMOOTH_TIMES[m_CurrentState],
               m_MaxSpeed
           );
        }
    }

    protected void SmoothMoveIntro()
    {
        // While the move smooth time is 0, as it is before TransitionCameraForIntroToThirdPerson
        // raises it, the camera stays where it is.
        if (m_TrainCameraAnchors != null && m_IntroSmoothMove > 0)
        {
            m_NavigationCamera.transform.position = Vector3.SmoothDamp(
               m_NavigationCamera.transform.position,
               m_TrainCameraAnchors.CameraPositionAnchor.position,
               ref m_CurrentVelocity,
               m_IntroSmoothMove,
               m_MaxSpeed
           );
        }
    }

    protected void SmoothMoveToMapPresentation()
    {
        // Reuses the intro move smooth time and the shared velocity, and needs
        // GoToTitlePresentation to have set the anchor.
        m_NavigationCamera.transform.position = Vector3.SmoothDamp(
              m_NavigationCamera.transform.position,
              m_TitlePresentationCameraAnchor.position,
              ref m_CurrentVelocity,
              m_IntroSmoothMove,
              m_MaxSpeed
          );
    }

    protected void SmoothJumpMove()
    {
        if (m_TrainCameraAnchors != null)
        {
            // The horizontal position follows the far anchor while the height stays at the value
            // recorded at jump start, so the camera does not rise and fall with the arc.
            Vector3 targetPosition = new Vector3((m_TrainCameraAnchors.FarCameraPositionAnchor.position.x), (m_SelectedBasicTrain as Engine).OnJumpStartFarCameraPosition.y, m_TrainCameraAnchors.FarCameraPositionAnchor.position.z);
            m_NavigationCamera.transform.position = Vector3.SmoothDamp(
               m_NavigationCamera.transform.position,
               targetPosition,
               ref m_CurrentVelocity,
               SMOOTH_TIMES[m_CurrentState],
               m_MaxSpeed
            );
        }
    }

	protected void SmoothGrindMove()
	{
		if (m_TrainCameraAnchors != null)
		{
			// Same construction as the jump move, with the height fixed at the value recorded when
			// the grind started.
			Vector3 targetPosition = new Vector3((m_TrainCameraAnchors.FarCameraPositionAnchor.position.x), (m_SelectedBasicTrain as Engine).OnGrindStartFarCameraPosition.y, m_TrainCameraAnchors.FarCameraPositionAnchor.position.z);
			m_NavigationCamera.transform.position = Vector3.SmoothDamp(
				m_NavigationCamera.transform.position,
				targetPosition,
				ref m_CurrentVelocity,
				SMOOTH_TIMES[m_CurrentState],
				m_MaxSpeed
			);
		}
	}

    protected void SmoothLookAt()
    {
        if (m_TrainCameraAnchors != null)
        {
            // Aims ahead of the train and turns a fraction of the remaining angle each frame; the
            // fraction is the state's rotation speed times the frame time, and Slerp clamps it to
            // 1, so long frames turn further.
            Quaternion rotation = Quaternion.LookRotation(m_TrainCameraAnchors.AnticipatedCameraLookAtAnchorPlusOffset - m_NavigationCamera.transform.position);
            m_NavigationCamera.transform.rotation = Quaternion.Slerp(m_NavigationCamera.transform.rotation, rotation, ROTATION_SPEEDS[m_CurrentState] * Time.deltaTime);
        }
    }

    protected void SmoothLookAtTitle()
    {
        if (m_TrainCameraAnchors != null)
        {
            // The guard checks the train's anchors even though the aim point is the title anchor,
            // so once the train is dropped the view stops turning.
            Quaternion rotation = Quaternion.LookRotation(m_CameraLookAtAnchorForTitle.position - m_NavigationCamera.transform.position);
            m_NavigationCamera.transform.rotation = Quaternion.Slerp(m_NavigationCamera.transform.rotation, rotation, ROTATION_SPEEDS[m_CurrentState] * Time.deltaTime);
        }
    }

    protected void SmoothLookAtIntro()
    {
        if (m_TrainCameraAnchors != null)
        {
            // Same aim as SmoothLookAt but with the tweened intro factor; at 0 the rotation does
            // not change.
            Quaternion rotation = Quaternion.LookRotation(m_TrainCameraAnchors.AnticipatedCameraLookAtAnchorPlusOffset - m_NavigationCamera.transform.position);
            m_NavigationCamera.transform.rotation = Quaternion.Slerp(m_NavigationCamera.transform.rotation, rotation, m_IntroSmoothLookAt * Time.deltaTime);
        }
    }

	protected void SmoothSpinUpwardLookAt()
	{
		if (m_TrainCameraAnchors != null)
		{
			// The train's up axis replaces world up so that the view rolls with the train on
			// vertical climbs.
			Quaternion rotation = Quaternion.LookRotation(m_TrainCameraAnchors.AnticipatedCameraLookAtAnchorPlusOffsetUpward - m_NavigationCamera.transform.position, m_TrainCameraAnchors.TrainCenterAnchor.up);
			m_NavigationCamera.transform.rotation = Quaternion.Slerp(m_NavigationCamera.transform.rotation, rotation, ROTATION_SPEEDS[m_CurrentState] * Time.deltaTime);
		}
	}

    protected void SmoothManualLookAt()
    {
        // Pitch is fixed, yaw comes from the drag and roll is zero, applied as a world rotation.
        Vector3 tmp = new Vector3(MANUAL_CAMERA_TILT, m_CurrentRotation.y, 0);

        m_NavigationCamera.transform.rotation = Quaternion.Slerp(m_NavigationCamera.transform.rotation, Quaternion.Euler(tmp), ROTATION_SPEEDS[m_CurrentState] * Time.deltaTime);
    }

    protected void SmoothLookAtTrain()
    {
        if (m_TrainCameraAnchors != null)
        {
            // Aims at the train body instead of the point ahead of it; bumps, jumps and grinds use
            // this.
            Quaternion rotation = Quaternion.LookRotation(m_TrainCameraAnchors.TrainCenterAnchor.position - m_NavigationCamera.transform.position);
            m_NavigationCamera.transform.rotation = Quaternion.Slerp(m_NavigationCamera.transform.rotation, rotation, ROTATION_SPEEDS[m_CurrentState] * Time.deltaTime);
        }
    }

    protected bool IsDirectionNearFront()
    {
        if (m_TrainCameraAnchors != null)
        {
            // The vector from the look-at point back to the camera anchor is opposite to the
            // anchor's viewing line, so a dot of -0.99 or less means the camera faces within about
            // 8 degrees of that line. Without anchors this returns false, so MANUAL is then never
            // released automatically.
            return (Vector3.Dot((m_TrainCameraAnchors.CameraPositionAnchor.position - m_TrainCameraAnchors.AnticipatedCameraLookAtAnchorPlusOffset).normalized, m_NavigationCamera.transform.forward) <= DOT_PRODUCT_THRESHOLD);
        }

        return false;
    }

    protected void UpdateFOV()
    {
        // Eases the FOV toward the target with a 0.3 second smooth time, keeping its velocity from
        // frame to frame.
        m_NavigationCamera.fieldOfView = Mathf.SmoothDamp(m_NavigationCamera.fieldOfView, m_TargetFOV, ref m_FOVCurrentVelocity, m_FOVSmoothTime);
    }

    protected void ResetFOV(bool m_Smoothly)
    {
        // Both paths set the target; the non-smooth path also writes the FOV now, leaving
        // UpdateFOV no gap to close.
        if (m_Smoothly)
        {
            m_TargetFOV = MIN_FOV;
        }
        else
        {
            m_TargetFOV = MIN_FOV;
            m_NavigationCamera.fieldOfView = MIN_FOV;
        }
    }

    protected void UpdateTargetFOVByTrainSpeed()
    {
        // A speed factor of 1 maps to t of 0 and 2.25 maps to t of 1; Lerp clamps t, so factors of
        // 1 or less give 60 and 2.25 or more give 105. Example: a factor of 1.5 gives t of 0.4 and
        // a target of 60 + 0.4 × 45 = 78 degrees. A train must be bound, since its front train is
        // read.
        float t = (m_SelectedBasicTrain.GetFrontTrain().CurrentSpeedFactor - 1f) / 1.25f;
        m_TargetFOV = Mathf.Lerp(MIN_FOV, MAX_FOV, t);
    }

    protected void PlayBumpCamera()
    {
        // The bump pose is a jump cut: the camera is placed at the position the Engine recorded
        // for the collision and aimed at the train center, and BUMPING then only rotates until a
        // reattach event.
        m_CurrentState = eThirdPersoneCameraState.BUMPING;
        if (m_NavigationCamera != null)
        {
            m_NavigationCamera.transform.position = (m_SelectedBasicTrain as Engine).OnCollisionBumpingCameraPosition;
            m_NavigationCamera.transform.LookAt(m_TrainCameraAnchors.TrainCenterAnchor.position);
        }
    }

    protected void OnTrainAttachToTrack()
    {
        // OnNotify checks this too; it keeps a reattach from overriding any other state.
        if (m_CurrentState == eThirdPersoneCameraState.BUMPING)
        {
            m_CurrentState = eThirdPersoneCameraState.AUTO;
        }
    }

    protected void OnJumpStart()
    {
        // Start handlers leave a manual view alone, so a drag in progress wins over the action
        // framing.
        if (m_CurrentState != eThirdPersoneCameraState.MANUAL)
        {
            m_CurrentState = eThirdPersoneCameraState.JUMPING;
        }
    }

    protected void OnJumpEnd()
    {
        // End handlers act only if their own action state is still current, so an end event after
        // a manual takeover or a different action changes nothing.
        if (m_CurrentState == eThirdPersoneCameraState.JUMPING)
        {
            if (m_InIntroMode)
            {
                m_CurrentState = eThirdPersoneCameraState.INTRO_THIRD_PERSON;
            }
            else
            {
                m_CurrentState = eThirdPersoneCameraState.AUTO;
            }
        }
    }

	protected void OnSpinStart(bool cameraFollowTrainUpward)
	{
		if (m_CurrentState != eThirdPersoneCameraState.MANUAL)
		{
			if (cameraFollowTrainUpward)
			{
				m_CurrentState = eThirdPersoneCameraState.SPINNING_UPWARD;
			}
			else
			{
				m_CurrentState = eThirdPersoneCameraState.SPINNING;
			}
		}
	}

	protected void OnSpinEnd()
	{
		if (m_CurrentState == eThirdPersoneCameraState.SPINNING || m_CurrentState == eThirdPersoneCameraState.SPINNING_UPWARD)
		{
			if (m_InIntroMode)
			{
				m_CurrentState = eThirdPersoneCameraState.INTRO_THIRD_PERSON;
			}
			else
			{
				m_CurrentState = eThirdPersoneCameraState.AUTO;
			}
		}
	}

    protected void OnWhirlpoolTubeStart()
    {
        if (m_CurrentState != eThirdPersoneCameraState.MANUAL)
        {
            m_CurrentState = eThirdPersoneCameraState.WHIRLPOOL_TUBE;
        }
        // The underwater tint fades in even when the state stays MANUAL, and the matching end
        // handler clears it whatever the state.
        ChangeCameraFilter(eCameraFilterTypes.UNDERWATER);
    }

    protected void OnWhirlpoolTubeEnd()
    {
        if (m_CurrentState == eThirdPersoneCameraState.WHIRLPOOL_TUBE)
        {
            if (m_InIntroMode)
            {
                m_CurrentState = eThirdPersoneCameraState.INTRO_THIRD_PERSON;
            }
            else
            {
                m_CurrentState = eThirdPersoneCameraState.AUTO;
            }
        }
        ChangeCameraFilter(eCameraFilterTypes.NONE);
    }

    protected void OnSkyscraperStart()
    {
        if (m_CurrentState != eThirdPersoneCameraState.MANUAL)
        {
            m_CurrentState = eThirdPersoneCameraState.SKYSCRAPER;
        }
    }

	protected void OnSkyscraperEnd()
	{
		if (m_CurrentState == eThirdPersoneCameraState.SKYSCRAPER)
		{
			if (m_InIntroMode)
			{
				m_CurrentState = eThirdPersoneCameraState.INTRO_THIRD_PERSON;
			}
			else
			{
				m_CurrentState = eThirdPersoneCameraState.AUTO;
			}
		}
	}

	protected void OnGrindStart()
	{
		if (m_CurrentState != eThirdPersoneCameraState.MANUAL)
		{
			m_CurrentState = eThirdPersoneCameraState.GRIND;
		}
	}

	protected void OnGrindEnd()
	{
		if (m_CurrentState == eThirdPersoneCameraState.GRIND)
		{
			if (m_InIntroMode)
			{
				m_CurrentState = eThirdPersoneCameraState.INTRO_THIRD_PERSON;
			}
			else
			{
				m_CurrentState = eThirdPersoneCameraState.AUTO;
			}
		}
	}

    protected void ChangeCameraFilter(eCameraFilterTypes cameraFilterType, float speed = 1)
    {
        // With no overlay assigned, every filter change does nothing.
        if (m_CameraFilter == null)
        {
            return;
        }
        // Enabled before any fade so that a fade-in is visible; a fade to NONE disables it only
        // when finished.
        m_CameraFilter.enabled = true;
        // Killing the running fade keeps two tweens from writing the same color.
        if (m_CameraFilterTweener != null)
        {
            m_CameraFilterTweener.Kill();
        }
        // Speed 0 applies the color at once, as resets and activation do.
        if (speed == 0)
        {
            m_CameraFilter.material.color = CAMERA_FILTERS[cameraFilterType];
            if (cameraFilterType == eCameraFilterTypes.NONE)
            {
                DisableCameraFilter();
            }
        }
        else
        {
            // SetSpeedBased makes the second argument a rate instead of a duration, so at the same
            // speed a larger color change takes longer.
            m_CameraFilterTweener = m_CameraFilter.material.DOColor(CAMERA_FILTERS[cameraFilterType], speed).SetSpeedBased().SetEase(Ease.InOutQuad);
            if (cameraFilterType == eCameraFilterTypes.NONE)
            {
                // Disabling after the fade to transparent stops the overlay from rendering while
                // it is invisible.
                m_CameraFilterTweener.OnComplete(DisableCameraFilter);
            }
        }
    }

    protected void DisableCameraFilter()
    {
        m_CameraFilter.enabled = false;
    }

    protected void OnCameraAtFinalIntroPosition()
    {
    }
}
