/*
 * The first launch step, which handles a pending promoted in-app purchase before continuing the
 * startup flow. When the view opens with a purchase pending, the purchase is enabled and
 * processed, and its completion sends the flow to the intro. With nothing pending, the flow goes
 * straight to the video step. A later focus gain also goes to the video step unless the promoted
 * purchase has already chosen the next scene.
 */
using TelraTia.InAppStoreModule.Apple;

namespace TelraTia.IxteLio.InAppPurchasing
{
    public class PromotedIapOnLaunchView : View
    {
        private static class FlowActionKeys
        {
            public const string GO_TO_CHARTBOOST_VIDEO = "GO_TO_CHARTBOOST_VIDEO";
            public const string GO_TO_INTRO = "GO_TO_INTRO";
        }

        private const string AGE_GATE_RESULT = "RESULT";

        /// <summary>
        /// Set only in OnPromotedIAPProcessCompleted; once it is true, OnFocusGain no longer sends
        /// the flow to the video step.
        /// </summary>
        protected bool m_IsNextSceneTriggeredByPromotedIAP = false;

        #region Overrides
        protected override void OnViewOpened()
        {
            base.OnViewOpened();

            if (PromotedIAP.HasPendingPromotedIAP())
            {
                PromotedIAP.SetEnabled(true);
                PromotedIAP.ProcessPending(OnPromotedIAPProcessCompleted);
            }
            else
            {
                FlowManager.Instance.TriggerAction(FlowActionKeys.GO_TO_CHARTBOOST_VIDEO);
            }
        }
        
        protected override void OnFocusGain()
        {
			base.OnFocusGain();

            if (m_IsNextSceneTriggeredByPromotedIAP == false)
            {
                FlowManager.Instance.TriggerAction(FlowActionKeys.GO_TO_CHARTBOOST_VIDEO);
            }
        }

        protected override void OnViewClosed()
        {
            base.OnViewClosed();

            // Processing is requested again with no completion callback, so this closed view's
            // handler is not supplied.
            PromotedIAP.ProcessPending(null);
        }
        #endregion Overrides

        #region private methods

        private void OnPromotedIAPProcessCompleted()
        {
            // The flag is set before the transition so that a focus gain during or after it does
            // not also trigger the video step.
            m_IsNextSceneTriggeredByPromotedIAP = true;
            FlowManager.Instance.TriggerAction(FlowActionKeys.GO_TO_INTRO);
        }
        #endregion private methods

    }
}
