/*
 * Links two trains coupler to coupler: m_AttachedCoupler points at the other train's front
 * coupler, whose PairedCoupler points back, and Validate, which runs every frame that is not
 * paused, drops any one-sided link. AttachTrain makes the link, plays a sound and moves the other
 * train into place through AttachAndPositionCouplers. That method halts the train speed, moves the
 * attached train across the gap, restores the speed and then repeats the process down the chain.
 * CheckAndReposition closes small gaps and breaks links whose couplers have drifted too far apart.
 */
using UnityEngine;
public class TrainCoupler : MonoBehaviour
{
    /// <summary>
    /// This is the gap allowed before repositioning, unless both trains are engines.
    /// </summary>
    protected const float DISTANCE_TOLERANCE = 0.2f;
    /// <summary>
    /// This is the gap allowed between two engines before repositioning.
    /// </summary>
    protected const float TRAIN_TO_TRAIN_DISTANCE_TOLERANCE = 0.3f;
    /// <summary>
    /// CheckAndReposition breaks any link whose gap is above this value.
    /// </summary>
    protected const float MAX_DISTANCE_TOLERANCE = 1f;
   
    [SerializeField]
    private BasicTrain m_ParentTrain = null;
    /// <summary>
    /// This holds the other train's front coupler rather than the train itself; GetAttachedTrain
    /// reads its ParentTrain.
    /// </summary>
    [SerializeField, ReadOnly]
    private TrainCoupler m_AttachedCoupler = null;

    public bool HasAttachedTrain
    {
        get
        {
            return m_AttachedCoupler != null;
        }
    }

    public BasicTrain ParentTrain
    {
        get
        {
            return m_ParentTrain;
        }
    }

    public TrainCoupler PairedCoupler
    {
        get
        {
            return m_AttachedCoupler;
        }
        set {
            m_AttachedCoupler = value;
        }
    }

    /// <summary>
    /// The lock object belongs to this instance, so it serializes only the AttachTrain calls made
    /// on this same coupler.
    /// </summary>
    private object m_lockObject = new object();

    void OnDestroy()
    {
        m_AttachedCoupler = null;
    }

    //return if the attach was successfull
    public bool AttachTrain(BasicTrain otherTrain, bool force = false)
    {
        // Without force, the attach is refused when the parent has crashed, when the train is
        // already attached here, or when it is the parent's front train; if a different train is
        // attached, the newcomer receives a FaceOffEvent and is refused.
        lock(m_lockObject)
        {
            if (!force)
            {
                if (ParentTrain.CurrentState == BasicTrain.eTrainState.CRASHED)
                {
                    return false;
                }

                if (HasAttachedTrain && GetAttachedTrain() == otherTrain)
                {
                    return false;
                }

                if (ParentTrain.GetFrontTrain() == otherTrain)
                {
                    return false;
                }

                if (HasAttachedTrain)
                {
                    otherTrain.TrainEventHandler.HandleEvent(new sNotification("FaceOffEvent", new object[0]));
                    return false;
                }
            }
            
            // Even a forced attach fails when the parent has no track path, and in that case the
            // parent crashes.
            if (m_ParentTrain.CurrentTrackPath == null)
            {
                m_ParentTrain.CrashTrain();
                return false;
            }

            Wagon otherWagon = otherTrain as Wagon;
            if (otherWagon != null)
            {
                AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, Wagon.m_CouplingClip, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
            }
            else
            {
                AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, "TRSB_Nav_Connect", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
            }

            m_AttachedCoupler = otherTrain.FrontTrainCoupler;
            otherTrain.FrontTrainCoupler.PairedCoupler = this;
            otherTrain.UpdateDriverStatus(false);
            otherTrain.ClearSpeedBoosts();

            if (force)
            {
                // The 180-degree turn happens only when the two forward vectors have a dot product
                // of exactly -1; any other angle is left as it is.
                if (Vector3.Dot(otherTrain.transform.forward, ParentTrain.transform.forward) == -1)
                {
                    otherTrain.transform.RotateAround(otherTrain.transform.position, Vector3.up, 180);
                }
            }

            //position the other train on the track if it was attached before.
            TrackPiece otherPiece = null;
            if (otherTrain.CurrentTrackPath != null)
            {
                otherPiece = TrackController.Instance.GetTrackPiece(otherTrain.CurrentTrackPath.m_Id);
            }
            TrackPiece parentPiece = TrackController.Instance.GetTrackPiece(m_ParentTrain.CurrentTrackPath.m_Id);

            // When both trains are on the same track piece but on different paths of it, the other
            // train is placed at the parent's position and path before the gap is measured.
            if (otherPiece == parentPiece && otherTrain.CurrentTrackPath != m_ParentTrain.CurrentTrackPath)
            {
                otherTrain.transform.position = m_ParentTrain.transform.position;
                otherTrain.CurrentTrackPath = m_ParentTrain.CurrentTrackPath;
            }

            float distance = Vector3.Distance(this.transform.position, otherTrain.FrontTrainCoupler.transform.position);
            AttachAndPositionCouplers(distance);

            return true;
        }   
    }

    private void Update()
    {
        // When no PauseManager instance exists, validation still runs.
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
        {
            return;
        }

        Validate();
    }

    public void AttachCoupler(TrainCoupler trainCoupler)
    {
        m_AttachedCoupler = trainCoupler;
    }

