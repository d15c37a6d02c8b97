using System.Collections.Generic;

namespace TelraTia.Settings.Configurations
{
    /// <summary>
    /// Settings screen setup: ids of the sections it leaves out (e.g. "STORE").
    /// </summary>
    public static class SettingsConfiguration
    {
        public static List<string> CustomDisabledSectionIds = new List<string>();
    }
}
