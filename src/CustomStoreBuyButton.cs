/*
 * A store buy button for one pack that fills in its title, background sprite and buy label from
 * the product, and checks conditions before a purchase. InitButton names the object after the pack
 * id, makes sure a StorePackController exists, and runs UpdateVisuals. That step hides the button
 * for unlocked packs, shows the sale tag only for locked packs on sale, and sets up the buy label.
 */
using UnityEngine;
using TelraTia.StoreFront;

/// <summary>
/// Custom store buy button.
/// </summary>
public class CustomStoreBuyButton : StoreBuyButton 
{
	private const double	FREE_PRICE = 0;

	[SerializeField]
	protected TextMesh		m_DiscountTagTextMesh;
	[SerializeField]
	protected TextMesh m_TitleText;
	[SerializeField]
	protected BudgeSprite m_TitleBackground;

	public UIButton UIButton
	{
		get {return m_Button;}
	}

	public void InitButton(string packId)
	{
		this.name = packId;

		m_PackController = GetComponent<StorePackController>();
		if (m_PackController == null)
		{
			m_PackController = this.gameObject.AddComponent<StorePackController>();
		}

		// name was just set to packId, so both the sprite lookup and LocalizeTitle are keyed by
		// the pack id.
		m_TitleBackground.SwitchSprite(MainMenuUIController.ItemIdToBluePrintTitleSprite[name]);		
		LocalizeTitle();
		UpdateVisuals(InAppStore.Instance.GetProduct(packId).ProductName);
	}

	protected override void OnBuyButtonClicked(string packName)
	{
		// Checks run in order: purchase restriction, then internet, then free space of at least 5
		// in whatever unit GetDeviceFreeSpace returns. The product is bought only after all three
		// pass, and goes through the age gate when both the store and this button enable it.
		if (InAppStore.Instance.IsPurchaseRestricted())
		{
			InAppStoreController.Instance.DisplayPurchasesRestrictedMessage();
		}
		else if (!BudgeInternetReachability.Instance.IsInternetReachable)
		{
			InAppStoreController.Instance.DisplayNoInternetMessage();
		}
		else if (Utils.GetDeviceFreeSpace() >= 5)
		{
			if(InAppStore.Instance.UseAgeGateForPurchases && IsAgeGateEnabled)
			{
				StoreCallbacks.TriggerAgeGate(BuyProduct);
			}
			else
			{
				BuyProduct();
			}
		}
		else
		{
			GenericFunctions.ShowMessageBox(LocalizationManager.Instance.GetLocalizedString("NoMemory_PopUp"), false);
		}
	}

	protected void LocalizeTitle()
	{
		m_TitleText.text = Global.MainMenuStoreInfo.GetLocalizedPackTitle(name);
	}

	protected override void SetupBuyButton(string productID)
	{
		base.SetupBuyButton(productID);

		InAppStoreProduct product = InAppStore.Instance.GetProduct(productID);
		// Seasonal packs show the localized free label in place of the label the base setup wrote,
		// but only while online.
		if (BudgeInternetReachability.Instance.IsInternetReachable && IsSeasonalPack(product))
		{
			string localizedString = LocalizationManager.Instance.GetLocalizedString ("SEASONAL_FREE");
			UpdateBuyText(localizedString, null, 0);
		}
	}

	protected override void UpdateVisuals(string productID)
	{
		InAppStoreProduct product = InAppStore.Instance.GetProduct(productID);
		ToggleButtonVisibility(!GenericFunctions.IsPackUnlocked(product.ProductName));
		ToggleSaleTagVisibility(!GenericFunctions.IsPackUnlocked(product.ProductName) && product.IsOnSale);

		SetupBuyButton(productID);
	}

	private static bool IsSeasonalPack(InAppStoreProduct product)
	{
		return GenericFunctions.IsSeasonalPack(product);
	}
}
