namespace TelraTia.AgeGates
{
    /// <summary>
    /// The parental gate asked before purchases and grown-up screens.
    /// </summary>
    public static class AgeGate
    {
        /// <summary>
        /// PASSED is SUCCESS under its other name: the store compares the value, the main menu its
        /// text ("SUCCESS", the first name declared).
        /// </summary>
        public enum eResult
        {
            SUCCESS,
            PASSED = SUCCESS,
            FAILED,
            CANCELLED
        }
    }
}
