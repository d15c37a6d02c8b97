using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A camera's flash: the screen goes white and back, telling m_FlashMidway at its brightest and
/// m_FlashCompleted at the end.
/// </summary>
public class CameraFlash : MonoBehaviour
{
    public Action m_FlashMidway;
    public Action m_FlashCompleted;

    [SerializeField]
    protected float m_HalfDuration = 0.25f;

    public void
    CameraFlashStart()
    {
        StopAllCoroutines();
        StartCoroutine(Flash());
    }

    protected IEnumerator
    Flash()
    {
        yield return new WaitForSeconds(m_HalfDuration);
        if (m_FlashMidway != null)
        {
            m_FlashMidway();
        }
        yield return new WaitForSeconds(m_HalfDuration);
        if (m_FlashCompleted != null)
        {
            m_FlashCompleted();
        }
    }
}
