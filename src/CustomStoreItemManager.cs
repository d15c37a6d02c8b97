/*
 * Tracks which store entry is selected as the scroll moves. When scrolling finishes on a newly
 * selected entry, it plays that pack's name voice-over and starts the entry floating. For packs
 * locked in the store, a timer waits for the voice-over length, then plays an upsell line.
 * m_ItemChange carries whether the selection changed from the select, snap or drop handlers to
 * OnScrollFinished. Update must run every frame for the timer to advance.
 */
using UnityEngine;
using TelraTia.StoreFront;

public class CustomStoreItemManager : StoreItemManager
{
	private CustomScrollDataItem m_SelectedItem;
	private bool m_ItemChange;
	private string m_PackNameVoPlayed = string.Empty;
	private Timer m_VoUpsellWaitTimer = new Timer(0);
	protected virtual void Update()
    {
		m_VoUpsellWaitTimer.Update();
	}
	protected override void OnScrollSelectItem(ScrollDataItem dataItem)
	{
		base.OnScrollSelectItem(dataItem);
		if (m_SelectedItem != dataItem)
		{
			// A new selection cuts any voice-over and pending upsell, and lets the old entry
			// settle back to rest.
			m_ItemChange = true;
			VOController.StopCurrentVoiceOver();
			m_VoUpsellWaitTimer.Stop();
			if (m_SelectedItem != null)
            {
				m_SelectedItem.StopFloating();
			}
			// The cast yields null for entries that are not CustomScrollDataItem, and
			// OnScrollFinished then returns early.
			m_SelectedItem = dataItem as CustomScrollDataItem;
		}
        else
        {
			m_ItemChange = false;
		}
	}

	protected override void OnItemSnap(ScrollDataItem dataItem)
	{
		base.OnItemSnap(dataItem);
		if (m_SelectedItem != dataItem)
		{
			m_ItemChange = true;
			VOController.StopCurrentVoiceOver();
			m_VoUpsellWaitTimer.Stop();
			if (m_SelectedItem != null)
			{
				m_SelectedItem.StopFloating();
			}
			m_SelectedItem = dataItem as CustomScrollDataItem;
		}
		else
		{
			m_ItemChange = false;
		}
	}

	protected override void OnItemTouchDrop(ItemContainer itemContainer)
	{
		base.OnItemTouchDrop(itemContainer);

		if (m_SelectedItem != itemContainer.ScrollDataItem)
		{
			m_ItemChange = true;

			m_SelectedItem = itemContainer.ScrollDataItem as CustomScrollDataItem;
		}
		else
		{
			m_ItemChange = false;
		}

	}

	protected override void OnScrollFinished()
	{
		base.OnScrollFinished();

		if (m_SelectedItem == null)
		{
			return;
		}

		if (m_ItemChange)
		{
			VOController.StopCurrentVoiceOver();
			// The returned clip length plus 0.15 s becomes the upsell wait, so a 2.0 s clip gives
			// 2.15 s.
			float voLength = VOController.PlayPackName(m_SelectedItem.ItemId) + 0.15f;
			m_PackNameVoPlayed = m_SelectedItem.ItemId;

			if (GenericFunctions.IsPackLockedInStore(m_SelectedItem.ItemId))
            {				
				m_VoUpsellWaitTimer.Stop();
				m_VoUpsellWaitTimer.IsHandlingPauseManager = false;
				m_VoUpsellWaitTimer.m_OnDone = OnVoWaitTimerDone;
				m_VoUpsellWaitTimer.Start(voLength);
            }

			m_SelectedItem.StartFloating();
		}
	}

	private void OnVoWaitTimerDone()
    {
		// The upsell plays only if the pack whose name was announced is still selected.
		if(m_SelectedItem.ItemId == m_PackNameVoPlayed)
			VOController.PlayUpsellVo(m_PackNameVoPlayed);
    }
}
