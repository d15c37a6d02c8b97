using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelraTia.Voiceovers.VoiceoverResources;
using DG.Tweening;
using static FlowManager;

/**
 * @brief Base class that defines the rules for showcasing a collectible
 */
public class CollectionShowcase : MonoBehaviour
{
    /// <summary>
    /// Optional per-item overrides for a showcased object's local transform; each part is applied
    /// only when it differs from the sentinel.
    /// </summary>
    public class AnchorData
    {
        /// <summary>
        /// Sentinel meaning "not set"; a real position, rotation or scale of exactly (9999, 9999,
        /// 9999) would be read as unset and never applied.
        /// </summary>
        private static readonly Vector3 DEFAULT_VECTOR_3 = new Vector3(9999, 9999, 9999);

        public string Id { get; private set; }

        public bool HasCustomPosition
        {
            get { return LocalPosition != DEFAULT_VECTOR_3; }
        }
        public Vector3 LocalPosition { get; private set; }

        public bool HasCustomRotation
        {
            get { return LocalEulerAngle != DEFAULT_VECTOR_3; }
        }
        public Vector3 LocalEulerAngle { get; private set; }

        public bool HasCustomScale
        {
            get { return LocalScale != DEFAULT_VECTOR_3; }
        }
        public Vector3 LocalScale { get; private set; }

        /// <summary>
        /// Only the position is set; rotation and scale stay at the sentinel so they are left
        /// untouched when applied.
        /// </summary>
        public AnchorData(string id, Vector3 localPosition)
        {
            Id = id;
            LocalPosition = localPosition;
            LocalEulerAngle = DEFAULT_VECTOR_3;
            LocalScale = DEFAULT_VECTOR_3;
        }

        public AnchorData(string id, Vector3 localPosition, Vector3 localEulerAngle)
            : this(id, localPosition)
        {
            LocalEulerAngle = localEulerAngle;
        }

        public AnchorData(string id, Vector3 localPosition, Vector3 localEulerAngle, Vector3 localScale)
            : this(id, localPosition, localEulerAngle)
        {
            LocalScale = localScale;
        }
    }

    private const float ROTATION_SPEED = 35.0f;                     //Rotation speed when auto rotating 3D showcase item
    private const float SHOWCASE_VECTOR_REDUCTION_FACTOR = 0.35f;         //Reduction factor to apply on swipe moving vector

    public System.Action m_OnShowCaseDone;          //Action to invoke when showcasing is done
    /// <summary>
    /// Static, so it is shared by every showcase instance; clearing it in one instance ends the
    /// loop of any other that is running.
    /// </summary>
    public static bool m_IsShowcasing = false;
    public Collection m_Collection;
    
    [SerializeField] protected ParticleSystem m_SpawningParticleSystem;     //A particle system to play when an item is spawned
    [SerializeField] protected Renderer m_Fader;                            //A plane in the world to fade in the spawning item
    [SerializeField] protected UIButton m_Button;                           //A button to return to the collection
    [SerializeField] protected Collider2D m_ButtonCollider;                 //Collider of the exit button
    [SerializeField] protected Light m_ShowcaseLight;                       //A second light in the collection to help showcase the item
    

    protected Coroutine m_ShowcaseCoroutine;                                                 //Main Showcase Coroutine
    protected WaitIfPaused waitIfPaused = new WaitIfPaused(false);
    protected bool m_IsSwiping;                                                 //Flags to indicate whether currently swipping or just finished swipping
    protected bool m_WasSwiping;
    protected float m_Momentum;                                                 //Momentum to use when users stop swiping so there's an exponential decay rotation
    [SerializeField] protected float m_SwipeSpeedFactor = 5.0f;                           //Potential speed to apply to the swipe speed
    [SerializeField] protected float m_MomentumDeceleration = 0.5f;                       //Momentum time 0.5f is 2 seconds momentum
    [SerializeField] protected float m_MomentumMin = -50.0f;
    [SerializeField] protected float m_MomentumMax = 50.0f;

