using System;
using System.Collections.Generic;

namespace TelraTia.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds aItem unless it is already there or not valid (null, a destroyed Unity object or an
        /// empty string).
        /// </summary>
        public static void
        AddIfNewAndValid<T>(this List<T> aList, T aItem)
        {
            if (aItem == null || (aItem is UnityEngine.Object unityObject && unityObject == null)
                || (aItem is string text && text.Length == 0) || aList.Contains(aItem))
            {
                return;
            }
            aList.Add(aItem);
        }

        public static void
        RemoveIfExists<T>(this List<T> aList, T aItem)
        {
            aList.Remove(aItem);
        }

        public static void
        ForEach<T>(this IEnumerable<T> aItems, Action<T> aAction)
        {
            foreach (T item in aItems)
            {
                aAction(item);
            }
        }
    }
}
