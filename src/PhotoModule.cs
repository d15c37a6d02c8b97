using System;
using UnityEngine;

/// <summary>
/// Camera Texture Core functionality.
/// </summary>
public class PhotoModule : Observer
{
	/// <summary>
	/// Values are matched against UIButton.m_UIButtonID in OnNotify; PauseCamera continues
	/// implicitly from 1 as 2, so inserting or reordering entries changes which button triggers
	/// what.
	/// </summary>
	public enum ButtonIDs
	{
		StartCamera = 0,
		StopCamera = 1,
		PauseCamera,
		TakePicture,
		SwitchCamera,
		ChooseFromDeviceAlbum
	}

	public enum CameraType
	{
		Front,
		Back
	}

	// Internal camera settings
	public enum CameraSettings
	{
		/// <summary>
		/// Powers of two so flags combine into one int, e.g. FlipCameraX | FlipPictureY = 9.
		/// </summary>
		FlipCameraX	= 1,
		FlipCameraY	= 2,
		FlipPictureX = 4,
		FlipPictureY = 8
	};

	// Linked functional objects
	public CameraTexture m_CameraTexture;					// Texture representing the camera picture.
	public PictureContainer m_PictureContainer;				// Texture representing the photo taken.
	public CameraFlash m_CameraFlash;						// Class which control the flash
	public bool m_StartWithFrontCamera;						// Indicate which camera must be open first
	public GameObject m_CameraButtons;						// Group of camera buttons
	public GameObject m_SwitchCameraButton;					// Button allowing to switch camera
	public ConfirmationPopUp m_ConfirmationPopUp;			// Confirmation popup used to validate or reject the picture taken
	public Material m_PictureContainerDefaultMaterial;		// Material to use to restore the quad after a picture has been taken

	// Used to store the photo module settings
	protected int m_CameraSettingsFront;					// Cache value of the settings of the front camera
	protected int m_CameraSettingsBack;						// Cache value of the settings of the back camera

	private CameraType m_CurrentCamera                       = CameraType.Front;	// Type of the current camera

	// Accessors
	public int CameraSettingsFront
	{
		get { return m_CameraSettingsFront; }
		set { m_CameraSettingsFront = value; }
	}

	public int CameraSettingsBack
	{
		get { return m_CameraSettingsBack; }
		set { m_CameraSettingsBack = value; }
	}

	// PRIVATE
	private const int DEFAULT_CAMERA_SETTINGS                           = 0;	// Default camera values

	public bool m_PlayOnStart = true;

	protected override void Start()
	{
		base.Start();

		// Values assigned through the accessors before Start are reset to 0 here.
		m_CameraSettingsFront = DEFAULT_CAMERA_SETTINGS;
		m_CameraSettingsBack  = DEFAULT_CAMERA_SETTINGS;

		m_CurrentCamera = m_StartWithFrontCamera ? CameraType.Front : CameraType.Back;

		if( !m_CameraTexture )
		{
			Debug.LogWarning("You should assign a camera texture to the photo module");
		}

		// Runs before capture starts, so buttons already match the camera count.
		RefreshCameraCaptureAvailability();

		if( m_CameraFlash )
		{
			// With a flash, the picture is taken at midway and the confirmation popup is shown on
			// completion.
			m_CameraFlash.m_FlashMidway = FlashMidwayCallback;
			m_CameraFlash.m_FlashCompleted = FlashCompletedCallback;
		}

		if( m_PlayOnStart )
		{
			StartCameraCapture();
		}

		// ChoosePictureFromDeviceLibrary and ChoosePhotoSucceed use this plugin, so they must not
		// run before Start.
		m_PhotoPickerPlugin = new AndroidJavaClass("com.Photo.PhotoPicker");
		// Registers this GameObject's name with the plugin as the callback target.
		m_PhotoPickerPlugin.CallStatic("RegisterPhotoPickerCallbacks", gameObject.name);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Stops a pending availability refresh from running after the references below are
		// cleared.
		StopAllCoroutines();

		m_CameraTexture = null;
		m_PictureContainer = null;
		m_CameraFlash = null;
		m_CameraButtons = null;
		m_ConfirmationPopUp = null;
		m_SwitchCameraButton = null;
		m_PictureContainerDefaultMaterial = null;
	}

	private void OnApplicationPause(bool pause)
	{
		// We need to refresh the camera behavior whenever the application is paused:
		// this is to prevent camera detection issues on device when uninstalling the application while
		// the devide camera is working.
		// We don't wait for the regulall refresh cadence so that the application is stable before playback.
		if( !pause )
		{
			// Stopping first keeps at most one refresh pending when resume is reported twice. The
			// string form is needed because only string-started coroutines can be stopped by name.
			StopCoroutine( "WaitToRefreshCameraCaptureAvailability" );
			StartCoroutine( "WaitToRefreshCameraCaptureAvailability" );
		}

		// Capture is paused when the application is paused and restarted when it resumes.
		if( pause )
		{
			OnApplicationVisible();
		}
		else
		{
			ResumeFromApplication();
		}
	}

