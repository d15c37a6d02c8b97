namespace TelraTia.AgeGates
{
    /// <summary>
    /// The parental gate asked before purchases and grown-up screens.
    /// </summary>
    public static class AgeGate
    {
        public enum eResult
        {
            PASSED,
            FAILED
        }
    }
}
