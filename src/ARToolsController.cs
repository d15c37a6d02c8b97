/*
 * Sets up and drives the AR tools around the hit controller: world scale, light, treasure hunt and
 * photo capture. Init runs once: it wires the world-scale helper and hit controller to the
 * builder-mode parent and preview anchor, makes a private flash material, and ends deactivated.
 * Activate and Deactivate toggle these parts together, and the lock, unlock and zoom buttons
 * forward to the hit controller and world scale. A photo plays a flash tween, then a coroutine
 * renders the AR camera to a texture and passes it with a callback to the photo frame flow. That
 * callback clears the busy flag and raises the taken or canceled delegate.
 */
using GoogleARCore;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TelraTia.Extensions;
using TelraTia.Voiceovers;

public class ARToolsController : MonoBehaviour {

  #region Members declaration

  // Constants
  protected const int PHOTO_RESOLUTION_WIDTH_DEFAULT = 1024;
  protected const int PHOTO_RESOLUTION_HEIGHT_DEFAULT = 768;
  /// <summary>
  /// RenderTexture picks the size from the layout mode: 1920x1080 in iPhone mode, otherwise
  /// 1024x768.
  /// </summary>
  protected const int IPHONE_PHOTO_RESOLUTION_WIDTH = 1920;
  protected const int IPHONE_PHOTO_RESOLUTION_HEIGHT = 1080;

  // Delegates 
  public System.Action m_OnPictureTaken;
  public System.Action m_OnPictureCanceled;

  // Properties
  public Camera ARCamera {
    get { return m_ARCamera; }
  }

  public ARCameraWorldScale ARCameraWorldScale {
    get { return m_ARCameraWorldScale; }
  }

  public ARHitController ARHitController {
    get { return m_ARHitTester; }
  }

  public TreasureHuntController TreasureHuntController {
    get { return m_TreasureHuntController; }
  }

  [SerializeField]
  protected ARCameraWorldScale m_ARCameraWorldScale;
  [SerializeField]
  protected UnityARCameraNearFar m_UnityARCameraNearFar;
  [SerializeField]
  protected UnityEngine.XR.iOS.UnityARVideo m_UnityARVideo;
  [SerializeField]
  protected Material m_UnityARVideoClearMaterialIPhoneX;
  [SerializeField]
  protected Light m_ARLight;
  [SerializeField]
  protected UnityEngine.XR.iOS.UnityARAmbient m_UnityARAmbient;
  [SerializeField]
  protected Camera m_ARCamera;
  [SerializeField]
  protected ARHitController m_ARHitTester;
  [SerializeField]
  protected Renderer m_CameraFlash; 
  [SerializeField]
  protected TreasureHuntController m_TreasureHuntController;

  protected bool m_IsInit = false;

  protected ARController m_ARController;
  protected UnityARCameraManager m_UnityARCameraManager;

  /// <summary>
  /// Set by the picture button and cleared only by AfterRenderTexture, so presses are ignored until
  /// the photo frame reports back.
  /// </summary>
  protected bool m_IsTakingPicture = false;

  #endregion

  #region Unity initialization lifecycle

  protected void OnDestroy()
  {
    // Removes all bound delegates  
    m_OnPictureTaken = null;     
    m_OnPictureCanceled = null;   
  }

  #endregion

  #region Builder mode controller

  public void Init(ARController arController, Transform arPreviewAnchor)
  {
    if (!m_IsInit)
    {
      m_IsInit = true;
      m_ARController = arController;

      // World scale
      m_ARCameraWorldScale = SingletonComponent<BudgeARCore>.Instance.ARCameraWorldScale;
      // The serialized world-scale reference is replaced by the one from BudgeARCore, and its Init
      // is skipped if none is found.
      if (m_ARCameraWorldScale != null)
      {
        m_ARCameraWorldScale.Init(m_ARHitTester.HitTransform);
      }

      // ARHitTester        
      m_ARHitTester.Init(ToolProvider.GetCurrentBuilderMode().transform.parent, arPreviewAnchor);

      // TreasureHuntController
      m_TreasureHuntController.Init();

      // Disables Components
      m_ARCamera.gameObject.SetActive(false);
      m_ARCamera.enabled = false;

      // Initializes flash
      m_CameraFlash.material = new Material(m_CameraFlash.material);         //  Instantiate the camera flash material to avoid alteration of prefab
      // After assigning the copied material, sharedMaterial refers to that copy, so the zero alpha
      // affects only this renderer and the flash starts invisible.
      Color color = m_CameraFlash.sharedMaterial.color;
      color.a = 0f;
      m_CameraFlash.sharedMaterial.color = color;

      // Init leaves everything off; Activate must be called to start AR placement.
      Deactivate();
    }
  }

  public void Activate()
  {
    m_ARCameraWorldScale.enabled = true;
    m_ARCameraWorldScale.Activate(m_ARHitTester.HitTransform);
    m_ARLight.enabled = true;
    m_ARHitTester.enabled = true;

    // Hit controller state is reset after its component is enabled, so polling resumes unlocked.
    m_ARHitTester.Activate();

    m_TreasureHuntController.OnARActivation();
  }

