/*
 * Shows a reward icon that pops in from nothing. Init picks either the item's own art or a generic
 * bag with a matching glow, then hides both sprites and collapses the object to zero scale. Show
 * reveals them, scales up to 1 with an overshoot, and invokes m_OnItemShown when done.
 * PlayIdleAnimation can then loop a pulsing scale until StopIdleAnimation ends it. Init must run
 * before Show, because Show relies on the sprites it chose and the zero scale it set.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System;
using TelraTia.Extensions;

public class BoxPayoff2DItem : MonoBehaviour
{
	public Action m_OnItemShown;

	[SerializeField] protected BudgeSprite m_ItemSprite;
	[SerializeField] protected BudgeSprite m_GlowSprite;

	/// <summary>
	/// Scale and offset presets: the ITEM_ set is used for free items and the BAG_ set otherwise.
	/// </summary>
	protected readonly Vector3 ITEM_SCALE = new Vector3(0.75f, 0.75f, 1.0f);
	protected readonly Vector3 ITEM_GLOW_SCALE = new Vector3(0.6f, 0.6f, 1.0f);
	protected readonly Vector3 ITEM_GLOW_OFFSET = new Vector3(0.0f, -30.0f, 0.0f);
	protected readonly Vector3 BAG_SCALE = new Vector3(0.75f, 0.75f, 1.0f);
	protected readonly Vector3 BAG_GLOW_SCALE = new Vector3(0.65f, 0.65f, 1.0f);
	protected readonly Vector3 BAG_GLOW_OFFSET = new Vector3(0.0f, 0.0f, 0.0f);

	protected float SCALE_UP_DURATION = 0.8f;
	protected string BAG_GLOW_SPRITE_NAME = "BagGlow";
	protected string ITEM_GLOW_SPRITE_NAME = "ItemGlow";

	protected string m_ItemId;
	protected bool m_IsFree;

	protected Tweener m_ScaleTweener;
	protected Tweener m_ShakeScaleTweener;

	protected void OnDestroy() // this is to clear the events on gameobject that has been destroy
	{
		m_OnItemShown = null;

		if (m_ScaleTweener != null)
		{
			m_ScaleTweener.Kill();
			m_ScaleTweener = null;
		}

		if (m_ShakeScaleTweener != null)
		{
			m_ShakeScaleTweener.Kill();
			m_ShakeScaleTweener = null;
		}
	}

	public void Init(string itemId, bool isFree)
	{
		m_ItemId = itemId;
		m_IsFree = isFree;

		SetupIcon();

		m_ItemSprite.gameObject.SetActive(false);
		m_GlowSprite.gameObject.SetActive(false);
		// Zero scale is the starting point of the tween in Show; without it the item would appear
		// at full size before animating.
		transform.localScale = Vector3.zero;
	}

	public void Show()
	{
		m_ItemSprite.gameObject.SetActive(true);
		m_GlowSprite.gameObject.SetActive(true);

		// Ease.OutBack briefly overshoots past 1 before settling, which gives a pop; OnShown
		// raises the callback only when the tween completes.
		m_ScaleTweener = transform.DOScale(1.0f, SCALE_UP_DURATION).SetEase(Ease.OutBack).OnComplete(OnShown);
	}

	public void PlayIdleAnimation()
	{
		if (m_ScaleTweener != null)
		{
			m_ScaleTweener.Kill();
		}

		// The target is 1.15 times the current scale, so after Show it pulses between 1 and 1.15.
		// The random 0.6 to 1.0 second duration keeps several items out of step, and -1 with Yoyo
		// loops back and forth forever.
		m_ShakeScaleTweener = transform.DOScale(transform.localScale * 1.15f, UnityEngine.Random.Range(0.6f, 1.0f)).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutExpo);
	}

	public void StopIdleAnimation()
	{
		if (m_ShakeScaleTweener != null)
		{
			m_ShakeScaleTweener.Kill();
			m_ShakeScaleTweener = null;
		}
	}

	protected void SetupIcon()
	{
		List<string> freeItems = WinnableObjectManager.Instance.FreeItems;

		// Free items show their own art, looked up by asset name; anything else shows the bag.
		if (m_IsFree)
		{
			string itemSpriteName = m_ItemId.EnumToAssetName();
			var itemAtlasData = GenericFunctions.GetAtlasDataForItem(itemSpriteName);

			m_ItemSprite.SwitchCollectionAndSprite(itemAtlasData, itemSpriteName);

			m_ItemSprite.transform.localScale = ITEM_SCALE;

			m_GlowSprite.SwitchSprite(ITEM_GLOW_SPRITE_NAME);

			m_GlowSprite.transform.localScale = ITEM_GLOW_SCALE;
			m_GlowSprite.transform.localPosition = ITEM_GLOW_OFFSET;


			AdjustGlowSize();
		}
		else
		{
			var bagAtlasData = GenericFunctions.BagAtlasData;
			m_ItemSprite.SwitchCollectionAndSprite(bagAtlasData, "Bag");

			m_ItemSprite.transform.localScale = BAG_SCALE;

			m_GlowSprite.SwitchSprite(BAG_GLOW_SPRITE_NAME);
			m_GlowSprite.transform.localScale = BAG_GLOW_SCALE;
			m_GlowSprite.transform.localPosition = BAG_GLOW_OFFSET;
		}
	}

	protected void AdjustGlowSize()
	{
	}

	protected void OnShown()
	{
		if (m_OnItemShown != null)
		{
			m_OnItemShown();
		}
	}
}
