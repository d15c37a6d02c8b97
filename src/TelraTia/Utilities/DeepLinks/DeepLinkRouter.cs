using System;
using System.Reflection;

namespace TelraTia.Utilities.DeepLinks
{
    /// <summary>
    /// Routes a link the app was opened with to its handler.
    /// </summary>
    public static class DeepLinkRouter
    {
        /// <summary>
        /// "exampleapp://SELECT_MAIN_MENU_PACK?pack=CITY_BLOCK&amp;snapToTarget=true" calls the
        /// [DeepLink("exampleapp://SELECT_MAIN_MENU_PACK")] method taking two parameters with
        /// ("CITY_BLOCK", true): the query values in order, converted to the parameter types.
        /// A method whose parameter types the values do not read as (snapToTarget=yes) does not
        /// take the link. Returns false when no handler takes the link.
        /// </summary>
        public static bool
        Open(string url)
        {
            string[] parts = url.Split(new char[] { '?' }, 2);
            string[] pairs = parts.Length > 1 ? parts[1].Split('&') : new string[0];
            foreach (Type type in typeof(IDeepLinkHandler).Assembly.GetTypes())
            {
                if (!typeof(IDeepLinkHandler).IsAssignableFrom(type))
                {
                    continue;
                }
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    DeepLinkAttribute link = method.GetCustomAttribute<DeepLinkAttribute>();
                    object[] args;
                    if (link == null || link.Uri != parts[0] || parameters.Length != pairs.Length || !TryReadValues(pairs, parameters, out args))
                    {
                        continue;
                    }
                    method.Invoke(null, args);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The query values in order, converted to the parameter types; false when one does not
        /// read as its type.
        /// </summary>
        private static bool
        TryReadValues(string[] pairs, ParameterInfo[] parameters, out object[] args)
        {
            args = new object[pairs.Length];
            for (int i = 0; i < pairs.Length; i++)
            {
                string value = Uri.UnescapeDataString(pairs[i].Substring(pairs[i].IndexOf('=') + 1));
                try
                {
                    args[i] = Convert.ChangeType(value, parameters[i].ParameterType);
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
