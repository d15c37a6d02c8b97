using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This controller handles all the aerial objects 
/// on maps and their displaying random time
/// </summary>
public class AerialObjectsController : MonoBehaviour
{
    /// <summary>
    /// The _aerial object prefab locations per store pack.
    /// This dictionary uses store pack id (key) connected to aerial object prefab (value)
    /// Please use this table as a reference for what to add
    /// </summary>
    private static readonly Dictionary<string, string> AERIAL_OBJECT_PREFAB_LOCATIONS_PER_STORE_PACK = new Dictionary<string, string>
                                                                                                            {
                                                                                                                {"COUNTRYSIDE", "Prefabs/AerialObjects/HotAirBalloons"},
                                                                                                                {"WINTER_WONDERLAND", "Prefabs/AerialObjects/SnowOwl"},
                                                                                                                {"SPOOKY_FOREST", "Prefabs/AerialObjects/WitchOnBroom"},
                                                                                                                {"AQUA_PARK", "Prefabs/AerialObjects/Albatrosses"},
                                                                                                                {"JURASSIC_COVE", "Prefabs/AerialObjects/Pterodactyls"},
                                                                                                                {"CITY_BLOCK", "Prefabs/AerialObjects/Plane"}
                                                                                                            };

    /// <summary>
    /// The wait time for aerial object to be triggered first time
    /// </summary>
    private const float FIRST_TIME_WAIT_TIME = 7.0f;
    /// <summary>
    /// The wait time for aerial objects to be triggered
    /// </summary>
    private const float DEFAULT_WAIT_TIME = 45.0f;
	
	/// <summary>
	/// The minimum objects on tracks
	/// </summary>
	private const float MINIMUM_OBJECTS_ON_TRACK = 6.0f;

	/// <summary>
	/// Maximum concurrent flying objects
	/// </summary>
	private const int MAX_CONCURENT_FLYING_OBJECTS = 3;

    /// <summary>
    /// The aerial objects
    /// </summary>
    protected List<AerialObject> m_AerialObjects = new List<AerialObject>();

    /// <summary>
    /// All store pack connected to there respective data needed for scoring.
    /// </summary>
    protected Dictionary<string, BuilderMode.StorePackData> m_BuilderStorePackDatas = new Dictionary<string, BuilderMode.StorePackData>();
    /// <summary>
    /// The spawn aerial object timer.
    /// </summary>
    protected Timer m_SpawnAerialObjectTimer = new Timer();

    /// <summary>
    /// Gets a value indicating whether this aerial objects controller is active.
    /// </summary>
    /// <value>
    /// <c>true</c> if this aerial objects controller is active; otherwise, <c>false</c>.
    /// </value>
    public bool IsActive
    {
        // Only a started timer that is not paused counts as active, so a paused controller reports
        // inactive even though its schedule is kept.
        get { return m_SpawnAerialObjectTimer.IsStarted && !m_SpawnAerialObjectTimer.IsPaused; }
    }

    // MonoBehaviour Functions
    /// <summary>
    /// Update this instance.
    /// </summary>
    protected virtual void Update()
    {
        // The spawn timer only advances here, so OnSpawnTimerDone fires from this object's Update
        // and never while the component is disabled.
        m_SpawnAerialObjectTimer.Update();
    }

    // Public Functions
    /// <summary>
    /// Initialize this instance. That means start spawn timer.
    /// </summary>
    public void Initialize(Dictionary<string, BuilderMode.StorePackData> storePackDatas)
    {
        // The dictionary is kept by reference, so item counts changed by the caller later are what
        // the next spawn check sees.
        m_BuilderStorePackDatas = storePackDatas;
        // The first flight is checked after 7 seconds rather than the usual 45, so a fresh session
        // gets a decoration early.
        StartSpawnTimer(FIRST_TIME_WAIT_TIME);
    }

    /// <summary>
    /// Starts the spawn timer.
    /// </summary>
    /// <param name='waitTime'>
    /// Wait time.
    /// </param>
    public void StartSpawnTimer(float waitTime = DEFAULT_WAIT_TIME)
    {
        // Stopping first makes a restart replace any running countdown instead of stacking a
        // second one.
        m_SpawnAerialObjectTimer.Stop();
        m_SpawnAerialObjectTimer.m_OnDone = OnSpawnTimerDone;
        m_SpawnAerialObjectTimer.IsHandlingPauseManager = true;
        m_SpawnAerialObjectTimer.Start(waitTime);
    }

    /// <summary>
    /// Stops all aerial objects.
    /// </summary>
    public void StopAllAerialObjects()
    {
        for(int aerialIndex = 0; aerialIndex < m_AerialObjects.Count; aerialIndex++)
        {
            if(m_AerialObjects[aerialIndex] != null && m_AerialObjects[aerialIndex].IsPlayingSequence)
            {
                m_AerialObjects[aerialIndex].StopSequence();
            }
        }
        
        m_SpawnAerialObjectTimer.Stop();
        m_SpawnAerialObjectTimer.m_OnDone = null;
    }

