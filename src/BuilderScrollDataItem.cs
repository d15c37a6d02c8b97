/*
 * Builds and drives one entry in the builder tray: an atlas icon sprite with a hit collider, a
 * lock marker, an optional weather particle effect and a "new item" effect. Initialize must run
 * first. It sets the sprite, sizes the collider, applies iPhone-layout position and scale, places
 * the lock, and then records the initial and scaled-up transforms. ScaleUp and ResetScale tween
 * between those recorded values, and the state checks compare against them. Availability lives in
 * three flags read by IsItemAvailable, changed by the availability setters and by store purchase
 * or restore events that clear the lock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TelraTia.Extensions;

public class BuilderScrollDataItem : DraggableScrollDataItem
{
    /// <summary>
    /// Suffix appended to the item id to form the save key; for example, item "Lava" is stored
    /// under "LavaBuilderItemTried".
    /// </summary>
    public const string BUILDER_ITEM_TRIED_KEY = "BuilderItemTried";
    
    /// <summary>
    /// Fixed collider height used for every item, so the tap area is the same height whatever the
    /// sprite's height.
    /// </summary>
    private const float STANDARD_TRAY_ITEM_HEIGHT = 110.0f;

    /// <summary>
    /// Added after the weather particle is reset to its parent's local origin; z of -10 moves it
    /// toward the camera.
    /// </summary>
    private static readonly Vector3 DEFAULT_WEATHER_PARTICLE_LOCAL_OFFSET = new Vector3(0.0f, -2.0f, -10.0f);
    private const string WEATHER_FOLDER_PATH = "Prefabs/BuilderTrayWeathers/";
    /// <summary>
    /// Only item ids present here get a weather effect; values give the prefab name under
    /// WEATHER_FOLDER_PATH and the offset. DeadLeaves ends up at (0, 11, -10) because 13 is added
    /// to the default y of -2.
    /// </summary>
    private static readonly Dictionary<string, WeatherParticlesInTrayData> IDS_TO_WEATHER_PARTICLE_SYSTEMS = new Dictionary<string, WeatherParticlesInTrayData>()
    {
        { "WhiteSnow", new WeatherParticlesInTrayData("SnowInTray", DEFAULT_WEATHER_PARTICLE_LOCAL_OFFSET) },
        { "Ice", new WeatherParticlesInTrayData("IceInTray", DEFAULT_WEATHER_PARTICLE_LOCAL_OFFSET) },
        { "Lava", new WeatherParticlesInTrayData("LavaInTray", DEFAULT_WEATHER_PARTICLE_LOCAL_OFFSET) },
        { "BeachWater", new WeatherParticlesInTrayData("BeachWaterInTray", DEFAULT_WEATHER_PARTICLE_LOCAL_OFFSET) },
        { "DeadLeaves", new WeatherParticlesInTrayData("DeadLeavesInTray", DEFAULT_WEATHER_PARTICLE_LOCAL_OFFSET + Vector3.up * 13.0f) },
        { "GreenSwamp", new WeatherParticlesInTrayData("GreenSwampInTray", DEFAULT_WEATHER_PARTICLE_LOCAL_OFFSET) }
    };

    /// <summary>
    /// Default icon local position; in iPhone mode the tray or override offsets below replace it.
    /// </summary>
    private static readonly Vector3 TRAY_ITEM_OFFSET = Vector3.up * 25.0f;

    /// <summary>
    /// Per-tray scale for iPhone mode, applied only to sprites whose bounds height is under
    /// IPHONE_SPRITE_Y_SIZE_THRESHOLD, unless a name override exists.
    /// </summary>
    private static readonly Dictionary<GameEnums.eGridObjectType, Vector3> IPHONE_TRAY_SPRITE_SCALE = new Dictionary<GameEnums.eGridObjectType, Vector3>()
    {
        { GameEnums.eGridObjectType.TRAIN, new Vector3(1.2f, 1.2f, 1)},
        { GameEnums.eGridObjectType.TRACK, new Vector3(1.2f, 1.2f, 1)},
        { GameEnums.eGridObjectType.STUNT, new Vector3(1.25f, 1.25f, 1)},
        { GameEnums.eGridObjectType.TOY, new Vector3(1.6f, 1.6f, 1)} };

    /// <summary>
    /// Per-tray icon position for iPhone mode, with the same height condition as the scale table.
    /// </summary>
    private static readonly Dictionary<GameEnums.eGridObjectType, Vector3> IPHONE_TRAY_SPRITE_LOCAL_POSITION_OFFSET = new Dictionary<GameEnums.eGridObjectType, Vector3>()
    {
        { GameEnums.eGridObjectType.TRAIN, new Vector3(0f, 43f, 0f) },
        { GameEnums.eGridObjectType.TRACK, new Vector3(0f, 40f, 0f) },
        { GameEnums.eGridObjectType.STUNT, new Vector3(0f, 50f, 0f) },
        { GameEnums.eGridObjectType.TOY, new Vector3(0f, 80f, 0f)} };
    
    // All The Following Override Dictionaries are to Tweak Positions & Scale for Specific Sprites as & When Needed ...
    private static readonly Dictionary<string, Vector3> IPHONE_TRAY_SPRITE_SCALE_OVERRIDE = new Dictionary<string, Vector3>()
    {
        { "StandardHouse", new Vector3(1.5f, 1.5f,1)},
        { "GingerbreadChurch", new Vector3(1.2f, 1.2f,1)},
        { "Lighthouse", new Vector3(1f, 1f,1)},
        { "ShipWreckFront", new Vector3(1.5f, 1.5f, 1)},
        { "PirateShip", new Vector3(1.2f, 1.2f,1)},
        { "CityApartmentComplex1", new Vector3(1.1f, 1.1f,1)}
    };
      
    /// <summary>
    /// Keyed by sprite name (CurrentSprite); these win over the per-tray tables and apply at any
    /// sprite height.
    /// </summary>
    private static readonly Dictionary<string, Vector3> IPHONE_TRAY_SPRITE_LOCAL_POSITION_OFFSET_OVERRIDE = new Dictionary<string, Vector3>()
    {
        { "RockFormation1", new Vector3(0f, 90f, 0f) },
        { "CityApartmentComplex1", new Vector3(0f, 33f, 0f) },
        { "PirateShip", new Vector3(0f, 33f, 0f) },
        { "ShipWreckFront", new Vector3(0f, 65f, 0f)},
        { "GingerbreadChurch", new Vector3(0f, 38f, 0f)},
        { "Lighthouse", new Vector3(0f, 27f, 0f)},
        { "StandardHouse", new Vector3(0f,57f,0f)}
    };

    /// <summary>
    /// Compared against the icon renderer's bounds height, which is the world-space size.
    /// </summary>
    private const float IPHONE_SPRITE_Y_SIZE_THRESHOLD = 140f;

    /// <summary>
    /// Used in Initialize to derive the scaled-up target from the initial transform; at 1.0 the
    /// scaled-up target equals the initial one.
    /// </summary>
    private const float WEATHER_SELECTED_SCALE_MULTIPLIER = 1.0f;
    private const float WEATHER_SELECTED_Y_MULTIPLIER     = 1.0f;

    /// <summary>
    /// Tints used by the public SetItemAvailability; the private availability method sets Alpha to
    /// 0.5 or 1 instead.
    /// </summary>
    public static readonly Color ITEM_UNAVAILABLE_COLOR = new Color(1f, 1f, 1f, 0.35f);
    public static readonly Color ITEM_AVAILABLE_COLOR = new Color(1f, 1f, 1f, 1.0f);

    [Header("BudgeSprite Related Variables")]
    [SerializeField] private BudgeSprite m_IconSprite = null;
    [SerializeField] private BudgeSprite m_LockSprite = null;

    [SerializeField] private BoxCollider m_IconSpriteCollider = null;

    [SerializeField] private ParticleSystem m_TryMeSparkles = null;

    [SerializeField] public NewItemEffect m_NewItemEffect = null;

    /// <summary>
    /// Assigned in Initialize and handed to the icon sprite so sprite ids resolve against it.
    /// </summary>
    private BudgeSpriteAtlasData m_AtlasData = null;

    /// <summary>
    /// A locked item makes the private availability method return early with cloning disabled.
    /// </summary>
    private bool m_IsLocked = false;
    private bool m_ShowLock = false;
    private bool m_IsAvailableToClone = true;

    /// <summary>
    /// Id checked against the store lock; falls back to m_ItemId when Initialize receives an empty
    /// string, but a null is kept as null.
    /// </summary>
    private string m_RealItemId = null;

    public BudgeSpriteAtlasData AtlasData
    {
        get { return m_AtlasData; }
    }

    public bool IsAvailableToClone
    {
        get
        {
            return m_IsAvailableToClone;
        }
    }

    public string RealItemId
    {
        get
        {
            return m_RealItemId;
        }
    }

    public BudgeSprite IconSprite
    {
        get
        {
            return m_IconSprite;
        }
    }

    /// <summary>
    /// True only when the icon's local position and scale equal the scaled-up targets under Unity's
    /// Vector3 equality.
    /// </summary>
    public bool IsItemAtSelectedState
    {
        get
        {
            return IsSpriteAtScaledUpState();
        }
    }

    /// <summary>
    /// Created under m_ToBeDisplayed by TryToLoadWeatherParticle; stays null for items without a
    /// weather entry.
    /// </summary>
    private ParticleSystem m_WeatherParticleSystem;

    private Vector3 m_InitialIconSpriteLocalPosition;
    private Vector3 m_InitialIconSpriteLocalScale;

    private Vector3 m_ScaledUpSpriteLocalPosition;
    private Vector3 m_ScaledUpSpriteLocalScale;

    /// <summary>
    /// At most one of these two tweens runs at a time; each clears itself on completion, and
    /// starting one kills the other.
    /// </summary>
    private Sequence m_ResetScaleSequence = null;
    private Sequence m_ScaledUpSequence = null;

    /// <summary>
    /// Reads the persisted flag with a default of false; the setter saves and then refreshes the
    /// new-item effect, so marking an item tried stops it.
    /// </summary>
    public bool ItemTried
    {
        get
        {
            return SaveManager.Instance.Load(m_ItemId + BUILDER_ITEM_TRIED_KEY, false);
        }

        set
        {
            SaveManager.Instance.Save(m_ItemId + BUILDER_ITEM_TRIED_KEY, value);
            TryDisplayNewItemEffect();
        }
    }

    private bool m_IsDisabled = false;

    public bool IsDisabled
    {
        get { return m_IsDisabled; }
        set { m_IsDisabled = value; }
    }

    /// <summary>
    /// All three conditions must hold; either availability setter can clear the flags it owns.
    /// </summary>
    public bool IsItemAvailable
    {
        get { return m_IsDraggable && !m_IsDisabled && m_IsAvailableToClone; }
    }

    /// <summary>
    /// Removes the handlers added in Initialize; this is skipped when no store instance exists.
    /// </summary>
    private void OnDestroy ()
    {
        if ( !InAppStore.IsInstanceNull)
        {
            InAppStore.Instance.m_PurchaseSucceeded -= OnPurchaseSuccess;
            InAppStore.Instance.m_RestoreSucceeded -= OnRestoreSuccess;
        }
    }

    /// <summary>
    /// Order matters: the sprite id and atlas must be set before the renderer bounds are read for
    /// collider and layout, and the transform snapshots are taken last.
    /// </summary>
    public void Initialize(string newItemId, BudgeSpriteAtlasData newAtlasData, bool isLocked = false, bool showLock = false, string realItemId = "", string unlockedSkin = "")
    {
        m_AtlasData = newAtlasData;
        m_IconSprite.AtlasData = m_AtlasData;
        m_ItemId = newItemId;
        m_IconSprite.SpriteId = m_IconSprite.GetSpriteIdFromName(m_ItemId);
        m_IsLocked = isLocked;
        m_ShowLock = showLock;
        m_LockSprite.gameObject.SetActive(showLock);
        // The real id drives the store lock checks, while m_ItemId drives the sprite, save key and
        // weather lookup.
        m_RealItemId = realItemId == string.Empty ? m_ItemId : realItemId;


        if ( !InAppStore.IsInstanceNull)
        {
            InAppStore.Instance.m_PurchaseSucceeded += OnPurchaseSuccess;
            InAppStore.Instance.m_RestoreSucceeded += OnRestoreSuccess;
        }
        
        m_IconSpriteCollider.size = m_IconSprite.MeshRenderer.bounds.size;
        Vector3 localCenter = m_IconSprite.MeshRenderer.bounds.center;
        localCenter.x = 0.0f;
        m_IconSpriteCollider.center = localCenter;
        m_IconSpriteCollider.center = Vector3.zero;

        // Width and depth come from the renderer bounds, while the height is forced to 110 so all
        // tray items share one tap height.
        Vector3 localSize = m_IconSprite.MeshRenderer.bounds.size;
        localSize.y = STANDARD_TRAY_ITEM_HEIGHT;
        m_IconSpriteCollider.size = localSize;

        // Sets the default position before the iPhone branch may overwrite it.
        m_IconSprite.transform.localPosition = TRAY_ITEM_OFFSET;

        // Clone of Tray Items to Apply Scaling Logic only once additional Clones are spawned outside Package i.e: During Design
        m_ItemCollider = m_IconSpriteCollider;

        // Simplified Scaling Logic for Scaling Tray Objects on iPhone Devices
        if ( Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE &&
             ToolProvider.GetGameUIController() != null )
        {
            // Get Current Tray Section by ID & Store It for Future Reference 
            GameEnums.eGridObjectType currentTrayID = ToolProvider.GetGameUIController().CurrentTrayID;


            // Set Sprite Position
            if ( ( m_IconSprite.MeshRenderer.bounds.size.y < IPHONE_SPRITE_Y_SIZE_THRESHOLD &&
                IPHONE_TRAY_SPRITE_LOCAL_POSITION_OFFSET.ContainsKey(currentTrayID) ) || 
                IPHONE_TRAY_SPRITE_LOCAL_POSITION_OFFSET_OVERRIDE.ContainsKey(m_IconSprite.CurrentSprite) )
            {
                // The name override wins; otherwise the tray offset is used only for sprites under
                // 140 tall. For example, a 120-tall sprite in the TRACK tray moves to (0, 40, 0),
                // and "Lighthouse" moves to (0, 27, 0) at any height.
                m_IconSprite.transform.localPosition = 
                    IPHONE_TRAY_SPRITE_LOCAL_POSITION_OFFSET_OVERRIDE.ContainsKey(m_IconSprite.CurrentSprite) ? 
                        IPHONE_TRAY_SPRITE_LOCAL_POSITION_OFFSET_OVERRIDE[m_IconSprite.CurrentSprite] : 
                        IPHONE_TRAY_SPRITE_LOCAL_POSITION_OFFSET[currentTrayID];
            }

            // To Scale Current Tray Object if Size of its Sprite is Lesser than Threshold
            if ( ( m_IconSprite.MeshRenderer.bounds.size.y < IPHONE_SPRITE_Y_SIZE_THRESHOLD &&
                IPHONE_TRAY_SPRITE_SCALE.ContainsKey(currentTrayID) ) ||
                IPHONE_TRAY_SPRITE_SCALE_OVERRIDE.ContainsKey(m_IconSprite.CurrentSprite) )
            {
                // To Store The Lossy Scale of Current New Item Effect
                Vector3 cachedNewItemEffectLossyScale = m_NewItemEffect.NewItemEffectContainer.transform.lossyScale;

                // Chosen like the position. A small TOY-tray sprite becomes 1.6× scale. The
                // new-item effect's world scale is cached before this and restored afterward, so
                // the icon's new scale does not enlarge the effect.
                m_IconSprite.transform.localScale = 
                    IPHONE_TRAY_SPRITE_SCALE_OVERRIDE.ContainsKey(m_IconSprite.CurrentSprite) ?
                        IPHONE_TRAY_SPRITE_SCALE_OVERRIDE[m_IconSprite.CurrentSprite] :
                        IPHONE_TRAY_SPRITE_SCALE[currentTrayID];

                // Re-adjust Scale of New Item Effect to Default to Avoid Being Scaled by IconSprite.transform.localScale
                m_NewItemEffect.NewItemEffectContainer.transform.SetLossyScale(cachedNewItemEffectLossyScale);
            }
        }
        
        // Places the lock a quarter of the collider height below its centre and 5 units toward the
        // camera; for example, height 110 with a zero centre gives y = -27.5 and z = -5.
        Vector3 localLockPos = m_IconSpriteCollider.center;
        localLockPos.y -= (m_IconSpriteCollider.size.y / 2.0f) / 2.0f;
        localLockPos.z -= 5;
        m_LockSprite.transform.localPosition = localLockPos;

        // Builds the displayed object's scale divided by the multiplier; the lock's scale is then
        // divided by this. For example, a displayed scale of 2 and a lock scale of 1 give a lock
        // scale of 0.5.
        Vector3 toBeDisplayedScale = new Vector3(
            m_ToBeDisplayed.transform.localScale.x / WEATHER_SELECTED_SCALE_MULTIPLIER,
            m_ToBeDisplayed.transform.localScale.y / WEATHER_SELECTED_SCALE_MULTIPLIER,
            1.0f);
        Vector3 lockScale = new Vector3(
            m_LockSprite.transform.localScale.x / toBeDisplayedScale.x,
            m_LockSprite.transform.localScale.y / toBeDisplayedScale.y,
            1.0f);
        m_LockSprite.transform.localScale = lockScale;

        // The weather load parents its particle under m_ToBeDisplayed, so that object must exist
        // by this point.
        TryDisplayNewItemEffect();
        TryToLoadWeatherParticle();

        // Captured after all layout adjustments, so ScaleUp and ResetScale tween between the final
        // tray pose and its scaled variant.
        m_InitialIconSpriteLocalPosition = m_IconSprite.transform.localPosition;
        m_InitialIconSpriteLocalScale = m_IconSprite.transform.localScale;
        m_ScaledUpSpriteLocalScale = m_InitialIconSpriteLocalScale;
        m_ScaledUpSpriteLocalScale.x *= WEATHER_SELECTED_SCALE_MULTIPLIER;
        m_ScaledUpSpriteLocalScale.y *= WEATHER_SELECTED_SCALE_MULTIPLIER;
        m_ScaledUpSpriteLocalPosition = m_InitialIconSpriteLocalPosition;
        m_ScaledUpSpriteLocalPosition.y *= WEATHER_SELECTED_Y_MULTIPLIER;
    }

    /// <summary>
    /// Updates item's avalibility based on whether train skin is available before train is even on grid
    /// </summary>
    /// <param name="m_TrainIds">list of trains tied to the skin</param>
    public void UpdateTrainSkinAvailability(List<GameEnums.eEngineId> m_TrainIds)
    {
        // May be null; then only the sprite-name comparison is done for each train.
        BuilderMode currentMode = ToolProvider.GetCurrentBuilderMode();

        for (int i = 0; i < m_TrainIds.Count; i++)
        {
            // The first train whose asset name matches this icon marks the item unavailable and
            // returns. An empty list falls through and the item becomes available.
            if(m_IconSprite.CurrentSprite == EnumExtensions.EnumToAssetName(m_TrainIds[i].ToString() ) )
            {
                SetItemAvailalbility(false);
                return;
            }
            else if(currentMode != null)
            {
                //Check in reverse if sprite is dragged
                if (currentMode.IsObjectDragged(
                                                (GameEnums.eEngineId) Enum.Parse(typeof(GameEnums.eEngineId),
                                                                                   m_TrainIds[i].ToString() )
                                                )
                    )
                {
                    // The engine id is parsed back from its string form; if that train is
                    // currently dragged, the item becomes unavailable.
                    SetItemAvailalbility(false);
                    return;
                }
            }
        }

        // Reached only when no listed train matched the icon or was being dragged.
        SetItemAvailalbility(true);
    }

    public void ScaleUp()
    {
        // Does nothing if the icon is already at the target or an up-tween is running; any reset
        // tween is killed so the two don't fight over the transform.
        if(!IsSpriteAtScaledUpState() && m_ScaledUpSequence == null)
        {
            if(m_ResetScaleSequence != null)
            {
                m_ResetScaleSequence.Kill();
                m_ResetScaleSequence = null;
            }
            // Scale and move are joined so both run together over 0.25 s.
            m_ScaledUpSequence = DOTween.Sequence();
            m_ScaledUpSequence.Append(m_IconSprite.transform.DOScale(m_ScaledUpSpriteLocalScale, 0.25f));
            m_ScaledUpSequence.Join(m_IconSprite.transform.DOLocalMove(m_ScaledUpSpriteLocalPosition, 0.25f, false));
            // Clearing the reference lets a later ScaleUp start again.
            m_ScaledUpSequence.OnComplete(()=> 
            {
                m_ScaledUpSequence = null;
            });
        }
    }

    public void ResetScale()
    {
        // Mirror of ScaleUp: skipped at the initial pose or while a reset is running, and any
        // up-tween is killed first.
        if(!IsSpriteAtInitialState() && m_ResetScaleSequence == null)
        {
            if(m_ScaledUpSequence != null)
            {
                m_ScaledUpSequence.Kill();
                m_ScaledUpSequence = null;
            }
            m_ResetScaleSequence = DOTween.Sequence();
            m_ResetScaleSequence.Append(m_IconSprite.transform.DOScale(m_InitialIconSpriteLocalScale, 0.25f));
            m_ResetScaleSequence.Join(m_IconSprite.transform.DOLocalMove(m_InitialIconSpriteLocalPosition, 0.25f, false));
            m_ResetScaleSequence.OnComplete(()=> 
            {
                m_ResetScaleSequence = null;
            });
        }
    }

    /// <summary>
    /// Plays only when the item is untried, not store-locked by m_ItemId, stopEffect is false and
    /// the current tray is not TERRAIN; every other case stops the effect.
    /// </summary>
    public void TryDisplayNewItemEffect(bool stopEffect = false)
    {
        if(m_NewItemEffect)
        {
            if((!ItemTried && !GenericFunctions.IsItemLockedInStore(EnumExtensions.AssetNameToEnum(m_ItemId)) && !stopEffect) &&
                ToolProvider.GetGameUIController().CurrentTrayID != GameEnums.eGridObjectType.TERRAIN
            )
            {
                m_NewItemEffect.PlayEffect();
            }
            else
            {
                m_NewItemEffect.StopEffect( true );
            }
        }
    }

    /// <summary>
    /// Sets the colour tint and all three availability flags together. Unlike the private variant,
    /// it ignores m_IsLocked.
    /// </summary>
    public void SetItemAvailability(bool isAvailable)
    {
        if (isAvailable)
        {
            IconSprite.color = ITEM_AVAILABLE_COLOR;
            m_IsDraggable = true;
            IsDisabled = false;
            m_IsAvailableToClone = true;
        }
        else
        {
            IconSprite.color = ITEM_UNAVAILABLE_COLOR;
            m_IsDraggable = false;
            IsDisabled = true;
            m_IsAvailableToClone = false;
        }
    }

    /// <summary>
    /// Clears the collider reference that Initialize pointed at the icon collider.
    /// </summary>
    public void DeReferenceColliderInfo()
    {
        m_ItemCollider = null;
    }

    /// <summary>
    /// Replaces the serialized prefab reference with the new instance. It parents the instance to
    /// the icon slightly toward the camera and emits from the icon's mesh renderer surface. Nothing
    /// is spawned once the item is tried.
    /// </summary>
    protected void ShowTryMeSparkles()
    {
        if(!ItemTried)
        {
            m_TryMeSparkles = Instantiate(m_TryMeSparkles) as ParticleSystem;
            m_TryMeSparkles.transform.parent = m_IconSprite.transform;
            m_TryMeSparkles.transform.localPosition = Vector3.back * 0.5f;
            var m_TryMeSparklesShape = m_TryMeSparkles.shape;
            m_TryMeSparklesShape.enabled = true;
            m_TryMeSparklesShape.shapeType = ParticleSystemShapeType.MeshRenderer;
            m_TryMeSparklesShape.meshRenderer = m_IconSprite.MeshRenderer;
        }
    }

    /// <summary>
    /// Locked items only lose cloning and keep their alpha. Otherwise the icon and the displayed
    /// child sprite get alpha 1 or 0.5, and only m_IsAvailableToClone changes; the draggable and
    /// disabled flags stay as they are.
    /// </summary>
    private void SetItemAvailalbility(bool isAvailabile)
    {
        if (m_IsLocked)
        {
            m_IsAvailableToClone = false; 
            return; 
        }

        BudgeSprite toBeDisplayedSprite = null;

        // Value may be Null in Scenario where Item has been Dragged & Returned to Tray Panel
        if (m_ToBeDisplayed != null)
        {
            toBeDisplayedSprite = m_ToBeDisplayed.GetComponentInChildren<BudgeSprite>();
        }

        // Handles 'm_ToBeDisplayed' Case as well 
        if ( isAvailabile )
        {
            m_IconSprite.Alpha = 1.0f;

            if (toBeDisplayedSprite != null)
            {
                toBeDisplayedSprite.Alpha = 1.0f;
            }
        }
        else
        {
            m_IconSprite.Alpha = 0.5f;

            if (toBeDisplayedSprite != null)
            {
                toBeDisplayedSprite.Alpha = 0.5f;
            }
        }

        m_IsAvailableToClone = isAvailabile;
    }


    /// <summary>
    /// Only ever unlocks, never relocks. It checks the store using m_RealItemId, so skin entries
    /// follow their real item's purchase state.
    /// </summary>
    private void UpdateLockedStatus()
    {

        // the item is no longer locked, so just unlock it
        if ( !GenericFunctions.IsItemLockedInStore( EnumExtensions.AssetNameToEnum(m_RealItemId) ) )
        {
            m_IsLocked = false;
            m_ShowLock = false;
            m_IsAvailableToClone = true;

            if ( m_LockSprite != null )
            {
                m_LockSprite.gameObject.SetActive( m_ShowLock );
            } 
        }
    }

    /// <summary>
    /// Product names are ignored; any successful purchase makes every subscribed item recheck its
    /// lock.
    /// </summary>
    private void OnPurchaseSuccess(string productName)
    {
        UpdateLockedStatus();
    }

    /// <summary>
    /// Restores are handled the same way as purchases, whatever products were restored.
    /// </summary>
    private void OnRestoreSuccess(List<string> productNames)
    {
        UpdateLockedStatus();
    }

    /// <summary>
    /// Loads from Resources. For example, "Lava" loads "Prefabs/BuilderTrayWeathers/LavaInTray".
    /// The particle is parented without keeping its world position, reset to the local origin, and
    /// then shifted by the table's offset.
    /// </summary>
    private void TryToLoadWeatherParticle()
    {
        if(IDS_TO_WEATHER_PARTICLE_SYSTEMS.ContainsKey(m_ItemId))
        {
            m_WeatherParticleSystem = Instantiate(Resources.Load<ParticleSystem>(WEATHER_FOLDER_PATH + IDS_TO_WEATHER_PARTICLE_SYSTEMS[m_ItemId].m_PrefabName));
            m_WeatherParticleSystem.transform.SetParent(m_ToBeDisplayed.transform, false);
            m_WeatherParticleSystem.transform.ResetLocalPosition();
            m_WeatherParticleSystem.transform.localPosition += IDS_TO_WEATHER_PARTICLE_SYSTEMS[m_ItemId].m_LocalPositionOffset;
        }
    }

    /// <summary>
    /// Compares against the snapshot taken at the end of Initialize; any tween still in progress
    /// makes this false.
    /// </summary>
    private bool IsSpriteAtInitialState()
    {
        if(m_IconSprite.transform.localPosition == m_InitialIconSpriteLocalPosition &&
            m_IconSprite.transform.localScale == m_InitialIconSpriteLocalScale)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shares the same snapshot basis as IsSpriteAtInitialState; while the multipliers are 1.0 both
    /// checks agree.
    /// </summary>
    private bool IsSpriteAtScaledUpState()
    {
        if(m_IconSprite.transform.localPosition == m_ScaledUpSpriteLocalPosition &&
            m_IconSprite.transform.localScale == m_ScaledUpSpriteLocalScale)
        {
            return true;
        }
        return false;
    }

    // Item which define custom scale and spriteHeight for ground
    private class ItemTransformData
    {
        public Vector3 m_CustomLocalScale;
        public float   m_CustomSpriteHeight;

        public ItemTransformData( Vector3 scale, float height)
        {
            m_CustomLocalScale  = scale;
            m_CustomSpriteHeight = height;
        }
    }

    /// <summary>
    /// Pairs a prefab name under WEATHER_FOLDER_PATH with the local offset applied after parenting.
    /// </summary>
    private class WeatherParticlesInTrayData
    {
        public string m_PrefabName;
        public Vector3 m_LocalPositionOffset;

        public WeatherParticlesInTrayData(string prefabName, Vector3 localPositionOffset)
        {
            m_PrefabName = prefabName;
            m_LocalPositionOffset = localPositionOffset;
        }
    }
}
