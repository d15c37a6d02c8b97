/*
 * Wires its track event at Start so that a train touching it crashes, but only while that train is
 * performing a jump action.
 */
using UnityEngine;

public class JumpCollider : MonoBehaviour
{
    [SerializeField] protected TrackEvent m_JumpTrackEvent;
   
    protected void Start()
    {
        m_JumpTrackEvent.Initialize(OnCollision, null);
    }

    protected void OnCollision(BasicTrain train, TrackEvent trackEvent)
    {
        if (train.CurrentState == BasicTrain.eTrainState.ACTION && train.CurrentActionType == BasicTrain.eActionType.JUMP)
        {
            train.CrashTrain();
        }
    }
}
