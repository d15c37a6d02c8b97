/*
 * Holds a room's scroller offsetter, its decoration container and one adopted table transform, and
 * switches the room or its decorations on and off. A table can only be adopted while none is held,
 * so a caller releases the current one through GetTableTransform before setting another.
 */
using UnityEngine;

public class RoomEnvironmentHandler : MonoBehaviour
{
	[Header("Components")]
	[SerializeField]
	private ScrollerTextureOffsetter m_ScrollerTextureOffsetter;

	[SerializeField]
	private Transform m_RoomDecorationContainer;

	private Transform m_TableTransform;

	public ScrollerTextureOffsetter ScrollerTextureOffsetter
	{
		get
		{
			return m_ScrollerTextureOffsetter;
		}
	}

	/// <summary>
	/// Ignored while a table is held; an accepted table is reparented under this room so it shows
	/// and hides with it.
	/// </summary>
	public void SetTableTransform(Transform newTable)
	{
		if (m_TableTransform == null)
		{
			m_TableTransform = newTable;
			m_TableTransform.SetParent(base.transform);
		}
	}

	public Transform GetTableTransform(bool deReferenceAfterwards)
	{
		Transform tableTransform = m_TableTransform;
		if (deReferenceAfterwards)
		{
			m_TableTransform = null;
		}
		return tableTransform;
	}

	public void SetDecorationVisibility(bool isVisible)
	{
		m_RoomDecorationContainer.gameObject.SetActive(isVisible);
	}

	public void SetRoomVisibility(bool isVisible)
	{
		base.gameObject.SetActive(isVisible);
	}
}
