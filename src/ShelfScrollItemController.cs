/*
 * Drives the collection shelf scroller on top of the base scroll controller. It adds an idle
 * auto-scroll timer, a repeating box animation on the selected locked shelf, and a one-time voice
 * hint after 15 seconds without a shelf-item tap. Update ticks both timers and the hint counter
 * each frame. Touch start and move reset the idle timer, and touch end restarts it only while
 * SetAutoScrollTimer(true) has enabled it. NotifyObservers calls FindSelectedComponent, which
 * tracks the selected shelf and restarts the box animation when the selection changes. ScrollTo
 * and SnapToItem set CenterPoint before delegating, and SnapToShelfItem maps a rewarded object
 * name to its shelf and shifts the scroll so the item sits at world y = 0.
 */
using TelraTia.Extensions;
using TelraTia.Settings;
using TelraTia.Voiceovers.VoiceoverResources;
using DG.Tweening;
using UnityEngine;

public class ShelfScrollItemController : ScrollItemController
{
    #region Consts

    /// <summary>
    /// Seconds without a touch before OnIdleAutoScrollTimerDone fires; OnIdleAutoScrollTimerDone
    /// also passes this value as the first argument to ScrollLoop.
    /// </summary>
    private const float IDLE_AUTO_SCROLL_WAIT_TIME = 5f;
    private const float SHELVES_IDLE_SCROLL_SPEED = 75f;
    /// <summary>
    /// Delay between repeated box animations after the first one.
    /// </summary>
    private const float SHELF_BOX_IDLE_ANIAMTION_WAIT_TIME = 8f;
    /// <summary>
    /// Shorter delay before the first box animation after the selected shelf changes.
    /// </summary>
    private const float SHELF_BOX_IDLE_FIRST_TIME_WAIT_TIME = 0.75f;
	/// <summary>
	/// Centre point used only for the "Lorvolia" item, per layout mode; every other item uses
	/// DEFAULT_CENTER_POINT. A layout mode missing from this table throws in ScrollTo and
	/// SnapToItem.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<GameEnums.eBuilderTrayLayoutMode, Vector3> SCREEN_SIZE_TO_LORVOLIA_CENTER_POINT = new System.Collections.Generic.Dictionary<GameEnums.eBuilderTrayLayoutMode, Vector3>
	{
		{ GameEnums.eBuilderTrayLayoutMode.IPAD_MODE, new Vector3(0, 0, 0) },
		{ GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE, new Vector3(0, -100, 0) }
	};
	/// <summary>
	/// Centre point for every item name other than "Lorvolia".
	/// </summary>
	private static readonly Vector3 DEFAULT_CENTER_POINT = new Vector3(0, 0, 0);

    #endregion

    #region Variables

    public delegate void OnScrollCompleted();
    /// <summary>
    /// One-shot callback: it is invoked on the next SCROLL_FINISHED notification and then cleared,
    /// so a caller must assign it again for each scroll it wants to hear about.
    /// </summary>
    public OnScrollCompleted m_OnScrollCompleted    = null;

    /// <summary>
    /// Its callback and pause handling are set each time it is started from SetAutoScrollTimer or
    /// OnTouchEnd.
    /// </summary>
    private Timer m_IdleAutoScrollTimer             = new Timer(IDLE_AUTO_SCROLL_WAIT_TIME);
    /// <summary>
    /// Created with a zero duration; the real wait is passed to Start in
    /// StartIdleBoxAnimationOnFirstBox or StartIdleBoxAnimationTimer.
    /// </summary>
    private Timer m_IdleBoxAnimationTimer           = new Timer(0f);
    /// <summary>
    /// Seconds since the last shelf-item tap, counted only while unpaused and before the hint has
    /// played.
    /// </summary>
    private float m_TapHintTimer = 0f;

    /// <summary>
    /// Set by SetAutoScrollTimer; OnTouchEnd restarts the idle timer only while this is true.
    /// </summary>
    private bool    m_StartIdleTimer    = false;
    /// <summary>
    /// Shelf of the selected container, refreshed in FindSelectedComponent when the selected index
    /// changes; read by OnIdleBoxAnimationTimerDone.
    /// </summary>
    private Shelf   m_SelectedShelf     = null;

    #endregion
 
    #region MonoBehaviour Implementation

