/*
 * Store scroll entry that forwards start and stop floating requests to an optional
 * FloatItemComponent, and does nothing when none is assigned.
 */
using UnityEngine;
using TelraTia.StoreFront;

public class CustomScrollDataItem : StoreFrontScrollDataItem
{
	[SerializeField]
	private FloatItemComponent m_FloatingComponent;
	public void StartFloating()
    {
		if (m_FloatingComponent != null)
        {
			m_FloatingComponent.StartFloating();
		}
    }

	public void StopFloating()
    {
		if (m_FloatingComponent != null)
        {
			m_FloatingComponent.Stop();
		}
    }
}
