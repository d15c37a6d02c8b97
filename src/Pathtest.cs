/*
 * Moves m_Driver forever along a smooth path through the world positions of m_PathPoints.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Pathtest : MonoBehaviour
{
    [SerializeField]
    protected List<Transform> m_PathPoints;
    [SerializeField]
    protected Transform m_Driver;

    protected List<Vector3> m_WorldPos = new List<Vector3>();

    protected void Awake()
    {
        for (int i = 0; i < m_PathPoints.Count; i++)
        {
            m_WorldPos.Add(m_PathPoints[i].transform.position);
        }

        // The driver starts at the first point so the path begins without a jump.
        m_Driver.transform.position = m_PathPoints[0].transform.position;

        // Catmull-Rom path in full 3D, eight seconds per lap at constant speed; -1 loops restart
        // without end.
        m_Driver.DOPath(m_WorldPos.ToArray(), 8, PathType.CatmullRom, PathMode.Full3D).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
    }
}