    protected override void Update()
    {
        base.Update();

        // Hint counting stops for good once COLLECTION_TAP_HINT_PLAYED is set, and it is skipped
        // while the game is paused or no PauseManager exists.
        if(!PauseManager.IsInstanceNull && 
            !PauseManager.Instance.IsPaused &&
            !Global.VOData.COLLECTION_TAP_HINT_PLAYED)
        {
            // The tap flag is set outside this class and consumed here, so each tap resets the
            // count once.
            if(Global.VOData.COLLECTION_SHELF_ITEM_TAPPED)
            {
                m_TapHintTimer = 0;
                Global.VOData.COLLECTION_SHELF_ITEM_TAPPED = false;
            }
            else
            {
                m_TapHintTimer += Time.deltaTime;
            }

            // If another voiceover is playing when 15 s is reached, the check repeats every frame
            // until it ends. For example, with no tap after t = 0 and a voiceover playing until t
            // = 16.2, the hint plays at t = 16.2.
            if(m_TapHintTimer >= 15.0f && !VOController.IsPlaying)
            {
                VOController.PlayVoiceOver("COLLECTION_HINT");
                Global.VOData.COLLECTION_TAP_HINT_PLAYED = true;
            }
        }

        if (m_IdleAutoScrollTimer.IsStarted)
        {
            // The timer is restarted every frame while a showcase is open, so auto-scroll cannot
            // fire during a showcase and the wait begins again once it closes.
            if (ShowcaseManager.Instance.IsShowcasing)
            {
                m_IdleAutoScrollTimer.Restart();
            }
            else
            {
                m_IdleAutoScrollTimer.Update();
            }
        }

        // Ticks regardless of showcase state; OnIdleBoxAnimationTimerDone checks the current view
        // itself.
        m_IdleBoxAnimationTimer.Update();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        m_OnScrollCompleted = null;
        m_IdleBoxAnimationTimer.Stop();
        m_IdleBoxAnimationTimer.m_OnDone = null;
    }

    #endregion

    #region ScrollItemController Implementation

    protected override void Initialize(bool force = false)
    {
        if (!m_IsInitialized || force)
        {
            base.Initialize(force);

            // The scroll behaviour can be null after base initialization, so the pause flag is set
            // only when it exists.
            if (m_ScrollBehaviour != null)
            {
                m_ScrollBehaviour.IsHandlingPauseManager = true;
            }
        }
    }

    #endregion

    #region Public Methods

    public void RemoveDummyItems()
    {
        // The index is saved before any removal so the view snaps back to the same index once the
        // list has shrunk.
        int currIndex = m_CurrentDataItemIndex;

        // Iterates backwards so that removing a container does not skip the next one.
        for (int i = ItemContainers.Count - 1; i >= 0; i--)
        {
            ItemContainer container = ItemContainers[i].GetComponent<ItemContainer>();

            if (container.m_ItemId.Contains("Dummy"))
            {
                RemoveScrollDataItem(container);
            }
        }

        // The data list is filtered separately from the containers, also backwards; any id
        // containing "Dummy", such as "Dummy2", is dropped.
        for (int i = this.ScrollData.m_ComponentList.Count - 1; i >= 0; i--)
        {
            ShelfScrollerDataItem scrollDataItem = (ShelfScrollerDataItem)(this.ScrollData.m_ComponentList[i]);

            if (scrollDataItem.ItemId.Contains("Dummy"))
            {
                m_ScrollData.m_ComponentList.Remove(scrollDataItem);
            }
        }
        
        this.ScrollData = m_ScrollData;

        SnapToItem(currIndex);
    }

    public void SnapToShelfItem(string itemId)
    {
        // Runs as a coroutine because the vertical correction must wait until the snap has moved
        // the shelf.
        StartCoroutine(SnapToShelfItemCoroutine(itemId));
    }

    public override bool OnTouchStart(ScrollTouchController touchCtrl)
    {
        // Any touch cancels a pending idle auto-scroll; OnTouchEnd decides whether it starts
        // again.
        m_IdleAutoScrollTimer.Reset();

        return base.OnTouchStart(touchCtrl);
    }

    public override void OnTouchMoved(ScrollTouchController touchCtrl)
    {
        m_IdleAutoScrollTimer.Reset();
        base.OnTouchMoved(touchCtrl);
    }

    public override void OnTouchEnd(ScrollTouchController touchCtrl)
    {
        base.OnTouchEnd(touchCtrl);

        if (m_StartIdleTimer)
        {
            // The callback is assigned again on each start because SetAutoScrollTimer(false)
            // clears it.
            m_IdleAutoScrollTimer.IsHandlingPauseManager = true;
            m_IdleAutoScrollTimer.m_OnDone = OnIdleAutoScrollTimerDone;
            m_IdleAutoScrollTimer.Start();
        }
    }

    public void SetAutoScrollTimer(bool startTimer)
    {
        m_StartIdleTimer = startTimer;
        if (m_StartIdleTimer)
        {
            m_IdleAutoScrollTimer.IsHandlingPauseManager = true;
            m_IdleAutoScrollTimer.m_OnDone = OnIdleAutoScrollTimerDone;
            m_IdleAutoScrollTimer.Start();
        }
        else
        {
            // Stopping the timer and clearing its callback means a later tick cannot trigger an
            // auto-scroll.
            m_IdleAutoScrollTimer.Stop();
            m_IdleAutoScrollTimer.m_OnDone = null;
        }
    }

