using System.Text;

namespace TelraTia.Extensions
{
    /// <summary>
    /// Enum value names (UPPER_SNAKE, "COTTAGE_1") against asset names (Pascal, "Cottage1").
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// "CITY_APARTMENT_COMPLEX_1" gives "CityApartmentComplex1".
        /// </summary>
        public static string
        EnumToAssetName(this string aEnumName)
        {
            if (string.IsNullOrEmpty(aEnumName))
            {
                return aEnumName;
            }
            StringBuilder builder = new StringBuilder(aEnumName.Length);
            foreach (string part in aEnumName.Split('_'))
            {
                if (part.Length > 0)
                {
                    builder.Append(char.ToUpperInvariant(part[0])).Append(part.Substring(1).ToLowerInvariant());
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// "CityApartmentComplex1" gives "CITY_APARTMENT_COMPLEX_1", "BottomTShape" "BOTTOM_T_SHAPE":
        /// a word starts at a capital after a small letter or digit, at a capital between a capital
        /// and a small letter, and at a digit after a letter.
        /// </summary>
        public static string
        AssetNameToEnum(this string aAssetName)
        {
            if (string.IsNullOrEmpty(aAssetName))
            {
                return aAssetName;
            }
            StringBuilder builder = new StringBuilder(aAssetName.Length + 8);
            for (int i = 0; i < aAssetName.Length; i++)
            {
                char c = aAssetName[i];
                if (i > 0)
                {
                    char previous = aAssetName[i - 1];
                    bool nextIsLower = i + 1 < aAssetName.Length && char.IsLower(aAssetName[i + 1]);
                    if ((char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && nextIsLower)))
                        || (char.IsDigit(c) && char.IsLetter(previous)))
                    {
                        builder.Append('_');
                    }
                }
                builder.Append(char.ToUpperInvariant(c));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Same as AssetNameToEnum; the type argument only names what the result stands for.
        /// </summary>
        public static string
        AssetNameToEnum<T>(this string aAssetName)
        {
            return AssetNameToEnum(aAssetName);
        }
    }
}
