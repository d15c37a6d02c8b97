/*
 * Base behaviour for a tappable item on a Shelf. Initialize stores the shelf and pack name,
 * subscribes the tap handler and runs SetLockedStatus. SetLockedStatus computes the lock state,
 * adds try-me sparkles and refreshes visuals through virtual hooks that subclasses override. Taps
 * are ignored while FlowManager is busy. A locked item plays the locked animation, and an unlocked
 * item in the Collection view is showcased, which saves it as tried and removes its sparkles. The
 * fade methods tween the icon material's colour and its "_Locked" float with DOTween.
 */
using UnityEngine;
using DG.Tweening;
using TelraTia.Extensions;

/// <summary>
/// A generic item that sits on a display cases shelf. This item will visually change on 
/// lock/unlock visual cues, and will respond to taps by the user.
/// </summary>
public class ShelfItem : MonoBehaviour
{
    #region Constants
    public static readonly Vector3 PUNCH_SCALE = new Vector3(0.6f, 0.6f, 0f);
    public static readonly Vector3 PUNCH_POSITION = new Vector3(0f, 50f, 0f);
    public static readonly Vector3 PUNCH_ROTATION = new Vector3(0f, 0f, 5f);
    public static readonly Vector3 SHAKE = new Vector3(0f, 0f, 20f);
    /// <summary>
    /// Static, so every item shares one shader, looked up by name on the first SetLockedVisual
    /// call.
    /// </summary>
    protected static Shader m_LockShader = null;

    protected const string SHADER_NAME = "TelraTia/UnlitBlendLocked";
    protected const string HAS_BEEN_TRIED_KEY = "HasBeenTried";
    #endregion

    #region Properties
    /// <summary>
    /// Getter for ItemName
    /// </summary>
    public string ItemName { get { return m_ItemName; } }

    /// <summary>
    /// Getter for m_IsItemLocked
    /// </summary>
    public bool IsItemLocked { get { return m_IsItemLocked; } }

    /// <summary>
    /// Getter for item sprite
    /// </summary>
    public BudgeSprite IconSprite { get { return m_IconSprite; } }

    public bool LooksRight { get { return m_LooksRight; } }
    public bool HasBeenTried
    {
        get
        {
            // Saved per item under its name plus "HasBeenTried", and false when nothing has been
            // saved.
            return SaveManager.Instance.Load(m_ItemName + HAS_BEEN_TRIED_KEY, false);
        }
        set
        {
            SaveManager.Instance.Save(m_ItemName + HAS_BEEN_TRIED_KEY, value);
        }
    }
    #endregion

    #region Protected Members
    protected readonly Color LOCKED_COLOR = new Color(0.216f, 0.216f, 0.388f, 1f);

