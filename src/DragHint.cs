using System;
using System.Collections;
using DG.Tweening;
using TelraTia.Extensions;
using UnityEngine;

/// <summary>
/// A hand that shows how to drag a tray item onto the grid: it appears over the item, presses it,
/// carries it to the end position and lets go, playing the touches to the item as a finger would
/// (seen through the builder camera's highlight camera). m_OnDone runs once when a hint ends on its
/// own, not when stopped.
/// </summary>
public class DragHint : MonoBehaviour
{
    protected const float MOVE_HINT_TIME = 1.5f;
    protected const float PRESS_TIME = 0.3f;
    protected const float PRESS_SCALE = 0.8f;

    public Action m_OnDone;

    /// <summary>
    /// The hand.
    /// </summary>
    [SerializeField]
    protected GameObject m_MovingHint;

    protected BuilderCamera m_BuilderCamera;
    protected BuilderDraggableItemContainer m_ItemContainer;
    protected Vector3 m_EndPosition;
    protected Vector3 m_InitialScale = Vector3.one;
    protected bool m_IsPlaying;
    protected bool m_IsStopped = true;
    protected bool m_IsDragStarted;

    protected TouchEvent m_SimulTouch;
    protected Vector3 m_PreviousSimulTouchPosition;
    protected float m_PreviousSimulTouchTimeStamp;
    protected StoppableCoroutine m_WaitEndTouch;

    protected Tween m_MoveTweener;
    protected Tween m_ScaleTweener;
    protected Tween m_FadeTweener;

    public bool IsPlaying { get { return m_IsPlaying; } }

    public bool IsDragStarted { get { return m_IsDragStarted; } }

    public BuilderDraggableItemContainer HintItemContainer { get { return m_ItemContainer; } }

    /// <summary>
    /// The grid object the hint drags out of the tray (null before it is created).
    /// </summary>
    public GridObject HintGridObject { get { return m_ItemContainer != null ? m_ItemContainer.DraggedGridObject : null; } }

