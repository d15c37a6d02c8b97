/*
 * Drives a train's visual effects as groups of particle systems, trail renderers, a ZRotate
 * spinner and an optional GameObject. Each VFXData entry is set in the inspector and tagged with a
 * type string. ActivateVFX, DeactivateVFX and ContainsVFX walk the list and act on entries whose
 * tag matches. Awake starts with all trails and spinners off, and the controller's Update forwards
 * each frame to every entry's Update, which shrinks trails that were deactivated progressively.
 * Both updates do nothing while a PauseManager instance exists and reports paused.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named effect types. Each static field is a distinct instance, and a string converts implicitly
/// through TypeSafeEnum.ImplicitOperator; the "as" cast yields null when that result is not an
/// eTrainVFXType.
/// </summary>
[System.Serializable]
public class eTrainVFXType : TypeSafeEnum
{
    public static implicit operator eTrainVFXType(string value)
    {
        return TypeSafeEnum.ImplicitOperator(value) as eTrainVFXType;
    }

    public static readonly eTrainVFXType NONE = new eTrainVFXType();
    public static readonly eTrainVFXType BOOST = new eTrainVFXType();
    public static readonly eTrainVFXType BOOST_CAPE = new eTrainVFXType();
    public static readonly eTrainVFXType LEFT_SKID_SPARKS = new eTrainVFXType();
    public static readonly eTrainVFXType RIGHT_SKID_SPARKS = new eTrainVFXType();
    public static readonly eTrainVFXType LEFT_LANDING_SPARKS = new eTrainVFXType();
    public static readonly eTrainVFXType RIGHT_LANDING_SPARKS = new eTrainVFXType();
    public static readonly eTrainVFXType CRASH_TRAIN = new eTrainVFXType();
    public static readonly eTrainVFXType FACE_COLLISION = new eTrainVFXType();
    public static readonly eTrainVFXType APPEAR = new eTrainVFXType();
    public static readonly eTrainVFXType DISAPPEAR = new eTrainVFXType();
    public static readonly eTrainVFXType LEFT_SNOW = new eTrainVFXType();
    public static readonly eTrainVFXType RIGHT_SNOW = new eTrainVFXType();
    public static readonly eTrainVFXType LEFT_WATER = new eTrainVFXType();
    public static readonly eTrainVFXType RIGHT_WATER = new eTrainVFXType();
    public static readonly eTrainVFXType CLEAN_SPARKLES = new eTrainVFXType();
    public static readonly eTrainVFXType LIGHTNING = new eTrainVFXType();
    public static readonly eTrainVFXType WARPSPACE = new eTrainVFXType();
    public static readonly eTrainVFXType WARPSPACE_TRAILS = new eTrainVFXType();
}

public class TrainVFXController : MonoBehaviour
{
    /// <summary>
    /// Inspector-configured effect groups. Several entries may carry the same type, and then they
    /// are activated and deactivated together.
    /// </summary>
    [SerializeField] protected List<VFXData> m_VFXDatas = new List<VFXData>();


    [System.Serializable]
    public class VFXData
    {
        [TypeSafeEnum(typeof(eTrainVFXType))]
        public string m_TrainVFXType;
        /// <summary>
        /// When true, DeactivateVFX leaves trails enabled and flags them so Update shortens them
        /// gradually instead of hiding them at once.
        /// </summary>
        [SerializeField] protected bool m_ProgressiveDeactivation = false;
        [SerializeField] protected List<ParticleSystem> m_VFXParticles = new List<ParticleSystem>();
        [SerializeField] protected List<TrailRenderer> m_TrailRenderers = new List<TrailRenderer>();
        [SerializeField] protected Color m_StartTrailsColor;
        [SerializeField] protected Color m_EndTrailsColor;
        /// <summary>
        /// m_LineTime is the trail length in seconds restored on each activation; m_DecressingTime
        /// is the number of seconds of trail removed per second while shrinking.
        /// </summary>
        [SerializeField] protected float m_LineTime = 0.5f;
        [SerializeField] protected float m_DecressingTime = 0.1f;
        [SerializeField] protected ZRotate m_ZRotate = null;
        /// <summary>
        /// When true, m_IsActive is never set, so every ActivateVFX call restarts the effect
        /// instead of being ignored while it runs.
        /// </summary>
        [SerializeField] protected bool m_WillDeactivateItself = false;
        [SerializeField] protected GameObject m_GameObjecVFX = null;

        /// <summary>
        /// m_IsActive blocks repeated activation; m_NeedDeactivateLineRenderer tells Update that
        /// trails still need shrinking.
        /// </summary>
        protected bool m_IsActive = false;
        protected bool m_NeedDeactivateLineRenderer = false;

        public List<TrailRenderer> TrailRenderers { get { return m_TrailRenderers; } }

        public ZRotate ZRotate { get { return m_ZRotate; } }

        /// <summary>
        /// Restarts the effect from the beginning, unless it is already marked active.
        /// </summary>
        public void ActivateVFX()
        {
            if (m_IsActive)
                return;

            for (int i = 0; i < m_VFXParticles.Count; i++)
            {
                // Clearing and rewinding before Play removes particles left from an earlier run.
                m_VFXParticles[i].Clear();
                m_VFXParticles[i].time = 0;
                m_VFXParticles[i].Play();
            }

            for (int j = 0; j < m_TrailRenderers.Count; j++)
            {
                // Restores full trail length, cancels any pending shrink and clears old points, so
                // the trail starts fresh and does not stretch from its last position.
                m_TrailRenderers[j].time = m_LineTime;
                m_NeedDeactivateLineRenderer = false;
                m_TrailRenderers[j].enabled = true;
                m_TrailRenderers[j].startColor = m_StartTrailsColor;
                m_TrailRenderers[j].endColor = m_EndTrailsColor;
                m_TrailRenderers[j].Clear();
            }

            if (m_ZRotate != null)
            {
                m_ZRotate.enabled = true;
            }
            if (!m_WillDeactivateItself)
                m_IsActive = true;



            if (m_GameObjecVFX != null)
            {
                m_GameObjecVFX.SetActive(true);
            }

        }

        /// <summary>
        /// Runs whether or not the effect is active, so calling it twice does no harm to the flags.
        /// </summary>
        public void DeactivateVFX(bool forceClear = false)
        {
            for (int i = 0; i < m_VFXParticles.Count; i++)
            {
                if (m_VFXParticles[i] != null)
                {
                    m_VFXParticles[i].Stop();

                    // Stop lets live particles finish on their own; forceClear also removes them
                    // immediately.
                    if (forceClear)
                    {
                        m_VFXParticles[i].Clear();
                    }
                }
            }
            for (int j = 0; j < m_TrailRenderers.Count; j++)
            {
                // forceClear hides and empties trails at once; progressive mode hands them to
                // Update to shrink; otherwise they are simply hidden.
                if (forceClear)
                {
                    m_TrailRenderers[j].enabled = false;
                    m_TrailRenderers[j].Clear();
                }
                else if (m_ProgressiveDeactivation)
                {
                    m_NeedDeactivateLineRenderer = true;
                }
                else
                {
                    m_TrailRenderers[j].enabled = false;
                }
            }

            if (m_ZRotate != null)
            {
                m_ZRotate.enabled = false;
            }
            if (!m_WillDeactivateItself)
                m_IsActive = false;



            if (m_GameObjecVFX != null)
            {
                m_GameObjecVFX.SetActive(false);
            }
        }

        /// <summary>
        /// Called each unpaused frame while shrinking is pending. Each enabled trail loses
        /// m_DecressingTime * deltaTime seconds of length; for example, length 0.5 at rate 0.1
        /// reaches zero after 5 seconds of frames, and then the trail is disabled. The flag is
        /// cleared as soon as any trail reaches zero or is found disabled.
        /// </summary>
        public virtual void DeactivateLineRandererLenght()
        {
            for (int i = 0; i < m_TrailRenderers.Count; i++)
            {
                if (m_TrailRenderers[i].enabled)
                {
                    if (m_TrailRenderers[i].time > 0)
                    {
                        m_TrailRenderers[i].time -= m_DecressingTime * Time.deltaTime;
                    }
                    else
                    {
                        // A length already at or below zero is pinned to zero, so the check below
                        // disables that trail.
                        m_TrailRenderers[i].time = 0;
                    }

                    if (m_TrailRenderers[i].time <= 0)
                    {
                        m_TrailRenderers[i].enabled = false;
                        m_NeedDeactivateLineRenderer = false;
                    }
                }
                else
                {
                    m_NeedDeactivateLineRenderer = false;
                }
            }
        }

        /// <summary>
        /// This is not a Unity callback, because VFXData is a plain serializable class. It runs
        /// only when TrainVFXController.Update calls it.
        /// </summary>
        public virtual void Update()
        {
            if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
                return;

            if (m_NeedDeactivateLineRenderer)
            {
                DeactivateLineRandererLenght();
            }
        }       
    }

    #region Monobehaviour Callbacks

    /// <summary>
    /// Hides every trail and spinner at start, so nothing shows until ActivateVFX. Particle systems
    /// and m_GameObjecVFX are left as they are.
    /// </summary>
    protected void Awake()
    {

        for (int i = 0; i < m_VFXDatas.Count; i++)
        {
            List<TrailRenderer> trails = m_VFXDatas[i].TrailRenderers;
            for (int j = 0; j < trails.Count; j++)
            {
                trails[j].enabled = false;
            }

            if (m_VFXDatas[i].ZRotate != null)
            {
                m_VFXDatas[i].ZRotate.enabled = false;
            }
        }
    }

    protected void Update()
    {
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
            return;

        for (int i = 0; i < m_VFXDatas.Count; i++)
        {
            m_VFXDatas[i].Update();
        }
    }

    protected void OnDestroy()
    {
        if (m_VFXDatas != null)
        {
            m_VFXDatas.Clear();
            m_VFXDatas = null;
        }
    }

    #endregion

    /// <summary>
    /// Returns on the first match and skips null entries; an empty list gives false.
    /// </summary>
    public bool ContainsVFX(eTrainVFXType type)
    {
        for (int i = 0; i < m_VFXDatas.Count; i++)
        {
            if (m_VFXDatas[i] != null && m_VFXDatas[i].m_TrainVFXType == type)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Activates every matching entry, not only the first; if nothing matches, nothing happens.
    /// </summary>
    public void ActivateVFX(eTrainVFXType type)
    {
        for (int i = 0; i < m_VFXDatas.Count; i++)
        {
            if (m_VFXDatas[i].m_TrainVFXType == type)
            {
                m_VFXDatas[i].ActivateVFX();
            }
        }
    }

    public void DeactivateVFX(eTrainVFXType type, bool forceClear = false)
    {
        for (int i = 0; i < m_VFXDatas.Count; i++)
        {
            if (m_VFXDatas[i].m_TrainVFXType == type)
            {
                m_VFXDatas[i].DeactivateVFX(forceClear);
            }
        }
    }

    /// <summary>
    /// Deactivates every entry whatever its type, with the same forceClear choice for all of them.
    /// </summary>
    public void DeactivateAllVFX(bool forceClear = false)
    {
        for (int i = 0; i < m_VFXDatas.Count; i++)
        {
            m_VFXDatas[i].DeactivateVFX(forceClear);
        }
    }
}