    public override void FindSelectedComponent()
    {
        // Captured so the shelf and the box animation are refreshed only when the base actually
        // changes the selection.
        int previousSelectedIndex = m_SelectedIndex;

        base.FindSelectedComponent();

        if (previousSelectedIndex != m_SelectedIndex)
        {
            // Expects each container's data item to be a ShelfScrollerDataItem; any other type
            // makes the `as` cast null and throws on .Shelf.
            m_SelectedShelf = (m_ItemContainers[m_SelectedIndex].GetComponent<ItemContainer>().ScrollDataItem as ShelfScrollerDataItem).Shelf;

            // Each selection change restarts the box animation with the 0.75 s first wait, after
            // which OnIdleBoxAnimationTimerDone repeats it every 8 s.
            StartIdleBoxAnimationOnFirstBox();
        }
    }

    #endregion

    #region BaseItemController Implementation

    public override void NotifyObservers(object args = null)
    {
        base.NotifyObservers(args);

        // Only eNotifyState arguments trigger a selection refresh; any other argument goes to the
        // base only.
        if (args is BaseItemController.eNotifyState)
        {
            BaseItemController.eNotifyState state = (BaseItemController.eNotifyState)args;
            FindSelectedComponent();

            switch (state)
            {
                // The callback is cleared after it runs, so one that assigns a new
                // m_OnScrollCompleted from inside itself loses that assignment.
                case BaseItemController.eNotifyState.SCROLL_FINISHED: if (m_OnScrollCompleted != null) { m_OnScrollCompleted(); m_OnScrollCompleted = null; } break;
            }
        }
    }

	public override void ScrollTo(float velocity, string name, bool scrollToClosest = true, bool ignoreCurrentIndex = false)
	{
		// Only the exact name "Lorvolia" uses the per-layout table; for example, IPHONE_MODE moves
		// the centre to (0, -100, 0) and IPAD_MODE to (0, 0, 0).
		if (name == "Lorvolia")
		{
			CenterPoint.position = SCREEN_SIZE_TO_LORVOLIA_CENTER_POINT[Global.Device.BuilderTrayLayoutMode];
		}
		else
		{
			// Reset for every other name so an earlier Lorvolia offset does not carry over.
			CenterPoint.position = DEFAULT_CENTER_POINT;
		}

		base.ScrollTo(velocity, name, scrollToClosest, ignoreCurrentIndex);
	}
	
	public override void SnapToItem(string name)
	{
		// Same centre-point choice as ScrollTo, made before the base snap runs.
		if (name == "Lorvolia")
		{
			CenterPoint.position = SCREEN_SIZE_TO_LORVOLIA_CENTER_POINT[Global.Device.BuilderTrayLayoutMode];
		}
		else
		{
			CenterPoint.position = DEFAULT_CENTER_POINT;
		}

		base.SnapToItem(name);
	}

	#endregion

	#region Private Helper Functions

	private System.Collections.IEnumerator SnapToShelfItemCoroutine(string itemId)
    {
        // Both lookups apply the same exception mapping and matching rule; if either finds
        // nothing, the coroutine does nothing.
        string scrollDataItemId = GetScrollDataIdFromRewardedObjectName(itemId);
        ShelfItem selectedShelfItem = GetShelfItemWithRewardedObjectName(itemId);

        if (!string.IsNullOrEmpty(scrollDataItemId) && selectedShelfItem != null)
        {
            SnapToItem(scrollDataItemId);
            // Waits until the end of the frame so the shelf item's position reflects the snap
            // before it is read.
            yield return new WaitForEndOfFrame();

            // The scroll moves by this world y in the opposite direction. For example, y = -120
            // gives MoveUpwards(0, 120, 0), y = 80 gives MoveDownwards(0, -80, 0), and exactly 0
            // moves nothing.
            float verticalDistanceFromZero = selectedShelfItem.transform.position.y;

            if (verticalDistanceFromZero < 0)
            {
                ScrollBehaviour.MoveUpwards(new Vector3(0, Mathf.Abs(verticalDistanceFromZero), 0));
            }
            else if (verticalDistanceFromZero > 0)
            {
                ScrollBehaviour.MoveDownwards(new Vector3(0, Mathf.Abs(verticalDistanceFromZero) * -1f, 0));
            }
        }
    }

