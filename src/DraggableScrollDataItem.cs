using UnityEngine;

/// <summary>
/// A scroll data item that may be dragged out of its list. Its collider gives its length in the
/// list and the touch area of the container showing it.
/// </summary>
public class DraggableScrollDataItem : ScrollDataItem
{
    public bool m_IsDraggable = true;

    [SerializeField]
    protected BoxCollider m_ItemCollider;

    public BoxCollider ItemCollider { get { return m_ItemCollider; } }
}