    [SerializeField] protected UIButton m_Button = null;
    [SerializeField] protected BudgeSprite m_IconSprite = null;
    [SerializeField] protected BudgeSprite m_LockSprite = null;
    [SerializeField] protected string m_ItemName;
    [SerializeField] protected ParticleSystem m_Stars;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField] protected string m_PackName = string.Empty;

    protected bool m_IsShelfLocked = false;
    protected bool m_IsItemLocked = false;
    protected bool m_LooksRight = false;

    protected Shelf m_Shelf;

    /// <summary>
    /// One tween slot shared by the subclass animations. It is killed on destroy.
    /// </summary>
    protected Tweener m_RotateTween;

    /// <summary>
    /// Owned by this item: created in SetTryMeVisuals and destroyed when the item is showcased.
    /// </summary>
    protected ParticleSystem m_TryMeSparkles;
    protected bool m_IsPlayingFadeSequence = false;
    #endregion

    #region Mono
    //--Destroy
    protected virtual void OnDestroy()
    {
        // Matches the subscription made in Initialize.
        m_Button.ButtonFiredResponse -= new UIButtonResponse(OnButtonTap);

        if (m_RotateTween != null)
        {
            m_RotateTween.Kill(false);
            m_RotateTween = null;
        }
    }
    #endregion

    #region Public Methods
    //---Initialize
    public virtual void Initialize(bool shelfLocked, string packName, Shelf shelf)
    {
        m_IsShelfLocked = shelfLocked;
        m_PackName = packName;

        // Removing before adding keeps a single subscription when Initialize runs again.
        m_Button.ButtonFiredResponse -= new UIButtonResponse(OnButtonTap);
        m_Button.ButtonFiredResponse += new UIButtonResponse(OnButtonTap);

        m_Shelf = shelf;

        // Must come after m_Shelf is assigned, because SetTryMeVisuals reads
        // m_Shelf.TryMeSparkles.
        SetLockedStatus();
    }

    /// <summary>
    /// UpdateItemLockedStatus overwrites the false set here, so the final state depends on the
    /// store and reward checks after the save.
    /// </summary>
    public virtual void UnlockAndSetVisual()
    {
        m_IsItemLocked = false;
        GenericFunctions.SaveUnlockedItem(m_ItemName);
        SetLockedStatus();
    }

    /// <summary>
    /// Shows the locked visuals without touching save data. The next SetLockedStatus restores the
    /// real state.
    /// </summary>
    public virtual void FakeItemLocked()
    {
        m_IsItemLocked = true;
        SetLockedVisual();
    }

    public virtual void FadeToWhite(float duration)
    {
        // Gives the icon its own material instance before the colour tween.
        m_IconSprite.MeshRenderer.material = new Material(m_IconSprite.MeshRenderer.material);
        m_IconSprite.MeshRenderer.material.DOColor(new Color(0.95f, 0.95f, 0.95f), duration);
    }

    public virtual void FadeToRealAssets(float duration)
    {
        // Snaps "_Locked" to 1 and then tweens it to 0 over the duration, so the material's shader
        // must have that property.
        m_IconSprite.MeshRenderer.material.SetFloat("_Locked", 1f);
        m_IconSprite.MeshRenderer.material.DOFloat(0f, "_Locked", duration);
    }
    #endregion

    #region Protected Methods
    protected void SetLockedStatus()
    {
        // Must run first, because SetTryMeVisuals and SetLockedVisual both read m_IsItemLocked.
        UpdateItemLockedStatus();
        SetTryMeVisuals();
        SetLockedVisual();
    }

    /// <summary>
    /// Sets the visual cues for the locked and unlocked items.
    /// </summary>
    protected virtual void SetLockedVisual()
    {
        if (m_LockShader == null)
        {
            m_LockShader = Shader.Find(SHADER_NAME);
        }
    }

    /// <summary>
    /// Updates the locked status of this item.
    /// </summary>
    protected virtual void UpdateItemLockedStatus()
    {
        // Unlocked only when the item is not store-locked and has been rewarded. For example, an
        // item the store no longer locks but that was never rewarded stays locked.
        bool hasBeenUnlocked = (!GenericFunctions.IsItemLockedInStore(m_ItemName.AssetNameToEnum()) && GenericFunctions.IsItemRewarded(m_ItemName));
        m_IsItemLocked = !hasBeenUnlocked;
    }

    //---On Button Tap
    protected void OnButtonTap()
    {
        // While busy, the tap is dropped before the voiceover flag is set.
        if (FlowManager.Instance.IsBusy)
        {
            return;
        }

        Global.VOData.COLLECTION_SHELF_ITEM_TAPPED = true;
        if (m_IsItemLocked == true)
        {
            PlayLockedAnimation();
        }
        else if (!SingletonComponent<ShowcaseManager>.Instance.IsShowcasing)
        {
            // Unlocked items are showcased only in the Collection view.
            if (FlowManager.Instance.CurrentView is Collection)
            {
                ShowcaseItem(m_ItemName.AssetNameToEnum());
            }
        }
    }

    protected virtual void ShowcaseItem(string itemId)
    {
        // Saved first, so the sparkles are not recreated on a later SetTryMeVisuals.
        HasBeenTried = true;
        if (m_TryMeSparkles != null)
        {
            m_TryMeSparkles.Stop();
            Destroy(m_TryMeSparkles.gameObject);
        }
    }

    /// <summary>
    /// Empty hook for subclasses to override.
    /// </summary>
    protected virtual void PlayLockedAnimation()
    {
    }

    protected virtual void SetTryMeVisuals()
    {
        // Add Sparkles
        if (IsItemLocked == false && HasBeenTried == false && m_TryMeSparkles == null)
        {
            // Only unlocked, untried items without sparkles get them: a copy of the shelf's
            // prefab, half a unit along negative z, emitting from the icon's mesh renderer.
            m_TryMeSparkles = Instantiate(m_Shelf.TryMeSparkles);
            m_TryMeSparkles.transform.position = transform.position + (Vector3.back * 0.5f);
            m_TryMeSparkles.transform.parent = transform;
            ParticleSystem.ShapeModule shape = m_TryMeSparkles.shape;

            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.MeshRenderer;
            shape.meshRenderer = m_IconSprite.MeshRenderer;
        }
    }
    #endregion
}
