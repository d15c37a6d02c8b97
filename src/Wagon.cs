/*
 * A train car built on BasicTrain that adds a wagon id, a shared coupling sound and movement rules
 * for wagons without engines. Its id comes from the string TrainId, and on destruction the wagon
 * removes itself from the builder's station handler.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class Wagon : BasicTrain
{
    [SerializeField]
    protected GameEnums.eWagonId m_WagonId;

    /// <summary>
    /// Static, so all wagons share one clip; every wagon's Awake loads it again.
    /// </summary>
    public static AudioClip m_CouplingClip;

    private const string COUPLING_CLIP_NAME = "TRSB_Nav_Connect";

    public override string TrainId
    {
        get => base.TrainId;
        set
        {
            // The name is parsed before base is set. Enum.Parse throws ArgumentException for a
            // string that names no member, and then base.TrainId is left unchanged.
            m_WagonId = (GameEnums.eWagonId)Enum.Parse(typeof(GameEnums.eWagonId), value);
            base.TrainId = value;
        }
    }
    public GameEnums.eWagonId WagonId
    {
        get => m_WagonId;
        set => m_WagonId = value;
    }
    #region Monobehaviour Callbacks

    protected override void OnDestroy()
    {
        if (GridObject.BuilderMode != null && GridObject.BuilderMode.StationHandler != null)
        {
            // The wagon is removed whenever a station handler exists; the second argument is true
            // only when the flow manager is not busy.
            GridObject.BuilderMode.StationHandler.RemoveWagon(this, !FlowManager.Instance.IsBusy);
        }
        base.OnDestroy();
    }

    #endregion

    #region Class Overrides

    public override bool ForceMoveByWithNoSpeedFactor(float distance)
    {
        // The move acts as if there were exactly one engine, and the real count is put back
        // afterward.
        int lBackupNbEngines = m_NbEngines;
        m_NbEngines = 1;
        bool lSucceeded = base.ForceMoveByWithNoSpeedFactor(distance);
        m_NbEngines = lBackupNbEngines;
        return lSucceeded;
    }

    public override bool MoveBy(float distance)
    {
        // A driving wagon with no engines cannot move: it crashes only in the ACTION state and
        // returns false either way.
        if (IsDriver && m_NbEngines == 0)
        {
            if (CurrentState == eTrainState.ACTION)
            {
                CrashTrain();
            }
            return false;
        }
        return base.MoveBy(distance);
    }

    public override void Instant180()
    {
        base.Instant180();

        // Turns the builder 180 degrees about world up around its own position, then starts a 0.2
        // second tween that adds another 180 degrees about its local up.
        GridObject.TrainBuilder.transform.RotateAround(GridObject.TrainBuilder.transform.position, Vector3.up, 180);
        GridObject.TrainBuilder.transform.DOLocalRotate(Vector3.up * 180, 0.2f, RotateMode.LocalAxisAdd);
    }

    protected override void Awake()
    {
        base.Awake();

        m_CouplingClip = AudioManager.Instance.GetSFXClip(COUPLING_CLIP_NAME);
    }

    #endregion
}
