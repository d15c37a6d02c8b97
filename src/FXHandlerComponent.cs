using UnityEngine;

public class FXHandlerComponent : MonoBehaviour 
{
	protected GridObject m_AssociatedGridObject;

	protected virtual void Start()
	{
		bool shouldPlay = true;

		///We don't want particles when being created in the store
		if (FlowManager.Instance.CurrentView is StoreLorvoliaView)
		{
			shouldPlay = false;		
		}

		// Includes inactive parents; the nearest GridObject (this object or the closest ancestor)
		// comes first.
		GridObject[] attachedGridObjects = GetComponentsInParent<GridObject>(true);
		if (attachedGridObjects != null && attachedGridObjects.Length > 0)
		{
			m_AssociatedGridObject = attachedGridObjects[0];
		}
		
		///We don't want particles when it is in ghost mode
		if (shouldPlay && m_AssociatedGridObject != null && m_AssociatedGridObject.IsInGhostState)
		{
			shouldPlay = false;
		}

		// Stop is called explicitly when playback is suppressed, so subclasses can reset effects
		// that start on their own.
		if (shouldPlay)
		{
			Play();
		}
		else
		{
			Stop();
		}
	}

	public virtual void Play()
	{}

	public virtual void Stop()
	{}
}
