/*
 * Runs one particle system that emits from the merged meshes of the WeatherComponent objects added
 * to it. Adding or removing a component marks the emitter for rebuild, and the next Play merges
 * their meshes into one emission shape. It also sets the emission rate to the base rate times the
 * component count. Unless m_AlwaysPlay is set, a timer ticked from Update switches the particles
 * on or off every 10 to 20 seconds while components remain. Stop halts both the particles and the
 * timer, and can clear live particles.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Weather behaviour.
/// Handle weather components.   
/// </summary>
[ExecuteInEditMode]
public class Weather : MonoBehaviour
{
    /// <summary>
    /// Init, Play, Stop and the timer callback all use this without a null check, so it must be
    /// assigned.
    /// </summary>
    [SerializeField]
    protected ParticleSystem            m_ParticuleSystem;
    /// <summary>
    /// Start reads this once to decide whether to hook the timer; Update and Play read it again
    /// each time.
    /// </summary>
    [SerializeField]
    protected bool                      m_AlwaysPlay            = false;
    /// <summary>
    /// An add sets this to true and a removal sets it to false. While it is false, Play neither
    /// starts the particles nor restarts the timer.
    /// </summary>
    protected bool                      m_ForcePlay             = false;
    /// <summary>
    /// With DURATION_RANDOMNESS at 5, each timer interval is drawn from 10 to 20 seconds.
    /// </summary>
    protected float                     DURATION                = 15f;
    protected float                     DURATION_RANDOMNESS     = 5f;
    [SerializeField]
    protected float                     m_BaseEmissionRate      = 10f;
    protected List<WeatherComponent>    m_WeatherComponents     = new List<WeatherComponent>();
    /// <summary>
    /// Marks the merged mesh as out of date, so it is rebuilt on the next Play rather than on every
    /// add or remove.
    /// </summary>
    protected bool                      m_NeedInit              = true;
    protected Timer                     m_DurationTimer         = new Timer(0f);

    //
    // Methods
    //	
    /// <summary>
    /// Behaviour engine: Start
    /// </summary>
    protected void Start()
    {
        m_NeedInit = true;

        if( m_AlwaysPlay == false )
        {
            // The callback is hooked only for cycling weather; always-playing weather never starts
            // the timer.
            m_DurationTimer.m_OnDone += OnDurationTimerDone;
            m_DurationTimer.IsHandlingPauseManager = true;
        }
    }

    /// <summary>
    /// Behaviour engine: Destroy
    /// </summary>
    protected void OnDestroy()
    {
        if ( m_WeatherComponents != null )
        {
	    	m_WeatherComponents.Clear();
            m_WeatherComponents = null;
        }
    }

    /// <summary>
    /// Behaviour engine: Update
    /// </summary>
    protected void Update()
    {
        if( m_AlwaysPlay == false )
        {
            // The timer moves forward only here, once per frame.
            m_DurationTimer.Update();
        }
    }

    /// <summary>
    /// Init the systeme
    /// </summary>
    protected virtual void Init(Mesh meshEmiter)
    {
        // The shape and emission modules are struct handles onto the particle system, so setting
        // fields on these local copies takes effect.
        ParticleSystem.ShapeModule shapeParticuleSystem = m_ParticuleSystem.shape;
        shapeParticuleSystem.mesh = meshEmiter;

        ParticleSystem.EmissionModule emissionParticuleSystem = m_ParticuleSystem.emission;
        emissionParticuleSystem.rateOverTime = m_BaseEmissionRate * m_WeatherComponents.Count;
    }

    /// <summary>
    /// Add a component to the weather
    /// </summary>
    /// <param name="weatherComponent">Weather component.</param>
    public void AddToWeather(WeatherComponent weatherComponent)
    {
        // Adding a component twice is ignored and does not trigger a rebuild.
        if( m_WeatherComponents.Contains(weatherComponent) == false )
        {
            m_WeatherComponents.Add( weatherComponent );
            m_NeedInit = true;
            m_ForcePlay = true;
        }
    }

    /// <summary>
    /// Remove a component to the weather
    /// </summary>
    /// <param name="weatherComponent">Weather component.</param>
    public void RemoveToWeather(WeatherComponent weatherComponent)
    {
        if( m_WeatherComponents.Contains(weatherComponent) == true )
        {
            m_WeatherComponents.Remove( weatherComponent );
            m_NeedInit = true;
            m_ForcePlay = false;
        }
    }

    /// <summary>
    /// Play the weather
    /// </summary>
    public void Play()
    {
        // The mesh is rebuilt only when the set of components has changed since the last Play.
        if( m_NeedInit == true )
        {
            Init(CombineMesh());
            m_NeedInit = false;
        }

        // With no components left, Play stops the particles without clearing them, so live
        // particles are left in place rather than wiped.
        if (m_WeatherComponents.Count > 0)
        {
            if ( m_ForcePlay == true )
            {
                m_ParticuleSystem.Play();

                if (m_AlwaysPlay == false)
                {
                    // Each forced play starts a new random interval, replacing any interval
                    // already running.
                    RestartDurationTimer();
                }
            }
        }
        else
        {
            Stop(false);
        }
    }

    public void Stop(bool clearParticles)
    {
        m_ParticuleSystem.Stop();

        // Stopping the timer too ends the on-off cycle until a later forced Play restarts it.
        m_DurationTimer.Stop();

        if( clearParticles == true )
        {
            m_ParticuleSystem.Clear();
        }
    }

    /// <summary>
    /// Combine Mesh of all components
    /// </summary>
    protected Mesh CombineMesh()
    {
        // Returns null when empty, and Init then assigns that null as the shape mesh.
        if (m_WeatherComponents.Count <= 0)
        {
            return null;
        }
        
        Mesh sourceMesh = new Mesh();

        CombineInstance combineInstanceTemp;
        List<CombineInstance> combineInstances = new List<CombineInstance>();

        for ( int i = 0; i < m_WeatherComponents.Count; i++ )
        {
            // Entries that are null or have no emitter mesh are skipped and add nothing to the
            // merged mesh.
            if ( m_WeatherComponents[i] != null && m_WeatherComponents[i].ParticuleEmitterMesh != null )
            {
                combineInstanceTemp             = new CombineInstance();
                combineInstanceTemp.subMeshIndex= 0;
                combineInstanceTemp.mesh        = m_WeatherComponents[i].ParticuleEmitterMesh.sharedMesh;
                // localToWorldMatrix bakes each emitter's world placement into the merged
                // vertices, so the combined mesh is in world space.
                combineInstanceTemp.transform   = m_WeatherComponents[i].ParticuleEmitterMesh.transform.localToWorldMatrix;
                
                combineInstances.Add(combineInstanceTemp);
            }
        }

        sourceMesh.CombineMeshes(combineInstances.ToArray());

        return sourceMesh;
    }

    protected void OnDurationTimerDone()
    {
        // Each time the timer fires it flips the state: playing particles stop, stopped ones
        // start.
        if( m_ParticuleSystem.isPlaying == true )
        {
            m_ParticuleSystem.Stop();
        }
        else
        {
            m_ParticuleSystem.Play();
        }

        // If every component is gone, no new interval starts and the particles stay as this flip
        // left them.
        if ( m_WeatherComponents.Count > 0 )
        {
            RestartDurationTimer();
        }
    }

    protected void RestartDurationTimer()
    {
        // Random.Range with floats can return both ends: DURATION 15 and DURATION_RANDOMNESS 5
        // give 10 to 20 seconds.
        m_DurationTimer.Start( Random.Range(DURATION - DURATION_RANDOMNESS, DURATION + DURATION_RANDOMNESS) );
    }
}
