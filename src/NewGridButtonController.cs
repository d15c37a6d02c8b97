/*
 * Runs the new-grid button panel with its four animators and its gears. Show activates the
 * animators, plays each one's Appear clip and starts a timer set to the length of
 * m_PercyAnimation's Appear clip. When that timer finishes, PlayLoopAnimation switches all four
 * animators to looping Loop clips. Hide hides the panel and stops the timer; the panel's
 * m_OnHidden callback then stops and deactivates the animators and the gears. Update ticks the
 * timer every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewGridButtonController : MonoBehaviour 
{
  [SerializeField] private UIScaleButtonPanel m_NewBuilderButtonPanel;
  [SerializeField] private UIButton m_NewGridButton;
  [SerializeField] private BudgeAnimator m_TomasAnimation;
  [SerializeField] private BudgeAnimator m_BackGroundAnimation;
  [SerializeField] private BudgeAnimator m_PercyAnimation;
  [SerializeField] private BudgeAnimator m_JamesAnimation;
  [SerializeField] private List<MainMenuGear> m_Gears = new List<MainMenuGear>();
  /// <summary>
  /// Awake sets the timer's done callback to PlayLoopAnimation and makes the timer respond to the
  /// pause manager.
  /// </summary>
  private Timer m_AnimationTimer = new Timer(0.0f);

  protected void Update()
  {
    m_AnimationTimer.Update();
  }

  protected void Awake()
  {
    m_NewBuilderButtonPanel.m_OnHidden += OnButtonHidden;

    m_TomasAnimation.gameObject.SetActive(false);
    m_PercyAnimation.gameObject.SetActive(false);
    m_JamesAnimation.gameObject.SetActive(false);
    m_BackGroundAnimation.gameObject.SetActive(false);

    m_AnimationTimer.m_OnDone = PlayLoopAnimation;
    m_AnimationTimer.IsHandlingPauseManager = true;
  }

  public void Hide()
  {
    m_NewBuilderButtonPanel.Hide();
    m_AnimationTimer.Stop();
  }
    
  public void Show()
  {
    m_TomasAnimation.gameObject.SetActive(true);
    m_PercyAnimation.gameObject.SetActive(true);
    m_JamesAnimation.gameObject.SetActive(true);
    m_BackGroundAnimation.gameObject.SetActive(true);

    // Only m_PercyAnimation's Appear length sets the timer, so all four animators switch to Loop
    // when that time elapses.
    m_AnimationTimer.Start(m_PercyAnimation.GetAnimationClipLength("Appear"));
    m_NewBuilderButtonPanel.Show();

    Hashtable parameters = new Hashtable();
    // The same table, with QUEUE set to true, is passed to all four Appear calls.
    parameters.Add("QUEUE", true);

    m_PercyAnimation.Play("Appear", parameters);
    m_TomasAnimation.Play("Appear", parameters);
    m_JamesAnimation.Play("Appear", parameters);
    m_BackGroundAnimation.Play("Appear", parameters);

    AudioManager.Instance.PlaySFX("TRSB_MM_PlusButton");

    for (int i = 0; i < m_Gears.Count; ++i)
    {      
      m_Gears[i].Appear();
    }
  }      

  /// <summary>
  /// Removing before adding keeps a single subscription when the same handler is registered again.
  /// </summary>
  public void RegisterButtonFiredResponse(UIButtonResponse action)
  {
    m_NewGridButton.ButtonFiredResponse -= action;
    m_NewGridButton.ButtonFiredResponse += action;
  }

  /// <summary>
  /// Subscribed in Awake to the panel's m_OnHidden, so this cleanup runs when the panel reports
  /// that it is hidden, not directly from Hide.
  /// </summary>
  protected void OnButtonHidden()
  {
    m_TomasAnimation.Stop();
    m_PercyAnimation.Stop();
    m_JamesAnimation.Stop();  
    m_BackGroundAnimation.Stop();

    m_TomasAnimation.gameObject.SetActive(false);
    m_PercyAnimation.gameObject.SetActive(false);
    m_JamesAnimation.gameObject.SetActive(false);
    m_BackGroundAnimation.gameObject.SetActive(false);

    for (int i = 0; i < m_Gears.Count; ++i)
    {      
      m_Gears[i].Stop();
    }
  }

  protected void PlayLoopAnimation()
  {
    Hashtable parameters = new Hashtable();
    // WRAP_MODE Loop keeps each Loop clip repeating until OnButtonHidden stops the animator.
    parameters.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);
    m_PercyAnimation.Play("Loop", parameters);
    m_TomasAnimation.Play("Loop", parameters);
    m_JamesAnimation.Play("Loop", parameters);
    m_BackGroundAnimation.Play("Loop", parameters);
  }
}
