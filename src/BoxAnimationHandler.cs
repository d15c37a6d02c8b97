/*
 * Drives a box's idle animations on its transform with DOTween, timed by two Timer fields that
 * only advance while Update runs. InitializeBox sets the timer callbacks, so it must run before
 * OnSelect starts them: the intro timer fires after 1 second to play a wiggle then a jump, and the
 * repeating timer alternates jump and wiggle every 5 seconds. OnDeselect kills the running
 * sequence, tweens position, rotation and scale back to rest, then stops both timers. m_InSequence
 * and m_OutSequence are killed before either is rebuilt, so those two never overlap. The shelf
 * sequence is managed separately and only touches the bottom anchor's scale plus this transform's
 * position and rotation.
 */
using UnityEngine;
using DG.Tweening;

public class BoxAnimationHandler : MonoBehaviour
{
    protected const float BOX_INTRO_ANIMATION_TIME_DELAY = 1f;
    protected const float BOX_ANIMATION_TIME_DELAY = 5f;
    protected const float ANIMATION_DURATION_SCALING_DOWN = 0.4f;
    protected const float ANIMATION_DURATION_SCALING_UP = 0.2f;
    protected const float ANIMATION_DURATION_ROTATION = 0.06f;
    protected const float ANIMATION_DURATION_JUMP = 0.4f;
    protected const float ANIMATION_DURATION_STOP = 0.8f;
    protected const float WIGGLE_HEIGHT = 0.5f;

    protected const float SCALEUP_DURATION = 0.5f;
    protected const float SCALEUP_ELASTICITY = 0.2f;
    protected const float JUMP_FORCE = 2.5f;

    protected const float SHELF_ROTATE_DURATION_PER_ANIMATION = 0.1f;
    protected const float SHELF_ANIMATION_STRETCHING_DURATION_PER_STEP = 0.25f;
    protected const float SHELF_ANIMATION_JUMP_TO_WIGGLE_DELAY = 0.1f;
    protected const float SHELF_ANIMATION_WIGGLE_TO_LANDING_DELAY = 0.1f;

    protected readonly Vector3 ANIMATION_ROTATION = new Vector3(5, 0f, 0f);
    protected readonly Vector3 ANIMATION_ROTATION_MINI = new Vector3(10, 0f, 0f);
    protected readonly Vector3 SQUASH_SCALE = new Vector3(1.2f, 0.5f, 1.2f);
    protected readonly Vector3 STRETCH_SCALE = new Vector3(0.7f, 1.4f, 0.7f);
    protected readonly Vector3 BOUNCE_SCALE = new Vector3(0.2f, -0.2f, 0.2f);

    protected readonly Vector3 SHELF_ROTATE_VECTOR = new Vector3(0, -10, 0);
    protected readonly Vector3 SHELF_ANIMATION_LOCAL_POSITION = new Vector3(0.7f, 0, 0);
    protected readonly Vector3 SHELF_ANIMATION_NORMAL_LOCAL_POSITION = Vector3.zero;
    protected readonly Vector3 SHELF_ANIMATION_HORIZONTAL_STRETCH_SCALE = new Vector3(1.2f, 0.5f, 1.2f);
    protected readonly Vector3 SHELF_ANIMATION_HORIZONTAL_STRETCH_SCALE_ON_DROP = new Vector3(1.05f, 0.9f, 1.05f);
    protected readonly Vector3 SHELF_ANIMATION_VERTICAL_STRETCH_SCALE = new Vector3(0.7f, 1.15f, 0.7f);

    [SerializeField, Header("Components")]private Transform m_BottomAnchorTransform;

    /// <summary>
    /// Created with a zero delay; the delays actually used are passed to Start in ResetTimers and
    /// the done callbacks.
    /// </summary>
    private Timer m_BoxIntroAnimationTimer = new Timer(0f);
    private Timer m_BoxAnimationTimer = new Timer(0f);

    /// <summary>
    /// Starts as true, so alternation begins with a jump. For example, after OnSelect the intro at
    /// 1s sets it true, the loop at 6s plays a jump and flips it to false, and at 11s a wiggle
    /// plays.
    /// </summary>
    private bool m_IsJumpingNext = true;
    private bool m_IsMini;

    private Sequence m_InSequence;
    private Sequence m_OutSequence;
    private Sequence m_ShelfAnimationSequence;

