/*
 * Registers a placed weather object with the current builder's weather controller and unregisters
 * it on removal. It exposes its weather type and the mesh used as the particle emitter.
 */
using UnityEngine;

public class WeatherComponent : GridObjectComponent {
    [SerializeField]
    protected GameEnums.eWeatherType m_WeatherType;

    [SerializeField]
    protected MeshFilter m_ParticleEmitterMesh; public MeshFilter ParticuleEmitterMesh { get { return m_ParticleEmitterMesh; } }
    public GameEnums.eWeatherType WeatherType { get { return m_WeatherType; } }

    public override void OnGridObjectPlaced(GridHandler gridHandler) {
        base.OnGridObjectPlaced(gridHandler);

        // Like removal, this does nothing when no builder mode exists.
        if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().WeatherController != null) {
            ToolProvider.GetCurrentBuilderMode().WeatherController.AddToWeather(this);
        }
    }

    /// <summary>
    /// Unregisters after the base removal, mirroring the registration in OnGridObjectPlaced.
    /// </summary>
    public override void OnGridObjectRemoved(GridHandler gridHandler) {
        base.OnGridObjectRemoved(gridHandler);

        if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().WeatherController != null)
        {
            ToolProvider.GetCurrentBuilderMode().WeatherController.RemoveToWeather(this);
        }
    }
}
