/*
 * Flips a visual container half a turn around Y whenever a newly supplied direction has swung too
 * far from the stored reference direction. The reference transform is turned along with the
 * container, so the next check compares against the flipped direction.
 */
using UnityEngine;

public class DirectedVisuals : MonoBehaviour
{

	#region CONSTANTS
    /// <summary>
    /// Dot-product cutoff: for unit forward vectors the dot is the cosine of the angle between
    /// them, so 0.7 is reached at about 45.6 degrees.
    /// </summary>
    const float DEVIATION_THRESHOLD=0.7f;

	#endregion

	#region EXPOSED_VARIABLES
	[Header("Components")]
    [SerializeField] GameObject m_VisualContainer;
    [SerializeField] Transform m_DirectionTransform;
	#endregion

	#region HIDDEN_VARIABLES
	#endregion

	#region PUBLIC_METHODS

    public void UpdateDirection(Transform newDirectionTransform)
    {
        // Both forwards are unit vectors, so alignment runs from 1 (same way) to -1 (opposite); a
        // perpendicular direction gives 0, which is below 0.7 and flips.
        float alignment = Vector3.Dot(m_DirectionTransform.forward, newDirectionTransform.forward);

        if(alignment < DEVIATION_THRESHOLD) //Direction Change Detected
        {
            RotateVisuals180();
        }
    }
	#endregion

	#region PROTECTED_VARIABLES

    
    void RotateVisuals180()
    {
        m_VisualContainer.transform.Rotate(0, 180, 0);
        // A reference transform under the container already turns with it, so turning it again
        // would add a second 180 and leave it where it started.
        if (!m_DirectionTransform.IsChildOf(m_VisualContainer.transform))
            m_DirectionTransform.transform.Rotate(0, 180, 0);
    }

	#endregion
}
