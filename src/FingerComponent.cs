using System;
using UnityEngine;

/// <summary>
/// One finger on the screen, kept up to date by its FingerController.
/// </summary>
public class FingerComponent
{
    protected Action m_OnFingerEnded;

    public int FingerId { get; protected set; }

    public Vector2 Position { get; protected set; }

    /// <summary>
    /// Where the finger was when InitPosition was last called.
    /// </summary>
    public Vector2 StartPosition { get; protected set; }

    public FingerComponent(int fingerId, Vector2 position)
    {
        FingerId = fingerId;
        Position = position;
        StartPosition = position;
    }

    public void
    InitPosition()
    {
        StartPosition = Position;
    }

    public void
    SetOnFingerEnded(Action onFingerEnded)
    {
        m_OnFingerEnded = onFingerEnded;
    }

    public void
    UpdatePosition(Vector2 position)
    {
        Position = position;
    }

    /// <summary>
    /// The finger left the screen.
    /// </summary>
    public void
    End()
    {
        Action onEnded = m_OnFingerEnded;
        m_OnFingerEnded = null;
        if (onEnded != null)
        {
            onEnded();
        }
    }
}
