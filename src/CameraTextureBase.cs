using UnityEngine;

/// <summary>
/// Texture-side of the camera texture used by the camera portion of the photo module.
/// </summary>
public abstract class CameraTextureBase : MonoBehaviour
{
	/// <summary>
	/// {0} receives the name of the default method that was reached, so the log shows which call
	/// had no camera implementation.
	/// </summary>
	private const string LOG_FORMAT = "{0}: Missing define 'REQUIRES_CAMERA'";

	/// <summary>
	/// Gets the number of cameras on device.
	/// </summary>
	/// <value>The number of cameras on device.</value>
	public virtual int NumCamerasOnDevice		{ get { return 0; } }

	/// <summary>
	/// Starts the camera capture.
	/// </summary>
	public virtual void StartCameraCapture( bool startsWithFrontCamera, int camSettings )	{ LogMissingDefine( System.Reflection.MethodBase.GetCurrentMethod().Name ); }

	/// <summary>
	/// Pauses the camera capture.
	/// </summary>
	public virtual void PauseCameraCapture()	{ LogMissingDefine( System.Reflection.MethodBase.GetCurrentMethod().Name ); }

	/// <summary>
	/// Stops the camera capture.
	/// </summary>
	public virtual void StopCameraCapture()	{ LogMissingDefine( System.Reflection.MethodBase.GetCurrentMethod().Name ); }

	/// <summary>
	/// Switches the camera.
	/// </summary>
	public virtual void SwitchCamera( int camSettings )	{ LogMissingDefine( System.Reflection.MethodBase.GetCurrentMethod().Name ); }

	/// <summary>
	/// Takes the picture.
	/// </summary>
	public virtual Texture2D TakePicture()	{ LogMissingDefine( System.Reflection.MethodBase.GetCurrentMethod().Name ); return null; }

	/// <summary>
	/// Every virtual member falls back to this. Without an override, the device reports zero
	/// cameras, capture calls only log, and TakePicture returns null.
	/// </summary>
	private static void LogMissingDefine( string message )
	{
		Debudge.LogFormat( LOG_FORMAT, message );
	}
}
