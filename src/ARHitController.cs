/*
 * Tracks a placement point on detected ARCore planes and lets the player lock the builder world
 * onto it. While initialized and unlocked, Update raycasts from the screen centre each frame and
 * accepts a hit only on a plane with enough estimated light. On an accepted hit it smooths
 * m_HitTransform toward the point and mirrors it onto the preview anchor, and UpdateDelegates
 * fires the possible or impossible callbacks and swaps the camera culling mask only when the
 * status changes. Lock snaps the hit transform and moves the builder-mode anchor and directional
 * light onto it. Unlock shows the preview where the builder anchor was and parks that anchor away.
 * Init must run first, because the other methods use the anchors it stores.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.XR.iOS;
using TelraTia.Extensions;
using GoogleARCore;
using GoogleARCore.HelloAR;
using System;

public class ARHitController : MonoBehaviour {

  #region Members declaration
  // Deletes variable warnings
  #pragma warning disable 414  

  // Constants
  public const float MIN_LIGHT_INTENSITY = 0.4f;

  // Delegates
  public System.Action m_OnLockPossible;
  public System.Action m_OnLockImpossible;
  public System.Action m_OnLocked;
  public System.Action m_OnUnlocked;

  // Properties
  public bool IsLocked { get { return m_IsLocked; } }
  /// <summary>
  /// Reflects the last UpdateDelegates result, which keeps its value while locked because Update
  /// stops polling then.
  /// </summary>
  public bool IsLockable { get { return m_LockPossibilityStatus == eLockPossibilityStatus.POSSIBLE; } }

  public Transform HitTransform { 
    get { return m_HitTransform; }
  }

  public UnityEngine.XR.iOS.ARTrackingStateReason ARTrackingStateReason {
    get { return m_ARTrackingStateReason; }
  }

  /// <summary>Static event for TreasureHunt use: when the world is locked</summary>
  public static event Action OnLocked;
  /// <summary>Static event for TreasureHunt use: when the world is unlocked</summary>
  public static event Action OnUnlocked;

  [SerializeField]
  protected Camera m_Camera;
  [SerializeField]
  protected Light m_DirectionalLight;
  [SerializeField]
  protected LayerMask m_BuilderModeHiddenLayerMask;
  [SerializeField]
  protected LayerMask m_BuilderModeShownLayerMask;
  [SerializeField]
  protected Transform m_HitTransform;

  /// <summary>
  /// Preview object shown at the hit point while unlocked; Init stores the caller's preview anchor
  /// here.
  /// </summary>
  protected Transform m_GenericForUnlockedState;
  /// <summary>
  /// Parent of the builder world; Lock moves it onto the hit, while Activate and Unlock park it at
  /// height 9999.
  /// </summary>
  protected Transform m_BuilderModeAnchor;

  /// <summary>
  /// Added to the hit transform's Euler angles in UpdateBuilderMode to orient the directional light
  /// relative to the locked world.
  /// </summary>
  protected readonly Vector3 LIGHT_ROTATION_OFFSET = new Vector3(71.16861f, 147.0891f, 0f);

  protected bool m_IsInit = false;
  protected bool m_IsLocked = false;

  /// <summary>
  /// SmoothDamp velocity carried between frames; it is reset to zero whenever the anchors jump, so
  /// the next smoothing starts from rest.
  /// </summary>
  protected Vector3 m_CurrentVelocity = Vector3.zero;
  protected float m_SmoothTime = 0.1f;

  protected eLockPossibilityStatus m_LockPossibilityStatus = eLockPossibilityStatus.NONE;
  protected Vector3 m_TargetPosition = Vector3.zero;
  protected ARTrackingStateReason m_ARTrackingStateReason;

  private bool m_LockPossible = false;
  /// <summary>
  /// Last ARCore raycast result; Lock reads it, so it is only meaningful when m_LockPossible was
  /// true on the last update.
  /// </summary>
  private TrackableHit m_Hit;
  private Anchor m_Anchor;

  /// <summary>
  /// Multicast delegate built through RegisterUnlockMethod and invoked by UnlockARMode.
  /// </summary>
  private System.Action m_UnlockARMethod =null;

  /// <summary>
  /// Reused buffer that Session.GetTrackables refills each frame with only the planes first
  /// detected in that frame.
  /// </summary>
  private List<TrackedPlane> m_NewPlanes = new List<TrackedPlane>();

  #endregion

  #region Initialization within GameObject lifecycle

  public enum eLockPossibilityStatus
  {
    NONE, POSSIBLE, IMPOSSIBLE
  }

  protected void Update()
  {
    // Polling stops while locked, so the hit transform and lock status stay frozen until Unlock.
    if (m_IsInit && !m_IsLocked)
    {
      UpdateTransformPosition();
    }
  }

  protected void OnDestroy()
  {
    // Removes all bound delegates  
    m_OnLockPossible = null;
    m_OnLockImpossible = null;
    m_OnLocked = null;
    m_OnUnlocked = null;
  }
  #endregion

  #region Controller methods
  public void Init(Transform builderModeAnchor, Transform previewAnchor)
  {
    // The guard makes repeated calls keep the first anchors passed in.
    if (!m_IsInit)
    {
      m_IsInit = true;

      // Initializes state
      m_IsLocked = false;
      m_LockPossibilityStatus = eLockPossibilityStatus.NONE;

      // Initializes transforms
      m_BuilderModeAnchor = builderModeAnchor;
      m_GenericForUnlockedState = previewAnchor;

      // The preview stays hidden until the first accepted hit turns it on.
      m_GenericForUnlockedState.gameObject.SetActive(false);
      m_CurrentVelocity = Vector3.zero;
    }
  }

  public void Activate()
  {
    m_IsLocked = false;
    m_LockPossibilityStatus = eLockPossibilityStatus.NONE;
    m_BuilderModeAnchor.position = new Vector3(0f, 9999f, 0f);
    m_CurrentVelocity = Vector3.zero;

    // Clean up from possibly last session
    ToolProvider.GetCurrentBuilderMode().CleanUpAerialObjects();

    // Activate raises only the instance unlocked callback, not the static OnUnlocked event.
    if (m_OnUnlocked != null) m_OnUnlocked();
  }

  public void Deactivate()
  {
    m_GenericForUnlockedState.gameObject.SetActive(false);
  }

  public void Lock()
  {
    m_IsLocked = true;

    // Only the anchor's position at this moment is copied into m_TargetPosition. Without a valid
    // hit, the target keeps the last position set by UpdateTransformPosition.
    if (m_LockPossible && m_Hit.Trackable != null)
    {
      m_Anchor = m_Hit.Trackable.CreateAnchor(m_Hit.Pose);
      m_TargetPosition = m_Anchor.transform.position;
    }

    // Snapping the hit transform first matters, because UpdateBuilderMode copies its pose onto the
    // builder anchor and light.
    UpdateHitTransform(false);
    m_GenericForUnlockedState.gameObject.SetActive(false);

    UpdateBuilderMode();

    ToolProvider.GetCurrentBuilderMode().StartAerialController();

    // Instance callback first, then the static event.
    if (m_OnLocked != null) m_OnLocked();
    if (OnLocked != null) OnLocked();
  }

  public void Unlock()
  {
    // Clearing m_LockPossible means a Lock before the next Update creates no anchor and reuses the
    // last target position.
    m_LockPossible = false;
    m_IsLocked = false;

    m_GenericForUnlockedState.gameObject.SetActive(true);
    // The preview takes the builder world's pose, so the scene appears to stay put until the next
    // raycast moves or hides it.
    m_GenericForUnlockedState.position = m_BuilderModeAnchor.position;
    m_GenericForUnlockedState.rotation = m_BuilderModeAnchor.rotation;

    m_BuilderModeAnchor.position = new Vector3(0f, 9999f, 0f);
    m_CurrentVelocity = Vector3.zero;

    // Clean up any builder mode apparition
    ToolProvider.GetCurrentBuilderMode().CleanUpAerialObjects();

    if (m_OnUnlocked != null) m_OnUnlocked();
    if (OnUnlocked != null) OnUnlocked();
  }

  public void RegisterUnlockMethod(Action unlockMethod)
  {
    // Removing before adding keeps each method registered once; registering A twice still leaves a
    // single A in the chain.
    m_UnlockARMethod -= unlockMethod;
    m_UnlockARMethod += unlockMethod;
  }

  #endregion

  #region Private methods
  protected void UpdateTransformPosition()
  {
    if (m_HitTransform != null)
    {
      // Raycasting uses the BudgeARCore camera rather than m_Camera, and the whole frame's update
      // is skipped if that camera is missing.
      var camera = SingletonComponent<BudgeARCore>.Instance.Camera;

      if (camera == null)
      {
        return;
      }

      // Visualizes new ARCore planes, then raycasts from the center of the screen
      Session.GetTrackables<TrackedPlane>(m_NewPlanes, TrackableQueryFilter.New);
      // One visualizer per newly detected plane, parented under the BudgeARCore object.
      for (int i = 0; i < m_NewPlanes.Count; i++)
      {
        GameObject planeObject = Instantiate(SingletonComponent<BudgeARCore>.Instance.TrackedPlanePrefab, Vector3.zero, 
          Quaternion.identity, SingletonComponent<BudgeARCore>.Instance.transform);
        planeObject.GetComponent<TrackedPlaneVisualizer>().Initialize(m_NewPlanes[i]);
      }

      // Viewport point (0.5, 0.5) maps to the screen centre; on a 1920x1080 screen that is (960,
      // 540).
      Vector3 centerOfScreen = camera.ViewportToScreenPoint(Vector3.one * 0.5f);
      m_LockPossible = Frame.Raycast(centerOfScreen.x, centerOfScreen.y,
        TrackableHitFlags.PlaneWithinPolygon | TrackableHitFlags.PlaneWithinBounds, out m_Hit);
      m_LockPossible = m_LockPossible && GoogleARCore.Frame.LightEstimate.PixelIntensity >= MIN_LIGHT_INTENSITY;

      // The preview is visible only while a lock is possible.
      m_GenericForUnlockedState.gameObject.SetActive(m_LockPossible);
      if (m_LockPossible)
      {
        m_TargetPosition = m_Hit.Pose.position;
        UpdateHitTransform(true);
      }

      // Called every frame, but it acts only when the status flips.
      UpdateDelegates(m_LockPossible);
    }
  }

  // Calls delegates when necessary
  protected void UpdateDelegates(bool lockPossible)
  {
    if (lockPossible)
    {
      // Example: NONE then a hit gives POSSIBLE and fires once; further hits do nothing; a miss
      // gives IMPOSSIBLE and fires once.
      if (m_LockPossibilityStatus == eLockPossibilityStatus.NONE || m_LockPossibilityStatus == eLockPossibilityStatus.IMPOSSIBLE)
      {
        m_LockPossibilityStatus = eLockPossibilityStatus.POSSIBLE;

        UpdateShownLayer();
        if (m_OnLockPossible != null) m_OnLockPossible();
      }
    }
    else
    {
      if (m_LockPossibilityStatus == eLockPossibilityStatus.NONE || m_LockPossibilityStatus == eLockPossibilityStatus.POSSIBLE)
      {

        m_LockPossibilityStatus = eLockPossibilityStatus.IMPOSSIBLE;

        HidePreviewLayer();
        if (m_OnLockImpossible != null) m_OnLockImpossible();
      }
    }
  }

  protected bool HitTestWithResultType(ARPoint point, ARHitTestResultType resultTypes)
  {
    // ARKit hit test; the loop returns on the first result, so only that one moves the target.
    List<ARHitTestResult> hitResults = UnityARSessionNativeInterface.GetARSessionNativeInterface().HitTest(point, resultTypes);
    if (hitResults.Count > 0) 
    {
      foreach (var hitResult in hitResults) 
      {
        m_TargetPosition = UnityARMatrixOps.GetPosition(hitResult.worldTransform);
        UpdateHitTransform(true);
        return true;
      }
    }
    return false;
  }

  protected void UpdateHitTransform(bool smooth = true) 
  {
    if (smooth)
    {
      // Moves part of the way each call; with m_SmoothTime 0.1 the transform settles on a steady
      // target within a fraction of a second.
      m_HitTransform.position = Vector3.SmoothDamp(m_HitTransform.position, m_TargetPosition, ref m_CurrentVelocity, m_SmoothTime);
    }
    else
    {
      m_HitTransform.position = m_TargetPosition;
    }

    var cam = m_Camera;
    cam = SingletonComponent<BudgeARCore>.Instance.Camera;

    // After facing the camera, pitch is zeroed and 180 is added to yaw, so the object stands
    // upright and faces away; a LookAt yaw of 30 becomes 210.
    m_HitTransform.LookAt(cam.transform);
    Vector3 euler = m_HitTransform.eulerAngles;
    euler.x = 0;
    euler.y += 180;
    m_HitTransform.eulerAngles = euler;

    // Keeps the preview in step with every hit transform change.
    UpdatePreviewAnchor();
  }

  /// <summary>
  /// Updates the preview anchor, following the same position and rotation than the hitTransform
  /// </summary>
  protected void UpdatePreviewAnchor() {
    m_GenericForUnlockedState.position = m_HitTransform.position;
    m_GenericForUnlockedState.rotation = m_HitTransform.rotation;
  }

  /// <summary>
  /// Update builder mode anchor and directional light transform
  /// </summary>
  protected void UpdateBuilderMode()
  {
    // Copies the pose from the hit transform, so it must be called after the hit transform is set.
    m_BuilderModeAnchor.transform.position = m_HitTransform.position;
    m_BuilderModeAnchor.transform.rotation = m_HitTransform.rotation;
    m_DirectionalLight.transform.eulerAngles = m_HitTransform.eulerAngles + LIGHT_ROTATION_OFFSET;
  }

  protected void UpdateShownLayer()
  {
    // Used when a lock becomes possible; HidePreviewLayer sets the other mask when it becomes
    // impossible.
    m_Camera.cullingMask = m_BuilderModeShownLayerMask;
  }

  protected void HidePreviewLayer()
  {
    m_Camera.cullingMask = m_BuilderModeHiddenLayerMask;
  }

  #endregion

  #region ARKit delegate methods
  protected void OnARSessionUpdated(UnityARCamera arCamera) 
  {
    // Stores the ARKit tracking reason exposed through the ARTrackingStateReason property.
    m_ARTrackingStateReason = arCamera.trackingReason;
  }
  #endregion

  #region ConnectionUnlock
  private void UnlockARMode()
  {
    // Does nothing when no method has been registered.
    if (m_UnlockARMethod != null)
      m_UnlockARMethod();
  }
  #endregion
}
