/*
 * A crash wall that, once its auto-loaded content is ready, finds a BudgeAnimator among that
 * content's children and plays its default animation on collision unless already playing.
 */
using UnityEngine;

public class AnimatedCrashWall : CrashWall
{

    protected BudgeAnimator m_BudgeAnimator;

    protected override void OnAutoLoaderCompletion() {
        base.OnAutoLoaderCompletion();
        m_BudgeAnimator = m_AutoLoader.GetComponentInChildren<BudgeAnimator>();
    }

    protected override void PlayCollisionFX(bool onCrash = true) {
        base.PlayCollisionFX(onCrash);
        if (m_BudgeAnimator != null && !m_BudgeAnimator.IsPlaying()) {
            m_BudgeAnimator.PlayDefaultAnimation();
        }
    }
}
