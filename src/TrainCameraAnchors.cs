/*
 * Exposes a train's camera anchor transforms, assigned in the inspector, as read-only properties,
 * plus two points derived from the anticipated look-at anchor.
 */
using UnityEngine;

public class TrainCameraAnchors : MonoBehaviour
{
    #region Protected/Private Const
    /// <summary>
    /// Distance added above the anticipated look-at anchor, along world up or along the anchor's
    /// own up.
    /// </summary>
    protected const float ANTICIPATED_CAMERA_LOOK_AT_OFFSET = 0.3f;
    #endregion

    #region Protected/Private SerializeFields
    [SerializeField] protected Transform m_TrainCenterAnchor;
    [SerializeField] protected Transform m_CameraPositionAnchor;
    [SerializeField] protected Transform m_CameraLookAtAnchor;
    [SerializeField] protected Transform m_FarCameraPositionAnchor;
    [SerializeField] protected Transform m_FarCameraLookAtAnchor;
    [SerializeField] protected Transform m_AnticipatedCameraLookAtAnchor;
    [SerializeField] protected Transform m_BumpingCameraAnchor;
    #endregion

    #region Public Properties
    public Transform TrainCenterAnchor
    {
        get { return m_TrainCenterAnchor; }
    }

    public Transform CameraPositionAnchor
    {
        get { return m_CameraPositionAnchor; }
    }

    public Transform CameraLookAtAnchor
    {
        get { return m_CameraLookAtAnchor; }
    }

    public Transform FarCameraPositionAnchor
    {
        get { return m_FarCameraPositionAnchor; }
    }

    public Transform FarCameraLookAtAnchor
    {
        get { return m_FarCameraLookAtAnchor; }
    }

    public Transform AnticipatedCameraLookAtAnchor
    {
        get { return m_AnticipatedCameraLookAtAnchor; }
    }

    public Vector3 AnticipatedCameraLookAtAnchorPlusOffset
    {
        // Raises along world Y whatever the anchor's rotation: an anchor at (2, 1, 5) gives (2,
        // 1.3, 5).
        get { return m_AnticipatedCameraLookAtAnchor.position + new Vector3(0, ANTICIPATED_CAMERA_LOOK_AT_OFFSET, 0); }
    }

    public Vector3 AnticipatedCameraLookAtAnchorPlusOffsetUpward
    {
        // Raises along the anchor's local up, so the point leans with a tilted train; if that up
        // points along world X, an anchor at (2, 1, 5) gives (2.3, 1, 5).
        get { return m_AnticipatedCameraLookAtAnchor.position + (m_AnticipatedCameraLookAtAnchor.transform.up * ANTICIPATED_CAMERA_LOOK_AT_OFFSET); }
    }

    public Transform BumpingCameraAnchor
    {
        get { return m_BumpingCameraAnchor; }
    }
    #endregion
}
