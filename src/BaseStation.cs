/*
 * Chooses a craft for each station by weighted random roll and keeps a hidden wagon ready for the
 * next train that reaches it. Start copies the weights from m_Wagons into m_OrderedDic, heaviest
 * first, and sums them into m_Max; GetWagon then rolls against that table. The chosen id goes to
 * StationCraftLoader for the visible model and to WagonSpawner for the wagon. Placing the station
 * turns it active and calls Initialize. A train entering the track event is then handed that
 * wagon, and station and spawn sounds play.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using TelraTia.Extensions;
using DG.Tweening;
using UnityEngine;

public class BaseStation : GridObjectComponent
{
    //Mapping 
    protected static readonly Dictionary<string, string> OBJECT_ID_TO_SFX_NAME = new Dictionary<string, string>()
    {
        { "FoundryVertical", "TRSB_Drive_Foundry" },
        { "IceWorkshopVertical", "TRSB_Drive_IceBlocks" },
        { "IceCreamStandVertical", "TRSB_Drive_IceCream" },
        { "TimberLogsVertical", "TRSB_Drive_Timber" },
        { "CrystalMineVertical", "TRSB_Drive_Crystals" },
        { "PostOfficeVertical", "TRSB_Drive_PostOffice" },
    };

    public AudioClip m_WagonSpawnClip;
    public AudioClip m_StationClip;  
    //Component initialize and configured in prefab instance.
    [SerializeField]
    protected TrackEvent m_TrackEvent;
    //Component initialize and configured in prefab instance.
    [SerializeField]
    protected StationCraftLoader m_StationCraftLoader;
    //Component initialize and configured in prefab instance.
    [SerializeField]
    protected DictionaryOfWagonsConfigs m_Wagons;
    [SerializeField]
    protected List<ParticleSystem> m_OnWagonCreationParticles = new List<ParticleSystem>();

    /// <summary>
    /// Wagon weights copied from m_Wagons in descending order of weight, so GetWagon tests the
    /// heaviest entry first and falls back to the lightest.
    /// </summary>
    private Dictionary<GameEnums.eWagonId, float> m_OrderedDic = new Dictionary<GameEnums.eWagonId, float>();
    private string m_StationCraftId = string.Empty;
    protected bool m_IsActif;
    /// <summary>
    /// Sum of all weights in m_OrderedDic; GetWagon rolls a number between 0 and this value.
    /// </summary>
    private float m_Max;
    private BasicTrain m_WagonInstance;
    /// <summary>
    /// Set by CreateWagon and cleared by ResetCraft and ResetStation; while it is set, Initialize
    /// creates no further wagon.
    /// </summary>
    private bool m_HasCreatedWagon;

    public BasicTrain WagonInstance => m_WagonInstance;

    public string StationCraftId => m_StationCraftId;

    public StationCraftLoader StationCraftLoader => m_StationCraftLoader;

    public bool IsStationActive { get => m_IsActif; set => m_IsActif = value; }

    protected override void Start()
    {
        base.Start();
        // Trains crossing this station's track event are routed to OnTrainEnter.
        m_TrackEvent.Initialize(OnTrainEnter);

        // The table must be filled before m_Max is summed and before GetWagon runs below, since
        // both read it.
        m_Wagons.OrderByDescending(pair => pair.Value).ForEach(pair =>
        {
            m_OrderedDic.Add(pair.Key, pair.Value);
        });

        m_Max = m_OrderedDic.Sum(key => key.Value);

        GridObject.BuilderMode.StationHandler.AddStation(this);
        m_StationCraftId = GetWagon();

        // Ghost objects get no craft model here; the flag tells the loader whether the object
        // already sits on a tile, which decides whether the model is shown once loaded.
        if (m_StationCraftLoader != null && !GridObject.IsInGhostState)
        {
            m_StationCraftLoader.SetCraft(GridObject.AssociatedTile != null, m_StationCraftId);
        }

        // In the intro showcase view, or when the last view was the collection, the wagon is
        // prepared right away rather than on OnGridObjectPlaced.
        if (FlowManager.IsInstanceNull == false &&
            FlowManager.Instance.CurrentView != null &&
            (
              FlowManager.Instance.CurrentView.name == "IntroBuilderShowCase" ||
              FlowManager.Instance.LastActiveViewKey == "COLLECTION"
            ))
        {
            Initialize();
        }
    }

    protected override void OnDestroy()
    {
        // Unregisters only when every link of the chain to the station handler is still present.
        if (GridObject != null && GridObject.BuilderMode != null && GridObject.BuilderMode.StationHandler != null)
        {
            GridObject.BuilderMode.StationHandler.RemoveStation(this);
        }
        if (m_OnWagonCreationParticles != null)
        {
            m_OnWagonCreationParticles.Clear();
            m_OnWagonCreationParticles = null;
        }
        base.OnDestroy();
    }

    public override void OnGridObjectPlaced(GridHandler gridHandler)
    {
        base.OnGridObjectPlaced(gridHandler);
        // Only an active station hands out wagons in OnTrainEnter.
        m_IsActif = true;
        if (m_StationCraftLoader != null && GridObject != null)
        {
            // isReset is true when the handler reports no wagon for this station; only then does
            // the loader reload or show its craft model.
            bool isReset = !GridObject.BuilderMode.StationHandler.WagonExistsForStation(this);
            m_StationCraftLoader.OnGridObjectAttachedToGrid(isReset);
            Initialize();
        }
    }

    public override void OnGridObjectRemoved(GridHandler gridHandler)
    {
        base.OnGridObjectRemoved(gridHandler);
        m_IsActif = false;
        if (m_StationCraftLoader != null)
        {
            m_StationCraftLoader.OnGridObjectRemovedFromGrid();
        }
    }

    public void ResetCraft(bool spawnWagon)
    {
        // Rolls a new craft id and passes it to the loader, which loads a model only when it holds
        // none, so an existing model is kept. Clearing m_HasCreatedWagon lets a later Initialize
        // build a fresh wagon.
        m_HasCreatedWagon = false;
        if (m_StationCraftLoader != null)
        {
            m_StationCraftId = GetWagon();
            m_StationCraftLoader.SetCraft(GridObject.AssociatedTile != null, m_StationCraftId);

            if (spawnWagon)
            {
                // The optional wagon is built at the origin and hidden, and m_HasCreatedWagon
                // stays false here.
                m_WagonInstance = WagonSpawner.CreateWagon(m_StationCraftId, Vector3.zero, Vector3.zero);
                m_WagonInstance.gameObject.SetActive(false);
            }
        }
    }

    public void PlayOnWagonCreationParticles()
    {
        for (int i = 0; i < m_OnWagonCreationParticles.Count; i++)
        {
            m_OnWagonCreationParticles[i].Play();
        }
    }

    public void Initialize()
    {
        if (!m_HasCreatedWagon)
        {
            CreateWagon();
        }
    }

    /// <summary>
    /// Lets the next Initialize call build a new wagon.
    /// </summary>
    public void ResetStation() => m_HasCreatedWagon = false;

    /// <summary>
    /// Weighted pick: the remaining sum falls by each weight in turn and the first key whose
    /// threshold the roll reaches wins. With A=5, B=3, C=2 (m_Max 10): a roll of 5 or more gives A,
    /// from 2 up to 5 gives B, and below 2 gives C, so each chance matches its weight.
    /// </summary>
    protected virtual string GetWagon()
    {
        List<GameEnums.eWagonId> wagonsAsList = m_OrderedDic.Keys.ToList<GameEnums.eWagonId>();

        // Default to the lightest entry in case no threshold is reached.
        string result = wagonsAsList.Last().ToString();

        float randomRoll = Random.Range(0, m_Max);

        float sum = m_Max;

        for (int i = 0; i < m_OrderedDic.Count; ++i)
        {
            sum -= m_Wagons[wagonsAsList[i]];

            if (randomRoll >= sum)
            {
                result = wagonsAsList[i].ToString();
                return result;
            }
        }

        return result;
    }

    /// <summary>
    /// The train's event handler receives the station, the chosen craft id and the hidden wagon
    /// built by CreateWagon.
    /// </summary>
    protected virtual void SpawnWagon(BasicTrain train) =>
        train.TrainEventHandler.HandleEvent(new sNotification("StationTrigger", new object[] { this, m_StationCraftId, WagonInstance }));

    public override void ScalePunchGhostVisuals()
    {
        // The current scale is kept as the target, the visuals collapse to zero, then grow back
        // over 0.3 seconds with an OutBack ease that briefly overshoots.
        Vector3 scale = m_AutoLoadedVisuals.transform.localScale;
        m_AutoLoadedVisuals.transform.localScale = Vector3.zero;
        m_AutoLoadedVisuals.transform.DOScale(scale, 0.3f).SetEase(Ease.OutBack);
    }

    //BUG:: With the current setup, there is no way to block the wagon spawn if the train is attached because
    //      the train must be attach before trigging this method for the wagon to be appended after the train.
    private void CreateWagon()
    {
        // Without a rolled id a fixed default craft is used.
        if (m_StationCraftId == string.Empty)
        {
            m_StationCraftId = "SILVER_INGOTS";
        }
        // The wagon is created at the station and kept hidden; SpawnWagon later passes it to the
        // entering train.
        m_WagonInstance = WagonSpawner.CreateWagon(m_StationCraftId, transform.position, Vector3.zero);
        m_WagonInstance.gameObject.SetActive(false);
        m_HasCreatedWagon = true;
    }

    private void OnTrainEnter(BasicTrain train, TrackEvent trackEvent)
    {
        // Trains that cannot attach, are mid-jump or have crashed are ignored.
        if (!train.CanAttachTrain() || train.CurrentActionType == BasicTrain.eActionType.JUMP || train.CurrentState == BasicTrain.eTrainState.CRASHED)
        {
            return;
        }

        bool isReset = !GridObject.BuilderMode.StationHandler.WagonExistsForStation(this);

        // A spawn needs an active station, no wagon already out for this station, and 9 or fewer
        // wagons on the grid.
        if (m_IsActif && ToolProvider.GetCurrentBuilderMode().TrainController.NumbreWagonOnGrid <= 9 && isReset)
        {
            SpawnWagon(train);

            //Deleveratly not supported, created for Pisces update, the SFX of this specific issue are already created
            //Can't be mix with current logic to avoid any los of time. The clip are well assigned inside the BaseStation prefab
            //under the component
            if (m_StationClip != null)
            {
                // An assigned m_StationClip takes precedence over the name mapped from the object
                // id.
                AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, m_StationClip, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
            }
            //Mapping
            else if (OBJECT_ID_TO_SFX_NAME.ContainsKey(GridObject.ObjectID))
            {
                AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, OBJECT_ID_TO_SFX_NAME[GridObject.ObjectID], Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
            }

            // The delayed spawn sound plays only when the entering object is not itself a Wagon.
            if ((train as Wagon) == null)
            {
                StartCoroutine(PlayWagonSpawnnigSFXWithDelay());
            }
        }
    }

    private IEnumerator PlayWagonSpawnnigSFXWithDelay()
    {
        // The spawn sound starts half a second after the station sound.
        yield return new WaitForSeconds(0.5f);

        if (m_WagonSpawnClip != null)
        {
            AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, m_WagonSpawnClip, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
        }
        else
        {
            AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, "TRSB_Drive_NewWagon", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
        }
    }

    protected override void EnableTrackEvents()
    {
        base.EnableTrackEvents();
        // The station's own track event follows the enable and disable state of the base track
        // events.
        m_TrackEvent.Enable();
    }

    protected override void DisableTrackEvents()
    {
        base.DisableTrackEvents();
        m_TrackEvent.Disable();
    }

}
