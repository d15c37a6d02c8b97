using System;
using System.Collections.Generic;

namespace TelraTia.AgeGates
{
    /// <summary>
    /// The age gate popup. Its parameters hold the callback to run once passed ("PARAMETER") and
    /// where it was asked ("LOCATION"). Answering closes it through the flow: "SUCCESS" when passed,
    /// "CLOSE" otherwise, with the result under "RESULT" and the action under "ACTION" for the view
    /// that gets the focus back.
    /// </summary>
    public class AgeGateView : View
    {
        public const string PARAMETER_KEY = "PARAMETER";
        public const string RESULT_KEY = "RESULT";
        public const string ACTION_KEY = "ACTION";
        public const string SUCCESS_ACTION = "SUCCESS";
        public const string CLOSE_ACTION = "CLOSE";

        public void
        Answer(bool passed)
        {
            Action onPassed = m_Parameters.ContainsKey(PARAMETER_KEY) ? m_Parameters[PARAMETER_KEY] as Action : null;
            string action = passed ? SUCCESS_ACTION : CLOSE_ACTION;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(PARAMETER_KEY, onPassed);
            parameters.Add(RESULT_KEY, passed ? AgeGate.eResult.PASSED : AgeGate.eResult.FAILED);
            parameters.Add(ACTION_KEY, action);
            FlowManager.Instance.TriggerAction(action, parameters);

            if (passed && onPassed != null)
            {
                onPassed();
            }
        }
    }
}
