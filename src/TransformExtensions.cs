/*
 * Extension helpers that reset a Transform's position, rotation or scale in world or local space,
 * and format its state as a readable string.
 */
using UnityEngine;

public static class TransformExtensions
{
   /// <summary>
   /// ResetPosition and ResetRotation work in world space, so a child ends up at the world origin,
   /// not at its parent's.
   /// </summary>
   public static void ResetPosition(this Transform transform)
   {
      transform.position = Vector3.zero;
   }
    
   public static void ResetRotation(this Transform transform)
   {
      transform.rotation = Quaternion.identity;
   }
    
   public static void ResetScale(this Transform transform)
   {
      transform.localScale = Vector3.one;
   }

   public static void ResetLocalPosition(this Transform transform)
   {
      transform.localPosition = Vector3.zero;
   }
    
   public static void ResetLocalRotation(this Transform transform)
   {
      transform.localRotation = Quaternion.identity;
   }
    
   /// <summary>
   /// Same as ResetScale, which already sets localScale; Unity offers no settable world scale.
   /// </summary>
   public static void ResetLocalScale(this Transform transform)
   {
      transform.ResetScale();
   }

   /// <summary>
   /// Resets all transformations of the GameObject, setting the local position, rotation, and scale to their defaults.
   /// </summary>
   public static void Reset(this Transform transform)
   {
      transform.ResetLocalPosition();
      transform.ResetLocalRotation();
      transform.ResetLocalScale();
   }

   /// <summary>
   /// With local false, reports world position, rotation as Euler angles, and lossyScale, which is
   /// only approximate under rotated and non-uniformly scaled parents.
   /// </summary>
   public static string ToFormattedString(this Transform transform, bool local = false)
   {
      if (local)
      {
         return $"Local Position: {transform.localPosition.x}, {transform.localPosition.y}, {transform.localPosition.z}; Local Rotation: {transform.localRotation.eulerAngles.x}, {transform.localRotation.eulerAngles.y}, {transform.localRotation.eulerAngles.z}; Local Scale: {transform.localScale.x}, {transform.localScale.y}, {transform.localScale.z}";
      }
      return $"Position: {transform.position.x}, {transform.position.y}, {transform.position.z}; Rotation: {transform.rotation.eulerAngles.x}, {transform.rotation.eulerAngles.y}, {transform.rotation.eulerAngles.z}; Scale: {transform.lossyScale.x}, {transform.lossyScale.y}, {transform.lossyScale.z}";
   }
}