    protected Color m_InitialFaderColor;                                                     //Initial tint color of the fader plan

    /**Properties
     * \{ */
    public bool IsShowcasing
    {
        // Tied to the coroutine handle rather than m_IsShowcasing; it becomes false only once
        // StopShowcaseCoroutine clears the handle.
        get { return (m_ShowcaseCoroutine != null); }
    }    
    /**\} */

    /**MonoBehaviour methods
     * \{ */
    private void Awake()
    {
        // Unsubscribed in OnDestroy; without that, the button would keep calling into a destroyed
        // showcase.
        m_Button.ButtonFiredResponse += OnTap;

        m_ShowcaseLight.gameObject.SetActive(false);
        m_Button.gameObject.SetActive(false);
        m_ButtonCollider.enabled = false;

        // Read from .material, which gives this renderer its own material instance, so fading does
        // not touch other users of the shared material.
        m_InitialFaderColor = m_Fader.material.color;
    }

    private void OnDestroy()
    {
        m_OnShowCaseDone = null;
        m_Button.ButtonFiredResponse -= OnTap;

        // Also runs m_OnShowCaseDone in the base; it is nulled just above, so no callback fires
        // during teardown.
        DestroySpawnedObject();
    }

    /**\} */

    /**Public interface methods
     * \{ */
    public void StopShowcase()
    {
        OnTap();
    }
    /**\} */

    #region methods
    protected virtual void DestroySpawnedObject()
    {
        if (m_OnShowCaseDone != null)
        {
            m_OnShowCaseDone();
        }
    }

    protected void OnTap()
    {
        // While builder-mode FTUX is active the back button closes the app instead of returning to
        // the collection.
        var builderFTUX = ToolProvider.GetBuilderModeFtuxController();
        if (builderFTUX != null && builderFTUX.FtuxActivated)
        {
            FlowManager.Instance.OnBackButtonPressed = GenericFunctions.TriggerApplicationClose;
        }
        else
        {
            FlowManager.Instance.OnBackButtonPressed = m_Collection.OnButtonFired;
        }
            
        // Re-enables the collection light even when no showcase is running, since the coroutine
        // check comes after.
        ShowcaseManager.Instance.OnShowcaseStopped();

        if (m_ShowcaseCoroutine != null)
        {
            // StopCoroutine does not run the rest of Showcase, so cleanup is done by hand through
            // StopShowcaseCoroutine.
            StopCoroutine(m_ShowcaseCoroutine);
            StopShowcaseCoroutine();
        }

        m_Button.gameObject.SetActive(false);
        m_ButtonCollider.enabled = false;

        // Clears the shared flag so any Showcase loop still iterating exits on its next check.
        m_IsShowcasing = false;
    }

    protected void PlayParticleSystem()
    {
        // Stop and Clear before Play restarts the puff from scratch even if a previous one is
        // still playing.
        m_SpawningParticleSystem.Stop();
        m_SpawningParticleSystem.Clear();
        m_SpawningParticleSystem.Play();
        AudioManager.Instance.PlaySFX("TRSB_PO_SmokePuff", false,0f);
    }

    /**Showcase coroutine
      * @param spawnedObject object to manipulate
      */
    protected virtual IEnumerator Showcase(GameObject spawnedObject)
    {
        // Both waits are created once and reused on every pass to avoid allocating inside the
        // loop.
        WaitForSeconds waitDelayBeforeAutoSpinning = new WaitForSeconds(1.0f);
        WaitForSeconds waitDelayBeforeAutoRotate = new WaitForSeconds(1.0f);

        bool firstPass = true;

        m_IsShowcasing = true;

        FlowManager.Instance.OnBackButtonPressed = OnTap;
        TouchManager.Instance.IsHandlingTouches = true;

        m_Button.gameObject.SetActive(true);
        m_Button.transform.localScale = Vector3.zero;
        // The button collider is enabled only after the bounce-in finishes, so the exit cannot be
        // tapped while it is still growing.
        m_Button.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce).OnComplete(() =>
         {
             m_ButtonCollider.enabled = true;
         });

