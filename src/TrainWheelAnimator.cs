/*
 * Spins one wheel transform endlessly with a DOTween rotation whose rate follows a speed ratio.
 * The wheel is either assigned in the inspector or supplied later by an AutoLoader that this
 * observer listens to. Until a wheel is known, RotateWheel does nothing.
 */
using DG.Tweening;
using ResourceAssetLoader;
using UnityEngine;

public class TrainWheelAnimator : Observer
{
    private const float ONE_ROTATION_DURATION = 1.0f;

    [HeaderAttribute("Components")]
    [SerializeField] private AutoLoader m_AutoLoader = null;
    [SerializeField] private Transform m_WheelTransform = null;

    [HeaderAttribute("Parameters")]
    [SerializeField] private float m_ForwardRotationSign = 1.0f;

    private bool m_WheelLoaded;
    private Tweener m_RotationTweener;

    public bool IsWheelLoaded { get { return m_WheelLoaded; } }

    #region Monobehaviour Callbacks

    /// <summary>
    /// With a loader, the wheel waits for its completion notice; without one, a preassigned
    /// transform counts as loaded; with neither, the wheel never loads.
    /// </summary>
    private void Awake()
    {
        if (m_AutoLoader != null)
        {
            m_AutoLoader.RegisterObserver(this);
        }
        else if (m_WheelTransform != null)
        {
            m_WheelLoaded = true;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_RotationTweener != null)
        {
            m_RotationTweener.Kill();
            m_RotationTweener = null;
        }
    }

    #endregion

    #region Public Methods

    public void RotateWheel(float trainSpeedRatio = 1.0f)
    {
        if (!m_WheelLoaded)
            return;
        // The old tween is always killed first, so a new ratio replaces the previous spin instead
        // of adding to it.
        if (m_RotationTweener != null)
        {
            m_RotationTweener.Kill();
            m_RotationTweener = null;
        }

        // A zero ratio leaves the wheel stopped, because the previous tween was already killed.
        if (trainSpeedRatio == 0)
            return;

        // Degrees added in each one-second loop. For example, ratio 2 with sign 1 gives 720
        // degrees per second about local x; Incremental loops keep adding, so the wheel never
        // snaps back.
        float nextRotation = 360.0f * m_ForwardRotationSign * trainSpeedRatio;

        // OnKill clears the field, so a tween killed elsewhere is not killed a second time.
        m_RotationTweener = m_WheelTransform.DOLocalRotate(
            new Vector3(nextRotation, 0f, 0f), ONE_ROTATION_DURATION, RotateMode.LocalAxisAdd)
            // Ease will always be Linear since the speed of the train should not change during rotation
            .SetEase(Ease.Linear)
            .SetLoops(-1, LoopType.Incremental)
            .OnKill(delegate { m_RotationTweener = null; });
    }

    #endregion

    #region Class Overrides

    public override void OnNotify(ISubject aSubject, object aArgs)
    {
        base.OnNotify(aSubject, aArgs);
        if (aSubject is AutoLoader)
        {
            sNotification lNotif = (sNotification)aArgs;
            // Only the load-complete notice matters; args[0] must be the loaded wheel GameObject,
            // whose transform replaces any preassigned one.
            if (lNotif.Key == "AUTO_LOAD_COMPLETE")
            {
                m_WheelLoaded = true;
                m_WheelTransform = ((GameObject)lNotif.args[0]).transform;
            }
        }
    }

    #endregion
}
