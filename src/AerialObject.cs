/*
 * Flies an object along a path built from waypoint transforms, using a DOTween sequence whose base
 * is yawed to a random angle on each run. When AR is supported and active, the object appears and
 * disappears by fading the alpha of a shared transparent material. Otherwise it scales up from
 * zero and back down. Awake clones the first renderer's material into shared opaque, diffuse and
 * transparent copies, and the sequence swaps renderers between them. PlaySequence first calls
 * StopSequence, so repeated calls restart cleanly. It also re-enables animators at staggered
 * random delays and starts a pause-aware timer that plays the pack's 3D sound after one second,
 * then repeats it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

#pragma warning disable SA1204 // Static members may not appear before non-static members
public class AerialObject : MonoBehaviour
{
    protected const float DEFAULT_AERIAL_SEQUENCE_DURATION = 15f;
    protected const float DEFAULT_APPEARING_DURATION = 2.5f;

    [Header("Components")]
    [SerializeField]
    protected Transform m_BaseContainer;

    [SerializeField]
    protected List<Renderer> m_AerialRenderers = new List<Renderer>();

    [SerializeField]
    protected Transform m_AerialObjectTransform;

    /// <summary>
    /// Animators listed here are disabled and re-enabled one by one in random order each time the
    /// sequence plays.
    /// </summary>
    [Tooltip("For group of same animators, use this to prevent synced animation")]
    [SerializeField]
    protected List<Animator> m_AerialAnimators = new List<Animator>();

    protected string m_AssociatedPackName;
    /// <summary>
    /// Null whenever no flight is running; StopSequence kills it and clears it.
    /// </summary>
    protected Sequence m_AerialSequence;

    /// <summary>
    /// These copies are only refreshed by UpdateCachedValues, which compares them with the
    /// serialized parameters.
    /// </summary>
    protected float m_CachedDuration;
    protected Ease m_CachedEaseType;
    protected float m_CashedAppearDisapearDuration;

    protected Vector3 m_InitialObjectScale;
    protected float m_InitialLocalZEulerAngle;

    /// <summary>
    /// Each of these is a per-instance copy shared by all aerial renderers, so changing one
    /// material's colour affects every renderer at once.
    /// </summary>
    protected Material m_SharedMaterial;
    protected Material m_SharedTransparentMaterial;
    protected Material m_SharedDiffuseMaterial;

    protected Coroutine m_DeSyncAnimatorsCoroutine;

    [Header("Waypoints")]
    [SerializeField]
    private List<Transform> m_Waypoints = new List<Transform>();

    [SerializeField]
    private List<Transform> m_NormalIntroWaypoints = new List<Transform>();

    [SerializeField]
    private List<Transform> m_NormalOutroWaypoints = new List<Transform>();

    [SerializeField]
    private List<Transform> m_HighEndIntroWaypoints = new List<Transform>();

    [SerializeField]
    private List<Transform> m_HighEndOutroWaypoints = new List<Transform>();

    [Header("Parameters")]
    [SerializeField]
    protected float m_Duration = DEFAULT_AERIAL_SEQUENCE_DURATION;

    [SerializeField]
    protected Ease m_EaseType = Ease.Linear;

    [SerializeField]
    protected float m_AppearDisappearDuration = DEFAULT_APPEARING_DURATION;

    [Header("Effects")]
    [SerializeField]
    protected List<TrailRenderer> m_TrailRenderers = new List<TrailRenderer>();

    [SerializeField]
    protected List<ParticleSystem> m_ParticleSystems = new List<ParticleSystem>();

    protected Timer m_SFXTimer = new Timer(0);

    protected float m_SFXWaitTime = 30;

    #region Properties
    public string AssociatedPackName
    {
        get { return m_AssociatedPackName; }
        set { m_AssociatedPackName = value; }
    }

    /// <summary>
    /// False when no sequence exists, including after StopSequence or before the first
    /// PlaySequence.
    /// </summary>
    public bool IsPlayingSequence
    {
        get
        {
            bool isPlaying = false;
            if (m_AerialSequence != null)
            {
                isPlaying = m_AerialSequence.IsPlaying();
            }

            return isPlaying;
        }
    }

    /// <summary>
    /// Checked separately by PlaySequence and AssembleWaypoints, so the AR state should not change
    /// between those two calls.
    /// </summary>
    public bool UsingHighEndIntroOutro
    {
        get
        {
            bool usingHighEndIntroOutro = false;
            if (!ARController.IsInstanceNull && ARController.Instance.IsSupported && ARController.Instance.IsActive)
            {
                usingHighEndIntroOutro = true;
            }

            return usingHighEndIntroOutro;
        }
    }
    #endregion

    #region Monobehaviour
    /// <summary>
    /// Stores the scale and Z roll that the sequence later restores. The materials are cloned from
    /// the first renderer only, so every renderer ends up with that renderer's material.
    /// </summary>
    public void Awake()
    {
        m_InitialObjectScale = m_AerialObjectTransform.localScale;
        m_InitialLocalZEulerAngle = m_AerialObjectTransform.localEulerAngles.z;

        UpdateCachedValues();
        if (m_AerialRenderers.Count > 0)
        {
            m_SharedMaterial = new Material(m_AerialRenderers[0].material);

            m_SharedDiffuseMaterial = new Material(m_SharedMaterial);
            m_SharedDiffuseMaterial.shader = Shader.Find("Legacy Shaders/Diffuse");

            m_SharedTransparentMaterial = new Material(m_SharedMaterial);
            m_SharedTransparentMaterial.shader = Shader.Find("Legacy Shaders/Transparent/Diffuse");

            for (int i = 0; i < m_AerialRenderers.Count; i++)
            {
                m_AerialRenderers[i].sharedMaterial = m_SharedMaterial;
            }
        }

        m_SFXTimer.IsHandlingPauseManager = true;
        // Half the flight, capped at 30 seconds: a 15 s flight repeats the sound every 7.5 s, and
        // an 80 s flight every 30 s.
        m_SFXWaitTime = m_Duration / 2;
        if (m_SFXWaitTime > 30)
        {
            m_SFXWaitTime = 30;
        }
    }

    public void Update()
    {
        m_SFXTimer.Update();
    }

    /// <summary>
    /// Unbinds the sound callback so the timer keeps no reference back to this destroyed object.
    /// </summary>
    public void OnDestroy()
    {
        m_SFXTimer.m_OnDone = null;
        m_SFXTimer.Stop();
    }
    #endregion

    #region Public Functions
    public void PlaySequence()
    {
        StopSequence();

        SetVisualEffect(true);

        // Only the Y angle is randomized, so the whole waypoint layout spins around the base while
        // keeping its tilt.
        Vector3 tempLocalEulerAngles = m_BaseContainer.transform.localEulerAngles;
        tempLocalEulerAngles.y = Random.Range(0f, 360f);
        m_BaseContainer.transform.localEulerAngles = tempLocalEulerAngles;

        Vector3[] waypoints = AssembleWaypoints();

        // High-end mode keeps full scale and starts fully transparent. Normal mode starts at zero
        // scale with the opaque diffuse material.
        if (UsingHighEndIntroOutro)
        {
            ChangeMaterialsToTransparent();

            Color tempColor = m_SharedTransparentMaterial.color;
            tempColor.a = 0f;
            m_SharedTransparentMaterial.color = tempColor;

            m_AerialObjectTransform.localScale = m_InitialObjectScale;
        }
        else
        {
            m_AerialObjectTransform.localScale = Vector3.zero;
            ChangeMaterialToDiffuse();
        }

        // Snaps the object to the first path point before the path tween begins.
        m_AerialObjectTransform.position = waypoints[0];

        m_AerialSequence = DOTween.Sequence();

        // SetLookAt turns the object toward a point slightly ahead on the path, and the update
        // callback then puts back the original Z roll after each step.
        m_AerialSequence.Append(
            m_AerialObjectTransform
            .DOPath(waypoints, m_Duration, PathType.CatmullRom, PathMode.Full3D, 10)
            .SetLookAt(.001f)
            .SetEase(m_EaseType)
            .OnUpdate(AdjustAerialObjectLocalRotation)
        );

        if (UsingHighEndIntroOutro)
        {
            m_AerialSequence.InsertCallback(0f, FadeInRenderers);
            // With the default 15 s flight and 2.5 s appear time, the fade-out starts at 12.5 s,
            // so it ends exactly when the path does.
            m_AerialSequence.InsertCallback(m_Duration - m_AppearDisappearDuration, FadeOutRenderers);
        }
        else
        {
            m_AerialSequence.Insert(0f, m_AerialObjectTransform.DOScale(m_InitialObjectScale, m_AppearDisappearDuration).SetEase(Ease.Linear));
            m_AerialSequence.Insert(m_Duration - m_AppearDisappearDuration, m_AerialObjectTransform.DOScale(Vector3.zero, m_AppearDisappearDuration).SetEase(Ease.Linear));
        }
        m_AerialSequence.OnComplete(OnSequenceCompleted);

        if (m_DeSyncAnimatorsCoroutine != null)
        {
            StopCoroutine(m_DeSyncAnimatorsCoroutine);
            m_DeSyncAnimatorsCoroutine = null;
        }

        if (m_AerialAnimators.Count > 0)
        {
            m_DeSyncAnimatorsCoroutine = StartCoroutine(DeSyncAnimators());
        }

        // The first sound plays one second in. OnSFXTimerDone then reschedules itself every
        // m_SFXWaitTime seconds.
        m_SFXTimer.Start(1f);
        m_SFXTimer.m_OnDone = OnSFXTimerDone;
    }

    public void StopSequence()
    {
        if (m_AerialSequence != null)
        {
            m_AerialSequence.Kill();
            m_AerialSequence = null;
        }

        SetVisualEffect(false);

        // Zero scale hides the object between flights, whatever mode it used.
        m_AerialObjectTransform.localScale = Vector3.zero;

        if (m_DeSyncAnimatorsCoroutine != null)
        {
            StopCoroutine(m_DeSyncAnimatorsCoroutine);
            m_DeSyncAnimatorsCoroutine = null;
        }

        m_SFXTimer.Stop();
        m_SFXTimer.m_OnDone = null;
    }
    #endregion

    #region Protected Functions
    protected void OnSequenceCompleted()
    {
        SetVisualEffect(false);

        m_SFXTimer.Stop();
        m_SFXTimer.m_OnDone = null;
    }

    /// <summary>
    /// Returns true if any of the three parameters differs from its cached copy, then overwrites
    /// the cache in either case.
    /// </summary>
    protected bool UpdateCachedValues()
    {
        bool hasChanged = false;

        if (m_CachedDuration != m_Duration
        || m_CachedEaseType != m_EaseType
        || m_CashedAppearDisapearDuration != m_AppearDisappearDuration)
        {
            hasChanged = true;
        }

        m_CachedDuration = m_Duration;
        m_CachedEaseType = m_EaseType;
        m_CashedAppearDisapearDuration = m_AppearDisappearDuration;

        return hasChanged;
    }

    /// <summary>
    /// Trails are cleared in both directions, so re-enabling them never draws a streak from the
    /// object's last position.
    /// </summary>
    protected void SetVisualEffect(bool enable)
    {
        if (enable)
        {
            for (int i = 0; i < m_TrailRenderers.Count; i++)
            {
                m_TrailRenderers[i].enabled = true;
                m_TrailRenderers[i].Clear();
            }

            for (int i = 0; i < m_ParticleSystems.Count; i++)
            {
                m_ParticleSystems[i].Play(true);
            }
        }
        else
        {
            for (int i = 0; i < m_TrailRenderers.Count; i++)
            {
                m_TrailRenderers[i].Clear();
                m_TrailRenderers[i].enabled = false;
            }

            for (int i = 0; i < m_ParticleSystems.Count; i++)
            {
                m_ParticleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }

    /// <summary>
    /// Run on every path update to undo any roll the look-at introduced.
    /// </summary>
    protected void AdjustAerialObjectLocalRotation()
    {
        Vector3 temp = m_AerialObjectTransform.localEulerAngles;
        temp.z = m_InitialLocalZEulerAngle;
        m_AerialObjectTransform.localEulerAngles = temp;
    }

    /// <summary>
    /// DOFade tweens the shared transparent material's alpha, so every renderer using it fades
    /// together. Stopping effects at the start of a fade-out removes trails before the object
    /// vanishes.
    /// </summary>
    protected void FadeRenderers(float duration, bool isFadingIn, TweenCallback OnDone = null)
    {
        float alpha = isFadingIn ? 1f : 0f;

        if (!isFadingIn)
        {
            SetVisualEffect(false);
        }

        m_SharedTransparentMaterial.DOFade(alpha, duration).OnComplete(OnDone);
    }

    /// <summary>
    /// Once fully visible, the renderers switch back to the opaque diffuse material.
    /// </summary>
    protected void FadeInRenderers()
    {
        FadeRenderers(m_AppearDisappearDuration, true, ChangeMaterialToDiffuse);
    }

    protected void FadeOutRenderers()
    {
        // The renderers are on the diffuse material after fading in, so they must be switched back
        // to the transparent one before fading out.
        ChangeMaterialsToTransparent();
        FadeRenderers(m_AppearDisappearDuration, false);
    }

    protected void ChangeMaterialToDiffuse()
    {
        for (int i = 0; i < m_AerialRenderers.Count; i++)
        {
            m_AerialRenderers[i].sharedMaterial = m_SharedDiffuseMaterial;
        }
    }

    protected void ChangeMaterialsToTransparent()
    {
        for (int i = 0; i < m_AerialRenderers.Count; i++)
        {
            m_AerialRenderers[i].sharedMaterial = m_SharedTransparentMaterial;
        }
    }

    /// <summary>
    /// Intro points go first and outro points last. For example, intro [A, B], main [M1, M2] and
    /// outro [C] give A, B, M1, M2, C. Inserting the intro backwards at index 0 keeps its order.
    /// Positions are read in world space at call time, after the base has been rotated.
    /// </summary>
    protected Vector3[] AssembleWaypoints()
    {
        List<Transform> waypoints = new List<Transform>();
        waypoints.AddRange(m_Waypoints);

        if (UsingHighEndIntroOutro)
        {
            for (int i = m_HighEndIntroWaypoints.Count - 1; i >= 0; i--)
            {
                waypoints.Insert(0, m_HighEndIntroWaypoints[i]);
            }

            for (int i = 0; i < m_HighEndOutroWaypoints.Count; i++)
            {
                waypoints.Add(m_HighEndOutroWaypoints[i]);
            }
        }
        else
        {
            for (int i = m_NormalIntroWaypoints.Count - 1; i >= 0; i--)
            {
                waypoints.Insert(0, m_NormalIntroWaypoints[i]);
            }

            for (int i = 0; i < m_NormalOutroWaypoints.Count; i++)
            {
                waypoints.Add(m_NormalOutroWaypoints[i]);
            }
        }

        Vector3[] waypointPositions = new Vector3[waypoints.Count];
        for (int i = 0; i < waypoints.Count; i++)
        {
            waypointPositions[i] = waypoints[i].position;
        }

        return waypointPositions;
    }

    protected IEnumerator DeSyncAnimators()
    {
        List<Animator> animators = new List<Animator>();
        for (int i = 0; i < m_AerialAnimators.Count; i++)
        {
            m_AerialAnimators[i].enabled = false;
            // Inserting at a random index in [0, Count) shuffles the order. The first insert
            // always lands at index 0.
            animators.Insert(Random.Range(0, animators.Count), m_AerialAnimators[i]);
        }

        for (int i = 0; i < animators.Count; i++)
        {
            // Waits 0.1 to 1.5 s before each animator, so even the first one starts late and each
            // starts on a different frame.
            yield return new WaitForSeconds(Random.Range(0.1f, 1.5f));
            animators[i].enabled = true;
        }
    }

    protected void OnSFXTimerDone()
    {
        // m_AssociatedPackName must be set and must be a key of the per-pack sound table before
        // the timer first fires.
        AudioManager.Instance.Play3DSFXUnderTransform(this, m_AerialObjectTransform, Global.SFXData.AerialSFXs.SFX_NAME_PER_STORE_PACK[m_AssociatedPackName]);

        m_SFXTimer.Start(m_SFXWaitTime);
        m_SFXTimer.m_OnDone = OnSFXTimerDone;
    }
    #endregion
}
#pragma warning restore SA1204 // Static members may not appear before non-static members