        ShowcaseManager.Instance.OnShowCaseStart();
        m_ShowcaseLight.gameObject.SetActive(true);
        StartCoroutine(ShowFader());

        float swipeHintTimeCounter = 0;
        float leaveShowcaseHintTimeCounter = 0;

        // Loops until OnTap clears m_IsShowcasing; each pass yields at least one frame through
        // waitIfPaused.
        while (m_IsShowcasing)
        {
            //Prompt the player after a certain amount of time to play the Voiceover to leave the showcase
            leaveShowcaseHintTimeCounter += Time.deltaTime;
            // The leave hint repeats every 30 seconds of showcase time, but only when no other
            // voiceover is playing, and pulses the exit button.
            if (leaveShowcaseHintTimeCounter > 30f && !VOController.IsPlaying)
            {
                VOController.PlayVoiceOver("COLLECTION_SHOWCASE_HINT_LEAVE");
                leaveShowcaseHintTimeCounter = 0;
                m_Button.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0), 2f, 3, 0.5f);
            }
            Global.VOData.COLLECTION_SHELF_ITEM_TAPPED = true;
            //When user swipes items manually, momentum rotate it, else auto-rotate it
            if (!m_IsSwiping)
            {
                if (m_WasSwiping)
                {
                    // Wait for the momentum spin to decay, then pause 1 second before
                    // auto-rotation resumes.
                    yield return StartCoroutine(ExhaustSwipeMomentum());
                    yield return waitDelayBeforeAutoSpinning;

                    m_WasSwiping = false;
                }

                // Only the very first pass waits 1 second before auto-rotating, so the object is
                // still while the fader and particles play.
                if (firstPass)
                {
                    yield return waitDelayBeforeAutoRotate;
                    firstPass = false;
                }
                 
                // Auto-rotation at 35 degrees per second, scaled by frame time.
                RotateShowcasedObject(Time.deltaTime * ROTATION_SPEED);
                swipeHintTimeCounter += Time.deltaTime;
                // The swipe hint plays at most once per saved state (global flag) after 5 seconds
                // of not swiping; the counter resets while the player swipes.
                if (swipeHintTimeCounter >= 5f && !Global.VOData.COLLECTION_SWIPE_HINT_PLAYED && !VOController.IsPlaying)
                {
                    VOController.PlayVoiceOver("COLLECTION_SHOWCASE_HINT_SWIPE");
                    Global.VOData.COLLECTION_SWIPE_HINT_PLAYED = true;
                    swipeHintTimeCounter = 0;
                }
            }
            else
            {
                swipeHintTimeCounter = 0;
            }
            yield return waitIfPaused;
        }
    }

    /**Respond to the swipe event, which happens even though users are not slightly swiping
      * @param swipeMoveVector from UIManager from swipe event
      */
    public void OnSwipeMove(Vector2 swipeMoveVector)
    {
        // Ignored outside a showcase, since swipe events arrive regardless.
        if (m_ShowcaseCoroutine == null) return;

        m_IsSwiping = true;
        m_WasSwiping = false;

        swipeMoveVector *= SHOWCASE_VECTOR_REDUCTION_FACTOR;
        // Momentum is replaced only when the new value differs by more than 5 from the last, so
        // small jitter at release doesn't overwrite it. Example: x = 20 * 0.35 = 7, kept within
        // -50 to 50.
        if (Mathf.Abs(m_Momentum - swipeMoveVector.x) > 5.0f)
        {
            m_Momentum = Mathf.Clamp(swipeMoveVector.x, m_MomentumMin, m_MomentumMax);
        }
        // Negated so the object follows the finger direction; scaled by m_SwipeSpeedFactor
        // (default 5).
        RotateShowcasedObject(-swipeMoveVector.x * m_SwipeSpeedFactor);
    }

    /// <summary>
    /// End of swipe; flags the Showcase loop to run ExhaustSwipeMomentum on its next pass.
    /// </summary>
    public void OnSwipe(Vector2 swipeVector)
    {
        if (m_ShowcaseCoroutine == null) return;

        m_IsSwiping = false;
        m_WasSwiping = true;
    }

    /**When first spawned, fade plane away to show the spawned object
      */
    protected virtual IEnumerator ShowFader()
    {
        Color blendingInColor = new Color(m_InitialFaderColor.r, m_InitialFaderColor.g, m_InitialFaderColor.b, m_InitialFaderColor.a);
        // Starts fully transparent and lerps to the fader's initial colour over 0.5 seconds.
        blendingInColor.a = 0.0f;

        TouchManager.Instance.IsHandlingTouches = true;

        float time = 0f;
        m_Fader.gameObject.SetActive(true);

        // The last frame lands just below t = 1, so the colour is never set exactly to the initial
        // value.
        while (time < 0.5f)
        {
            m_Fader.material.color = Color.Lerp(blendingInColor, m_InitialFaderColor, time / 0.5f);
            time += Time.deltaTime;
            yield return waitIfPaused;
        }
    }

    /**Play the Showcase Voiceover Playback of the item in the showcase
      * unless another Voiceover is already playing
      */
    protected virtual void PlayShowcaseVO(string showcaseItemID)
    {
        if (!VOController.IsPlaying)
        {
            VOController.PlayGridObjectName(showcaseItemID);
        }
    }

    /**To rotate the final showcased object, override this function
     * In some instances the showcased is not something the user wants to rotate
     * In some instances it's a camera that rotate; in other instances it is the object itself or a numnber of objects
     * 
     * @param eulerUpAngle euler to rotate up
     */
    protected virtual void RotateShowcasedObject(float eulerUpAngle) { }

    /**After player stops swiping, this function play the momentum swiping angle of the chosen 3d item
      * so the container of this object exhibits an exponential decaying rotation
      */
    protected IEnumerator ExhaustSwipeMomentum()
    {
        // Stops below a magnitude of 3, or as soon as a new swipe begins. Decay is linear over
        // about 1 / deceleration seconds: at 0.5, momentum runs out in about 2 seconds.
        float startMomentum = Mathf.Abs(m_Momentum);
        while (Mathf.Abs(m_Momentum) > 3f && !m_IsSwiping)
        {
            RotateShowcasedObject(-m_Momentum * m_SwipeSpeedFactor);
            m_Momentum -= Mathf.Sign(m_Momentum) * startMomentum * m_MomentumDeceleration * Time.deltaTime;
            yield return waitIfPaused;
        }

        // Reset so leftover momentum does not count toward the next swipe's jitter check.
        m_Momentum = 0;
    }

    /** Gets called when showcase ends */
    protected virtual void StopShowcaseCoroutine()
    {
        // Only the showcase's own hints are cut off; an item-name voiceover keeps playing after
        // exit.
        if (VOController.IsPlaying)
        {
            if (VOController.CurrentVoiceOver == "COLLECTION_SHOWCASE_HINT_SWIPE" || 
                VOController.CurrentVoiceOver == "COLLECTION_SHOWCASE_HINT_LEAVE")
            {
                VOController.StopCurrentVoiceOver();
            }
        }
        if (m_OnShowCaseDone != null)
        {
            m_OnShowCaseDone();
        }
        // The puff plays again on exit to hide the object's removal.
        PlayParticleSystem();
        m_ShowcaseLight.gameObject.SetActive(false);
        m_Fader.gameObject.SetActive(false);
        // Cleared last; IsShowcasing stays true until this line runs.
        m_ShowcaseCoroutine = null;
    }
    #endregion
}