    /// <summary>
    /// Stopping the timers and nulling their callbacks leaves no timer holding delegates to this
    /// destroyed component.
    /// </summary>
    protected void OnDestroy()
    {
        KillPlayingTweens();
        m_BoxIntroAnimationTimer.Stop();
        m_BoxIntroAnimationTimer.m_OnDone= null;
        m_BoxAnimationTimer.Stop();
        m_BoxAnimationTimer.m_OnDone= null;
    }

    /// <summary>
    /// Unity skips Update on a disabled component, so both timers freeze while it is disabled.
    /// </summary>
    protected void Update()
    {
        m_BoxAnimationTimer.Update();
        m_BoxIntroAnimationTimer.Update();
    }

    /// <summary>
    /// isMini picks a 10 degree wiggle tilt instead of 5.
    /// </summary>
    public void InitializeBox(bool isMini)
    {
        m_IsMini = isMini;
        m_BoxAnimationTimer.IsHandlingPauseManager = true;
        m_BoxAnimationTimer.m_OnDone = OnBoxAnimationTimerDone;

        m_BoxIntroAnimationTimer.m_OnDone = OnBoxIntroAnimationTimerDone;
        m_BoxIntroAnimationTimer.IsHandlingPauseManager = true;

    }

    public void OnSelect()
    {
        ResetTimers();
    }

    public void OnDeselect()
    {
        Stop();
        StopTimers();
    }

    /// <summary>
    /// Steps run back to back, each waiting for the previous one. Total length is 0.75s stretch,
    /// 0.1s pause, 0.6s wiggle, 0.1s pause and 0.6s drop, 2.15 seconds in all.
    /// </summary>
    public void PlayShelfAnimation()
    {
        // The old sequence is killed without resetting, so a restart begins from wherever the
        // previous run left the transform.
        StopShelfAnimation(false);

        m_ShelfAnimationSequence = DOTween.Sequence();
        //########### Stretching #################
        m_ShelfAnimationSequence.Append(m_BottomAnchorTransform.DOScale(SHELF_ANIMATION_HORIZONTAL_STRETCH_SCALE, SHELF_ANIMATION_STRETCHING_DURATION_PER_STEP));
        m_ShelfAnimationSequence.Append(m_BottomAnchorTransform.DOScale(SHELF_ANIMATION_VERTICAL_STRETCH_SCALE, SHELF_ANIMATION_STRETCHING_DURATION_PER_STEP));
        // Joined, so the sideways slide to x 0.7 runs during the vertical stretch rather than
        // after it.
        m_ShelfAnimationSequence.Join(transform.DOLocalMove(SHELF_ANIMATION_LOCAL_POSITION, SHELF_ANIMATION_STRETCHING_DURATION_PER_STEP));
        m_ShelfAnimationSequence.Append(m_BottomAnchorTransform.DOScale(Vector3.one, SHELF_ANIMATION_STRETCHING_DURATION_PER_STEP));
        //########### Wiggle #################
        m_ShelfAnimationSequence.AppendInterval(SHELF_ANIMATION_JUMP_TO_WIGGLE_DELAY);
        // The first and last rotations are relative and the middle two absolute. Starting from 0,
        // Y goes to -10, then +10, then -10, and adding +10 returns it to 0.
        m_ShelfAnimationSequence.Append(transform.DOLocalRotate(SHELF_ROTATE_VECTOR, SHELF_ROTATE_DURATION_PER_ANIMATION, RotateMode.LocalAxisAdd));
        m_ShelfAnimationSequence.Append(transform.DOLocalRotate(-SHELF_ROTATE_VECTOR, SHELF_ROTATE_DURATION_PER_ANIMATION*2));
        m_ShelfAnimationSequence.Append(transform.DOLocalRotate(SHELF_ROTATE_VECTOR,  SHELF_ROTATE_DURATION_PER_ANIMATION*2));
        m_ShelfAnimationSequence.Append(transform.DOLocalRotate(-SHELF_ROTATE_VECTOR, SHELF_ROTATE_DURATION_PER_ANIMATION, RotateMode.LocalAxisAdd));
        //########### drop #################
        m_ShelfAnimationSequence.AppendInterval(SHELF_ANIMATION_WIGGLE_TO_LANDING_DELAY);
        // Only this slide back to the origin is linear; the other tweens keep DOTween's default
        // ease.
        m_ShelfAnimationSequence.Append(transform.DOLocalMove(SHELF_ANIMATION_NORMAL_LOCAL_POSITION, SHELF_ANIMATION_STRETCHING_DURATION_PER_STEP).SetEase(Ease.Linear));
        m_ShelfAnimationSequence.Append(m_BottomAnchorTransform.DOScale(SHELF_ANIMATION_HORIZONTAL_STRETCH_SCALE_ON_DROP, SHELF_ANIMATION_STRETCHING_DURATION_PER_STEP));
        m_ShelfAnimationSequence.Append(m_BottomAnchorTransform.DOScale(Vector3.one, SHELF_ANIMATION_JUMP_TO_WIGGLE_DELAY));
    }

