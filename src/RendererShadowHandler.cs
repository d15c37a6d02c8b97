/*
 * When the component starts, it turns shadows off for the linked renderer if the device tier is at
 * or below the configured threshold.
 */
using UnityEngine;

public class RendererShadowHandler : MonoBehaviour
{
	[SerializeField]
	private Renderer m_Renderer;

	[SerializeField]
	private LODManager.eDeviceStrength m_DeviceStrengthThresholdToTurnOffShadow;

	private void Start()
	{
		UpdateShadowSettings();
	}

	private void UpdateShadowSettings()
	{
		if (!SingletonComponent<LODManager>.IsInstanceNull && m_Renderer != null)
		{
			LODManager.eDeviceStrength lodStrength = SingletonComponent<LODManager>.Instance.Level;
			// With the threshold set to MID_END, both LOW_END and MID_END devices lose shadows,
			// since LOW_END is 0 and MID_END is 1.
			if (lodStrength <= m_DeviceStrengthThresholdToTurnOffShadow)
			{
				// The renderer is written only when casting or receiving is still on.
				if (m_Renderer.receiveShadows || m_Renderer.shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.Off)
				{
					m_Renderer.receiveShadows = false;
					m_Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				}
			}
		}
	}
}
