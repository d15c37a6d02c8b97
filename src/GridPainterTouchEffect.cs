using System.Collections.Generic;
using TelraTia.Extensions;
using UnityEngine;

/// <summary>
/// Implements (in a somewhat hacky way) the particle effect that mimics "painting" with the background
/// (terrain) grid.  It mostly uses the particle effect of whatever terrain you're trying to paint over (
/// although in a couple of cases it keeps track of multiple particle effects to display.)  It also tries to
/// assign a decent (guess) of what the "paint color" is going to be.
/// 
/// Couple of things to note about the particle effect workaround going on here:
/// 
///     -   This effect is somewhat unreliable in the edge-case of repeatedly tapping the same spot on the 
///         the grid.  The particle effect can get stuck showing persistently on the terrain.  I didn't
///         do a full inspection of why this happens – currently (2021/07/27), instantiating the terrain
///         from the cached prefab doesn't cause an issue because "new" particle effects that are inserted
///         into the scene each time the player taps the grid have fewer opportunities for sticking around.
///     
///     -   We also fudge and use limited post-"Play()" copies of particle effects elsewhere in the game to
///         give the effect of the grid emitting particles, instead of the particle effect just "living"
///         halfway in the ground.
/// </summary>
public class GridPainterTouchEffect : MonoBehaviour
{
    /// <summary>
    /// Maps a terrain id to the Resources path of the particle prefab shown while painting over it.
    /// An id that isn't listed here gets no new particle system in UpdateEffect, and whatever
    /// system was last active stays assigned to m_Particles.
    /// </summary>
    private static readonly Dictionary<string, string> TERRAIN_ID_TO_PARTICLES_PATH = new Dictionary<string, string>
    {
        {"ShortGreenGrass", "Prefabs/GridPainter/GreenGrassParticles"}, // A

        {"LongDarkGrass", "Prefabs/GridPainter/LongGrassParticles" },

        {"Water", "Prefabs/GridPainter/WaterParticles" }, 

        {"Wasteland", "Prefabs/GridPainter/WastelandParticles" },  // D

        {"Lava", "Prefabs/GridPainter/LavaParticles" },

        {"WhiteSnow", "Prefabs/GridPainter/WhiteSnowParticles" },

        {"Ice", "Prefabs/GridPainter/IceParticles" },   // G

        {"DeadLeaves", "Prefabs/GridPainter/DeadLeavesParticles" },

        {"GreenSwamp", "Prefabs/GridPainter/GreenSwampParticles" },

        {"Sand", "Prefabs/GridPainter/SandParticles" }, // J

        {"BeachWater", "Prefabs/GridPainter/BeachWaterParticles" },

        {"Asphalt", "Prefabs/GridPainter/AsphaltParticles" },   // L

        { "Cobblestone", "Prefabs/GridPainter/CobbleStoneParticles" }, 
    };
    [Header("Components")]
    [SerializeField] private TrailRenderer m_TrailRenderer = null;
    [SerializeField] private ParticleSystem m_Particles = null;
    /// <summary>
    /// Filled in Awake from the serialized colors below, so the Inspector values are read only
    /// once. Changing a color at runtime won't reach this map.
    /// </summary>
    private Dictionary<string, Color> m_TerrainIdToColor = new Dictionary<string, Color>();
    /// <summary>
    /// One instance per terrain id, created on first use and kept as a child of this effect.
    /// Switching back to an id reuses that instance and doesn't load the prefab again.
    /// </summary>
    private Dictionary<string, ParticleSystem> m_CachedParticleSystems = new Dictionary<string, ParticleSystem>();

    [Header("TrailColors")]
    [SerializeField] private Color m_ShortGreenGrassColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_LongDarkGrassColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_Water_Color = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_WastelandColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_LavaColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_WhiteSnowColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_IceColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_DeadLeavesColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_GreenSwampColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_SandColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_BeachWaterColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_AsphaltColor = new Color(0f, 0f, 0f, 0f);
    [SerializeField] private Color m_CobblestoneColor = new Color(0f, 0f, 0f, 0f);

    [Header("Brush Components")]
    [SerializeField] private Transform m_BrushContainer = null;
    [SerializeField] private BudgeSprite m_BrushPaitSprite = null;

    private static readonly Vector3 BRUSH_CONTAINER_OFFSET = new Vector3(15f, 50f, -15f);

