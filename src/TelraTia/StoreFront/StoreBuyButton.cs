/*
 * Shows a product's price on a button, hides the button once the product is unlocked, and asks the
 * store to buy it when the button fires. Awake hooks the button's fire event and, if the prefab
 * already names a product, runs UpdateVisuals, which sets visibility first and then the price text
 * through SetupBuyButton. A click goes OnButtonFired, OnBuyButtonClicked, BuyProduct, always
 * buying m_ProductId.
 */
using UnityEngine;

namespace TelraTia.StoreFront
{
    /// <summary>
    /// A button that buys one store product and shows its price.
    /// </summary>
    public class StoreBuyButton : MonoBehaviour
    {
        [SerializeField]
        protected UIButton m_Button;
        [SerializeField]
        protected TextMesh m_BuyText;
        [SerializeField]
        protected GameObject m_SaleTag;
        /// <summary>
        /// The product bought; the prefab sets it (e.g. UNLOCK_ALL), or SetupBuyButton does.
        /// </summary>
        [SerializeField]
        protected string m_ProductId;
        /// <summary>
        /// With the store's UseAgeGateForPurchases, the parental gate comes before the purchase.
        /// </summary>
        [SerializeField]
        protected bool m_IsAgeGateEnabled = true;

        protected StorePackController m_PackController;

        protected bool IsAgeGateEnabled
        {
            get { return m_IsAgeGateEnabled; }
        }

        protected virtual void
        Awake()
        {
            // Falls back to a UIButton on this same object; with none, clicks are never heard but
            // the price text is still set.
            if (m_Button == null)
            {
                m_Button = GetComponent<UIButton>();
            }
            if (m_Button != null)
            {
                m_Button.ButtonFiredResponse += OnButtonFired;
            }
            if (!string.IsNullOrEmpty(m_ProductId))
            {
                UpdateVisuals(m_ProductId);
            }
        }

        protected virtual void
        OnDestroy()
        {
            if (m_Button != null)
            {
                // Unhooks so the button no longer calls into this destroyed component.
                m_Button.ButtonFiredResponse -= OnButtonFired;
            }
        }

        /// <summary>
        /// Subclasses can put a step before the purchase here; this version ignores productId, and
        /// BuyProduct reads m_ProductId instead.
        /// </summary>
        protected virtual void
        OnBuyButtonClicked(string productId)
        {
            BuyProduct();
        }

        protected void
        BuyProduct()
        {
            InAppStore.Instance.BuyProduct(m_ProductId);
        }

        protected virtual void
        SetupBuyButton(string productID)
        {
            m_ProductId = productID;
            InAppStoreProduct product = InAppStore.Instance.GetProduct(productID);
            // A numeric price of 2.5 is written as 2.50; with no such product the price passed on
            // is null (see UpdateBuyText).
            UpdateBuyText("{0:0.00}", product != null ? (object)product.Price : null, 0);
        }

        protected virtual void
        UpdateVisuals(string productID)
        {
            ToggleButtonVisibility(!InAppStore.Instance.IsProductUnlocked(productID));
            SetupBuyButton(productID);
        }

        protected void
        ToggleButtonVisibility(bool isVisible)
        {
            if (m_Button != null)
            {
                // When m_Button was found on this object, hiding it deactivates this component's
                // object too.
                m_Button.gameObject.SetActive(isVisible);
            }
        }

        protected void
        ToggleSaleTagVisibility(bool isVisible)
        {
            if (m_SaleTag != null)
            {
                m_SaleTag.SetActive(isVisible);
            }
        }

        /// <summary>
        /// The text, formatted with the price when there is one. The discount is not shown here.
        /// </summary>
        protected void
        UpdateBuyText(string text, object price, int discount)
        {
            if (m_BuyText != null)
            {
                m_BuyText.text = price == null ? text : string.Format(text, price);
            }
        }

        private void
        OnButtonFired()
        {
            OnBuyButtonClicked(m_ProductId);
        }
    }
}