  public void Deactivate()
  {
    m_ARCameraWorldScale.enabled = false;
    m_ARLight.enabled = false;
    m_ARHitTester.enabled = false;

    m_ARHitTester.Deactivate();

    // The treasure hunt is notified only when a controller is assigned.
    if (m_TreasureHuntController != null)
    {
      m_TreasureHuntController.OnARDeactivation();
    }
  }

  // Called by button
  public void OnLockButtonFired()
  {
    m_ARHitTester.Lock();
  }

  // Called by button
  public void OnUnlockButtonFired()
  {
    m_ARHitTester.Unlock();
  }

  /// <summary>Used for AR mode, to set the world zoom</summary>
	public void OnZoomSliderMoved(float ratio)
	{
		// Passes the slider ratio straight to the world-scale helper.
		m_ARCameraWorldScale.SetZoomToRatio(ratio);
	}

  // Called by button
  public void OnPictureButtonFired()
  {
    if (!m_IsTakingPicture)
    {
      m_IsTakingPicture = true;

      AudioManager.Instance.PlaySFX("TRSB_Photo_Flash", false, 0f, 1f);
      // The flash fades to full alpha over 0.25 s and yoyos back over another 0.25 s, then
      // OnFlashDone starts the capture.
      VOController.PlayVOAsSFX("TAKE_SCREENSHOT_CHEER_RANDOM");

      // Camera flash anim
      m_CameraFlash.material.DOFade(1f, 0.25f).SetEase(Ease.InOutExpo).SetLoops(2, LoopType.Yoyo).OnComplete(OnFlashDone);
    }
  }

  protected void SetUnityARVideoClearMaterial()
  {
    // Swaps the AR video clear material only on iPhone X screen ratios.
    if (ScaleToDevice.ScreenRatio == ScaleToDevice.eScreenRatio.iPhone_X)
    {
      m_UnityARVideo.m_ClearMaterial = m_UnityARVideoClearMaterialIPhoneX;
    }
  }

  #endregion

  #region Private methods

  protected void OnFlashDone()
  {
    this.StartStoppableCoroutine(RenderTexture(), true);
  }

  protected IEnumerator RenderTexture()
  {
    // Waiting for the end of the frame lets rendering finish before the capture reads the camera.
    yield return new WaitForEndOfFrame();

    Telemetry.AR_Photo_Taken();

    // ARShadowReceiver is causing a wrong render on picture taking for iPad
    DisableARShadowReceiver();

    // The layout mode, not the actual screen size, chooses the photo resolution.
    bool isIphone = Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE;
    int photoWidth = isIphone ? IPHONE_PHOTO_RESOLUTION_WIDTH : PHOTO_RESOLUTION_WIDTH_DEFAULT;
    int photoHeight = isIphone ? IPHONE_PHOTO_RESOLUTION_HEIGHT : PHOTO_RESOLUTION_HEIGHT_DEFAULT;

    var camera = m_ARCamera;
    camera = SingletonComponent<BudgeARCore>.Instance.Camera;

    // Renders from the BudgeARCore camera instead of m_ARCamera.
    Texture2D photoTexture = ImageManager.RenderToTexture(camera, 
      photoWidth, 
      photoHeight, 
      TextureFormat.RGBA32, 
      RenderTextureFormat.Default, 
      null, true, false, null, 24, false);

    // It is necessary to save the variable in a dictionary so it can be carried over between the scene transitions 
    var parameters = new Dictionary<string, object>();

    // Register the callback for when we're back in the PhotoFrame state
    System.Action<bool> callback = AfterRenderTexture;
    // The photo frame state invokes this callback with whether the photo was kept.
    parameters.Add("PHOTOFRAME_CALLBACK", callback);

    // Register the photographic texture created (or null if something went wrong)
    parameters.Add("PHOTOFRAME_TEXTURE", photoTexture);

    // The shadow receiver is turned back on as soon as the capture is done.
    EnableARShadowReceiver();

    // One more frame passes with the receiver restored before the scene transition starts.
    yield return new WaitForEndOfFrame();

    // Loads the photo frame additively, passing the texture and callback in the parameters.
    FlowManager.Instance.TriggerAction("GO_TO_PHOTOFRAME", parameters, null, UnityEngine.SceneManagement.LoadSceneMode.Additive);
  }

  protected void AfterRenderTexture(bool photoTaken)
  {
    // Clearing the flag re-enables the picture button whether the photo was kept or not.
    m_IsTakingPicture = false;

    if (photoTaken)
    {
      if (m_OnPictureTaken != null) m_OnPictureTaken();

      VOController.PlayVoiceOver("AR_PICTURE_RANDOM");
    }
    else
    {
      if (m_OnPictureCanceled != null) m_OnPictureCanceled();
    }
  }

  protected void EnableARShadowReceiver()
  {
    // The shadow receiver belongs to the current builder mode, and the capture toggles it around
    // the render.
    ToolProvider.GetCurrentBuilderMode().ARShadowReceiver.SetActive(true);
  }

  protected void DisableARShadowReceiver()
  {
    ToolProvider.GetCurrentBuilderMode().ARShadowReceiver.SetActive(false);
  }

  protected void TryTouchForTreasureHunt()
  {
  }

  #endregion
}
