/*
 * Plays a drag hint: a marker moves from a start to an end position while synthetic touches built
 * from its screen position are fed to the grid painter's hint handlers, so painting happens as if
 * a finger dragged. The painter's painting-started and object-changed events interrupt it through
 * Stop. Play records the target and shows the marker. SimulateTouchBegan starts a Move whose
 * per-step and completion callbacks send the move touches and schedule the end.
 */
using UnityEngine;
using DG.Tweening;
using TelraTia.Extensions;

public class TerrainPainterDragHint : DragHint
{
    protected virtual void Start()
    {
        if (ToolProvider.GridPainter != null)
        {
            // A real paint starting or the painted object changing stops the hint, so the
            // simulated drag does not run beside the player's input.
            ToolProvider.GridPainter.m_OnPaintingStarted += OnHintInterrupted;
            ToolProvider.GridPainter.m_OnPaintingObjectChanged += OnHintInterrupted;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removes the same two handlers added in Start, under the same null check.
        if (ToolProvider.GridPainter != null)
        {
            ToolProvider.GridPainter.m_OnPaintingStarted -= OnHintInterrupted;
            ToolProvider.GridPainter.m_OnPaintingObjectChanged -= OnHintInterrupted;
        }
    }

    public void Play(Vector3 startPosition, Vector3 endPosition)
    {
        m_BuilderCamera.SetHighLightedCameraStatus(true);

        transform.position = startPosition;
        m_EndPosition = endPosition;
        m_IsPlaying = true;
        m_IsStopped = false;

        ResetHint();
        ShowMovingHint();
    }

    public override void Stop()
    {
        // While playing, the painter gets an end touch carrying the last simulated values, so it
        // is not left mid-touch; otherwise nothing is sent.
        if (m_IsPlaying)
        {
            ToolProvider.GridPainter.OnHintTouchEnded(m_SimulTouch);
        }
        
        base.Stop();
    }

    protected override void SimulateTouchBegan()
    {
        // The previous screen position and timestamp seeded here are what later move deltas are
        // measured from.
        m_PreviousSimulTouchPosition = m_BuilderCamera.HighlightCamera.WorldToScreenPoint(m_MovingHint.transform.position);
        m_PreviousSimulTouchTimeStamp = Time.realtimeSinceStartup;
        m_SimulTouch.deltaPosition = m_MovingHint.transform.position - m_PreviousSimulTouchPosition;
        m_SimulTouch.deltaTime = Time.realtimeSinceStartup - m_PreviousSimulTouchTimeStamp;
        m_SimulTouch.fingerId = 0;
        m_SimulTouch.phase = TouchPhase.Began;
        m_SimulTouch.position = m_BuilderCamera.HighlightCamera.WorldToScreenPoint(m_MovingHint.transform.position);
        m_SimulTouch.tapCount = 1;

        ToolProvider.GridPainter.OnHintTouchStarted(m_SimulTouch);
        // The marker travels to the end over MOVE_HINT_TIME, with SimulateTouchMove as the
        // per-step callback and SimulateTouchEnded as the completion callback.
        Move(m_EndPosition, MOVE_HINT_TIME, SimulateTouchMove, SimulateTouchEnded);
    }

    protected override void SimulateTouchMove()
    {
        // Delta is in screen space against the previous step: the marker at (120,80) after
        // (100,80) gives (20,0).
        m_SimulTouch.deltaPosition = m_BuilderCamera.HighlightCamera.WorldToScreenPoint(m_MovingHint.transform.position) -
                                    m_PreviousSimulTouchPosition;
        m_SimulTouch.position = m_BuilderCamera.HighlightCamera.WorldToScreenPoint(m_MovingHint.transform.position);
        m_SimulTouch.deltaTime = Time.realtimeSinceStartup - m_PreviousSimulTouchTimeStamp;
        m_SimulTouch.fingerId = 0;
        m_SimulTouch.phase = TouchPhase.Moved;

        ToolProvider.GridPainter.OnHintTouchMoved(m_SimulTouch);

        // Updated only after the painter gets the touch, so each delta and deltaTime span one
        // step.
        m_PreviousSimulTouchTimeStamp = Time.realtimeSinceStartup;
        m_PreviousSimulTouchPosition = m_SimulTouch.position;
    }

    protected override void SimulateTouchEnded()
    {
        // The coroutine handle is kept so the one-second wait can be stopped.
        m_WaitEndTouch = this.StartStoppableCoroutine(DelayTouchEnd(1f), true);
    }

    protected override void TouchEnd()
    {
        m_SimulTouch.deltaPosition = m_BuilderCamera.HighlightCamera.WorldToScreenPoint(m_MovingHint.transform.position) -
                                    m_PreviousSimulTouchPosition;
        m_SimulTouch.deltaTime = Time.realtimeSinceStartup - m_PreviousSimulTouchTimeStamp;
        m_SimulTouch.fingerId = 0;
        m_SimulTouch.phase = TouchPhase.Ended;
        m_SimulTouch.position = m_BuilderCamera.HighlightCamera.WorldToScreenPoint(m_MovingHint.transform.position);

        m_PreviousSimulTouchTimeStamp = Time.realtimeSinceStartup;
        m_PreviousSimulTouchPosition = m_BuilderCamera.HighlightCamera.WorldToScreenPoint(m_MovingHint.transform.position);

        ToolProvider.GridPainter.OnHintTouchEnded(m_SimulTouch);

        // Scale snaps to one, then tweens back to the initial scale while fading out over 0.666
        // seconds; ResetHint runs when the fade completes.
        m_MovingHint.transform.localScale = Vector3.one;
        Scale(m_InitialScale, 0.666f, null);
        Fade(0f, 0.666f, ResetHint);

        // m_OnDone fires at most once and not after Stop, since it is cleared after invoking.
        if (!m_IsStopped && m_OnDone != null)
        {
            m_OnDone.Invoke();
            m_OnDone = null;
        }

        if (!ToolProvider.GetCurrentBuilderMode().IsBlueprint)
        {
            m_BuilderCamera.StopCameraDrag();
        }

        // Clearing m_IsPlaying means a later Stop sends no second end touch.
        m_IsPlaying = false;
        m_IsDragStarted = false;
    }

    private void OnHintInterrupted()
    {
        Stop();
    }
}
