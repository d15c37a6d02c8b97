using System.Collections.Generic;

namespace TelraTia.Extensions
{
    public static class ScreenRatioTransformExtensions
    {
        /// <summary>
        /// The entries by their screen ratio; of two entries for one ratio the later is kept.
        /// </summary>
        public static Dictionary<ScaleToDevice.eScreenRatio, ScaleToDevice.ScreenRatioTransform>
        ConvertToScreenRatioTransformDictionnary(this List<ScaleToDevice.ScreenRatioTransform> aTransforms)
        {
            Dictionary<ScaleToDevice.eScreenRatio, ScaleToDevice.ScreenRatioTransform> dictionary = new Dictionary<ScaleToDevice.eScreenRatio, ScaleToDevice.ScreenRatioTransform>();
            foreach (ScaleToDevice.ScreenRatioTransform transform in aTransforms)
            {
                dictionary[transform.m_ScreenRatio] = transform;
            }
            return dictionary;
        }
    }
}
