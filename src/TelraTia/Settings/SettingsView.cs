using System.Collections.Generic;
using TelraTia.Settings.Configurations;
using UnityEngine;

namespace TelraTia.Settings
{
    /// <summary>
    /// The settings screen the parental gate leads to: its store section (restore purchases),
    /// left out while SettingsConfiguration disables "STORE", the game's reset, and its close
    /// button back to the main menu.
    /// </summary>
    public class SettingsView : View
    {
        public const string STORE_SECTION_ID = "STORE";

        [SerializeField]
        protected GameObject m_StoreSection;
        [SerializeField]
        protected UIButton m_RestoreButton;
        [SerializeField]
        protected UIButton m_ResetButton;
        [SerializeField]
        protected UIButton m_CloseButton;

        protected override void
        Awake()
        {
            base.Awake();
            m_RestoreButton.ButtonFiredResponse += InAppStoreController.Instance.RestorePurchases;
            m_ResetButton.ButtonFiredResponse += GenericFunctions.Reset;
            m_CloseButton.ButtonFiredResponse += OnCloseFired;
        }

        public override void
        OnViewLoaded(Dictionary<string, object> parameters)
        {
            base.OnViewLoaded(parameters);
            m_StoreSection.SetActive(!SettingsConfiguration.CustomDisabledSectionIds.Contains(STORE_SECTION_ID));
        }

        protected void
        OnCloseFired()
        {
            FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU");
        }
    }
}
