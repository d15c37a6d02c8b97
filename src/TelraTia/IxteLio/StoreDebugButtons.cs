/*
 * Runs a GUI pass gated on the global flag that controls debug button display.
 */
using UnityEngine;

namespace TelraTia.IxteLio
{
    #region StoreDebugButtons
    public class StoreDebugButtons : MonoBehaviour
    {
        void OnGUI()
        {
            if (DisplayDebugButtons.DisplayDebugButton)
            {
            }
        }
    }
    #endregion
}