	private void OnApplicationFocus( bool focus )
	{
		// Focus loss pauses capture and focus gain restarts it.
		if( focus )
		{
			ResumeFromApplication();
		}
		else
		{
			OnApplicationVisible();
		}
	}

	public override void OnNotify (ISubject aSubject, object aArgs)
	{
		if( (aSubject as UIButton) != null )
		{
			// Unboxing assumes every UIButton notification carries a ButtonComponent.ButtonState;
			// any other payload throws InvalidCastException.
			var buttonState = (ButtonComponent.ButtonState)aArgs;

			if( buttonState == ButtonComponent.ButtonState.ButtonFire )
			{
				switch( (aSubject as UIButton).m_UIButtonID )
				{
					case (int)ButtonIDs.StartCamera:
						StartCameraCapture();
						break;
					case (int)ButtonIDs.PauseCamera:
						PauseCameraCapture();
						break;
					case (int)ButtonIDs.StopCamera:
						StopCameraCapture();
						break;
					case (int)ButtonIDs.SwitchCamera:
						SwitchCamera();
						break;
					case (int)ButtonIDs.TakePicture:
						TakePicture();
						break;
					case (int)ButtonIDs.ChooseFromDeviceAlbum:
						ChoosePictureFromDeviceLibrary();
						break;
				}
			}
		}
	}

	protected virtual void ChoosePhotoSucceed(string param)
	{
		try
		{
			// Expects "width;height", e.g. "640;480". A missing or non-numeric part throws and is
			// only logged.
			string[] parameters = param.Split(';');
			int width = Int32.Parse(parameters[0]);
			int height = Int32.Parse(parameters[1]);

			// Created empty and uploaded once so that a native texture exists for the plugin to
			// fill.
			var screenImage = new Texture2D(width, height, TextureFormat.ARGB32, false);
			screenImage.Apply(false, false);
			// On OpenGL ES the native pointer is the GL texture name, which fits in an int.
			int pluginTextureId = screenImage.GetNativeTexturePtr().ToInt32();
			m_PhotoPickerPlugin.CallStatic("PhotoModuleBindTexture", pluginTextureId, width, height);

			m_PictureContainer.SetTexture(screenImage, false, true);
			screenImage = null;
		}
		catch (Exception e)
		{
			Debug.Log("exception in ReceiveImage: " + e.Message);
		}
	}

	protected virtual void ChoosePhotoCancel()
	{
	}

	/// <summary>
	/// Gets the number of inactive cameras on device.
	/// </summary>
	/// <returns>The number of inactive cameras on device.</returns>
	public static int GetNumberOfInactiveCamerasOnDevice()
	{
		var count = 0;

		return count;
	}

	/// <summary>
	/// Start the camera capture.
	/// </summary>
	public void StartCameraCapture()
	{
		UpdateCameraSetings();

		if( m_CameraTexture )
		{
			if( m_CurrentCamera == CameraType.Front )
			{
				m_CameraTexture.StartCameraCapture( true, m_CameraSettingsFront );
			}
			else
			{
				m_CameraTexture.StartCameraCapture( false, m_CameraSettingsBack );
			}
		}
	}

	/// <summary>
	/// Pauses the camera capture.
	/// </summary>
	public void PauseCameraCapture()
	{
		if( m_CameraTexture )
		{
			m_CameraTexture.PauseCameraCapture();
		}
	}

	/// <summary>
	/// Stops the camera capture.
	/// </summary>
	public void StopCameraCapture()
	{
		if( m_CameraTexture )
		{
			m_CameraTexture.StopCameraCapture();
		}
	}

	/// <summary>
	/// Switches the camera.
	/// </summary>
	public void SwitchCamera()
	{
		if( m_CameraTexture )
		{
			// Toggled before the settings are read, so the newly selected camera's settings are
			// passed.
			m_CurrentCamera = m_CurrentCamera == CameraType.Front ? CameraType.Back : CameraType.Front;

			UpdateCameraSetings();

			if( m_CurrentCamera == CameraType.Front )
			{
				m_CameraTexture.SwitchCamera( m_CameraSettingsFront );
			}
			else
			{ 
				m_CameraTexture.SwitchCamera( m_CameraSettingsBack );
			}
		}
	}

