/*
 * Animates a day/night lever of three transforms (screw, side plate and switch) between two fixed
 * local rotations with DOTween. Init stores the tween duration and then animates to the given
 * state. Switch sends each request to TurnToDay or TurnToNight. Both of these first kill any
 * running tweens, so only the latest request moves the transforms. On destroy the lever removes
 * itself from the current builder mode's AmbienceController and kills its tweens.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// This script handles the switching of the lever for day time or night time.
/// </summary>
public class NightTimeSwitch: MonoBehaviour
{
    [SerializeField]
    protected Transform m_Screw;
    
    [SerializeField]
    protected Transform m_Side;
    
    [SerializeField]
    protected Transform m_Switch;
    
    protected Tweener m_ScrewTweener;
    protected Tweener m_SideTweener;
    protected Tweener m_SwitchTweener;
    
    /// <summary>
    /// The screw reuses the side angles, so screw and side always end at the same rotation. Night
    /// turns them 180 degrees about local Z.
    /// </summary>
    protected readonly Vector3 SIDE_DAY_ANGLE = new Vector3(0.0f, 90.0f, 0.0f);
    protected readonly Vector3 SIDE_NIGHT_ANGLE = new Vector3(0.0f, 90.0f, 180.0f); 
    protected readonly Vector3 SWITCH_DAY_ANGLE = new Vector3(0.0f, 90.0f, 0.0f);
    /// <summary>
    /// 340 degrees equals -20 about Z. With RotateMode.Fast DOTween takes the shortest way, so the
    /// switch tips 20 degrees instead of spinning through 340.
    /// </summary>
    protected readonly Vector3 SWITCH_NIGHT_ANGLE = new Vector3(0.0f, 90.0f, 340.0f); 

    protected float m_AnimationDuration = 0.5f;

    protected void OnDestroy()
    {
        // Both the builder mode and its AmbienceController are null-checked before the lever
        // removes itself from the controller.
        if (ToolProvider.GetCurrentBuilderMode() != null
            && ToolProvider.GetCurrentBuilderMode().AmbienceController != null)
        {
            ToolProvider.GetCurrentBuilderMode().AmbienceController.RemoveNightTimeSwitch(this);
        }
        
        if (m_ScrewTweener != null)
        {
            m_ScrewTweener.Kill();
            m_ScrewTweener = null;
        }

        if (m_SideTweener != null)
        {
            m_SideTweener.Kill();
            m_SideTweener = null;
        }

        if (m_SwitchTweener != null)
        {
            m_SwitchTweener.Kill();
            m_SwitchTweener = null;
        }
    }

    public void Init(AmbienceController.eLightType lightType, float animationDuration)
    {
        m_AnimationDuration = animationDuration;
        // Passing false animates from the current pose over the newly stored duration instead of
        // snapping.
        Switch(lightType, false);
    }
    
    public void Switch(AmbienceController.eLightType lightType, bool instantly = false)
    {
        if (lightType == AmbienceController.eLightType.DAY)
        {
            TurnToDay(instantly);
        }
        else
        {
            TurnToNight(instantly);
        }
    }

    public void TurnToDay(bool instantly = false)
    {
        // Killing first stops an unfinished tween toward the other state from fighting the new one
        // on the same transform.
        KillAllTweeners();

        // The instant path sets the same target angles the tweens would reach, with no animation.
        if (instantly)
        {
            m_Screw.localEulerAngles = SIDE_DAY_ANGLE;
            m_Side.localEulerAngles = SIDE_DAY_ANGLE;
            m_Switch.localEulerAngles = SWITCH_DAY_ANGLE;
        }
        else
        {
            m_ScrewTweener = m_Screw.DOLocalRotate(SIDE_DAY_ANGLE, m_AnimationDuration, RotateMode.FastBeyond360);
            m_SideTweener = m_Side.DOLocalRotate(SIDE_DAY_ANGLE, m_AnimationDuration, RotateMode.FastBeyond360);
            m_SwitchTweener = m_Switch.DOLocalRotate(SWITCH_DAY_ANGLE, m_AnimationDuration, RotateMode.Fast);
        }
    }
    
    public void TurnToNight(bool instantly = false)
    {
        KillAllTweeners();

        if (instantly)
        {
            m_Screw.localEulerAngles = SIDE_NIGHT_ANGLE;
            m_Side.localEulerAngles = SIDE_NIGHT_ANGLE;
            m_Switch.localEulerAngles = SWITCH_NIGHT_ANGLE;
        }
        else
        {
            m_ScrewTweener = m_Screw.DOLocalRotate(SIDE_NIGHT_ANGLE  , m_AnimationDuration, RotateMode.FastBeyond360);
            m_SideTweener = m_Side.DOLocalRotate(SIDE_NIGHT_ANGLE, m_AnimationDuration, RotateMode.FastBeyond360);
            m_SwitchTweener = m_Switch.DOLocalRotate(SWITCH_NIGHT_ANGLE, m_AnimationDuration, RotateMode.Fast);
        }
    }

    /// <summary>
    /// Stops any running rotation before a new one starts. The references stay set and are
    /// overwritten by the next tween.
    /// </summary>
    protected void KillAllTweeners()
    {
        if (m_ScrewTweener != null)
            m_ScrewTweener.Kill();
        
        if (m_SideTweener != null)
            m_SideTweener.Kill();
        
        if (m_SwitchTweener != null)
            m_SwitchTweener.Kill();
    }
    
}
