/*
 * Drives the scene's day/night ambience and fades the ocean and skybox in and out between game
 * modes. Init copies the serialized presets into a dictionary keyed by light type, clones the
 * skybox and ocean materials so they can be changed at runtime, gathers night-time switches from
 * the current builder mode, and snaps to day lighting in build mode. SetToLight builds one DOTween
 * sequence that moves light, skybox, ambient, ocean, background and terrain from the last finished
 * preset to the new one, and blocks further transitions until OnTransitionDone records it.
 * OnGameModeSwitch tweens a separate opacity, m_CurrentAlpha, which the ocean color updates reuse
 * as alpha so a light change and a fade don't overwrite each other. Night ambience and fireworks
 * loops are started and stopped through AudioManager by tag.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;


public class AmbienceController : MonoBehaviour
{
    public enum eLightType
    {
        DAY,
        NIGHT
    }

    /// <summary>
    /// Set with Shader.SetGlobalColor and Shader.SetGlobalFloat in UpdateTerrainColors, so every
    /// shader reading these global properties follows the terrain tint and glow together.
    /// </summary>
    public const string CUSTOM_SHADER_NIGHT_COLOR_KEY = "_NightColor";
    public const string CUSTOM_SHADER_GLOW_VALUE_KEY = "_GlowIntensity";
    /// <summary>
    /// Start of the intro rotation in Init; it shares its Z angle with the final rotation, so only
    /// X and Y swing during the intro.
    /// </summary>
    protected static readonly Vector3 DIRECTIONAL_LIGHT_INITIAL_LOCAL_ROTATION = new Vector3(58.6f, 22f, 329.36f);
    protected static readonly Vector3 DIRECTIONAL_LIGHT_FINAL_LOCAL_ROTATION = new Vector3(71.17f, 327.09f, 329.36f);
    protected const string SKYBOX_BLEND_KEY = "_Blend1";
    protected const string NIGHT_AMBIENCE_TAG = "NightAmbienceLoopSFX";
    protected const string FIREWORKS_SFX_TAG = "FireworksSFXTag";
    protected const string OCEAN_MATERIAL_NAME = "GlitterOcean";
    protected const string OCEAN_NOISE_COLOR = "_NoiseColor";
    protected const string OCEAN_COLOR = "_Color";
    protected const string OCEAN_TEXTURE_COLOR = "_TextureColor";
    /// <summary>
    /// Given to the cloned ocean material in Init; Unity's Transparent queue starts at 3000, so the
    /// ocean renders just before ordinary transparent objects.
    /// </summary>
    protected const int OCEAN_RENDER_QUEUE = 2999;

    /// <summary>
    /// Invoked when a mode switch tween ends at full opacity, that is after fading in; never called
    /// when the fade ends at 0.
    /// </summary>
    public Action m_OnTransitionToNavigationModeDone;

    [SerializeField]
    protected Light m_CurrentLight;
    [SerializeField]
    protected float m_AnimationDuration = 0.5f;
    [Header("Lighting")]
    [SerializeField]
    protected List<LightData> m_LightDatas = new List<LightData>();

    [Header("Ocean")]
    [SerializeField]
    protected Renderer m_OceanRenderer;
    [SerializeField]
    protected List<ParticleSystem> m_ShoresIPad;
    [SerializeField]
    protected List<ParticleSystem> m_ShoresIPhone;

    [Header("SkyBox")]
    [SerializeField]
    protected Transform m_SkyBoxContainer;
    [SerializeField]
    protected List<Renderer> m_SkyboxRenderers;

    [Header("Terrain")]
    [SerializeField]
    protected Color m_TerrainDayColor;
    [SerializeField]
    protected Color m_TerrainNightColor;

    [Header("Fireworks")]
    [SerializeField]
    protected ParticleSystem m_FireworksBattery;



    /// <summary>
    /// Points at the iPad or iPhone list once Init has run; it is null before that, so
    /// OnGameModeSwitch must not run earlier, while ForceStopWaves checks for null.
    /// </summary>
    protected List<ParticleSystem> m_CurrentShoreParticles;
    /// <summary>
    /// One cloned material per distinct source material name; every entry carries the same blend
    /// value, so index 0 stands for all of them.
    /// </summary>
    protected List<Material> m_SkyBoxMaterials = new List<Material>();
    protected Dictionary<eLightType, LightData> m_Lights = new Dictionary<eLightType, LightData>();
    protected List<NightTimeSwitch> m_NightTimeSwitches = new List<NightTimeSwitch>();

    protected Tweener m_AmbienceOpacityTween;
    /// <summary>
    /// Shared by SetToLight and SetInPayoffMode; starting either kills the sequence already
    /// running.
    /// </summary>
    protected Sequence m_LightAnimSequence;

    /// <summary>
    /// Cleared when a SetToLight sequence starts and set again only in OnTransitionDone, so
    /// SetToLight calls made during an animation are dropped, not queued.
    /// </summary>
    protected bool m_CanDoLightTransition = true;
    protected eLightType m_CurrentLightType;
    protected LightData m_CurrentLightData;
    /// <summary>
    /// Preset of the last finished transition; null until one completes, which makes the first
    /// SetToLight apply ambient, background, ocean and terrain at once instead of lerping from a
    /// missing start.
    /// </summary>
    protected LightData m_LastLightData;

    /// <summary>
    /// Opacity of ocean and skybox from 0 to 1, written only by UpdateAmbienceOpacity and copied
    /// into ocean alpha by the color updates.
    /// </summary>
    protected float m_CurrentAlpha;


    /// <summary>
    /// Kills tweens and empties collections; audio loops are stopped only while AudioManager still
    /// exists, and the handler added by InitializeDelegates is removed if a GameUIController is
    /// found.
    /// </summary>
    protected void OnDestroy()
    {
        m_OnTransitionToNavigationModeDone = null;

        if (m_SkyBoxMaterials != null)
        {
            m_SkyBoxMaterials.Clear();
            m_SkyBoxMaterials = null;
        }

        if (m_Lights != null)
        {
            m_Lights.Clear();
            m_Lights = null;
        }

        if (m_NightTimeSwitches != null)
        {
            m_NightTimeSwitches.Clear();

            m_NightTimeSwitches = null;
        }

        if (m_AmbienceOpacityTween != null)
        {
            m_AmbienceOpacityTween.Kill();
            m_AmbienceOpacityTween = null;
        }

        if (m_LightAnimSequence != null)
        {
            m_LightAnimSequence.Kill();

            m_LightAnimSequence = null;
        }

        if (!AudioManager.IsInstanceNull && AudioManager.Instance.IsLoopingSFXPlaying(NIGHT_AMBIENCE_TAG))
        {
            AudioManager.Instance.StopLoopingSFX(NIGHT_AMBIENCE_TAG);
        }

        GameUIController gameUIController = ToolProvider.GetGameUIController();
        if (gameUIController != null)
        {
            gameUIController.m_OnModeSwitch -= OnGameModeSwitch;
        }

        StopFireworks();
    }

    /// <summary>
    /// Must run before the other public methods. Order matters: skybox materials must exist before
    /// SetToLight reads their blend, switches must be gathered before SetToLight switches them, and
    /// SetToLight must set m_CurrentLightData before SetToMode reads its noise alpha. Calling Init
    /// twice throws on the repeated dictionary keys.
    /// </summary>
    public void Init(bool playIntroSequence = false, float introDuration = 0f)
    {
        for (int i = 0; i < m_LightDatas.Count; i++)
        {
            m_Lights.Add(m_LightDatas[i].m_ID, m_LightDatas[i]);
        }

        InitializeSkyBox();

        // Gives this renderer its own material copy so later SetColor calls on sharedMaterial
        // reach only this ocean.
        m_OceanRenderer.sharedMaterial = new Material(m_OceanRenderer.material);
        m_OceanRenderer.sharedMaterial.name = OCEAN_MATERIAL_NAME;
        m_OceanRenderer.sharedMaterial.renderQueue = OCEAN_RENDER_QUEUE;

        FillNightTimeSwitchList();

        // On this first call m_LastLightData is null, so only light color, intensity and skybox
        // blend are tweened; the rest is applied directly.
        SetToLight(eLightType.DAY);
        SetToMode(GameEnums.eGameMode.BUILD_MODE);

        // Both shore sets are stopped before one is chosen, so the set not matching the layout
        // never plays.
        for (int i = 0; i < m_ShoresIPad.Count; i++)
        {
            m_ShoresIPad[i].Stop();
        }

        for (int i = 0; i < m_ShoresIPhone.Count; i++)
        {
            m_ShoresIPhone[i].Stop();
        }

        if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
        {
            m_CurrentShoreParticles = m_ShoresIPad;
        }
        else
        {
            m_CurrentShoreParticles = m_ShoresIPhone;
        }

        if (playIntroSequence)
        {
            m_CurrentLight.transform.localEulerAngles = DIRECTIONAL_LIGHT_INITIAL_LOCAL_ROTATION;
            // Fast takes the shortest angular path; with introDuration 3 the light sweeps linearly
            // to the final angles in 3 seconds.
            m_CurrentLight.transform.DOLocalRotate(DIRECTIONAL_LIGHT_FINAL_LOCAL_ROTATION, introDuration, RotateMode.Fast).SetEase(Ease.Linear);
        }
        else
        {
            m_CurrentLight.transform.localEulerAngles = DIRECTIONAL_LIGHT_FINAL_LOCAL_ROTATION;
        }
    }

    /// <summary>
    /// Kept apart from Init because it needs a GameUIController; each call adds the handler again,
    /// so call it once.
    /// </summary>
    public void InitializeDelegates()
    {
        GameUIController gameUIController = ToolProvider.GetGameUIController();
        gameUIController.m_OnModeSwitch += OnGameModeSwitch;
    }

    /// <summary>
    /// Toggles day and night when there is no builder mode, no UI controller, or when the builder
    /// mode has an AmbienceController and the game is not in AR mode; in AR with both present
    /// nothing changes. The toggle goes through SetToLight, so it is dropped while a transition
    /// runs.
    /// </summary>
    public void Switch()
    {
        BuilderMode currentBuilderMode = ToolProvider.GetCurrentBuilderMode();
        GameUIController gameUIController = ToolProvider.GetGameUIController();

        if (!currentBuilderMode 
            || !gameUIController 
            || (
                currentBuilderMode
                && currentBuilderMode.AmbienceController
                && gameUIController
                && gameUIController.GameMode != GameEnums.eGameMode.AR_MODE
               )
           )
        {
            if (m_CurrentLightType == eLightType.DAY)
            {
                SetToLight(eLightType.NIGHT);
            }
            else
            {
                SetToLight(eLightType.DAY);
            }
        }
    }

    /// <summary>
    /// Reuses the mode switch path: navigation mode fades ocean and skybox in, build mode below
    /// fades them out.
    /// </summary>
    public void ShowOceanAndSkyBox()
    {
        OnGameModeSwitch(GameEnums.eGameMode.NAVIGATION_MODE);
    }

    public void HideOceanAndSkyBox()
    {
        OnGameModeSwitch(GameEnums.eGameMode.BUILD_MODE);
    }

    public void ForceStopWaves()
    {
        if (m_CurrentShoreParticles != null)
        {
            for (int i = 0; i < m_CurrentShoreParticles.Count; i++)
            {
                // StopEmittingAndClear also removes particles already alive, unlike the plain Stop
                // used in Init.
                m_CurrentShoreParticles[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }

    /// <summary>
    /// Applies a preset with no tween and passes true to each switch. It leaves m_LastLightData and
    /// m_CanDoLightTransition untouched, and checks the night ambience loop even when the type has
    /// no preset.
    /// </summary>
    public void SetToLightInstantly(eLightType lightType)
    {
        if (m_Lights.ContainsKey(lightType))
        {
            m_CurrentLightType = lightType;
            m_CurrentLightData = m_Lights[lightType];

            m_CurrentLight.color = m_CurrentLightData.m_TargetColor;
            m_CurrentLight.intensity = m_CurrentLightData.m_LightIntensity;
            UpdateSkyBoxBlending(m_CurrentLightData.m_SkyBoxBlendValue);
            RenderSettings.ambientLight = m_CurrentLightData.m_AmbientLightColor;

            UpdateOceanColor();

            ToolProvider.SharedCameraBackgroundMaterial.color = m_CurrentLightData.m_BackgroundColor;


            for (int i = 0; i < m_NightTimeSwitches.Count; i++)
            {
                m_NightTimeSwitches[i].Switch(lightType, true);
            }

            // Terrain ratio is fixed at 0 for day and 1 for night, the end values of the tween in
            // SetToLight.
            UpdateTerrainColors(m_CurrentLightType == eLightType.DAY ? 0f : 1f);
        }

        TryPlayNightAmbienceSFX();
    }

    /// <summary>
    /// Duplicates are ignored; a new switch is initialized with the current light type and
    /// animation duration.
    /// </summary>
    public void AddNightTimeSwitch(NightTimeSwitch nightTimeSwitch)
    {
        if (!m_NightTimeSwitches.Contains(nightTimeSwitch))
        {
            m_NightTimeSwitches.Add(nightTimeSwitch);

            nightTimeSwitch.Init(m_CurrentLightType, m_AnimationDuration);
        }
    }

    public void DisableShadows()
    {
        m_CurrentLight.shadows = LightShadows.None;
    }

    public void EnableLight()
    {
        m_CurrentLight.enabled = true;
    }

    public void DisableLight()
    {
        m_CurrentLight.enabled = false;
    }
    
    /// <summary>
    /// Fades ocean and skybox in, starts fireworks and animates toward the night preset. It sets
    /// m_CurrentLightData without changing m_CurrentLightType and does not check
    /// m_CanDoLightTransition; with no last preset only the skybox blend is animated.
    /// </summary>
    public void SetInPayoffMode()
    {
        OnGameModeSwitch(GameEnums.eGameMode.NAVIGATION_MODE);

        m_CurrentLightData = m_Lights[eLightType.NIGHT];

        StartFireworks();

        if (m_LightAnimSequence != null)
        {
            m_LightAnimSequence.Kill();
        }

        m_LightAnimSequence = DOTween.Sequence();

        m_LightAnimSequence.Join(DOTween.To(UpdateSkyBox, GetCurrentSkyBoxBlending(), m_CurrentLightData.m_SkyBoxBlendValue, m_AnimationDuration)
                                         .SetEase(Ease.Linear));

        if (m_LastLightData != null)
        {
            m_LightAnimSequence.Join(DOTween.To(UpdateAmbientLightColor, 0, 1f, m_AnimationDuration)
                                             .SetEase(Ease.Linear));

            m_LightAnimSequence.Join(DOTween.To(UpdateOceanColor, 0f, 1f, m_AnimationDuration)
                                             .SetEase(Ease.Linear));

            m_LightAnimSequence.Join(DOTween.To(UpdateBackGroundColor, 0f, 1f, m_AnimationDuration)
                                             .SetEase(Ease.Linear));
        }
    }

    /// <summary>
    /// When the last switch leaves during night, Switch is tried to return to day, subject to its
    /// mode condition and the transition lock.
    /// </summary>
    public void RemoveNightTimeSwitch(NightTimeSwitch nightTimeSwitch)
    {
        m_NightTimeSwitches.Remove(nightTimeSwitch);

        if (m_NightTimeSwitches.Count == 0
            && m_CurrentLightType == eLightType.NIGHT)
        {
            Switch();
        }
    }

    protected void StartFireworks()
    {
        m_FireworksBattery.Play();

        // Started only if the tagged loop isn't already playing, so repeated calls don't stack the
        // sound.
        if (!AudioManager.Instance.IsLoopingSFXPlaying(FIREWORKS_SFX_TAG))
        {
            AudioManager.Instance.PlayLoopingSFX(FIREWORKS_SFX_TAG, "TRSB_AP_Fireworks_START", "TRSB_AP_Fireworks_LOOP", "TRSB_AP_Fireworks_END");
        }
    }

    protected void StopFireworks()
    {
        if (m_FireworksBattery != null)
        {
            m_FireworksBattery.Stop();
        }

        if (!AudioManager.IsInstanceNull && AudioManager.Instance.IsLoopingSFXPlaying(FIREWORKS_SFX_TAG))
        {
            AudioManager.Instance.StopLoopingSFX(FIREWORKS_SFX_TAG);
        }
    }

    /// <summary>
    /// Rebuilds the list from every NightTimeSwitchComponent the current builder mode returns,
    /// skipping components whose NightTimeSwitch is null; during Init each switch is initialized
    /// with the default light type, DAY.
    /// </summary>
    protected void FillNightTimeSwitchList()
    {
        m_NightTimeSwitches.Clear();

        List<NightTimeSwitchComponent> nightTimeSwitchComponents = new List<NightTimeSwitchComponent>(ToolProvider.GetCurrentBuilderMode().GetAllGridObjectComponentsOfType<NightTimeSwitchComponent>(true));

        for (int i = 0; i < nightTimeSwitchComponents.Count; i++)
        {
            if (nightTimeSwitchComponents[i].NightTimeSwitch != null)
            {
                AddNightTimeSwitch(nightTimeSwitchComponents[i].NightTimeSwitch);
            }
        }
    }

    /// <summary>
    /// Needs at least one skybox renderer, since it reads index 0 directly.
    /// </summary>
    protected float GetCurrentSkyBoxBlending()
    {
        return m_SkyBoxMaterials[0].GetFloat(SKYBOX_BLEND_KEY);
    }

    protected void UpdateSkyBoxBlending(float blendValue)
    {
        for (int i = 0; i < m_SkyBoxMaterials.Count; i++)
        {
            m_SkyBoxMaterials[i].SetFloat(SKYBOX_BLEND_KEY, blendValue);
        }
    }

    /// <summary>
    /// Only alpha changes; the RGB of each material color is kept.
    /// </summary>
    protected void UpdateSkyBoxOpacity(float ratio)
    {
        for (int i = 0; i < m_SkyBoxMaterials.Count; i++)
        {
            Color matColor = m_SkyBoxMaterials[i].color;
            matColor.a = ratio;
            m_SkyBoxMaterials[i].color = matColor;
        }
    }

    // Since skybox renderers can use the same material instance, we need to instantiate one to be able to affect them individually
    protected void InitializeSkyBox()
    {
        // We use a dictionnary to key each instanced material so if two skybox renderers use the same material, they will share the same instanced material
        Dictionary<string, Material> instanciatedMaterials = new Dictionary<string, Material>();
        for (int i = 0; i < m_SkyboxRenderers.Count; i++)
        {
            if (!instanciatedMaterials.ContainsKey(m_SkyboxRenderers[i].material.name))
            {
                Material newMat = new Material(m_SkyboxRenderers[i].material);
                instanciatedMaterials.Add(m_SkyboxRenderers[i].material.name, newMat);
                m_SkyboxRenderers[i].sharedMaterial = newMat;
                m_SkyBoxMaterials.Add(newMat);
            }
            else
            {
                m_SkyboxRenderers[i].sharedMaterial = instanciatedMaterials[m_SkyboxRenderers[i].material.name];
            }
        }
    }

    /// <summary>
    /// Ocean is active only in navigation mode, so leaving it hides the ocean at once while the
    /// skybox still fades. Shores play in navigation mode and are cleared otherwise; in the view
    /// named IntroBuilderShowCase they start after an 8 second delay.
    /// </summary>
    protected void OnGameModeSwitch(GameEnums.eGameMode mode)
    {
        if (m_AmbienceOpacityTween != null)
        {
            m_AmbienceOpacityTween.Kill();
            m_AmbienceOpacityTween = null;
        }

        m_OceanRenderer.gameObject.SetActive(mode == GameEnums.eGameMode.NAVIGATION_MODE);
        for (int i = 0; i < m_CurrentShoreParticles.Count; i++)
        {
            if (mode == GameEnums.eGameMode.NAVIGATION_MODE)
            {
                if (FlowManager.Instance.CurrentView.name == "IntroBuilderShowCase")
                {
                    ParticleSystem.MainModule mainParticle = m_CurrentShoreParticles[i].main;
                    mainParticle.startDelay = 8f;

                    m_CurrentShoreParticles[i].Play();
                }
                else
                {
                    m_CurrentShoreParticles[i].Play();
                }
            }
            else
            {
                m_CurrentShoreParticles[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        // Build and AR give 0, every other mode 1.
        float opacityValue = mode == GameEnums.eGameMode.BUILD_MODE || mode == GameEnums.eGameMode.AR_MODE ? 0f : 1f;
        float a = m_CurrentAlpha;
        // The tween starts from the current alpha, so a reversed fade resumes: at 0.4 heading to 1
        // it runs 0.4 to 1 over the full duration.
        m_AmbienceOpacityTween = DOTween.To(UpdateAmbienceOpacity, a, opacityValue, m_AnimationDuration)
                                         .OnComplete(() =>
                                         {
                                             if (opacityValue == 0f)
                                             {
                                                 m_OceanRenderer.gameObject.SetActive(false);
                                             }
                                             else if (m_OnTransitionToNavigationModeDone != null)
                                             {
                                                 m_OnTransitionToNavigationModeDone();
                                             }
                                         });

    }

    /// <summary>
    /// Instant counterpart used by Init; only BUILD_MODE gives 0 here, and the ocean is shown only
    /// in navigation mode.
    /// </summary>
    protected void SetToMode(GameEnums.eGameMode mode)
    {
        UpdateAmbienceOpacity(mode == GameEnums.eGameMode.BUILD_MODE ? 0f : 1f);
        m_OceanRenderer.gameObject.SetActive(mode == GameEnums.eGameMode.NAVIGATION_MODE);
    }

    /// <summary>
    /// Returns early while a transition runs. Light color and intensity and the skybox blend always
    /// tween from their current values; the other properties lerp from m_LastLightData when it
    /// exists.
    /// </summary>
    protected void SetToLight(eLightType lightType)
    {
        if (!m_CanDoLightTransition)
        {
            return;
        }

        if (m_Lights != null
            && m_Lights.Count > 0)
        {
            if (m_Lights.ContainsKey(lightType))
            {
                m_CurrentLightType = lightType;
                m_CurrentLightData = m_Lights[lightType];

                if (m_CurrentLightData != null)
                {
                    m_CanDoLightTransition = false;

                    if (m_LightAnimSequence != null)
                    {
                        m_LightAnimSequence.Kill();
                    }

                    m_LightAnimSequence = DOTween.Sequence();

                    m_LightAnimSequence.Append(m_CurrentLight.DOColor(m_CurrentLightData.m_TargetColor, m_AnimationDuration)
                                                              .SetEase(Ease.Linear));

                    m_LightAnimSequence.Join(m_CurrentLight.DOIntensity(m_CurrentLightData.m_LightIntensity, m_AnimationDuration)
                                                               .SetEase(Ease.Linear));

                    m_LightAnimSequence.Join(DOTween.To(UpdateSkyBox, GetCurrentSkyBoxBlending(), m_CurrentLightData.m_SkyBoxBlendValue, m_AnimationDuration)
                                                     .SetEase(Ease.Linear));

                    if (m_LastLightData != null)
                    {
                        m_LightAnimSequence.Join(DOTween.To(UpdateAmbientLightColor, 0, 1f, m_AnimationDuration)
                                                         .SetEase(Ease.Linear));

                        m_LightAnimSequence.Join(DOTween.To(UpdateOceanColor, 0, 1f, m_AnimationDuration)
                                                         .SetEase(Ease.Linear));

                        m_LightAnimSequence.Join(DOTween.To(UpdateBackGroundColor, 0f, 1f, m_AnimationDuration)
                                                         .SetEase(Ease.Linear));

                        // Terrain ratio runs 1 to 0 toward day and 0 to 1 toward night.
                        m_LightAnimSequence.Join(DOTween.To(UpdateTerrainColors, m_CurrentLightType == eLightType.DAY ? 1f : 0f, m_CurrentLightType == eLightType.DAY ? 0f : 1f, m_AnimationDuration)
                                                        .SetEase(Ease.Linear));
                    }
                    else
                    {
                        RenderSettings.ambientLight = m_CurrentLightData.m_AmbientLightColor;
                        ToolProvider.SharedCameraBackgroundMaterial.color = m_CurrentLightData.m_BackgroundColor;
                        UpdateOceanColor();
                        // Uses 0, the day terrain color, whatever the target; in Init the target
                        // is DAY.
                        UpdateTerrainColors(0);
                    }

                    // Releases the transition lock and records the preset once the whole sequence
                    // ends.
                    m_LightAnimSequence.OnComplete(OnTransitionDone);

                    for (int i = 0; i < m_NightTimeSwitches.Count; i++)
                    {
                        // Called without the true flag that SetToLightInstantly passes.
                        m_NightTimeSwitches[i].Switch(m_CurrentLightType);
                    }
                }
            }
        }

        TryPlayNightAmbienceSFX();
    }

    /// <summary>
    /// Ratio 0 gives day color and no glow, 1 night color and full glow; 0.5 gives the midpoint
    /// color and glow 0.5.
    /// </summary>
    protected void UpdateTerrainColors(float ratio)
    {
        Color color = Color.Lerp(m_TerrainDayColor, m_TerrainNightColor, ratio);
        Shader.SetGlobalColor(CUSTOM_SHADER_NIGHT_COLOR_KEY, color);
        Shader.SetGlobalFloat(CUSTOM_SHADER_GLOW_VALUE_KEY, ratio);
    }

    /// <summary>
    /// Reads m_LastLightData, so it runs only from sequences built when that preset exists.
    /// </summary>
    protected void UpdateBackGroundColor(float ratio)
    {
        Color matColor = Color.Lerp(m_LastLightData.m_BackgroundColor, m_CurrentLightData.m_BackgroundColor, ratio);
        ToolProvider.SharedCameraBackgroundMaterial.color = matColor;
    }

    protected void UpdateAmbientLightColor(float ratio)
    {
        RenderSettings.ambientLight = Color.Lerp(m_LastLightData.m_AmbientLightColor, m_CurrentLightData.m_AmbientLightColor, ratio);
    }

    protected void UpdateSkyBox(float ratio)
    {
        UpdateSkyBoxBlending(ratio);
    }

    /// <summary>
    /// Tween step; colors lerp between last and current presets, but alpha comes from
    /// m_CurrentAlpha so a running opacity fade is kept.
    /// </summary>
    protected void UpdateOceanColor(float ratio)
    {
        Color oceanColor = Color.Lerp(m_LastLightData.m_OceanColor, m_CurrentLightData.m_OceanColor, ratio);
        Color textureColor = Color.Lerp(m_LastLightData.m_OceanTextureColor, m_CurrentLightData.m_OceanTextureColor, ratio);
        Color shinyColor = Color.Lerp(m_LastLightData.m_OceanNoiseColor, m_CurrentLightData.m_OceanNoiseColor, ratio);
        // Noise alpha grows from 0 to the target's alpha, not from the last preset's: target alpha
        // 0.6 at ratio 0.5 gives 0.3.
        float fadeRatio = Mathf.Lerp(0f, m_CurrentLightData.m_OceanNoiseColor.a, ratio);

        oceanColor.a = m_CurrentAlpha;
        textureColor.a = m_CurrentAlpha;
        shinyColor.a = fadeRatio;

        m_OceanRenderer.sharedMaterial.SetColor(OCEAN_COLOR, oceanColor);
        m_OceanRenderer.sharedMaterial.SetColor(OCEAN_TEXTURE_COLOR, textureColor);
        m_OceanRenderer.sharedMaterial.SetColor(OCEAN_NOISE_COLOR, shinyColor);
    }

    /// <summary>
    /// Instant version; noise alpha scales with opacity, so target alpha 0.6 at m_CurrentAlpha 0
    /// gives 0 and at 1 gives 0.6.
    /// </summary>
    protected void UpdateOceanColor()
    {
        Color oceanColor = m_CurrentLightData.m_OceanColor;
        Color textureColor = m_CurrentLightData.m_OceanTextureColor;
        Color shinyColor = m_CurrentLightData.m_OceanNoiseColor;
        float fadeRatio = Mathf.Lerp(0f, m_CurrentLightData.m_OceanNoiseColor.a, m_CurrentAlpha);

        oceanColor.a = m_CurrentAlpha;
        textureColor.a = m_CurrentAlpha;
        shinyColor.a = fadeRatio;

        m_OceanRenderer.sharedMaterial.SetColor(OCEAN_COLOR, oceanColor);
        m_OceanRenderer.sharedMaterial.SetColor(OCEAN_TEXTURE_COLOR, textureColor);
        m_OceanRenderer.sharedMaterial.SetColor(OCEAN_NOISE_COLOR, shinyColor);
    }

    /// <summary>
    /// Rewrites only the alpha of the three ocean colors, keeping the RGB set by the light updates,
    /// then stores the ratio and applies it to the skybox. Needs m_CurrentLightData set.
    /// </summary>
    protected void UpdateAmbienceOpacity(float ratio)
    {
        Color oceanColor = m_OceanRenderer.sharedMaterial.GetColor(OCEAN_COLOR);
        Color textureColor = m_OceanRenderer.sharedMaterial.GetColor(OCEAN_TEXTURE_COLOR);
        Color waveColor = m_OceanRenderer.sharedMaterial.GetColor(OCEAN_NOISE_COLOR);
        float fadeRatio = Mathf.Lerp(0f, m_CurrentLightData.m_OceanNoiseColor.a, ratio);

        textureColor.a = ratio;
        waveColor.a = fadeRatio;
        oceanColor.a = ratio;

        m_CurrentAlpha = ratio;

        m_OceanRenderer.sharedMaterial.SetColor(OCEAN_COLOR, oceanColor);
        m_OceanRenderer.sharedMaterial.SetColor(OCEAN_TEXTURE_COLOR, textureColor);
        m_OceanRenderer.sharedMaterial.SetColor(OCEAN_NOISE_COLOR, waveColor);

        UpdateSkyBoxOpacity(ratio);
    }

    /// <summary>
    /// Uses the dictionary entry for m_CurrentLightType, so after SetInPayoffMode the recorded
    /// preset follows the type, not m_CurrentLightData.
    /// </summary>
    protected void OnTransitionDone()
    {
        m_LastLightData = m_Lights[m_CurrentLightType];
        m_CanDoLightTransition = true;
    }

    /// <summary>
    /// Plays the night loop only when night and not already playing, stops it only when not night
    /// and playing, so repeated calls change nothing.
    /// </summary>
    void TryPlayNightAmbienceSFX()
    {
        if (!AudioManager.IsInstanceNull)
        {
            if (m_CurrentLightType == eLightType.NIGHT
                && !AudioManager.Instance.IsLoopingSFXPlaying(NIGHT_AMBIENCE_TAG))
            {
                AudioManager.Instance.PlayLoopingSFX(NIGHT_AMBIENCE_TAG, "TRSB_AMB_Night_START", "TRSB_AMB_Night_LOOP", "TRSB_AMB_Night_END", 1f, true);
            }
            else if (m_CurrentLightType != eLightType.NIGHT
                     && AudioManager.Instance.IsLoopingSFXPlaying(NIGHT_AMBIENCE_TAG))
            {
                AudioManager.Instance.StopLoopingSFX(NIGHT_AMBIENCE_TAG);
            }
        }
    }

    /// <summary>
    /// One preset per eLightType, looked up through m_Lights; colors and values are applied or
    /// lerped by SetToLight and SetToLightInstantly.
    /// </summary>
    [Serializable]
    protected class LightData
    {
        [SerializeField]
        public eLightType m_ID;

        [Header("Lighting")]
        [SerializeField]
        public Color m_TargetColor;
        [SerializeField]
        public Color m_AmbientLightColor;

        [Header("Ocean")]
        [SerializeField]
        public Color m_OceanColor;
        [SerializeField]
        public Color m_OceanTextureColor;
        /// <summary>
        /// Its alpha is the peak shimmer alpha, reached at full opacity or at the end of a
        /// transition.
        /// </summary>
        [SerializeField]
        public Color m_OceanNoiseColor;

        [Header("Sky")]
        [SerializeField]
        public float m_SkyBoxBlendValue;

        [SerializeField]
        public Color m_BackgroundColor;

        /// <summary>
        /// Tweened with DOIntensity; defaults to 1 for presets created without a value.
        /// </summary>
        [SerializeField]
        public float m_LightIntensity = 1f;
    }
}
