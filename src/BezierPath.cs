using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Bezier curve over local control points, sampled once into a polyline so points can be read by
/// the ratio of the distance travelled along it (0 at the first control point, 1 at the last).
/// </summary>
public class BezierPath : MonoBehaviour
{
    protected const int SAMPLE_COUNT = 24;

    [SerializeField]
    protected List<Vector3> m_ControlPoints = new List<Vector3>();

    protected Vector3[] m_Points;
    protected float[] m_Distances;

    public bool IsPreCalculated
    {
        get { return m_Points != null; }
    }

    /// <summary>
    /// Local length of the sampled curve.
    /// </summary>
    public float Length
    {
        get
        {
            if (!IsPreCalculated)
            {
                PreCalculatePoints();
            }
            return m_Distances[m_Distances.Length - 1];
        }
    }

    public List<Vector3> ControlPoints
    {
        get { return m_ControlPoints; }
    }

    public void
    PreCalculatePoints()
    {
        int count = m_ControlPoints.Count > 2 ? SAMPLE_COUNT + 1 : 2;
        m_Points = new Vector3[count];
        m_Distances = new float[count];
        Vector3[] work = new Vector3[Mathf.Max(1, m_ControlPoints.Count)];
        for (int i = 0; i < count; i++)
        {
            float t = (float)i / (count - 1);
            for (int j = 0; j < m_ControlPoints.Count; j++)
            {
                work[j] = m_ControlPoints[j];
            }
            // De Casteljau: repeated lerps between neighbouring control points.
            for (int n = m_ControlPoints.Count - 1; n > 0; n--)
            {
                for (int j = 0; j < n; j++)
                {
                    work[j] = Vector3.Lerp(work[j], work[j + 1], t);
                }
            }
            m_Points[i] = work[0];
            m_Distances[i] = i == 0 ? 0f : m_Distances[i - 1] + Vector3.Distance(m_Points[i - 1], m_Points[i]);
        }
    }

    /// <summary>
    /// The point at the given ratio of the length, clamped to the ends.
    /// </summary>
    public Vector3
    GetPointOnPath(float ratio, Space space)
    {
        float length = Length;
        float distance = Mathf.Clamp01(ratio) * length;
        Vector3 point = m_Points[m_Points.Length - 1];
        for (int i = 1; i < m_Points.Length; i++)
        {
            if (distance <= m_Distances[i])
            {
                float segment = m_Distances[i] - m_Distances[i - 1];
                point = Vector3.Lerp(m_Points[i - 1], m_Points[i], segment > 0f ? (distance - m_Distances[i - 1]) / segment : 0f);
                break;
            }
        }
        return space == Space.World ? transform.TransformPoint(point) : point;
    }

    /// <summary>
    /// The ratio, in steps of sampleStep, whose world point is nearest the given position.
    /// </summary>
    public float
    GetNearestPoint(Vector3 worldPosition, float sampleStep)
    {
        float step = Mathf.Clamp(sampleStep, 0.001f, 1f);
        float best = 0f;
        float bestDistance = float.MaxValue;
        for (float ratio = 0f; ratio <= 1f + step * 0.5f; ratio += step)
        {
            float distance = Vector3.Distance(GetPointOnPath(ratio, Space.World), worldPosition);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = Mathf.Clamp01(ratio);
            }
        }
        return best;
    }
}
