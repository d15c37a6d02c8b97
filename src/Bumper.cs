/*
 * Animates a bumper cushion and notifies the train when a train reaches this bumper's track event.
 * Start connects the track event to the hit handler and records the cushion's resting local
 * position, which each animation starts from. OnDestroy stops any running tween.
 */
using UnityEngine;
using DG.Tweening;

public class Bumper : SubjectObserver
{
    [SerializeField]
    protected TrackEvent m_TrackEvent;

    [SerializeField]
    protected Transform m_BumperCushion;

    [SerializeField]
    protected Transform m_EndPosition;
    protected Vector3 m_InitialCushionPosition;

    protected Tweener m_BumperAnimation;

    protected override void Start ()
    {
        base.Start();

        m_TrackEvent.Initialize(OnTrainHitBumper);

        m_InitialCushionPosition = m_BumperCushion.transform.localPosition;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_BumperAnimation != null)
        {
            m_BumperAnimation.Kill(false);
            m_BumperAnimation = null;
        }
    }

    
    private void OnTrainHitBumper(BasicTrain train, TrackEvent trackEvent)
    {
        train.TrainEventHandler.HandleEvent(new sNotification("BumperTrigger", this));

        PlayBumperAnimation();

        Global.SFXData.PlayTrainHitBumperSFX(this);
    }

    private void PlayBumperAnimation()
    {
        if (m_BumperAnimation != null)
        {
            // Kill(false) stops the old tween where it is instead of jumping to its end, so a
            // second hit restarts from the rest position.
            m_BumperAnimation.Kill(false);
        }

        // set position back
        m_BumperCushion.transform.localPosition = m_InitialCushionPosition;

        // Two yoyo loops of 0.2 seconds move the cushion out and back, 0.4 seconds in all, and end
        // where it started.
        m_BumperAnimation = m_BumperCushion.DOLocalMove(m_EndPosition.localPosition, 0.2f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);
    }
}
