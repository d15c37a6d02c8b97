using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Something that rides the track: it sits at a distance along its current path, travelling
/// toward the path's end or its start, and passes on to the next joined path when it runs past the
/// end of the current one.
/// </summary>
public class VehicleBase : SubjectObserver
{
    /// <summary>
    /// Moves shorter than this count as standing still.
    /// </summary>
    public const float MOVEMENT_THRESHOLD = 0.0001f;

    protected TrackPath m_CurrentTrackPath;
    /// <summary>
    /// Distance already travelled along the current path, from the end the vehicle entered by.
    /// </summary>
    protected float m_CurrentDistance;
    protected bool m_IsTowardEnd = true;
    protected bool m_IsGoingBackwards;
    protected List<string> m_DestinationPathIds = new List<string>();

    /// <summary>
    /// Callers move the vehicle first, then give it the path it stands on: its distance along the
    /// path and its heading follow from where it is and the way it faces.
    /// </summary>
    public TrackPath CurrentTrackPath
    {
        get { return m_CurrentTrackPath; }
        set
        {
            m_CurrentTrackPath = value;
            if (value != null)
            {
                float ratio = value.GetNearestPoint(transform.position, 0.01f);
                UpdatePathDirectionNormal();
                m_CurrentDistance = (m_IsTowardEnd ? ratio : 1f - ratio) * value.Length;
            }
        }
    }

    /// <summary>
    /// Path ids to take next, in order, before the track's own joints decide.
    /// </summary>
    public List<string> DestinationPathIds
    {
        get { return m_DestinationPathIds; }
        set { m_DestinationPathIds = value ?? new List<string>(); }
    }

    public void
    ClearDestinationPathIds()
    {
        m_DestinationPathIds.Clear();
    }

    /// <summary>
    /// Puts the vehicle on the path at the point nearest position, heading the way it faces (from
    /// an end anchor, into the path).
    /// </summary>
    public virtual void
    InitPosition(TrackPath trackPath, Vector3 position)
    {
        m_CurrentTrackPath = trackPath;
        float ratio = trackPath.GetNearestPoint(position, 0.01f);
        transform.position = trackPath.GetPointOnPath(ratio, Space.World);
        if (ratio <= 0f || ratio >= 1f)
        {
            m_IsTowardEnd = ratio <= 0f;
        }
        else
        {
            UpdatePathDirectionNormal();
        }
        m_CurrentDistance = (m_IsTowardEnd ? ratio : 1f - ratio) * trackPath.Length;
        UpdateTransform();
    }

    /// <summary>
    /// Heads toward the end when the vehicle faces along the path's direction at its point.
    /// </summary>
    public virtual void
    UpdatePathDirectionNormal()
    {
        if (m_CurrentTrackPath != null)
        {
            float ratio = m_CurrentTrackPath.GetNearestPoint(transform.position, 0.01f);
            m_IsTowardEnd = Vector3.Dot(transform.forward, GetPathDirection(m_CurrentTrackPath, ratio)) >= 0f;
        }
    }

    /// <summary>
    /// Moves along the track by distance; false when the vehicle did not move (no path, a stop, or
    /// the end of the line).
    /// </summary>
    public virtual bool
    MoveBy(float distance)
    {
        if (m_CurrentTrackPath == null || Mathf.Abs(distance) < MOVEMENT_THRESHOLD)
        {
            return false;
        }
        Vector3 startPosition = transform.position;
        m_CurrentDistance += distance;
        while (m_CurrentDistance > m_CurrentTrackPath.Length)
        {
            TrackAnchor exit = m_IsTowardEnd ? m_CurrentTrackPath.m_EndAnchor : m_CurrentTrackPath.m_StartAnchor;
            TrackPath nextPath = GetNextTrackPath();
            if (nextPath == null || m_CurrentTrackPath == null)
            {
                if (m_CurrentTrackPath != null)
                {
                    m_CurrentDistance = m_CurrentTrackPath.Length;
                }
                break;
            }
            m_CurrentDistance -= m_CurrentTrackPath.Length;
            m_CurrentTrackPath = nextPath;
            m_IsTowardEnd = Vector3.Distance(nextPath.m_StartAnchor.transform.position, exit.transform.position)
                <= Vector3.Distance(nextPath.m_EndAnchor.transform.position, exit.transform.position);
        }
        // Backing up past the end it entered by puts the vehicle on the path joined there, still
        // facing the same way.
        while (m_CurrentTrackPath != null && m_CurrentDistance < 0f)
        {
            TrackAnchor entry = m_IsTowardEnd ? m_CurrentTrackPath.m_StartAnchor : m_CurrentTrackPath.m_EndAnchor;
            TrackPath previousPath = TrackController.Instance.PreviewNextTrackPath(entry.transform.position, m_CurrentTrackPath, true, true);
            if (previousPath == null)
            {
                break;
            }
            m_CurrentTrackPath = previousPath;
            m_IsTowardEnd = Vector3.Distance(previousPath.m_EndAnchor.transform.position, entry.transform.position)
                <= Vector3.Distance(previousPath.m_StartAnchor.transform.position, entry.transform.position);
            m_CurrentDistance += previousPath.Length;
        }
        if (m_CurrentTrackPath == null)
        {
            return false;
        }
        m_CurrentDistance = Mathf.Max(0f, m_CurrentDistance);
        UpdateTransform();
        return Vector3.Distance(startPosition, transform.position) >= MOVEMENT_THRESHOLD;
    }

    /// <summary>
    /// The next of the destination ids, else the path joined at the anchor being left.
    /// </summary>
    protected virtual TrackPath
    GetNextTrackPath()
    {
        while (m_DestinationPathIds.Count > 0)
        {
            TrackPath destination = TrackController.Instance.GetTrackPath(m_DestinationPathIds[0]);
            m_DestinationPathIds.RemoveAt(0);
            if (destination != null)
            {
                return destination;
            }
        }
        TrackAnchor exit = m_IsTowardEnd ? m_CurrentTrackPath.m_EndAnchor : m_CurrentTrackPath.m_StartAnchor;
        return TrackController.Instance.PreviewNextTrackPath(exit.transform.position, m_CurrentTrackPath, true, true);
    }

    protected void
    UpdateTransform()
    {
        float ratio = Mathf.Clamp01(m_CurrentDistance / m_CurrentTrackPath.Length);
        ratio = m_IsTowardEnd ? ratio : 1f - ratio;
        transform.position = m_CurrentTrackPath.GetPointOnPath(ratio, Space.World);
        Vector3 direction = GetPathDirection(m_CurrentTrackPath, ratio) * (m_IsTowardEnd ? 1f : -1f);
        if (direction.sqrMagnitude > 0f)
        {
            transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
    }

    /// <summary>
    /// World direction of the path from start to end at the ratio.
    /// </summary>
    protected static Vector3
    GetPathDirection(TrackPath trackPath, float ratio)
    {
        float from = Mathf.Clamp01(ratio - 0.01f);
        float to = Mathf.Clamp01(ratio + 0.01f);
        return (trackPath.GetPointOnPath(to, Space.World) - trackPath.GetPointOnPath(from, Space.World)).normalized;
    }
}
