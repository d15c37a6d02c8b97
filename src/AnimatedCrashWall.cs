using UnityEngine;

public class AnimatedCrashWall : CrashWall
{

    protected BudgeAnimator m_PelviMex;

    /// <summary>
    /// The animator is looked up once the auto loader finishes, because it lives under the loaded
    /// content.
    /// </summary>
    protected override void OnAutoLoaderCompletion() {
        base.OnAutoLoaderCompletion();
        m_PelviMex = m_AutoLoader.GetComponentInChildren<BudgeAnimator>();
    }

    protected override void PlayCollisionFX(bool onCrash = true) {
        base.PlayCollisionFX(onCrash);
        // The animation is not restarted while it is still playing, so repeated collisions do not
        // cut it off.
        if (m_PelviMex != null && !m_PelviMex.IsPlaying()) {
            m_PelviMex.PlayDefaultAnimation();
        }
    }
}
