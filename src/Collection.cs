/*
 * Shows the collection of shelves and, after a game session with a pending reward, plays the
 * payoff that flies the won object onto its shelf slot. OnViewLoaded reads the "FROM" parameter. A
 * game-scene entry picks a payoff and snaps to the unlocked item. The payoff's showcase callback
 * then runs MoveObjectToShelfItem, UpdateShelfItemVisuals, WaitForPayoffEnd and OnPayoffDone,
 * which may detour through a booklet view. m_IsPayingOff selects the back-button handler and
 * m_FromKey selects where OnButtonFired leaves to. Store visits, purchases and restores refresh
 * the shelves, and a store box is reparented while the store is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.SceneManagement;
using TelraTia.Extensions;
using TelraTia.IxteLio;
using UnityEngine;

public class Collection : View
{
	/// <summary>
	/// Layer indices passed to Box.ChangeBoxMeshLayer: a store box goes to layer 0 while the store
	/// is shown and back to layer 5 when it returns to its shelf.
	/// </summary>
	const int PHYSICS_DEFAULT_LAYER = 0;
	const int PHYSICS_UI_LAYER = 5;

	/// <summary>
	/// This duration is shared by the object's flight, the god-light grow and rotate, and the wait
	/// in WaitForPayoffEnd; the delay precedes both sequences built in MoveObjectToShelfItem.
	/// </summary>
	const float PAYOFF_OBJECT_MOVING_DURATION = 0.75f;
	const float PAYOFF_OBJECT_MOVING_DELAY = 0.5f;

	/// <summary>
	/// WaitToReturn shows its first back-button hint after 2 seconds and repeats it every 15
	/// seconds after that.
	/// </summary>
	const float DELAY_FOR_INITIAL_BACKBUTTON_HINT = 2f;
	const float DELAY_FOR_BACKBUTTON_HINT = 15f;

	/// <summary>
	/// Local z of the scroll touch blocker: -150 while this view has focus, -45 after losing it;
	/// applied by AdjustScrollTouchBlockerPosition.
	/// </summary>
	const float SCROLL_TOUCH_BLOCKER_LOCAL_Z_OFFSET_LOSSFOCUS = -45f;
	const float SCROLL_TOUCH_BLOCKER_LOCAL_Z_OFFSET_GAINFOCUS = -150f;

	/// <summary>
	/// Maps a store pack id to the shelf item name to snap or scroll to. GoToStoreWithBox indexes
	/// it directly, so a Box.PackID missing here throws KeyNotFoundException.
	/// </summary>
	static readonly Dictionary<string, string> STORE_PACK_TO_SHELF_ITEM = new Dictionary<string, string>()
	{
		{"COUNTRYSIDE", "Lorvolia"},
		{"WINTER_WONDERLAND", "Gordon"},
		{"SPOOKY_FOREST", "Percy"},
		{"AQUA_PARK", "Spencer"},
		{"JURASSIC_COVE", "James"},
		{"CITY_BLOCK", "Toby"},
		{"MINI_PACK_1", "IronBert"},
		{"MINI_PACK_2", "Hiro"},
		{"MINI_PACK_3", "Victor"},
		{"MINI_PACK_4", "Millie"}
	};

	[SerializeField]
	protected ShelfScrollItemController m_ShelfTrayController;

	[SerializeField]
	protected UIButton m_BackButton;

	[SerializeField]
	protected BudgeSprite m_BackSprite;

	[SerializeField]
	protected UIPanel m_Panel;

	[SerializeField]
	protected Transform m_PanelAnchor;

	[SerializeField]
	protected TouchBlocker m_TouchblockerForScroll;

	[SerializeField]
	private PayoffSkin m_PayoffSkin;
	[SerializeField]
	private PayoffToysAndTracks m_PayoffToysAndTracks;

	[SerializeField]
	protected Transform m_GodLightEffect;

	[SerializeField]
	protected MeshRenderer m_WhiteScreen;

	[SerializeField]
    protected GameObject m_GlowHint;

	/// <summary>
	/// Holds whichever payoff OnViewLoaded selected (skin or toys-and-tracks); later payoff steps
	/// read ShowcasedObject and ShelfStars from it.
	/// </summary>
	protected Payoff m_Payoff;

	/// <summary>
	/// Each tween or sequence field is killed before being replaced and again in OnDestroy.
	/// </summary>
	private Tweener m_MoveZ;
	private Sequence m_UnlockedItemAnimationSequence;
	private Sequence m_GotoShelfSequence;
	private ShelfItem m_UnlockedItem;
	private Box m_TransitionStoreBox;
	private Transform m_StoreBoxInitialParent;
	/// <summary>
	/// Set by OnBlueprintUnlocked; WaitForPayoffEnd then skips OnPayoffDone, leaving it to
	/// OnFocusGain when the booklet view closes.
	/// </summary>
	private bool m_BlueprinPayoffTriggered;
	/// <summary>
	/// Read from the GIFT_RECEIVED_LOCATION parameter and only used to label the gift telemetry in
	/// GetItemUnlocked.
	/// </summary>
	private bool m_FromBlueprint;
	/// <summary>
	/// Copied from the "FROM" parameter; OnButtonFired matches substrings of it to pick the exit
	/// action.
	/// </summary>
	protected string m_FromKey = string.Empty;
	/// <summary>
	/// True while a reward payoff is running; OnFocusGain then routes the back button to the exit
	/// prompt.
	/// </summary>
	private bool m_IsPayingOff;

	public UIPanel Panel { get { return m_Panel; } }
	public ShelfScrollItemController ShelfTrayController { get { return m_ShelfTrayController; } }

	protected override void Start()
	{
		base.Start();

		// The god light stays invisible at zero scale until MoveObjectToShelfItem grows it.
		m_GodLightEffect.transform.localScale = Vector3.zero;

		// Each shelf data item initializes once here; RefreshShelfItems repeats the same loop
		// later.
		for (int i = 0; i < m_ShelfTrayController.ScrollData.m_ComponentList.Count; i++)
		{
			ShelfScrollerDataItem _item = (ShelfScrollerDataItem)m_ShelfTrayController.ScrollData.m_ComponentList[i];
			_item.Initialize();
		}

		// Store events are hooked only if the store singleton exists; OnDestroy unhooks under the
		// same check.
		if (!InAppStore.IsInstanceNull)
		{
			InAppStore.Instance.m_PurchaseSucceeded += OnPurchaseSuccess;
			InAppStore.Instance.m_RestoreSucceeded += OnRestoreSuccess;
		}
	}

	/// <summary>
	/// Killing the tweens stops their callbacks, which touch this view's fields, from running after
	/// destruction.
	/// </summary>
	protected override void OnDestroy()
	{
		if (m_MoveZ != null)
		{
			m_MoveZ.Kill();
			m_MoveZ = null;
		}
		if (m_GotoShelfSequence != null)
		{
			m_GotoShelfSequence.Kill();
			m_GotoShelfSequence = null;
		}
		if (m_UnlockedItemAnimationSequence != null)
		{
			m_UnlockedItemAnimationSequence.Kill();
			m_UnlockedItemAnimationSequence = null;
		}
		if (!InAppStore.IsInstanceNull)
		{
			InAppStore.Instance.m_PurchaseSucceeded -= OnPurchaseSuccess;
			InAppStore.Instance.m_RestoreSucceeded -= OnRestoreSuccess;
		}

		base.OnDestroy();
	}

	public override void OnViewLoaded(Dictionary<string, object> parameters)
	{
		base.OnViewLoaded(parameters);
        FlowManager.Instance.OnBackButtonPressed = OnButtonFired;
		m_BlueprinPayoffTriggered = false;
		// Async auto-loading is off while the view is open; CloseView turns it back on.
		ResourceAssetLoader.AutoLoader.CanAutoLoadAsync = false;
		// Refresh the data here
		m_ShelfTrayController.ScrollData = m_ShelfTrayController.ScrollData;
		m_BackButton.ButtonFiredResponse += OnButtonFired;
		m_BackButton.gameObject.SetActive(false);
		if (parameters.ContainsKey("GIFT_RECEIVED_LOCATION"))
		{
			// The explicit cast throws if the parameter holds anything other than a bool.
			m_FromBlueprint = (bool)parameters["GIFT_RECEIVED_LOCATION"];
		}
		m_WhiteScreen.enabled = false;
		// UPDATE VISUALS
		if (m_Parameters != null)
		{
			if (m_Parameters.ContainsKey("FROM"))
			{
				string _from = m_Parameters["FROM"] as string;
				m_FromKey = _from;
				// Because && binds tighter than ||, this is true when _from contains GAME_SCENE,
				// or when it contains MAIN_MENU while a winnable item is pending; a MAIN_MENU
				// entry without one falls to the else-if below.
				if (!string.IsNullOrEmpty(_from) && _from.Contains("GAME_SCENE") || _from.Contains("MAIN_MENU") && !string.IsNullOrEmpty(WinnableObjectManager.Instance.WinnableItem))
				{
					m_IsPayingOff = true;
					// The material is copied and assigned, so the alpha edits that follow change
					// only this renderer. Alpha starts at 1 and fades linearly to 0 over one
					// second.
					Material _whiteScreenMat = new Material(m_WhiteScreen.material);
					FlowManager.Instance.OnBackButtonPressed = DisplayExitMessage;

					m_WhiteScreen.material = _whiteScreenMat;
					Color _c = m_WhiteScreen.sharedMaterial.color;
					_c.a = 1;
					m_WhiteScreen.sharedMaterial.color = _c;
					m_WhiteScreen.enabled = true;
					m_WhiteScreen.sharedMaterial.DOFade(0f, 1f).SetEase(Ease.Linear);

					RemoveDummyItems();
					m_ShelfTrayController.SetAutoScrollTimer(false);

					// Both reward branches do the same work with a different payoff. They mark the
					// item, block scroll touches and snap to it, then wait for the showcase to end
					// before MoveObjectToShelfItem runs.
					if (WinnableObjectManager.Instance.RewardType == GameEnums.eRewardType.TRAIN_SKIN && !string.IsNullOrEmpty(WinnableObjectManager.Instance.WinnableItem))
					{
						m_Payoff = m_PayoffSkin;
						m_Payoff.Initialize();
						m_Payoff.ActivatePayoffSequence();

						m_UnlockedItem = GetItemUnlocked(WinnableObjectManager.Instance.WinnableItem);
						m_TouchblockerForScroll.gameObject.SetActive(true);
						SnapToShelfItem(m_UnlockedItem.ItemName);
						m_Payoff.m_OnShowcaseCompleted = MoveObjectToShelfItem;
					}
					else if (WinnableObjectManager.Instance.RewardType == GameEnums.eRewardType.TOY_TRACK && !string.IsNullOrEmpty(WinnableObjectManager.Instance.WinnableItem))
					{
						m_Payoff = m_PayoffToysAndTracks;
						m_Payoff.Initialize();
						m_Payoff.ActivatePayoffSequence();

						m_UnlockedItem = GetItemUnlocked(WinnableObjectManager.Instance.WinnableItem);
						m_TouchblockerForScroll.gameObject.SetActive(true);
						SnapToShelfItem(m_UnlockedItem.ItemName);
						m_Payoff.m_OnShowcaseCompleted = MoveObjectToShelfItem;
					}
					else
					{
						// Without a usable reward type the view acts like a normal visit. It
						// scrolls at double speed to the first locked shelf, or to the first list
						// entry if none is locked.
						m_IsPayingOff = false;
						m_BackButton.gameObject.SetActive(true);
						ShowMoreApps();
						string _itemToSnapTo = FindLockedShelf();
						if (!string.IsNullOrEmpty(_itemToSnapTo))
						{
							m_ShelfTrayController.ScrollTo(m_ShelfTrayController.ScrollVelocity * 2f, FindLockedShelf(), true, false);
						}
						else
						{
							m_ShelfTrayController.ScrollTo(m_ShelfTrayController.ScrollVelocity * 2f, m_ShelfTrayController.ScrollData.m_ComponentList[0].ItemId, true, false);
						}
					}
				}
				else if (!string.IsNullOrEmpty(_from) && _from.Contains("MAIN_MENU"))
				{
					ShowMoreApps();
					RemoveDummyItems();
					m_BackButton.gameObject.SetActive(true);
					m_PayoffSkin.HideBag();
					m_ShelfTrayController.SetAutoScrollTimer(true);

                    // The first-visit voice-over plays once, then its flag is set; later visits
                    // play the random collection line.
                    if (!Global.VOData.FTUX_COLLECTION_VO_PLAYED)
                    {
                        VOController.StopAllVoiceOvers();
                        VOController.PlayVoiceOver("FTUX_COLLECTION");
                        Global.VOData.FTUX_COLLECTION_VO_PLAYED = true;
                    }
                    else
                    {
                        VOController.PlayVoiceOver("COLLECTION_MAINMENU_RANDOM");
                    }

                    // A pack id saved after a store purchase picks the scroll target. It is
                    // cleared at the end, so only the next visit uses it.
                    string _packId = SaveManager.Instance.Load("NewItemsInCollection", string.Empty);
					if (string.IsNullOrEmpty(_packId) || !STORE_PACK_TO_SHELF_ITEM.ContainsKey(_packId))
					{
						m_ShelfTrayController.SnapToItem("Gordon");
						this.StartStoppableCoroutine(WaitAndScroll(string.Empty), true);
					}
					else
					{
						string itemNameToSnapTo = STORE_PACK_TO_SHELF_ITEM[_packId];
						// The snap target always differs from the scroll target. For example, if
						// the mapped item is "Gordon", the view snaps to "Victor", so
						// WaitAndScroll has somewhere to travel.
						m_ShelfTrayController.SnapToItem(itemNameToSnapTo == "Gordon" ? "Victor" : "Gordon");
						this.StartStoppableCoroutine(WaitAndScroll(itemNameToSnapTo), true);
					}
					SaveManager.Instance.Save("NewItemsInCollection", string.Empty);
				}
			}
		}
	}

	public override void CloseView(Dictionary<string, object> parameters)
	{
		// Builder mode is cleared before closing, and async loading is re-enabled to undo
		// OnViewLoaded.
		ToolProvider.SetCurrentBuilderMode((BuilderMode)null);

		ResourceAssetLoader.AutoLoader.CanAutoLoadAsync = true;
		base.CloseView(parameters);
	}

	protected override void OnViewClosed()
	{
		base.OnViewClosed();
		Marketing.StopMoreAppsButton(true);
	}

	public override void GainFocus(Dictionary<string, object> parameters)
	{
		base.GainFocus(parameters);

		// Coming back from the store, purchases may have changed lock state, so the shelves
		// re-initialize.
		if (FlowManager.Instance.LastActiveViewKey == "STORE")
		{
			RefreshShelfItems();
			ShowMoreApps();
		}

		m_TouchblockerForScroll.gameObject.SetActive(false);
		AdjustScrollTouchBlockerPosition(true);
	}

	public void GoToStore(string packId)
	{
		GenericFunctions.ShowStore(packId, null, gameObject, false, TurnOffScrollController);
		MoreAppsManager.Instance.HideMoreAppsButtonImmediately(true);
	}

	public void GoToStoreWithBox(Box storeBox)
	{
		// The snap happens before the store opens. The box is remembered so
		// TurnOffScrollControllerWithBox and OnFocusGain can move it out and back.
		m_ShelfTrayController.SnapToItem(STORE_PACK_TO_SHELF_ITEM[storeBox.PackID]);
		m_TransitionStoreBox = storeBox;
		GenericFunctions.ShowStoreWithBox(storeBox, null, gameObject, null, null, TurnOffScrollControllerWithBox);
		MoreAppsManager.Instance.HideMoreAppsButtonImmediately(true);
	}

	protected override void StartClosingSequence()
	{
		base.StartClosingSequence();
		MoreAppsManager.Instance.HideMoreAppsButtonImmediately(true);
	}

	protected override void OnFocusGain()
	{
		base.OnFocusGain();
		if (m_IsPayingOff)
		{
			FlowManager.Instance.OnBackButtonPressed = DisplayExitMessage;
		}
		else
		{
			FlowManager.Instance.OnBackButtonPressed = OnButtonFired;
		}
		// Returning from the store re-shows the scroll panel hidden by
		// TurnOffScrollController(WithBox).
		if (FlowManager.Instance.LastActiveViewKey == "STORE")
		{
			m_PanelAnchor.gameObject.SetActive(true);
			if (m_TransitionStoreBox != null)
			{
				// Exit store scene if this is the store box
				if (m_StoreBoxInitialParent != null && m_StoreBoxInitialParent.gameObject.activeInHierarchy)
				{
					// The box is reparented while keeping its world pose, then its local transform
					// is reset so it sits exactly at its original anchor on the UI layer. If that
					// anchor is gone or inactive, the box is destroyed instead.
					m_TransitionStoreBox.transform.SetParent(m_StoreBoxInitialParent, true);
					m_TransitionStoreBox.ChangeBoxMeshLayer(PHYSICS_UI_LAYER);
					m_TransitionStoreBox.transform.localPosition = Vector3.zero;
					m_TransitionStoreBox.transform.localEulerAngles = Vector3.zero;
					m_TransitionStoreBox.transform.localScale = Vector3.one;
					WinnableObjectManager.Instance.OnUnlockAllDebugButtonFired();
				}
				else
				{
					Destroy(m_TransitionStoreBox.gameObject);
				}
			}
			m_TransitionStoreBox = null;
			m_StoreBoxInitialParent = null;
		}
		else if (FlowManager.Instance.LastActiveViewKey == "BOOKLET_PAYOFF")
		{
			// Returning from the booklet opened by OnBlueprintUnlocked finishes the payoff here,
			// because WaitForPayoffEnd skipped it.
			OnPayoffDone();
			return;
		}
	}

	protected override void OnFocusLost()
	{
		base.OnFocusLost();
		// While another view is on top, the blocker stays active at z -45 and the back button has
		// no handler; OnFocusGain reassigns the handler.
		m_TouchblockerForScroll.gameObject.SetActive(true);
		AdjustScrollTouchBlockerPosition(false);
		FlowManager.Instance.OnBackButtonPressed = null;
	}

	/// <summary>
	/// Waits on WaitIfPaused, then scrolls at twice the normal velocity. An empty id falls back to
	/// the "Lorvolia" entry.
	/// </summary>
	protected IEnumerator WaitAndScroll(string itemId = "")
	{
		yield return new WaitIfPaused(true);
		if (string.IsNullOrEmpty(itemId))
		{
			m_ShelfTrayController.ScrollTo(m_ShelfTrayController.ScrollVelocity * 2f, "Lorvolia", true, false);
		}
		else
		{
			m_ShelfTrayController.ScrollTo(m_ShelfTrayController.ScrollVelocity * 2f, itemId, true, false);
		}
	}
	
	protected void TurnOffScrollController()
	{
		m_PanelAnchor.gameObject.SetActive(false);
	}

	protected void TurnOffScrollControllerWithBox()
	{
		// This needs m_TransitionStoreBox already set, which GoToStoreWithBox does before opening
		// the store. The old parent is saved so OnFocusGain can restore it.
		m_StoreBoxInitialParent = m_TransitionStoreBox.transform.parent;
		m_TransitionStoreBox.transform.SetParent(transform, true);
		m_TransitionStoreBox.ChangeBoxMeshLayer(PHYSICS_DEFAULT_LAYER);
		m_PanelAnchor.gameObject.SetActive(false);
	}
	private void DisplayExitMessage()
	{
		GenericFunctions.DisplayCustomMessageBox("You are about to leave the app. Are you sure you want to do this?", false, true);
	}

	/// <summary>
	/// Returns the ItemId of the first locked shelf in list order, or an empty string if every
	/// shelf is unlocked.
	/// </summary>
	private string FindLockedShelf()
	{
		for (int i = 0; i < m_ShelfTrayController.ScrollData.m_ComponentList.Count; i++)
		{
			ShelfScrollerDataItem _item = (ShelfScrollerDataItem)m_ShelfTrayController.ScrollData.m_ComponentList[i];
			if (_item.Shelf.IsLocked)
			{
				return _item.ItemId;
			}
		}
		return string.Empty;
	}

	private ShelfItem GetItemUnlocked(string itemId)
	{
		// The Exceptions table can rename a winnable id to the shelf item name it appears under.
		if (WinnableObjectManager.Instance.Exceptions.ContainsKey(itemId))
		{
			itemId = WinnableObjectManager.Instance.Exceptions[itemId];
		}
		for (int i = 0; i < m_ShelfTrayController.ScrollData.m_ComponentList.Count; i++)
		{
			ShelfScrollerDataItem _item = (ShelfScrollerDataItem)m_ShelfTrayController.ScrollData.m_ComponentList[i];

			for (int j = 0; j < _item.Shelf.ShelfItems.Count; j++)
			{
				ShelfItem _shelfItem = _item.Shelf.ShelfItems[j];
				if (_shelfItem.ItemName == itemId)
				{
					// The first matching item is made to look locked until UnlockAndSetVisual
					// reveals it, and the gift is logged; null means no shelf holds the name.
					_shelfItem.FakeItemLocked();
					Telemetry.Item_Gift_Received(itemId, m_FromBlueprint ? "Blueprint" : "Freeform");
					return _shelfItem;
				}
			}
		}
		return null;
	}

	private string GetScrollDataIdFromRewardedObjectName(string rewardedObjectName)
	{
		if (WinnableObjectManager.Instance.Exceptions.ContainsKey(rewardedObjectName))
		{
			rewardedObjectName = WinnableObjectManager.Instance.Exceptions[rewardedObjectName];
		}

        foreach (ShelfScrollerDataItem _dataItem in m_ShelfTrayController.ScrollData.ComponentList)
        {
			foreach (ShelfItem _shelfItem in _dataItem.Shelf.ShelfItems)
            {
				// Unlike GetItemUnlocked, this also accepts the EnumToAssetName form of the name
				// and returns the containing data item's id rather than the item.
				if (_shelfItem.ItemName == rewardedObjectName || _shelfItem.ItemName == rewardedObjectName.EnumToAssetName())
                {
                    return _dataItem.ItemId;
                }
            }
        }
		return null;
	}
	#region Payoff
	private void RemoveDummyItems()
	{
		m_ShelfTrayController.RemoveDummyItems();
	}

	private void SnapToShelfItem(string itemName)
	{
		m_ShelfTrayController.SnapToShelfItem(itemName);
	}

	private void RefreshShelfItems()
	{
		for (int i = 0; i < m_ShelfTrayController.ScrollData.m_ComponentList.Count; i++)
		{
			ShelfScrollerDataItem _item = (ShelfScrollerDataItem)m_ShelfTrayController.ScrollData.m_ComponentList[i];
			_item.Initialize();
		}
	}

	private void OnPurchaseSuccess(string productName)
	{
		RefreshShelfItems();
	}

	private void OnRestoreSuccess(List<string> productNames)
	{
		RefreshShelfItems();
	}

	private void MoveObjectToShelfItem(string itemName)
	{
		// The payoff is now past its uninterruptible part, so the normal back handler returns.
		m_IsPayingOff = false;
		FlowManager.Instance.OnBackButtonPressed = OnButtonFired;

		// The icon moves 50 units along -z during the flight; UpdateShelfItemVisuals subtracts the
		// same offset to restore it.
		m_UnlockedItem.IconSprite.transform.position += Vector3.back * 50f;
		if (m_GotoShelfSequence != null)
		{
			m_GotoShelfSequence.Kill();
			m_GotoShelfSequence = null;
		}
		// The target uses the shelf item's x and y but keeps the showcased object's current z.
		Vector3 _endPosition = new Vector3(m_UnlockedItem.transform.position.x, m_UnlockedItem.transform.position.y, m_Payoff.ShowcasedObject.transform.position.z);
		m_GotoShelfSequence = DOTween.Sequence();
		m_GotoShelfSequence.SetDelay(PAYOFF_OBJECT_MOVING_DELAY);
		// After the 0.5 s delay the object shrinks to 0.85 while x and z travel for 0.75 s. y
		// reaches 40 below the item in 0.375 s (0.75 - 0.375), so it drops before sliding across.
		m_GotoShelfSequence.Append(m_Payoff.ShowcasedObject.transform.DOScale(Vector3.one * 0.85f, PAYOFF_OBJECT_MOVING_DURATION).SetEase(Ease.OutQuad));
		m_GotoShelfSequence.Join(m_Payoff.ShowcasedObject.transform.DOMoveX(_endPosition.x, PAYOFF_OBJECT_MOVING_DURATION));
		m_GotoShelfSequence.Join(m_Payoff.ShowcasedObject.transform.DOMoveY(_endPosition.y - 40f, PAYOFF_OBJECT_MOVING_DURATION - 0.375f));
		m_GotoShelfSequence.Join(m_Payoff.ShowcasedObject.transform.DOMoveZ(_endPosition.z, PAYOFF_OBJECT_MOVING_DURATION));

		// Vector3.back * -5 is +5 on z, so the light sits 5 units along +z and 40 units below the
		// icon.
		m_GodLightEffect.transform.position = m_UnlockedItem.IconSprite.transform.position + Vector3.back * -5f + Vector3.up * -40f;
		m_GodLightEffect.transform.localScale = Vector3.zero;
		Sequence s = DOTween.Sequence();
		s.SetDelay(PAYOFF_OBJECT_MOVING_DELAY);
		// The item starts fading to white when the delay ends. The light then grows to full size
		// while rotating 150 degrees, and completion triggers UpdateShelfItemVisuals.
		s.AppendCallback(() =>{ m_UnlockedItem.FadeToWhite(0.5625f); });
		s.Append(m_GodLightEffect.transform.DOScale(Vector3.one, PAYOFF_OBJECT_MOVING_DURATION));
		s.Join(m_GodLightEffect.DOLocalRotate(new Vector3(0, 0, 150f), PAYOFF_OBJECT_MOVING_DURATION, RotateMode.LocalAxisAdd).SetEase(Ease.Linear));
		s.OnComplete(UpdateShelfItemVisuals);
		// The unlock is recorded right away, before any of the animations above have played.
		WinnableObjectManager.Instance.AddUnlockedItem(itemName);

	}

	private void UpdateShelfItemVisuals()
	{
		// Only non-blueprint rewards advance the winnable index; that call may report a completed
		// blueprint through OnBlueprintUnlocked.
		if (!WinnableObjectManager.Instance.IsWinningBlueprintReward)
		{
			WinnableObjectManager.Instance.ProgressToNextWinnableObjectIndex(OnBlueprintUnlocked);
		}

		m_UnlockedItem.IconSprite.transform.position -= Vector3.back * 50f;
		m_UnlockedItem.UnlockAndSetVisual();
		if (m_MoveZ != null)
		{
			m_MoveZ.Kill();
		}
		if (m_UnlockedItemAnimationSequence != null)
		{
			m_UnlockedItemAnimationSequence.Kill();
			m_UnlockedItemAnimationSequence = null;
		}
		m_UnlockedItemAnimationSequence = DOTween.Sequence();
		// Over one second the icon scales to full size as the god light shrinks away. Stars play 5
		// units along +z from the icon.
		m_UnlockedItemAnimationSequence.Append(m_UnlockedItem.IconSprite.transform.DOScale(Vector3.one, 1f));
		m_UnlockedItemAnimationSequence.Join(m_GodLightEffect.DOScale(Vector3.zero, 1f));
		m_Payoff.ShelfStars.transform.position = new Vector3(m_UnlockedItem.transform.position.x,
															m_UnlockedItem.transform.position.y,
															m_UnlockedItem.IconSprite.transform.position.z + 5f);
		m_Payoff.ShelfStars.Play();

		AudioManager.Instance.PlaySFX("TRSB_PO_RewardInPlace", false, 0f, 1f);

		m_UnlockedItem.FadeToRealAssets(3f);
		m_ShelfTrayController.m_OnScrollCompleted = null;

		// The showcased object moves to local z 100 in 0.2 s, is hidden, and then WaitForPayoffEnd
		// decides how the payoff ends.
		m_MoveZ = m_Payoff.ShowcasedObject.transform.DOLocalMoveZ(100f, 0.2f);
		m_MoveZ.OnComplete(() =>
		{
			m_Payoff.ShowcasedObject.gameObject.SetActive(false);
			this.StartStoppableCoroutine(WaitForPayoffEnd(), true);
		});
	}

	private void OnBlueprintUnlocked(string blueprintID)
	{
		Telemetry.Blueprint_Unlocked(blueprintID);
		Dictionary<string, object> _parameters = new Dictionary<string, object>();
		// The level is the final character and the pack name is what remains after stripping. For
		// example, "AQUA_PARK_Blueprint2" gives level 2 and pack "AQUA_PARK". Digits 1, 2 and 3
		// are stripped from anywhere in the id.
		int _blueprintLevel = Convert.ToInt32(blueprintID.Substring(blueprintID.Length - 1, 1));
		string _packName = blueprintID.Replace("_Blueprint", string.Empty)
									  .Replace("1", string.Empty)
									  .Replace("2", string.Empty)
									  .Replace("3", string.Empty);
		_parameters["PackIDKey"] = _packName;
		_parameters["PackLevelKey"] = _blueprintLevel;
		m_BlueprinPayoffTriggered = true;
		VOController.StopCurrentVoiceOver();
		VOController.PlayVoiceOver("BLUEPRINT_BOOK_UNLOCK_RANDOM");
		// The booklet opens additively over this view. Setting the flag first lets
		// WaitForPayoffEnd hand the ending to OnFocusGain.
		FlowManager.Instance.TriggerAction("GO_TO_BOOKLET_PAYOFF", _parameters, null, LoadSceneMode.Additive);
	}

	private IEnumerator WaitForPayoffEnd()
	{
		// With a blueprint pending, this only yields one frame and ends; otherwise it waits 0.75 s
		// and finishes the payoff.
		if (m_BlueprinPayoffTriggered)
		{
			yield return null;
		}
		else
		{
			yield return new WaitForSeconds(PAYOFF_OBJECT_MOVING_DURATION);
			OnPayoffDone();
		}
	}

	private void OnPayoffDone()
	{
		m_IsPayingOff = false;
		// Ending the payoff re-enables touch handling, marks the first loop done and requests an
		// interstitial. The back button then pops from zero to full size over 0.5 s.
		TouchManager.Instance.IsHandlingTouches = true;
		Marketing.IsFirstLoopCompleted = true;
		Marketing.ShowInterstitial("ActivityGear");
		ShowMoreApps();
		
		m_BackButton.transform.localScale = Vector3.zero;
		m_BackButton.gameObject.SetActive(true);
		m_BackButton.transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f);
		m_TouchblockerForScroll.gameObject.SetActive(false);
		this.StartStoppableCoroutine(WaitToReturn(), true);
	}
	#endregion Payoff
	
	private IEnumerator WaitToReturn()
	{
		// The counter runs down each frame while the back button is active. When it reaches zero
		// with no voice-over playing, it resets to 15 and the hint plays. During a voice-over the
		// counter stays at or below zero, so the hint fires as soon as the voice-over stops.
		float leaveShowcaseHintTimeCounter = DELAY_FOR_INITIAL_BACKBUTTON_HINT;

		while (m_BackButton.gameObject.activeSelf)
		{
			leaveShowcaseHintTimeCounter -= Time.deltaTime;
			/* We're checking if VoiceOver is playing here, because we don't want to
			    ask the user to "go back to playing" while this obstructive vo is going
				It looks a bit awkward ^-^
			*/
			if (leaveShowcaseHintTimeCounter <= 0f && !VOController.IsPlaying) 
			{
				leaveShowcaseHintTimeCounter = DELAY_FOR_BACKBUTTON_HINT;
				m_GlowHint.gameObject.SetActive(true);
				// The glow shrinks from 10x to zero over 1.5 s, then the back button gets a
				// punch-scale with 3 vibrations over 2 s.
				m_GlowHint.transform.localScale = Vector3.one * 10;
				m_GlowHint.transform.DOScale(Vector3.zero, 1.5f).OnComplete(()=>
				{
					m_BackButton.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0f), 2.0f, 3, 0.5f);
					m_GlowHint.gameObject.SetActive(false);
				});
			}
			yield return new WaitForEndOfFrame();
		}
	}

    IEnumerator GoBackToGameScene()
    {
        // Waits one second, then leaves through the same routing as the back button.
        yield return new WaitForSeconds(1.0f);
        OnButtonFired();
    }

	private void ShowMoreApps()
	{
		Marketing.ShowMoreAppsButton("Collection", "Prefabs/MoreApps/Collection_MoreAppsAnchor");
	}
	public void OnButtonFired()
	{
		// While something is showcased, the back press only shows the exit prompt.
		if (ShowcaseManager.Instance.IsShowcasing)
		{
			DisplayExitMessage();
			return;
		}
		// The handler is cleared so a second press can't trigger another action during the
		// transition.
		FlowManager.Instance.OnBackButtonPressed = null;
		// Return to last active view if it is assigned
		if (!string.IsNullOrEmpty(m_FromKey))
		{
			// MAIN_MENU and STORE entries, and an empty key, go to the main menu. GAME_SCENE and
			// RATE_THIS_APP go to the game scene, resetting the payoff first if a winnable item is
			// pending. Any other key triggers nothing.
			if (m_FromKey.Contains("MAIN_MENU"))
			{
				FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU", null, null, LoadSceneMode.Additive);
			}
			else if (m_FromKey.Contains("GAME_SCENE") || m_FromKey.Contains("RATE_THIS_APP"))
			{
				if (!string.IsNullOrEmpty(WinnableObjectManager.Instance.WinnableItem))
				{
					m_Payoff.Reset();
				}
				FlowManager.Instance.TriggerAction("GO_TO_GAME_SCENE", null, null, LoadSceneMode.Additive);
			}
			else if (m_FromKey.Contains("STORE"))
			{
				FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU", null, null, LoadSceneMode.Additive);
			}
		}
		else
		{
			FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU", null, null, LoadSceneMode.Additive);
		}
	}

	private void DebugVerifyAllItemVos()
	{
		// Inactive children are included. Each non-train shelf item has its name voice-over played
		// in turn.
		List<ShelfItem> _list = new List<ShelfItem>(GetComponentsInChildren<ShelfItem>(true));

		for (int i = 0; i < _list.Count; i++)
		{
			if (_list[i] as ShelfTrainItem == null)
			{
				VOController.PlayGridObjectName(_list[i].ItemName);
			}
		}
	}

	private void AdjustScrollTouchBlockerPosition(bool hasFocus)
	{
		// Only the local z changes: -150 with focus, -45 without; x and y are left as they are.
		float _zOffset = hasFocus ? SCROLL_TOUCH_BLOCKER_LOCAL_Z_OFFSET_GAINFOCUS : SCROLL_TOUCH_BLOCKER_LOCAL_Z_OFFSET_LOSSFOCUS;
		Vector3 _localPos = m_TouchblockerForScroll.transform.localPosition;
		_localPos.z = _zOffset;
		m_TouchblockerForScroll.transform.localPosition = _localPos;
	}
}
