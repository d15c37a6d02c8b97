/*
 * Loops a staggered spin animation over the listed dolphins. Init wires the timer to Jump and
 * starts the first round; each dolphin turns 360 degrees around local X in 1.25 seconds, starting
 * 0.5 seconds after the previous one. Once every tween has completed, the timer waits 4 to 8
 * seconds and calls Jump again. Update must keep ticking the timer for the loop to continue.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class DolphinDuo : MonoBehaviour
{
    protected float MIN_DELAY = 4;
    protected float MAX_DELAY = 8;
    protected float DELAY_BETWEEN_DOLPHINS = 0.5f;

    [SerializeField]
    protected List<Transform> m_Dolphins = new List<Transform>();
    protected Timer m_JumpDelay = new Timer(0);
    /// <summary>
    /// Number of dolphins that have finished the current round; reset to zero when all have.
    /// </summary>
    protected int m_CompletedJump;
    protected List<Tweener> m_JumpTweeners = new List<Tweener>();

    protected void Update() => m_JumpDelay.Update();

    protected void OnDestroy()
    {
        for (int i = 0; i < m_JumpTweeners.Count; i++)
        {
            if (m_JumpTweeners[i] != null)
            {
                m_JumpTweeners[i].Kill();
                m_JumpTweeners[i] = null;
            }

        }
    }

    public void Init()
    {
        m_JumpDelay.m_OnDone = Jump;
        m_JumpDelay.IsHandlingPauseManager = true;
        Jump();
    }

    protected void Jump()
    {
        // Old tweens are killed first so a leftover tween cannot add a late completion to the new
        // round.
        for (int i = 0; i < m_JumpTweeners.Count; i++)
        {
            if (m_JumpTweeners[i] != null)
            {
                m_JumpTweeners[i].Kill();
            }
        }
        m_JumpTweeners.Clear();

        // With two dolphins the second starts at 0.5 seconds and the round ends at 1.75 seconds;
        // with none, no tween completes and the loop stops after this call.
        for (int i = 0; i < m_Dolphins.Count; i++)
        {
            var tween = m_Dolphins[i].DOLocalRotate(new Vector3(360, 0, 0), 1.25f, RotateMode.LocalAxisAdd).SetDelay(i * DELAY_BETWEEN_DOLPHINS).SetEase(Ease.Linear).OnComplete(OnJumpDone);
            m_JumpTweeners.Add(tween);
        }
    }

    protected void OnJumpDone()
    {
        m_CompletedJump++;

        if (m_CompletedJump == m_Dolphins.Count)
        {
            m_CompletedJump = 0;
            ResetTimer();
        }
    }

    protected void ResetTimer()
    {
        m_JumpDelay.Start(Random.Range(MIN_DELAY, MAX_DELAY));
    }
}