    protected void
    Awake()
    {
        if (m_MovingHint == null)
        {
            m_MovingHint = gameObject;
        }
        m_InitialScale = m_MovingHint.transform.localScale;
        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            m_BuilderCamera = ToolProvider.GetCurrentBuilderMode().BuilderCamera;
        }
    }

    protected virtual void
    OnDestroy()
    {
        KillTweens();
        m_OnDone = null;
    }

    /// <summary>
    /// Drags the item of this tray container to endPosition (a point of the grid).
    /// </summary>
    public void
    Play(BuilderDraggableItemContainer container, Vector3 endPosition)
    {
        Camera camera = m_BuilderCamera.HighlightCamera;
        Vector3 screenPosition = CameraManager.Instance.GUICamera.WorldToScreenPoint(container.transform.position);
        screenPosition.z = camera.WorldToScreenPoint(endPosition).z;

        m_BuilderCamera.SetHighLightedCameraStatus(true);
        m_ItemContainer = container;
        transform.position = camera.ScreenToWorldPoint(screenPosition);
        m_EndPosition = endPosition;
        m_IsPlaying = true;
        m_IsStopped = false;

        ResetHint();
        ShowMovingHint();
    }

    /// <summary>
    /// Ends the hint at once; a touch it holds is let go.
    /// </summary>
    public virtual void
    Stop()
    {
        m_IsStopped = true;
        if (m_WaitEndTouch != null)
        {
            StopCoroutine(m_WaitEndTouch);
            m_WaitEndTouch = null;
        }
        if (m_IsPlaying && m_IsDragStarted && m_ItemContainer != null)
        {
            m_SimulTouch.phase = TouchPhase.Ended;
            m_ItemContainer.OnTouchEnded(m_SimulTouch);
        }
        m_IsPlaying = false;
        m_IsDragStarted = false;
        ResetHint();
    }

    /// <summary>
    /// The hand hidden at its start, at its own size.
    /// </summary>
    protected void
    ResetHint()
    {
        KillTweens();
        m_MovingHint.transform.position = transform.position;
        m_MovingHint.transform.localScale = m_InitialScale;
        SetAlpha(0f);
    }

    /// <summary>
    /// The hand appears and presses; the touch begins once it is down.
    /// </summary>
    protected void
    ShowMovingHint()
    {
        Fade(1f, PRESS_TIME, null);
        Scale(m_InitialScale * PRESS_SCALE, PRESS_TIME, SimulateTouchBegan);
    }

    protected virtual void
    SimulateTouchBegan()
    {
        m_PreviousSimulTouchPosition = HandScreenPosition();
        m_PreviousSimulTouchTimeStamp = Time.realtimeSinceStartup;
        m_SimulTouch.fingerId = 0;
        m_SimulTouch.phase = TouchPhase.Began;
        m_SimulTouch.position = m_PreviousSimulTouchPosition;
        m_SimulTouch.deltaPosition = Vector2.zero;
        m_SimulTouch.deltaTime = 0f;
        m_SimulTouch.tapCount = 1;

        m_IsDragStarted = m_ItemContainer.OnTouchBegan(m_SimulTouch);
        Move(m_EndPosition, MOVE_HINT_TIME, SimulateTouchMove, SimulateTouchEnded);
    }

    protected virtual void
    SimulateTouchMove()
    {
        Vector3 position = HandScreenPosition();
        m_SimulTouch.phase = TouchPhase.Moved;
        m_SimulTouch.deltaPosition = position - m_PreviousSimulTouchPosition;
        m_SimulTouch.position = position;
        m_SimulTouch.deltaTime = Time.realtimeSinceStartup - m_PreviousSimulTouchTimeStamp;
        m_PreviousSimulTouchPosition = position;
        m_PreviousSimulTouchTimeStamp = Time.realtimeSinceStartup;

        if (m_IsDragStarted)
        {
            m_ItemContainer.OnTouchMoved(m_SimulTouch);
            m_ItemContainer.SetGridObjectAsHint(true);
        }
    }

    protected virtual void
    SimulateTouchEnded()
    {
        m_WaitEndTouch = this.StartStoppableCoroutine(DelayTouchEnd(PRESS_TIME), true);
    }

    protected IEnumerator
    DelayTouchEnd(float delay)
    {
        yield return new WaitForSeconds(delay);
        m_WaitEndTouch = null;
        TouchEnd();
    }

    /// <summary>
    /// Lets go of the item and fades the hand out.
    /// </summary>
    protected virtual void
    TouchEnd()
    {
        m_SimulTouch.phase = TouchPhase.Ended;
        m_SimulTouch.deltaPosition = Vector2.zero;
        if (m_IsDragStarted)
        {
            m_ItemContainer.SetGridObjectAsHint(false);
            m_ItemContainer.OnTouchEnded(m_SimulTouch);
        }

        Scale(m_InitialScale, PRESS_TIME, null);
        Fade(0f, PRESS_TIME, ResetHint);

        if (!m_IsStopped && m_OnDone != null)
        {
            m_OnDone.Invoke();
            m_OnDone = null;
        }

        m_IsPlaying = false;
        m_IsDragStarted = false;
    }

    /// <summary>
    /// Moves the hand to position, calling onUpdate on each step and onComplete at the end.
    /// </summary>
    protected void
    Move(Vector3 position, float duration, Action onUpdate, Action onComplete)
    {
        if (m_MoveTweener != null)
        {
            m_MoveTweener.Kill();
        }
        m_MoveTweener = m_MovingHint.transform.DOMove(position, duration).SetEase(Ease.InOutSine)
            .OnUpdate(() => { if (onUpdate != null) onUpdate(); })
            .OnComplete(() => { m_MoveTweener = null; if (onComplete != null) onComplete(); });
    }

    protected void
    Scale(Vector3 scale, float duration, Action onComplete)
    {
        if (m_ScaleTweener != null)
        {
            m_ScaleTweener.Kill();
        }
        m_ScaleTweener = m_MovingHint.transform.DOScale(scale, duration)
            .OnComplete(() => { m_ScaleTweener = null; if (onComplete != null) onComplete(); });
    }

    /// <summary>
    /// Fades the hand's sprites to alpha.
    /// </summary>
    protected void
    Fade(float alpha, float duration, Action onComplete)
    {
        if (m_FadeTweener != null)
        {
            m_FadeTweener.Kill();
        }
        m_FadeTweener = DOTween.To(GetAlpha, SetAlpha, alpha, duration)
            .OnComplete(() => { m_FadeTweener = null; if (onComplete != null) onComplete(); });
    }

    protected float
    GetAlpha()
    {
        BudgeSprite sprite = m_MovingHint.GetComponentInChildren<BudgeSprite>(true);
        return sprite != null ? sprite.Alpha : 1f;
    }

    protected void
    SetAlpha(float alpha)
    {
        foreach (BudgeSprite sprite in m_MovingHint.GetComponentsInChildren<BudgeSprite>(true))
        {
            sprite.Alpha = alpha;
        }
    }

    protected Vector3
    HandScreenPosition()
    {
        return m_BuilderCamera.HighlightCamera.WorldToScreenPoint(m_MovingHint.transform.position);
    }

    protected void
    KillTweens()
    {
        if (m_MoveTweener != null)
        {
            m_MoveTweener.Kill();
            m_MoveTweener = null;
        }
        if (m_ScaleTweener != null)
        {
            m_ScaleTweener.Kill();
            m_ScaleTweener = null;
        }
        if (m_FadeTweener != null)
        {
            m_FadeTweener.Kill();
            m_FadeTweener = null;
        }
    }
}