    private ShelfItem GetShelfItemWithRewardedObjectName(string rewardedObjectName)
    {
        // Names listed in Exceptions are replaced by their mapped name before matching.
        if (Singleton<WinnableObjectManager>.Instance.Exceptions.ContainsKey(rewardedObjectName))
        {
            rewardedObjectName = Singleton<WinnableObjectManager>.Instance.Exceptions[rewardedObjectName];
        }

        for (int i = 0; i < ScrollData.ComponentList.Count; i++)
        {
            for (int j = 0; j < (ScrollData.ComponentList[i] as ShelfScrollerDataItem).Shelf.ShelfItems.Count; j++)
            {
                ShelfItem shelfItem = (ScrollData.ComponentList[i] as ShelfScrollerDataItem).Shelf.ShelfItems[j];

                // An item matches on the raw name or its EnumToAssetName form; the first match in
                // shelf order, then item order, is returned.
                if (shelfItem.ItemName == rewardedObjectName || shelfItem.ItemName == rewardedObjectName.EnumToAssetName())
                {
                    return shelfItem;
                }
            }
        }

        return null;
    }

    private string GetScrollDataIdFromRewardedObjectName(string rewardedObjectName)
    {
        if (Singleton<WinnableObjectManager>.Instance.Exceptions.ContainsKey(rewardedObjectName))
        {
            rewardedObjectName = Singleton<WinnableObjectManager>.Instance.Exceptions[rewardedObjectName];
        }

        for (int i = 0; i < ScrollData.ComponentList.Count; i++)
        {
            for (int j = 0; j < (ScrollData.ComponentList[i] as ShelfScrollerDataItem).Shelf.ShelfItems.Count; j++)
            {
                ShelfItem shelfItem = (ScrollData.ComponentList[i] as ShelfScrollerDataItem).Shelf.ShelfItems[j];

                if (shelfItem.ItemName == rewardedObjectName || shelfItem.ItemName == rewardedObjectName.EnumToAssetName())
                {
                    // Returns the id of the shelf data item that holds the match, not the shelf
                    // item's own name.
                    return ScrollData.ComponentList[i].ItemId;
                }
            }
        }

        return null;
    }

    private void OnIdleAutoScrollTimerDone()
    {
        ScrollLoop(IDLE_AUTO_SCROLL_WAIT_TIME, true);
    }

    private void StartIdleBoxAnimationTimer()
    {
        // Stopping first replaces any countdown in progress, so only one is ever pending.
        m_IdleBoxAnimationTimer.Stop();
        m_IdleBoxAnimationTimer.IsHandlingPauseManager = true;
        m_IdleBoxAnimationTimer.m_OnDone = OnIdleBoxAnimationTimerDone;
        m_IdleBoxAnimationTimer.Start(SHELF_BOX_IDLE_ANIAMTION_WAIT_TIME);
    }

    private void StartIdleBoxAnimationOnFirstBox()
    {
        m_IdleBoxAnimationTimer.Stop();
        m_IdleBoxAnimationTimer.IsHandlingPauseManager = true;
        m_IdleBoxAnimationTimer.m_OnDone = OnIdleBoxAnimationTimerDone;
        m_IdleBoxAnimationTimer.Start(SHELF_BOX_IDLE_FIRST_TIME_WAIT_TIME);
    }

    private void OnIdleBoxAnimationTimerDone()
    {
        // Only a locked shelf animates, and only while the Collection view is current; the timer
        // is re-armed either way, so the loop keeps running.
        if (m_SelectedShelf != null && m_SelectedShelf.IsLocked && FlowManager.Instance.CurrentView is Collection)
        {
            m_SelectedShelf.PlayBoxShelfAniamtion();
        }

        // Re-armed for 8 s on every call, so the loop runs until OnDestroy stops it or a selection
        // change restarts it with the short wait.
        StartIdleBoxAnimationTimer();
    }

    #endregion

    #region Context Menu

    /// <summary>
    /// Editor context-menu helpers: each scrolls at velocity 2000 to one named item, with
    /// scrollToClosest off and ignoreCurrentIndex on.
    /// </summary>
    [ContextMenu("TestScrollToItemVictor")]
    void TestScrollToItem0()
    {
        ScrollTo(2000f, "Victor", scrollToClosest: false, ignoreCurrentIndex: true);
    }

    [ContextMenu("TestScrollToItemToby")]
    void TestScrollToItem2()
    {
        ScrollTo(2000f, "Toby", scrollToClosest: false, ignoreCurrentIndex: true);
    }

    [ContextMenu("TestScrollToItemLorvolia")]
    void TestScrollToItem5()
    {
        ScrollTo(2000f, "Lorvolia", scrollToClosest: false, ignoreCurrentIndex: true);
    }

    [ContextMenu("TestScrollToItemDummy2")]
    void TestScrollToItem8()
    {
        ScrollTo(2000f, "Dummy2", scrollToClosest: false, ignoreCurrentIndex: true);
    }

    #endregion
}