    public void DetachTrain()
    {
        GenericFunctions.CheckForOverflow(15);

        if (HasAttachedTrain)
        {
            BasicTrain otherTrain = GetAttachedTrain();
            // Both sides are cleared before the status updates run, so neither update still sees
            // the link.
            otherTrain.FrontTrainCoupler.AttachCoupler(null);
            m_AttachedCoupler = null;
            otherTrain.ClearDestinationPathIds();
            otherTrain.UpdateTrainStatus();
            m_ParentTrain.UpdateTrainStatus();
        }
    }

    public BasicTrain GetAttachedTrain()
    {
        if (m_AttachedCoupler != null)
        {
            return m_AttachedCoupler.ParentTrain;
        }

        return null;
    }

    public void CheckAndReposition()
    {
        if (m_AttachedCoupler != null)
        {
            float distance = Vector3.Distance(m_AttachedCoupler.transform.position, this.transform.position);
            bool isParentTrainEngine = this.ParentTrain is Engine;
            bool isAttachedTrainEngine = false;
            if (m_AttachedCoupler.ParentTrain != null)
            {
                isAttachedTrainEngine = m_AttachedCoupler.ParentTrain is Engine;
            }

            // For example, an engine and a wagon with couplers 0.25 apart exceed 0.2 and are
            // repositioned; two engines 0.25 apart are within 0.3 and left alone; any pair 1.2
            // apart is detached. A gap of exactly 1 triggers neither.
            float tolerance = (isParentTrainEngine && isAttachedTrainEngine) ? TRAIN_TO_TRAIN_DISTANCE_TOLERANCE : DISTANCE_TOLERANCE;

            if (distance > tolerance && distance < MAX_DISTANCE_TOLERANCE)
            {
                AttachAndPositionCouplers(distance);
            }
            else if (distance > MAX_DISTANCE_TOLERANCE)
            {
                DetachTrain();
            }
        }
    }

    public void RefreshAndReposition()
    {
        if (m_AttachedCoupler != null)
        {
            // Unlike CheckAndReposition, this repositions however small the gap is.
            float distance = Vector3.Distance(m_AttachedCoupler.transform.position, this.transform.position);
            AttachAndPositionCouplers(distance);
        }
    }

    public void Validate()
    {
        if (m_AttachedCoupler != null)
        {
            // A link counts only if the other coupler points back here; if it points at a third
            // coupler instead, that link is cleared too and the train of the third coupler gets a
            // status update.
            if (m_AttachedCoupler.PairedCoupler != this)
            {
                if (m_AttachedCoupler.PairedCoupler != null)
                {
                    BasicTrain notVerifiedTrain = m_AttachedCoupler.GetAttachedTrain();
                    m_AttachedCoupler.PairedCoupler = null;
                    notVerifiedTrain.UpdateTrainStatus();
                }

                m_AttachedCoupler = null;
            }
        }
    }

    private void AttachAndPositionCouplers(float distance)
    {
        GenericFunctions.CheckForOverflow(15);

        //Store the speed to resume it at the end of the funtion
        float currentSpeed = ToolProvider.GetCurrentBuilderMode().TrainController.CurrentSpeed;
        // A wagon parent halts the speed without a UI broadcast, while the restore below always
        // broadcasts.
        if (m_ParentTrain as Wagon == null)
        {
            ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(0);
        }
        else
        {
            ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedNoUIUpdate(0);
        }

        bool otherCouplerBehind = isOtherTrainCouplerBehind();
        // The gap is positive when the other coupler lies behind the parent and negative when it
        // lies ahead, which gives the move its direction.
        distance *= otherCouplerBehind ? 1 : -1;

        BasicTrain otherTrain = GetAttachedTrain();

        otherTrain.IsDriver = true;
        otherTrain.FrontTrainCoupler.PairedCoupler = null;
        otherTrain.IsDriver = true;
        otherTrain.ForceMoveByWithNoSpeedFactor(distance);
        otherTrain.FrontTrainCoupler.PairedCoupler = this;
        otherTrain.IsDriver = false;
        // If the move left this side of the link empty, it is restored from the other train's
        // front coupler.
        if (GetAttachedTrain() == null)
        {
            m_AttachedCoupler = otherTrain.FrontTrainCoupler;
        }
        BasicTrain backTrain = GetAttachedTrain();
        ParentTrain.UpdateTrainStatus();

        ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(currentSpeed);

        //Needed to resolve some gap when reconnecting a train after a collision in switch case if that backTrain have a train attached to him when he is far as he should
        //if we detect that this case is hapenning we call AttachTrain recursively
        if (backTrain != null && backTrain.RearTrainCoupler.HasAttachedTrain)
        {
            // The target is the train already attached behind backTrain, so the forced re-attach
            // repositions that train and repeats down the chain until it reaches a car with
            // nothing behind it.
            backTrain.RearTrainCoupler.AttachTrain(GetAttachedTrain().RearTrainCoupler.GetAttachedTrain(), true);
        }
    }

    //Determine if the attached train is behind or in front of this train
    //based on the positions of the couplers
    private bool isOtherTrainCouplerBehind()
    {
        // For example, a parent facing +z with the other coupler 0.5 behind it along z gives a dot
        // product of -0.5, which counts as behind.
        Vector3 otherCouplerDir = m_AttachedCoupler.transform.position - this.transform.position;
        return Vector3.Dot(otherCouplerDir, m_ParentTrain.transform.forward) < 0;
    }
}
