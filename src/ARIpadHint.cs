/*
 * Plays a cancellable two-stage hint with a progress bar. Initialize hides the map and hint, wires
 * the progression UI and timer, and subscribes the cancel button. PlayHint slides the map in; when
 * that finishes, the hint flies along a curve, and when that finishes, a one-second timer starts.
 * The timer advances the progression until it is full, and the progression's done callback slides
 * both parts out before OnHintDone hides them and calls the caller's callback. Cancelling kills
 * any running tweens and jumps straight to OnHintDone.
 */
using UnityEngine;
using DG.Tweening;
using TelraTia.Extensions;

public class ARIpadHint : MonoBehaviour {

  #region Members

  [Header("Components")]
  [SerializeField]
  protected Transform m_AnimationAnchor;
  [SerializeField]
  protected Transform m_MapAnchor;
  [SerializeField]
  protected ARTreasureHuntProgressionUI m_ProgressionHint;
  [SerializeField]
  protected UIButton m_CancelButton;
  [SerializeField]
  protected BoxCollider m_ButtonCollider;

  [Header("Ipad Positions")]
  [SerializeField]
  protected Transform m_StartAnchor;
  [SerializeField]
  protected Transform m_ShowAnchor;
  [SerializeField]
  protected Transform m_EndAnchor;

  [Header("Map Positions")]
  [SerializeField]
  protected Transform m_MapStartAnchor;
  [SerializeField]
  protected Transform m_MapEndAnchor;

  protected System.Action m_OnHintDone;

  /// <summary>
  /// One-second cycle; OnTimerEnded restarts it until the progression is full.
  /// </summary>
  protected Timer m_ProgressionTimer = new Timer(1f);

  /// <summary>
  /// Kept so DoIntroCancel can kill whichever tweens are still running.
  /// </summary>
  protected Tweener m_CurrentAnimation;
  protected Tweener m_CurrentMapAnimation;

  #endregion

  #region Unity methods

  protected void Update()
  {
    m_ProgressionTimer.Update();
  }

  #endregion

  #region Public methods

  public void Initialize(System.Action onHintDone)
  {
    m_ProgressionHint.DoScaleAnim = false;
    m_ProgressionHint.Init();
    // A full progression triggers the exit animation.
    m_ProgressionHint.m_OnProgressionDone = MoveHintOut;

    // Make sure it's hidden
    m_AnimationAnchor.transform.position = m_StartAnchor.position;
    m_AnimationAnchor.gameObject.SetActive(false);

    m_MapAnchor.transform.position = m_MapStartAnchor.position;
    m_MapAnchor.gameObject.SetActive(false);

    m_OnHintDone = onHintDone;

    m_ProgressionTimer.m_OnUpdate = OnTimerUpdate;
    m_ProgressionTimer.m_OnDone = OnTimerEnded;
    m_ProgressionTimer.IsHandlingPauseManager = true;

    // Cancel input stays off until PlayHint, so it cannot fire while the hint is hidden.
    m_ButtonCollider.enabled = false;
    m_CancelButton.enabled = false;

    m_CancelButton.ButtonFiredResponse += DoIntroCancel;
  }

  public void PlayHint()
  {
    m_ButtonCollider.enabled = true;
    m_CancelButton.enabled = true;

    MoveMapIn();
  }

  #endregion

  #region Private methods

  protected void MoveMapIn()
  {
    m_MapAnchor.transform.position = m_MapStartAnchor.position;
    m_MapAnchor.gameObject.SetActive(true);

    m_CurrentMapAnimation = m_MapAnchor.DOMove(m_MapEndAnchor.position, 0.5f).OnComplete(MoveHintIn);
  }

  protected void MoveHintIn()
  {
    m_ProgressionHint.Activate();

    m_AnimationAnchor.transform.position = m_StartAnchor.position;
    m_AnimationAnchor.gameObject.SetActive(true);

    // Middle point lies halfway between start and show, raised 60 units; with start (0,0,0) and
    // show (100,0,0) it is (50,60,0), giving an arc.
    Vector3[] path = { m_StartAnchor.position, (m_StartAnchor.position + m_ShowAnchor.position) / 2f + new Vector3(0f, 60f, 0f), m_ShowAnchor.position };

    m_CurrentAnimation = m_AnimationAnchor.DOPath(
      path, 1f, PathType.CatmullRom).SetEase(Ease.InOutSine).OnComplete(StartProgressionHint);
  }

  protected void MoveHintOut()
  {
    m_ProgressionTimer.Stop();

    m_CurrentMapAnimation = m_MapAnchor.DOMove(m_MapStartAnchor.position, 0.5f).SetEase(Ease.InOutSine);
    // The map slides out over the first 0.5 s, and the hint starts only after that delay;
    // OnHintDone fires when the hint's move ends.
    m_CurrentAnimation = m_AnimationAnchor.DOMove(m_EndAnchor.position, 0.5f).SetEase(Ease.InOutSine).OnComplete(OnHintDone).SetDelay(0.5f);
  }

  protected void StartProgressionHint()
  {
    m_ProgressionTimer.Start();
  }

  protected void OnHintDone()
  {
    m_ButtonCollider.enabled = false;
    m_CancelButton.enabled = false;

    m_AnimationAnchor.gameObject.SetActive(false);
    m_MapAnchor.gameObject.SetActive(false);

    // Caller's callback runs after both parts are hidden and cancel input is off, whether the hint
    // ended or was cancelled.
    if (m_OnHintDone != null) m_OnHintDone();
  }

  protected void OnTimerUpdate()
  {
    if (!m_ProgressionHint.IsFull)
    {
      m_ProgressionHint.UpdateProgressionManually();
    }
  }

  /// <summary>
  /// Restarts while not full, so progress keeps advancing in one-second cycles.
  /// </summary>
  protected void OnTimerEnded()
  {
    if (!m_ProgressionHint.IsFull)
    {
      m_ProgressionTimer.Start();
    }
  }

  protected void DoIntroCancel()
  {
    // Killing a tween does not run its OnComplete, so no chained step starts after the cancel.
    if (m_CurrentAnimation != null) m_CurrentAnimation.Kill();
    if (m_CurrentMapAnimation != null) m_CurrentMapAnimation.Kill();

    m_ProgressionTimer.Stop();

    OnHintDone();
  }

  #endregion
}
