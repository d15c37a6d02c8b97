/*
 * Loops a volcano's particle effects on a pause-aware timer ticked in Update. After Play, both
 * systems stop for a random 20 to 30 seconds, then smoke and a scale shake run for 2 seconds, then
 * the eruption plays for 4 seconds and the cycle restarts. Each phase sets the timer's m_OnDone to
 * the next phase before starting it.
 */
using DG.Tweening;
using UnityEngine;

public class VolcanoEruptionComponent : FXHandlerComponent {
    protected const float MIN_DELAY = 20f;
    protected const float MAX_DELAY = 30f;

    protected const float PRE_ERUPTION_DURATION = 2f;
    protected const float ERUPTION_DURATION = 4f;

    [SerializeField]
    protected ParticleSystem m_SmokeParticles;
    [SerializeField]
    protected ParticleSystem m_EruptionParticles;
    [SerializeField]
    protected Transform m_AnchorToShake;

    protected Timer m_Timer = new Timer(0);

    protected void Awake() {
        m_Timer.IsHandlingPauseManager = true;
    }

    protected void Update() {
        m_Timer.Update();
    }

    public override void Play() {
        base.Play();

        RestartDelayTimer();
    }

    protected void RestartDelayTimer() {
        m_SmokeParticles.Stop();
        m_EruptionParticles.Stop();

        m_Timer.m_OnDone = PlayPreEruption;
        m_Timer.Start(Random.Range(MIN_DELAY, MAX_DELAY));
    }

    protected void PlayPreEruption() {
        m_SmokeParticles.Play();
        // The 6 second shake spans the pre-eruption plus the eruption, so it lasts until the cycle
        // restarts.
        m_AnchorToShake.DOShakeScale(6f, 0.05f, 7, 90f, false);

        m_Timer.m_OnDone = PlayEruption;
        m_Timer.Start(PRE_ERUPTION_DURATION);
    }

    protected void PlayEruption() {
        m_EruptionParticles.Play();

        m_Timer.m_OnDone = RestartDelayTimer;
        m_Timer.Start(ERUPTION_DURATION);
    }
}