    /// <summary>
    /// Kill(false) does not complete the tweens, so without the reset flag the box stays frozen
    /// mid-pose.
    /// </summary>
    public void StopShelfAnimation(bool resetToOriginalState)
    {
        if (m_ShelfAnimationSequence != null)
        {
            m_ShelfAnimationSequence.Kill(false);
            m_ShelfAnimationSequence = null;
        }

        if (resetToOriginalState)
        {
            transform.localPosition = SHELF_ANIMATION_NORMAL_LOCAL_POSITION;
            transform.localEulerAngles = Vector3.zero;
            m_BottomAnchorTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// The fields are nulled after killing so later calls skip the Kill and the null checks stay
    /// meaningful.
    /// </summary>
    protected void KillPlayingTweens()
    {
        if (m_InSequence != null)
        {
            m_InSequence.Kill(false);
            m_InSequence = null;
        }

        if (m_OutSequence != null)
        {
            m_OutSequence.Kill(false);
            m_OutSequence = null;
        }
    }

    /// <summary>
    /// m_InSequence is created before the switch because PlayJump, PlayWiggle and PlayIntro only
    /// append to it. They must be called from here, after the old sequence is killed.
    /// </summary>
    private void Play(eBoxAnimation animation)
    {
        KillPlayingTweens();

        m_InSequence = DOTween.Sequence();
        switch (animation)
        {
            case eBoxAnimation.Jump:
                PlayJump();
                break;

            case eBoxAnimation.Wiggle:
                PlayWiggle();
                break;

            case eBoxAnimation.Intro:
                // Intro resets alternation so the first timed animation after it is a jump.
                m_IsJumpingNext = true;
                PlayIntro();
                break;

            case eBoxAnimation.Idle:
                if (m_IsJumpingNext)
                {
                    PlayJump();
                    m_IsJumpingNext = !m_IsJumpingNext;
                }
                else
                {
                    PlayWiggle();
                    m_IsJumpingNext = !m_IsJumpingNext;
                }
                // Restarting the repeat timer here measures the next 5 seconds from this Idle
                // play.
                m_BoxAnimationTimer.Stop();
                m_BoxAnimationTimer.Start(BOX_ANIMATION_TIME_DELAY);
                break;

            default:
                PlayWiggle();
                break;
        }
    }

    /// <summary>
    /// Chains the two into one sequence: 0.36s of wiggle, then 1.5s of jump.
    /// </summary>
    private void PlayIntro()
    {
        PlayWiggle();
        PlayJump();
    }

    private void PlayWiggle()
    {
        // Tilts X by 5 (or 10) while rising to y 0.5. It then swings to the negative and positive
        // absolute angles and subtracts the tilt again, ending at 0 if it started at 0.
        m_InSequence.Append(transform.DORotate(m_IsMini ? ANIMATION_ROTATION_MINI : ANIMATION_ROTATION, ANIMATION_DURATION_ROTATION, RotateMode.LocalAxisAdd));
        m_InSequence.Join(transform.DOLocalMoveY(WIGGLE_HEIGHT, ANIMATION_DURATION_ROTATION));
        m_InSequence.Append(transform.DOLocalRotate(m_IsMini ? -ANIMATION_ROTATION_MINI : -ANIMATION_ROTATION, ANIMATION_DURATION_ROTATION * 2));
        m_InSequence.Append(transform.DOLocalRotate(m_IsMini ? ANIMATION_ROTATION_MINI : ANIMATION_ROTATION, ANIMATION_DURATION_ROTATION * 2));
        // Joined to a 0.12s rotation but lasting 0.06s, so the box lands halfway through that
        // swing.
        m_InSequence.Join(transform.DOLocalMoveY(0, ANIMATION_DURATION_ROTATION));
        m_InSequence.Append(transform.DOLocalRotate(m_IsMini ? -ANIMATION_ROTATION_MINI : -ANIMATION_ROTATION, ANIMATION_DURATION_ROTATION, RotateMode.LocalAxisAdd));
    }

    private void PlayJump()
    {
        // The timeline is squash 0.4s, stretch 0.2s, jump 0.4s with the scale back to one during
        // the jump, then a 0.5s punch, 1.5s in total.
        m_InSequence.Append(transform.DOScale(SQUASH_SCALE, ANIMATION_DURATION_SCALING_DOWN));
        m_InSequence.Append(transform.DOScale(STRETCH_SCALE, ANIMATION_DURATION_SCALING_UP));
        // One hop of height 2.5 that always lands at the local origin, whatever the start
        // position.
        m_InSequence.Append(transform.DOLocalJump(Vector3.zero, JUMP_FORCE, 1, ANIMATION_DURATION_JUMP));
        m_InSequence.Join(transform.DOScale(Vector3.one, ANIMATION_DURATION_SCALING_DOWN));
        // A vibrato of 0 with elasticity 0.2 gives a single squash-like bounce.
        m_InSequence.Append(transform.DOPunchScale(BOUNCE_SCALE, 0.5f, 0, SCALEUP_ELASTICITY));
    }

    private void OnBoxIntroAnimationTimerDone()
    {
        m_BoxIntroAnimationTimer.Stop();
        Play(eBoxAnimation.Intro);
    }

    /// <summary>
    /// Each play re-arms the timer, so a jump or wiggle starts every 5 seconds while the box stays
    /// selected.
    /// </summary>
    private void OnBoxAnimationTimerDone()
    {
        m_BoxAnimationTimer.Stop();
        if (m_IsJumpingNext)
        {
            Play(eBoxAnimation.Jump);
            m_IsJumpingNext = !m_IsJumpingNext;
        }
        else
        {
            Play(eBoxAnimation.Wiggle);
            m_IsJumpingNext = !m_IsJumpingNext;
        }

        m_BoxAnimationTimer.IsHandlingPauseManager = true;
        // The flag and callback are set again before restarting, so the loop keeps going even if
        // they were cleared elsewhere.
        m_BoxAnimationTimer.m_OnDone = OnBoxAnimationTimerDone;
        m_BoxAnimationTimer.Start(BOX_ANIMATION_TIME_DELAY);
    }

    private void ResetTimers()
    {
        m_BoxIntroAnimationTimer.Stop();
        m_BoxIntroAnimationTimer.IsHandlingPauseManager = true;
        m_BoxIntroAnimationTimer.Start(BOX_INTRO_ANIMATION_TIME_DELAY);

        m_BoxAnimationTimer.Stop();
        m_BoxAnimationTimer.IsHandlingPauseManager = true;
        // A 6-second first delay lets the intro, which starts at 1s and ends near 2.9s, finish
        // before the loop's first jump.
        m_BoxAnimationTimer.Start(BOX_ANIMATION_TIME_DELAY + 1);
    }

    private void StopTimers()
    {
        // Only started timers are stopped.
        if (m_BoxIntroAnimationTimer.IsStarted)
            m_BoxIntroAnimationTimer.Stop();

        if (m_BoxAnimationTimer.IsStarted)
            m_BoxAnimationTimer.Stop();
    }

    /// <summary>
    /// Joined tweens run in parallel, so all three reach rest together after 0.8 seconds.
    /// </summary>
    private void Stop() {
        KillPlayingTweens();
        m_OutSequence = DOTween.Sequence();

        m_OutSequence.Join(transform.DOLocalMove(Vector3.zero, ANIMATION_DURATION_STOP));
        m_OutSequence.Join(transform.DOLocalRotate(Vector3.zero, ANIMATION_DURATION_STOP));
        m_OutSequence.Join(transform.DOScale(Vector3.one, ANIMATION_DURATION_STOP));
    }

    public void SetToLayer(int layer)
    {
        GenericFunctions.SetLayerRecursively(gameObject, layer);
    }

    public enum eBoxAnimation
    {
        Intro,
        Wiggle,
        Idle,
        Jump,
    }
}