	/// <summary>
	/// Takes the picture and assign it to the picture container
	/// </summary>
	public virtual void TakePicture()
	{
		// Without a flash the picture is taken immediately, and no confirmation popup appears
		// because only FlashCompletedCallback shows it.
		if( m_CameraFlash )
		{
			m_CameraFlash.CameraFlashStart();
		}
		else
		{
			FlashMidwayCallback();
		}
	}

	public void ChoosePictureFromDeviceLibrary()
	{
		m_PhotoPickerPlugin.CallStatic("ChoosePhoto");
	}

	public static bool IsDeviceLibraryResricted()
	{
		bool restricted = false;

		return restricted;
	}

	/// <summary>
	/// Retrieves the number of cameras on the device.
	/// </summary>
	/// <returns>The number of cameras on device.</returns>
	public int NumCamerasOnDevice()
	{
		// Zero here makes RefreshCameraCaptureAvailability stop capture and hide all camera
		// buttons.
		if( m_CameraTexture )
		{
			return m_CameraTexture.NumCamerasOnDevice;
		}
		else
		{
			Debug.Log("Photo Module : You need to assign a camera texture to detect device");
			return 0;
		}
	}

	/// <summary>
	/// Gets the final picture.
	/// </summary>
	/// <returns>The final picture.</returns>
	public Texture2D GetFinalPicture()
	{
		if( m_PictureContainer )
		{
			return m_PictureContainer.GetTexture();
		}

		return null;
	}

	public virtual void AcceptPicture()
	{
	}

	/// <summary>
	/// Callback allowing to clean the picture container and take another picture
	/// </summary>
	public virtual void RetryPicture()
	{
		ResetPictureContainer();
	}

	/// <summary>
	/// Resets the picture container.
	/// </summary>
	public void ResetPictureContainer()
	{
		if( m_PictureContainer )
		{
			// Assumes the container has a Renderer; if it does not, this line throws.
			Renderer renderer = m_PictureContainer.GetComponent<Renderer>();
			renderer.material = m_PictureContainerDefaultMaterial;
		}
	}

	// PRIVATE
	private AndroidJavaClass m_PhotoPickerPlugin;
	private bool m_PausedByApplication;

	private void ResumeFromApplication()
	{
		if( m_PausedByApplication )
		{
			m_PausedByApplication = false;
			StartCameraCapture();
		}
	}

	void UpdateCameraSetings()
	{
	}

	/// <summary>
	/// The camera can be use by another application when the current application is switched
	/// </summary>
	void OnApplicationVisible()
	{
		// Pause the capture whenever a camera texture is assigned
		if( m_CameraTexture != null )
		{
			PauseCameraCapture();
			m_PausedByApplication = true;
		}
	}

	/// <summary>
	/// Wait one frame before updating device capture availability using RefreshCameraCaptureAvailability
	/// </summary>
	/// <returns>Unity specific value.</returns>
	System.Collections.IEnumerator WaitToRefreshCameraCaptureAvailability()
	{
		// Skip one frame because resume event is sent twice when swiping the user face recognition information popup.
		yield return null;

		RefreshCameraCaptureAvailability();
	}

	/// <summary>
	/// Shows or hides the confirmation popup.
	/// </summary>
	protected void ShowConfirmationPopUp(bool state)
	{
		if( m_ConfirmationPopUp )
		{
			m_ConfirmationPopUp.ShowConfirmationPopUp(state);
		}
	}

	/// <summary>
	/// Check for camera availability and hide the capture button in case the device doesn't provide any camera
	/// </summary>
	protected virtual bool RefreshCameraCaptureAvailability()
	{
		// Zero cameras stops capture and hides all buttons. One camera shows capture but hides
		// switching. Two or more show both.
		int numCamera = NumCamerasOnDevice();

		if( numCamera <= 0 )
		{
			StopCameraCapture();
		}

		if( m_CameraButtons != null )
		{
			GameObjectPre4Support.SetActivePre4(m_CameraButtons, numCamera > 0);
		}

		if( m_SwitchCameraButton != null )
		{
			GameObjectPre4Support.SetActivePre4(m_SwitchCameraButton, numCamera > 1);
		}

		return numCamera > 0;
	}

	/// <summary>
	/// Callback for the first flash state.
	/// </summary>
	protected virtual void FlashMidwayCallback()
	{
		if( m_CameraTexture )
		{
			// A null picture leaves the container unchanged, but the completed flash callback
			// still shows the popup.
			Texture2D texture = m_CameraTexture.TakePicture();

			if( texture != null )
			{
				m_PictureContainer.SetTexture(texture, true, true);
				texture = null;
			}
		}
	}

	/// <summary>
	/// Raises the flash completed callback event.
	/// </summary>
	protected virtual void FlashCompletedCallback()
	{
		ShowConfirmationPopUp(true);
	}
}
