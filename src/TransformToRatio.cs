/*
 * On Awake, applies the local position and scale configured for the screen's shape. The screen and
 * each entry's reference size are sorted into the nearest of four aspect ratios, and the first
 * entry whose ratio matches the screen's wins. With no matching entry, the transform stays as
 * authored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TransformToRatio : MonoBehaviour
{
    #region Methods
    public enum eScreenRatio
    {
        iPhone_16_9 = 0,
        iPhone_16_10,
        iPhone_3_2,
        iPad_4_3,
    }

    [System.Serializable]
    public struct sRatioValues
    {
        public Vector2 m_ScreenSize;
        public Vector3 m_LocalPosition;
        public Vector3 m_LocalScale;
    }
    #endregion

    #region Variables
    [SerializeField]
    private List<sRatioValues> m_RatioTransforms = new List<sRatioValues>();
    #endregion

    #region Core
    void Awake()
    {
        eScreenRatio deviceRatio = ScreenRatio();

        int index = m_RatioTransforms.FindIndex(x => GetClosestScreenRatio((int)x.m_ScreenSize.x, (int)x.m_ScreenSize.y) == deviceRatio);

        if (index != -1)
        {
            transform.localPosition = m_RatioTransforms[index].m_LocalPosition;
            transform.localScale = m_RatioTransforms[index].m_LocalScale;
        }
    }

    protected void OnDestroy()
    {
        if (m_RatioTransforms != null)
        {
            m_RatioTransforms.Clear();
            m_RatioTransforms = null;
        }
    }

    public static eScreenRatio ScreenRatio()
    {
        eScreenRatio ratio = GetClosestScreenRatio(Screen.width, Screen.height);

        return ratio;
    }

    public static eScreenRatio GetClosestScreenRatio(int width, int height)
    {
        float targetRatio = (float)width / (float)height;

        // Each test compares the ratio against two neighbouring targets, widest first, and ties go
        // to the wider. For 1024x768 (1.333) the pairs are 0.444 vs 0.267, then 0.267 vs 0.167,
        // then 0.167 vs 0, giving iPad_4_3. A zero height with a nonzero width gives infinity and
        // iPhone_16_9.
        if (Mathf.Abs(targetRatio - 16.0f / 9.0f) <= Mathf.Abs(targetRatio - 16.0f / 10.0f))
        {
            return eScreenRatio.iPhone_16_9;
        }
        else if (Mathf.Abs(targetRatio - 16.0f / 10.0f) <= Mathf.Abs(targetRatio - 3.0f / 2.0f))
        {
            return eScreenRatio.iPhone_16_10;
        }
        else if (Mathf.Abs(targetRatio - 3.0f / 2.0f) <= Mathf.Abs(targetRatio - 4.0f / 3.0f))
        {
            return eScreenRatio.iPhone_3_2;
        }
        else
        {
            return eScreenRatio.iPad_4_3;
        }
    }
    #endregion
}
