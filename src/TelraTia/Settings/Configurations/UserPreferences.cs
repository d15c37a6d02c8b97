using System;
using System.Globalization;
using UnityEngine;

namespace TelraTia.Settings.Configurations
{
    /// <summary>
    /// Device settings kept in PlayerPrefs (e.g. "ANDROID_QUALITY").
    /// </summary>
    public class UserPreferences
    {
        /// <summary>
        /// The stored value (Save keeps ints) as T, or aDefaultValue (any value convertible to T,
        /// an enum value included) when the key was never saved.
        /// </summary>
        public static T
        Load<T>(string aKey, object aDefaultValue = null)
        {
            object value = PlayerPrefs.HasKey(aKey) ? PlayerPrefs.GetInt(aKey) : aDefaultValue;
            if (value == null)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static void
        Save(string aKey, int aValue)
        {
            PlayerPrefs.SetInt(aKey, aValue);
            PlayerPrefs.Save();
        }
    }
}
