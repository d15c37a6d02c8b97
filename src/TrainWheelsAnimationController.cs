/*
 * Sends one speed ratio to a list of wheel animators, but only when the ratio changes and every
 * wheel has loaded. Auto mode requests ratio 2 on every fixed step while the game is not paused.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class TrainWheelsAnimationController : MonoBehaviour
{
    [HeaderAttribute("Parameters")]
    [SerializeField] private bool m_AutoAnimate = false;

    [HeaderAttribute("Components")]
    [SerializeField] private List<TrainWheelAnimator> m_WheelAnimators = new List<TrainWheelAnimator>();

    private float m_LastWheelSpeed;

    /// <summary>
    /// Null entries are ignored, and an empty list counts as loaded; a null list, as after
    /// OnDestroy, does not.
    /// </summary>
    public bool AreWheelsLoaded
    {
        get
        {
            if (m_WheelAnimators != null)
            {
                for (int i = 0; i < m_WheelAnimators.Count; i++)
                {
                    if (m_WheelAnimators[i] != null && !m_WheelAnimators[i].IsWheelLoaded)
                        return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
    }

    #region Monobehaviour Callbacks

    private void FixedUpdate()
    {
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
            return;

        if (m_AutoAnimate)
        {
            // This repeats every physics step, but RotateWheels ignores an unchanged ratio, so the
            // tweens start only once.
            RotateWheels(2.0F);
        }
    }

    protected void OnDestroy()
    {
        if (m_WheelAnimators != null)
        {
            m_WheelAnimators.Clear();
            m_WheelAnimators = null;
        }
    }

    #endregion

    #region Public Methods

    public void RotateWheels(float nextSpeedRatio)
    {
        // Skipping an equal ratio keeps running tweens from being killed and restarted. The stored
        // ratio starts at 0, so a first request of 0 does nothing. While wheels are unloaded, the
        // ratio is not stored, so the same request made later still takes effect.
        if (m_LastWheelSpeed == nextSpeedRatio || !AreWheelsLoaded)
            return;

        m_LastWheelSpeed = nextSpeedRatio;
        for (int i = 0; i < m_WheelAnimators.Count; i++)
        {
            m_WheelAnimators[i].RotateWheel(m_LastWheelSpeed);
        }
    }

    #endregion
}
