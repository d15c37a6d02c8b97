/*
 * Animates the door and two ropes of a castle piece. The door model comes from an auto-loader that
 * this component observes; once loading completes the door is shown, unless the parent object is
 * still a ghost. Placing the piece swings the door pivot from 75 to 28.26 degrees on local X over
 * half a second, and removing it swings it back and then hides the ropes. Each rope is a two-point
 * line redrawn between its anchors on every tween update and, outside pause, whenever the right
 * rope's world X changes.
 */
using UnityEngine;
using DG.Tweening;

public class SpookyCastleGridObjectComponent : GridObjectComponent
{
    /// <summary>
    /// Local X rotation of the door pivot at rest and after placement, in degrees.
    /// </summary>
    protected const float INIT_ROTATION_X = 75f;
    protected const float END_ROTATION_X = 28.26f;

    #region Components
    [SerializeField]
    protected GameObject m_DoorPivot;

    [SerializeField]
    protected Transform m_LeftStartRopeAnchor;
    [SerializeField]
    protected Transform m_LeftEndRopeAnchor;
    [SerializeField]
    protected LineRenderer m_LeftRopeRenderer;

    [SerializeField]
    protected Transform m_RightStartRopeAnchor;
    [SerializeField]
    protected Transform m_RightEndRopeAnchor;
    [SerializeField]
    protected LineRenderer m_RightRopeRenderer;

    [SerializeField]
    protected ResourceAssetLoader.AutoLoader m_DoorAutoLoader;

    [SerializeField]
    private GridObject m_ParentGridObject;
    #endregion

    /// <summary>
    /// The single active door tween; it is killed before a new one starts so that two rotations
    /// never run together.
    /// </summary>
    protected Tweener m_RotateTweener;

    /// <summary>
    /// Last seen world X of the right rope, used to skip redraws when it hasn't moved.
    /// </summary>
    protected float m_LastXPos;

    #region Main methods
    protected override void Awake()
    {
        base.Awake();

        m_DoorAutoLoader.RegisterObserver(this);
        // The loaded door starts inactive, and ShowDoor or OnDoorAutoLoaderCompleted decides when
        // it appears.
        m_DoorAutoLoader.DeactivateGeneratedObjectOnLoad = true;

        HideRope();
        m_DoorPivot.transform.localEulerAngles = new Vector3(INIT_ROTATION_X, 0f, 0f);

        // The line positions are set even while hidden, so the ropes are correct as soon as they
        // are shown.
        UpdateRope();
    }

    protected void Update()
    {
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
        {
            return;
        }

        // Only the right rope's X is watched, so movement along Y or Z alone does not redraw the
        // ropes.
        if (m_RightRopeRenderer.gameObject.activeSelf)
        {
            if (!Mathf.Approximately(m_LastXPos, m_RightRopeRenderer.gameObject.transform.position.x))
            {
                m_LastXPos = m_RightRopeRenderer.gameObject.transform.position.x;

                UpdateRope();
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_RotateTweener != null)
        {
            m_RotateTweener.Kill();
            m_RotateTweener = null;
        }

        if (m_DoorAutoLoader != null)
        {
            m_DoorAutoLoader.UnregisterObserver(this);
        }
    }

    public override void OnGridObjectRemoved(GridHandler gridHandler)
    {
        base.OnGridObjectRemoved(gridHandler);

        if (m_RotateTweener != null)
        {
            m_RotateTweener.Kill();
        }

        // Swings the door back to its rest angle, redrawing the ropes each step and hiding them
        // once the swing finishes.
        m_RotateTweener = m_DoorPivot.transform.DOLocalRotate(new Vector3(INIT_ROTATION_X, 0f, 0f), 0.5f).SetEase(Ease.OutQuad).OnUpdate(UpdateRope).OnComplete(HideRope);
    }

    public override void OnGridObjectPlaced(GridHandler gridHandler)
    {
        base.OnGridObjectPlaced(gridHandler);

        // Does nothing until the door has loaded; the completion handler shows it later in that
        // case.
        ShowDoor();
    }
    #endregion

    #region Utilities

    protected void UpdateRope()
    {
        m_LeftRopeRenderer.SetPosition(0, m_LeftStartRopeAnchor.position);
        m_LeftRopeRenderer.SetPosition(1, m_LeftEndRopeAnchor.position);

        m_RightRopeRenderer.SetPosition(0, m_RightStartRopeAnchor.position);
        m_RightRopeRenderer.SetPosition(1, m_RightEndRopeAnchor.position);
    }

    protected void ShowRope()
    {
        UpdateRope();

        m_RightRopeRenderer.gameObject.SetActive(true);
        m_LeftRopeRenderer.gameObject.SetActive(true);
    }

    protected void HideRope()
    {
        m_RightRopeRenderer.gameObject.SetActive(false);
        m_LeftRopeRenderer.gameObject.SetActive(false);
    }
    #endregion

    #region Resource Auto Loader Methods

    protected void OnDoorAutoLoaderCompleted()
    {
        // A ghost-state piece keeps the loaded door hidden; placement later shows it through
        // OnGridObjectPlaced.
        if(m_ParentGridObject.IsInGhostState)
        {
            m_DoorAutoLoader.GeneratedGameObject.SetActive(false);
        }
        else
        {
            ShowDoor();
        }
    }

    protected void ShowDoor()
    {
        if (m_DoorAutoLoader != null && m_DoorAutoLoader.GeneratedGameObject != null)
        {
            m_DoorAutoLoader.GeneratedGameObject.SetActive(true);

            ShowRope();

            if (m_RotateTweener != null)
            {
                m_RotateTweener.Kill();
            }

            m_RotateTweener = m_DoorPivot.transform.DOLocalRotate(new Vector3(END_ROTATION_X, 0f, 0f), 0.5f).SetEase(Ease.OutQuad).OnUpdate(UpdateRope);
        }
    }

    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        if ((ResourceAssetLoader.AutoLoader)subject == m_DoorAutoLoader)
        {
            if (string.Equals(((sNotification)args).Key, AUTO_LOAD_COMPLETED))
            {
                // The observer is removed right away, so the completion handling runs once.
                m_DoorAutoLoader.UnregisterObserver(this);

                OnDoorAutoLoaderCompleted();
            }
        }
    }

    #endregion
}
