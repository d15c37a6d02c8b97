using UnityEngine;
using System.Collections.Generic;
using ResourceAssetLoader;
using TelraTia.Extensions;

/// <summary>
/// Weather controller.
/// Entry point of the weather, loading the wheather, adding and remove component, initiation.
/// </summary>
[RequireComponent(typeof(Loader))]
public class WeatherController : MonoBehaviour
{
    [SerializeField]
    Loader                              m_WeatherLoader;
    protected bool                      m_CanPlayParticles  = true;
    Dictionary<GameEnums.eWeatherType, Weather> m_Weathers  = new Dictionary<GameEnums.eWeatherType, Weather>();

    //
    // Methods
    //	
    /// <summary>
    /// Behaviour engine: Destroy
    /// </summary>
    protected void OnDestroy()
    {
        if ( m_Weathers != null )
        {
	    	m_Weathers.Clear();
            m_Weathers = null;
        }
    }

    /// <summary>
    /// Disable the weather effects
    /// </summary>
    public void Disable(bool clearParticles = true)
    {
        m_CanPlayParticles = false;
        this.StopWeatherEffects(clearParticles);
    }

    /// <summary>
    /// Enable the weather effects
    /// </summary>
    public void Enable(bool playParticles = true)
    {
        m_CanPlayParticles = true;
        if (playParticles)
        {
            PlayParticulesEffect();
        }
    }

    /// <summary>
    /// Add a terrain to the weather
    /// </summary>
    /// <param name="terrain">Terrain.</param>
    public void AddToWeather(WeatherComponent terrain)
    {
        if( terrain != null )
        {   
            if ( m_Weathers.ContainsKey(terrain.WeatherType) == false )
            {
                // The first piece of a weather type loads that weather's prefab as a child; later
                // pieces of that type reuse it.
                GameObject weatherObject = m_WeatherLoader.LoadAndAssignAssetAsChildren( terrain.WeatherType.ToString().EnumToAssetName(), transform );
                Weather weather = weatherObject.GetComponent<Weather>();
                m_Weathers.Add(terrain.WeatherType, weather);
            }

            // Runs for new and existing weathers alike; duplicates are filtered inside Weather.
            m_Weathers[terrain.WeatherType].AddToWeather(terrain);

            if( m_CanPlayParticles == true )
            {
                PlayParticulesEffect();
            }
        }
    }

    /// <summary>
    /// Remove a terrain to the weather
    /// </summary>
    /// <param name="terrain">Terrain.</param>
    public void RemoveToWeather(WeatherComponent terrain)
    {
        if( terrain != null && m_Weathers.ContainsKey(terrain.WeatherType) == true )
        {   
            // Each Weather object stays in the dictionary even when its last piece is removed;
            // Play then stops it.
            m_Weathers[terrain.WeatherType].RemoveToWeather(terrain);
        }

        // Replays every weather so one whose last piece was removed is stopped.
        if (m_CanPlayParticles == true)
        {
            PlayParticulesEffect();
        }
    }

    /// <summary>
    /// Play the weather efect
    /// </summary>
    public void PlayParticulesEffect()
    {
        // While a blueprint build is not fully placed, all weather is stopped and cleared instead
        // of played.
        if (BlueprintController.IsInstanceNull == false && GetComponentInParent<BuilderMode>().IsBlueprint && BlueprintController.Instance.AreAllObjectsPlaced == false)
        {
            StopWeatherEffects(true);
        }
        else
        {
            // Plays every weather type known so far, not only the one that changed.
            foreach (GameEnums.eWeatherType weather in m_Weathers.Keys)
            {
                m_Weathers[weather].Play();
            }
        }
    }

    public void StopWeatherEffects(bool clearParticles)
    {
        foreach (GameEnums.eWeatherType weather in m_Weathers.Keys)
        {
            m_Weathers[weather].Stop(clearParticles);
        }
    }
}
