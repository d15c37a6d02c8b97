/*
 * Returns the given component when it is not null; otherwise returns the object's existing
 * component of that type, or adds a new one.
 */
using UnityEngine;

namespace TelraTia.IxteLio
{
   public static class GameObjectExtensions
   {
      public static T GetOrAddComponentInstance<T>(this GameObject gameObject, T instance) where T : Component
      {
         if (instance == null)
         {
            instance = gameObject.GetComponent<T>();
            if (instance == null)
               instance = gameObject.AddComponent<T>();
         }

         return instance;
      }
   }
}
