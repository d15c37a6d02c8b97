/*
 * Spins a transform by a configured local rotation per cycle with a DOTween tween, either forever
 * or for a whole number of cycles derived from a requested duration.
 */
using UnityEngine;
using DG.Tweening;


public class RotatingVisualElement : MonoBehaviour
{

	#region EXPOSED_VARIABLES

    [Header("Components")]
    [SerializeField] Transform m_VisualTransform;
    /// <summary>
    /// Cleared by each tween's OnKill callback, so null means no tween is running.
    /// </summary>
    Tweener m_RotationTweener;

    [Header("Parameters")]
    [SerializeField] private float m_RotationOrientationFactor = 1.0f;
    [SerializeField] private float m_RotationDuration = 2.0f;
    [SerializeField] private Vector3 m_RotationValue;

	#endregion

	#region UNITY_CALLS
    protected void OnDestroy() {
        if (m_RotationTweener != null) {
            m_RotationTweener.Kill();
            m_RotationTweener = null;
        }
    }
	#endregion

	#region PUBLIC_METHODS

    /// <summary>
    /// Each cycle adds m_RotationValue times the orientation factor on local axes over
    /// m_RotationDuration seconds; a factor of -1 reverses the spin. Incremental loops keep adding
    /// rotation instead of snapping back.
    /// </summary>
    public void StartRotating(float duration = 0.0f) {

        if (m_RotationTweener != null) {
            m_RotationTweener.Kill();
            m_RotationTweener = null;
        }

        // The default of 0 means spin without end.
        if (duration == 0.0f) {

            m_RotationTweener = m_VisualTransform.DOLocalRotate(m_RotationValue * m_RotationOrientationFactor, m_RotationDuration, RotateMode.LocalAxisAdd)
                                                 .SetEase(Ease.Linear)
                                                 .SetLoops(-1, LoopType.Incremental).OnKill(() => { m_RotationTweener = null; });
        }
        else {
            // Whole cycles, truncated: a duration of 5 with a cycle of 2 gives 2 cycles (4
            // seconds). A duration of 1 gives 0, which is raised to 1 full cycle.
            int cycles = (int)(duration / m_RotationDuration);
            if (cycles <= 0) {
                cycles = 1;
            }

            m_RotationTweener = m_VisualTransform.DOLocalRotate(m_RotationValue * m_RotationOrientationFactor, m_RotationDuration, RotateMode.LocalAxisAdd)
                                                 .SetEase(Ease.Linear)
                                                 .SetLoops(cycles, LoopType.Incremental).OnKill(() => { m_RotationTweener = null; });
        }
    }
    #endregion
}
