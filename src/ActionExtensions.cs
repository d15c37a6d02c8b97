/*
 * Extension methods that call an Action with zero to three arguments. Each does nothing when the
 * delegate is null, so callers can skip their own null check.
 */
using System;

public static class ActionExtensions
{
   public static void SafeInvoke(this Action action)
   {
      if (action == null)
         return;
      action();
   }

   public static void SafeInvoke<T>(this Action<T> action, T arg1)
   {
      if (action == null)
         return;
      action(arg1);
   }

   public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
   {
      if (action == null)
         return;
      action(arg1, arg2);
   }

   public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
   {
      if (action == null)
         return;
      action(arg1, arg2, arg3);
   }
}
