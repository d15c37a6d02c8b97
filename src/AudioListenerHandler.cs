/*
 * Keeps one registered AudioListener per camera kind in static slots on ToolProvider, and decides
 * whether this object's listener stays on. On Awake the component claims the slot for its
 * configured type if that slot is empty. A second listener of the same type is switched off and
 * marked rejected, unless forceRegister overwrites the slot. Afterwards the listener is enabled
 * only when its type equals ToolProvider.m_CurrentAudioListenerType and it was not rejected.
 */
using UnityEngine;

[RequireComponent(typeof(AudioListener))]
public class AudioListenerHandler : MonoBehaviour
{
	[SerializeField]
	private GameEnums.eAudioListenerType	m_AudioListenerType;

	[SerializeField]
	private AudioListener					m_AudioListener;

	private void Awake()
	{		
		RegisterAudioListener();
	}

	public void RegisterAudioListener(bool forceRegister = false)
	{
		// Records a lost slot so the final step does not switch back on a listener whose slot
		// another handler holds.
		bool rejected = false;
		switch (m_AudioListenerType)
		{
			case GameEnums.eAudioListenerType.BUILDER_CAMERA:
				if (ToolProvider.m_BuilderCameraAudioListener == null || forceRegister)
				{
					ToolProvider.m_BuilderCameraAudioListener = m_AudioListener;
				}
				else
				{
					m_AudioListener.enabled = false;
					rejected = true;
				}
				break;
			case GameEnums.eAudioListenerType.GUI_CAMERA:
				if (ToolProvider.m_GuiAudioListener == null || forceRegister)
				{
					ToolProvider.m_GuiAudioListener = m_AudioListener;
				}
				else
				{
					m_AudioListener.enabled = false;
					rejected = true;
				}
				break;
			case GameEnums.eAudioListenerType.NAVIGATION_CAMERA:
				if (ToolProvider.m_NavigationCameraAudioListener == null || forceRegister)
				{
					ToolProvider.m_NavigationCameraAudioListener = m_AudioListener;
				}
				else
				{
					m_AudioListener.enabled = false;
					rejected = true;
				}
				break;
			case GameEnums.eAudioListenerType.AR_CAMERA:
				if (ToolProvider.m_ARCameraAudioListener == null || forceRegister)
				{
					ToolProvider.m_ARCameraAudioListener = m_AudioListener;
				}
				else
				{
					m_AudioListener.enabled = false;
					rejected = true;
				}
				break;
			// Types outside the four cases touch no slot and are never rejected, so only the
			// current-type check below decides them.
			default:
				break;
		}

		// Only a listener of the current type that holds its slot stays enabled, so a forced
		// register of another type is still switched off here.
		if (ToolProvider.m_CurrentAudioListenerType != m_AudioListenerType)
		{
			m_AudioListener.enabled = false;
		}
		else if (!rejected)
		{
			m_AudioListener.enabled = true;
		}
	}
}
