/*
 * Spins its object about local z by Speed degrees on every unpaused fixed step; at 50 steps per
 * second, the default of 5 gives 250 degrees per second.
 */
using UnityEngine;

public class ZRotate : MonoBehaviour
{
    protected const float DEFAULT_SPEED = 5.0f;
    [SerializeField] protected float m_Speed = DEFAULT_SPEED;

    public float Speed
    {
        get { return m_Speed; }
        set { m_Speed = value; }
    }


   protected void FixedUpdate()
    {
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
            return;
        
        transform.Rotate(Vector3.forward * m_Speed);
    }
}