    private void Awake()
    {
        // Copies the material so that setting the trail color through sharedMaterial in
        // UpdateEffect only tints this renderer. Without the copy it would change the shared asset
        // and every other renderer using it.
        m_TrailRenderer.material = new Material(m_TrailRenderer.material);

        // The keys must match TERRAIN_ID_TO_PARTICLES_PATH and the ids passed to UpdateEffect. A
        // missing key leaves the trail and brush in their previous color.
        m_TerrainIdToColor = new Dictionary<string, Color>
        {
            {"ShortGreenGrass", m_ShortGreenGrassColor },
            {"LongDarkGrass", m_LongDarkGrassColor },

            {"Water", m_Water_Color },
            {"Wasteland", m_WastelandColor },
            {"Lava", m_LavaColor },

            {"WhiteSnow", m_WhiteSnowColor },
            {"Ice", m_IceColor },
            {"DeadLeaves", m_DeadLeavesColor },

            {"GreenSwamp", m_GreenSwampColor },
            {"Sand", m_SandColor },
            {"BeachWater", m_BeachWaterColor },

            {"Asphalt", m_AsphaltColor },
            {"Cobblestone",  m_CobblestoneColor}
        };
    }
    
    
    /// <summary>
    /// Default grid painting effect.
    /// 
    /// Begins emitting particles (without an extra update call to set the correct terrain color) and
    /// moves the particle emitter to the passed coordinates.  Typically called when the player begins
    /// tapping a new spot on the grid.
    /// </summary>
    /// <param name="position">Screen coordinates of where to paint.</param>
    public void ActivateEffect(Vector3 position)
    {
        // Moves the effect before playing it, so the first particles spawn at the touch point and
        // not where the last stroke ended.
        MoveEffect(position);
        // Only starts the system when it isn't already playing. Calling Play again on every tap
        // would restart the emission.
        if (m_Particles != null && !m_Particles.isPlaying)
            m_Particles.Play(true);

        m_BrushContainer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Basic "push" in the direction of the screen position, as if the particle emitter is growing with
    /// each swipe finger.
    /// </summary>
    /// <param name="screenPosition">Screen coordinates of where to "paint."</param>
    public void MoveEffect(Vector3 screenPosition)
    {
        // Converts through the GUI camera, so positions are treated as screen coordinates seen by
        // that camera.
        Vector3 worldPosition = CameraManager.Instance.GUICamera.ScreenToWorldPoint(screenPosition);
        // Forces a fixed depth. This keeps the effect on a constant plane in front of the GUI
        // camera, whatever depth the screen position carried.
        worldPosition.z = 10f;
        transform.position = worldPosition;
        // The brush sprite sits at a fixed offset from the touch point. For example, a touch at
        // world (100, 200, 10) puts the brush at (115, 250, -5).
        m_BrushContainer.position = worldPosition + BRUSH_CONTAINER_OFFSET;
    }

    /// <summary>
    /// Method to switch between the different particle effects (represented by the terrain ids that they
    /// mimic) and updates the effect particle emitter to match the desired particle effect / color.
    /// </summary>
    /// <param name="newId">The terrain id to mimic.</param>
    public void UpdateEffect(string newId)
    {
        // Stops the old system and clears the trail before switching, so the previous terrain's
        // particles and trail color don't carry over. This also hides the brush until
        // ActivateEffect runs again.
        StopEffect();
        
        //If we've already generated (instantiated) the desired particle, use that
        if (m_CachedParticleSystems.ContainsKey(newId))
        {
            m_Particles = m_CachedParticleSystems[newId];
        }

        //Otherwise we need to load and copy the effect of the matching terrain
        else if (TERRAIN_ID_TO_PARTICLES_PATH.ContainsKey(newId))
        {
            ParticleSystem grassParticlesPrefab = Resources.Load<ParticleSystem>(TERRAIN_ID_TO_PARTICLES_PATH[newId]);
            ParticleSystem newSystem = Instantiate(grassParticlesPrefab);
            newSystem.transform.SetParent(transform, false);
            // Sits 5 units toward the camera from the effect's origin, so the particles render in
            // front of the brush plane.
            newSystem.transform.localPosition = Vector3.zero + (Vector3.forward * -5f);
            
            m_CachedParticleSystems.Add(newId, newSystem);
            m_Particles = newSystem;
        }
        
        //If we're able to find a color off of the Id, we "assume" the terrain we're painting over is going
        //to be that color; recolor the trail renderer and the brush effect sprite to match
        if (m_TerrainIdToColor.ContainsKey(newId))
        {
            Color color = m_TerrainIdToColor[newId];
            // Alpha is always overridden to 0.8, so the alpha set on the serialized colors has no
            // effect here.
            color.a = 0.8f;
            m_TrailRenderer.sharedMaterial.color = color;
            m_BrushPaitSprite.color = color;
        }
    }
    
    /// <summary>
    /// Default call for stopping the particle effect (resetting particle emitter) and clearing the visual
    /// trail rendering.  Turns off the "paint brush" that we also render.
    /// </summary>
    public void StopEffect()
    {
        // Each side is checked for null on its own. m_Particles stays null until the first
        // UpdateEffect unless it is assigned in the Inspector.
        if (m_Particles != null) m_Particles.Stop(true);
        if (m_TrailRenderer != null) m_TrailRenderer.Clear();
        m_BrushContainer.gameObject.SetActive(false);
    }
}
