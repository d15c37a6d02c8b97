using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands one ITouchable the touches TouchManager gives it. A touch is offered (FingerBegin) only
/// while the handler is enabled and its object active; if the object has colliders, only a touch
/// whose ray hits one of them is offered (the GUI camera's ray for an interface object, any
/// camera's for an object of the 3D world, which may be shown in front of the interface).
/// </summary>
public class TouchHandler : ITouchHandler
{
    /// <summary>
    /// Order in which handlers are offered a new touch, first to last.
    /// </summary>
    public enum Priority
    {
        High,
        Medium,
        Low,
        Interface1,
        Interface2,
        Interface3,
        Interface4,
        Interface5,
        Interface6
    }

    public Priority priority = Priority.Medium;
    /// <summary>
    /// A touch this handler takes is not offered to the handlers after it.
    /// </summary>
    public bool m_swallowsTouches;
    /// <summary>
    /// Takes a new touch while it holds others.
    /// </summary>
    public bool m_HandleMultipleTouch;
    /// <summary>
    /// With m_HandleMultipleTouch, a new touch ends the ones it holds.
    /// </summary>
    public bool m_CancelPreviousTouches;
    public bool m_IsEnabled = true;

    protected ITouchable m_Touchable;
    protected bool m_IsWorldObject;
    protected int m_TouchCount;

    public TouchHandler(ITouchable touchable, bool isWorldObject)
    {
        m_Touchable = touchable;
        m_IsWorldObject = isWorldObject;
    }

    public GameObject Owner
    {
        get
        {
            Component component = m_Touchable as Component;
            return component != null ? component.gameObject : null;
        }
    }

    public bool
    FingerBegin(TouchEvent evt)
    {
        GameObject owner = Owner;
        Behaviour behaviour = m_Touchable as Behaviour;
        if (!m_IsEnabled || (m_Touchable is Component && (owner == null || !owner.activeInHierarchy)) || (behaviour != null && !behaviour.enabled))
        {
            return false;
        }
        if (m_TouchCount > 0 && !m_HandleMultipleTouch)
        {
            return false;
        }
        if (!IsUnderFinger(evt.position))
        {
            return false;
        }
        if (!m_Touchable.OnTouchBegan(evt))
        {
            return false;
        }
        m_TouchCount++;
        return true;
    }

    public void
    FingerMove(TouchEvent evt)
    {
        m_Touchable.OnTouchMoved(evt);
    }

    public void
    FingerEnd(TouchEvent evt)
    {
        m_TouchCount--;
        m_Touchable.OnTouchEnded(evt);
    }

    public void
    FingerCancel(TouchEvent evt)
    {
        FingerEnd(evt);
    }

    /// <summary>
    /// True if the owner has no collider or the position is over one of them.
    /// </summary>
    public bool
    IsUnderFinger(Vector2 position)
    {
        List<Collider> hits = FirstHits(position);
        return HitOrder(hits) <= hits.Count;
    }

    /// <summary>
    /// Each camera's first collider on the ray through the position (null where it meets none),
    /// the interface camera's first.
    /// </summary>
    public static List<Collider>
    FirstHits(Vector2 position)
    {
        Camera guiCamera = CameraManager.IsInstanceNull ? null : CameraManager.Instance.GUICamera;
        List<Collider> hits = new List<Collider> { null };
        foreach (Camera camera in Camera.allCameras)
        {
            RaycastHit hit;
            Collider first = Physics.Raycast(camera.ScreenPointToRay(position), out hit) ? hit.collider : null;
            if (camera == guiCamera)
            {
                hits[0] = first;
            }
            else
            {
                hits.Add(first);
            }
        }
        return hits;
    }

    /// <summary>
    /// The place among the first hits of the first that is the owner's (only the interface
    /// camera's counts for an interface object); after them all if the owner has no collider (it
    /// takes touches anywhere), further still if none of them is its.
    /// </summary>
    public int
    HitOrder(List<Collider> hits)
    {
        GameObject owner = Owner;
        if (owner == null || owner.GetComponentInChildren<Collider>(true) == null)
        {
            return hits.Count;
        }
        for (int i = 0; i < (m_IsWorldObject ? hits.Count : 1); i++)
        {
            if (hits[i] != null && hits[i].transform.IsChildOf(owner.transform))
            {
                return i;
            }
        }
        return hits.Count + 1;
    }
}
