/*
 * Once the station's auto-loaded visual is ready, it looks for an animator among its children and
 * plays that animator's default animation whenever a wagon spawns, unless it is already playing.
 */
using UnityEngine;

public class AnimatedStation : BaseStation
{
    #region Protected

    protected BudgeAnimator m_LandanoAnimator;

    #endregion Protected

    #region Overridden methods

    protected override void OnAutoLoaderCompletion()
    {
        base.OnAutoLoaderCompletion();
        // Stays null when no child has this component, and SpawnWagon then skips the animation.
        m_LandanoAnimator = m_AutoLoader.GetComponentInChildren<BudgeAnimator>();
    }

    protected override void SpawnWagon(BasicTrain train)
    {
        if (m_LandanoAnimator != null && !m_LandanoAnimator.IsPlaying())
        {
            m_LandanoAnimator.PlayDefaultAnimation();
        }
        base.SpawnWagon(train);
    }

    #endregion Overridden methods
}
