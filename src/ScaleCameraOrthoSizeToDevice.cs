/*
 * Sets the linked camera's orthographic size once, in Awake, according to the device's screen
 * ratio.
 */
using UnityEngine;

public class ScaleCameraOrthoSizeToDevice : MonoBehaviour
{
	//============================================================
	// Inspector Fields
	//------------------------------------------------------------
	[Header("Camera")]
	[SerializeField]
	private Camera m_CameraToScale = null;

	[Header("Ortho Size By Ratio")]
	[SerializeField]
	private float m_4x3Size = 152.0f;

	[SerializeField]
	private float m_16x9Size = 189.5f;

	//============================================================
	// Methods
	//------------------------------------------------------------
	private void Awake()
	{
		// Without a linked camera, an error is logged and the size stays unchanged.
		if (m_CameraToScale == null)
		{
			Debug.LogError("Camera to scale is not linked!!!!");
			return;
		}
		
		// The 3:2 and 4:3 ratios share the 4x3 size (152 by default), and 16:9 and 16:10 share the
		// 16x9 size (189.5). Any other ratio value leaves the camera's size as it was.
		switch(ScaleToDevice.ScreenRatio)
		{
			case ScaleToDevice.eScreenRatio.iPhone_3_2:
			case ScaleToDevice.eScreenRatio.iPad_4_3:
				m_CameraToScale.orthographicSize = m_4x3Size;
				break;
			case ScaleToDevice.eScreenRatio.iPhone_16_9:
			case ScaleToDevice.eScreenRatio.ratio_16_10:
				m_CameraToScale.orthographicSize = m_16x9Size;
				break;
		}
	}
}
