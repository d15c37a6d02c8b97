/*
 * Animates a menu gear. Appear shows it and moves this object from its local origin to
 * m_LoopingPos in one second. It also starts two endless linear spins: the parent about Z every 2
 * s and the gear about Y every 5 s. Stop and OnDestroy kill all three tweens, and Stop also hides
 * the gear.
 */
using DG.Tweening;
using UnityEngine;

public class MainMenuGear : MonoBehaviour {

    /// <summary>
    /// Local position reached by the one-second move in Appear.
    /// </summary>
    [SerializeField]
    private Vector3 m_LoopingPos;
    
    [SerializeField]
    private Transform m_Gear;

    [SerializeField]
    private Transform m_GearParent;

    private Tweener m_AnimationMove;
    private Tweener m_AnimationGearRotation;
    private Tweener m_AnimationRotation;
    
    protected void Awake()
    {
        transform.localPosition = Vector3.zero;
        m_Gear.gameObject.SetActive(false);
    }

    protected void OnDestroy()
    {
        if (m_AnimationMove != null)
        {
            m_AnimationMove.Kill();
            m_AnimationMove = null;
        }
        if (m_AnimationGearRotation != null)
        {
            m_AnimationGearRotation.Kill();
            m_AnimationGearRotation = null;
        }
        if (m_AnimationRotation != null)
        {
            m_AnimationRotation.Kill();
            m_AnimationRotation = null;
        }
    }
    
    public void Appear()
    {
        m_Gear.gameObject.SetActive(true);
        // Running tweens are killed first, so repeated Appear calls do not stack them, and the
        // move always starts from the origin.
        StopAnimations();      
        transform.localPosition = Vector3.zero;
        m_AnimationMove = transform.DOLocalMove(m_LoopingPos, 1);

        // LocalAxisAdd adds the rotation relative to the current angle, so each loop continues
        // from where the last one ended.
        m_AnimationRotation = m_GearParent.DOLocalRotate(new Vector3(0, 0, 361), 2, RotateMode.LocalAxisAdd).
            SetLoops(-1).SetEase(Ease.Linear);
        
        m_AnimationGearRotation = m_Gear.DOLocalRotate(new Vector3(0, 361, 0), 5, RotateMode.LocalAxisAdd).
            SetLoops(-1).SetEase(Ease.Linear);
    }

    public void Stop()
    {
        StopAnimations();
        m_Gear.gameObject.SetActive(false);
    }

    private void StopAnimations()
    {
        if (m_AnimationMove != null)
        {
            m_AnimationMove.Kill();
            m_AnimationMove = null;
        }
        if (m_AnimationGearRotation != null)
        {
            m_AnimationGearRotation.Kill();
            m_AnimationGearRotation = null;
        }
        if (m_AnimationRotation != null)
        {
            m_AnimationRotation.Kill();
            m_AnimationRotation = null;
        }
    }
}
