/*
 * Holds the gear sprites, gear anchors, bag anchor and lock icon of the gear panel and animates
 * them with DOTween. Gear visibility follows a collected count, and gears tween either to zero or
 * back to the scale recorded in Awake. A destruction path first moves and enlarges the whole
 * container, then bursts each gear with smoke before calling back. ResetGearPanelSizePosition
 * returns the container to its rest position and scale; it shares m_PanelScaleSequence with the
 * destruction path, so starting one kills the other.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class GearPanelContainer : Subject
{
    public System.Action m_OnGearsScaledDown = null;

    private static readonly Vector3 INITIAL_LOCAL_POSITION = Vector3.zero;
    private static readonly Vector3 INITIAL_LOCAL_SCALE = Vector3.one;
    /// <summary>
    /// Destruction pose: the container drops 0.25 along y and doubles in x and y.
    /// </summary>
    private static readonly Vector3 SCALED_UP_LOCAL_POSITION = new Vector3(0.0f, -0.25f, 0.0f);
    private static readonly Vector3 SCALED_UP_LOCAL_SCALE = new Vector3(2.0f, 2.0f, 1.0f);

    [SerializeField] protected Transform m_BagAnchor;
    [SerializeField] protected BudgeSprite m_LockSprite;
    [SerializeField] protected UIButton m_LockButton;
    /// <summary>
    /// Scale of the first gear at Awake, used as the rest scale for every gear.
    /// </summary>
    protected Vector3 m_InitialGearScale;

    protected Sequence m_GearDestructionSequence;
    protected Sequence m_PanelScaleSequence;

    [SerializeField] protected List<Transform> m_GearAnchors = new List<Transform>();
    [SerializeField] protected List<GameObject> m_Gears = new List<GameObject>();

    [Header("VFXs")]
    [SerializeField] protected List<ParticleSystem> m_GearSmokeParticles = new List<ParticleSystem>();

    public List<Transform> GearAnchors { get { return m_GearAnchors; } }
    public Transform BagAnchor { get { return m_BagAnchor; } }
    public BudgeSprite LockIcon { get { return m_LockSprite; } }

    protected void Awake()
    {
        // m_Gears must hold at least one gear here.
        m_InitialGearScale = m_Gears[0].transform.localScale;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        m_OnGearsScaledDown = null;
    }

    /// <summary>
    /// Handles the Gear Amount Divisions.
    /// </summary>
    public void UpdateGearCount(int count)
    {
        // Activates gears whose index is below count. For example, with 3 gears and count 2, gears
        // 0 and 1 show and gear 2 hides; zero or less hides all.
        for(int i = 0; i < m_Gears.Count; i++)
        {
            m_Gears[i].SetActive(i < count);
        }
    }

    /// <summary>Handles the Gear Shortening.</summary>
    public void ScaleDownGears()
    {
        for(int i = 0; i < m_Gears.Count; i++)
        {
            // Only the first gear's tween reports completion. All tweens run 1 s with the same
            // ease, so it marks the end of the whole scale-down; with no gears the event never
            // fires.
            if(i == 0)
            {
                m_Gears[i].transform.DOScale(0.0f, 1.0f).SetEase(Ease.InOutQuad).OnComplete(OnGearsScaledDown);
            }
            else
            {
                m_Gears[i].transform.DOScale(0.0f, 1.0f).SetEase(Ease.InOutQuad);
            }
        }
    }

    /// <summary>Handles the Gear Enlargement.</summary>
    public void ScaleUpGears()
    {
        for(int i = 0; i < m_Gears.Count; i++)
        {
            m_Gears[i].transform.DOScale(m_InitialGearScale, 1.0f).SetEase(Ease.InOutQuad);
        }
    }

    public void ResetGearScales()
    {
        for(int i = 0; i < m_Gears.Count; i++)
        {
            // Snaps instantly, unlike ScaleUpGears, which tweens over 1 s.
            m_Gears[i].transform.localScale = m_InitialGearScale;
        }
    }

    /// <summary>Scales the Panel and destroys the Gears.</summary>
    public void StartGearDestructionPanelScale(System.Action onAnimationDone)
    {
        // Kills a running reset or destruction scale so the two do not fight over the transform.
        if(m_PanelScaleSequence != null)
        {
            m_PanelScaleSequence.Kill(false);
            m_PanelScaleSequence = null;
        }

        float waitTime = 1.0f;

        m_PanelScaleSequence = DOTween.Sequence();
        m_PanelScaleSequence.Append(transform.DOLocalMove(SCALED_UP_LOCAL_POSITION, waitTime, false));
        m_PanelScaleSequence.Join(transform.DOScale(SCALED_UP_LOCAL_SCALE, waitTime));
        // DestroyGears starts only when this 1 s move completes. A kill from
        // ResetGearPanelSizePosition before then skips both DestroyGears and onAnimationDone.
        m_PanelScaleSequence.OnComplete(()=> 
        {
            DestroyGears(onAnimationDone);
        });
    }

    /// <summary>Handles Resetting to its Original Values.</summary>
    public void ResetGearPanelSizePosition()
    {
        if(m_PanelScaleSequence != null)
        {
            m_PanelScaleSequence.Kill(false);
            m_PanelScaleSequence = null;
        }

        float waitTime = 0.75f;

        m_PanelScaleSequence = DOTween.Sequence();
        m_PanelScaleSequence.Append(transform.DOLocalMove(INITIAL_LOCAL_POSITION, waitTime, false));
        m_PanelScaleSequence.Join(transform.DOScale(INITIAL_LOCAL_SCALE, waitTime));
    }

    protected void OnGearsScaledDown()
    {
        if(m_OnGearsScaledDown != null)
        {
            m_OnGearsScaledDown();
        }
    }

    protected void DestroyGears(System.Action onAnimationDone)
    {
        if(m_GearDestructionSequence != null)
        {
            m_GearDestructionSequence.Kill(false);
            m_GearDestructionSequence = null;
        }

        float waitTime = 0.5f;

        m_GearDestructionSequence = DOTween.Sequence();

        //Iterate through the gears in reverse order so that the one atop the pile gets destroyed first.
        for(int i = m_Gears.Count - 1; i >= 0; i--)
		{
            m_GearDestructionSequence.Append(m_Gears[i].transform.DOScale(Vector3.one * 1.25f, waitTime));
            // Copied to a local so each callback plays its own gear's particles rather than the
            // loop variable's final value; m_GearSmokeParticles needs an entry for every gear.
            var gearSmokeParticles = m_GearSmokeParticles[i];
            m_GearDestructionSequence.AppendCallback(() => 
            { 
                gearSmokeParticles.Play(true); 
            });
            // Joins at the callback's position, so each gear grows to 1.25 in 0.5 s, then shrinks
            // to zero in 0.35 s as its smoke plays. Three gears take 2.55 s, followed by the 0.75
            // s pause.
            m_GearDestructionSequence.Join(m_Gears[i].transform.DOScale(Vector3.zero, 0.35f));
        }

        m_GearDestructionSequence.AppendInterval(0.75f);
        m_GearDestructionSequence.OnComplete(() =>
        {
            if (onAnimationDone != null)
            {
                onAnimationDone();
            }
        });
    }
}