    // Protected Functions
    /// <summary>
    /// Called when spawn timer done.
    /// This method will find packs to spawn aerial objects
    /// </summary>
    protected virtual void OnSpawnTimerDone()
    {
        // The empty key is never in the dictionary, so the first pack always wins the first
        // comparison below and seeds the search.
        string storePackIDToSpawn = string.Empty;
        float nextSpawnTime = DEFAULT_WAIT_TIME;
        List<string> packs = m_BuilderStorePackDatas.Keys.ToList<string>();

        //Find store pack with most items
        for (int packIndex = 0; packIndex < packs.Count; packIndex++)
        {
            // Strictly greater keeps the earliest pack on a tie, for example two packs with 9
            // items each leaves the first one chosen.
            if (!m_BuilderStorePackDatas.ContainsKey(storePackIDToSpawn) || m_BuilderStorePackDatas[packs[packIndex]].m_ItemsOnGrid > m_BuilderStorePackDatas[storePackIDToSpawn].m_ItemsOnGrid)
            {
                storePackIDToSpawn = packs[packIndex];
            }
        }

		//If this pack has more than the minimum items and not too many objects are already flying
		if (AERIAL_OBJECT_PREFAB_LOCATIONS_PER_STORE_PACK.ContainsKey(storePackIDToSpawn)
			&& m_BuilderStorePackDatas[storePackIDToSpawn].m_ItemsOnGrid > MINIMUM_OBJECTS_ON_TRACK
			&& GetNumberOfPlayingAerialObjects() < MAX_CONCURENT_FLYING_OBJECTS) {
			
            PlayNewSequence(storePackIDToSpawn);
        }
        else
        {
            // When nothing spawns the timer is rerun with its last duration, so after the 7 second
            // first wait the checks keep coming every 7 seconds until a spawn happens.
            nextSpawnTime = m_SpawnAerialObjectTimer.StartTime;
        }

        // The timer is rearmed on every pass, spawn or not, so checks continue until
        // StopAllAerialObjects clears the callback.
        m_SpawnAerialObjectTimer.Stop();
        m_SpawnAerialObjectTimer.m_OnDone = OnSpawnTimerDone;
        m_SpawnAerialObjectTimer.IsHandlingPauseManager = true;
        m_SpawnAerialObjectTimer.Start(nextSpawnTime);
    }

    /// <summary>
    /// Plays the new sequence.
    /// </summary>
    /// <param name='packId'>
    /// Pack ID of aerial object prefab to find
    /// </param>
    protected virtual void PlayNewSequence(string packId)
    {
        AerialObject aerialObjectToPlay = null;

        // Let's find currently stopped aerial object with same packId
        for (int aerialIndex = 0; aerialIndex < m_AerialObjects.Count; aerialIndex++)
        {
            // The loop does not break, so the last idle object for the pack is reused; this keeps
            // one instance per pack until they are all busy.
            if (m_AerialObjects[aerialIndex].AssociatedPackName == packId && !m_AerialObjects[aerialIndex].IsPlayingSequence)
            {
                aerialObjectToPlay = m_AerialObjects[aerialIndex];
            }
        }

        //If we didn't found object with same packId, instantiate the new one
        if (aerialObjectToPlay == null)
        {
            // A new instance is only made when every object for this pack is already flying, so
            // the list grows to at most the number playing at once, which the cap limits to 3.
            aerialObjectToPlay = Object.Instantiate(Resources.Load<AerialObject>(AERIAL_OBJECT_PREFAB_LOCATIONS_PER_STORE_PACK[packId]));

            // Assign associated pack name and add to list
            aerialObjectToPlay.AssociatedPackName = packId;
            // Keeping world position lets the prefab's own placement stand while it follows this
            // controller in the hierarchy.
            aerialObjectToPlay.transform.SetParent(transform, true);
            m_AerialObjects.Add(aerialObjectToPlay);
        }
            
        aerialObjectToPlay.PlaySequence();
    }

    /// <summary>
    /// Gets currently playing aerial objects.
    /// </summary>
    /// <returns>
    /// The count.
    /// </returns>
    protected int GetNumberOfPlayingAerialObjects()
    {
        int numberOfPlayingObjects = 0;
        
        // Unlike StopAllAerialObjects this does not skip null entries, so destroying a listed
        // object elsewhere would break the count.
        for (int aerialIndex = 0; aerialIndex < m_AerialObjects.Count; aerialIndex++)
        {
            if (m_AerialObjects[aerialIndex].IsPlayingSequence)
            {
                numberOfPlayingObjects++;
            }
        }
        
        return numberOfPlayingObjects;
    }
}
