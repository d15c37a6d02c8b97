using UnityEngine;

namespace TelraTia.Extensions
{
    public static class UnityObjectExtensions
    {
        /// <summary>
        /// Sets the local scale that gives aScale as world (lossy) scale under the current parent.
        /// </summary>
        public static void
        SetLossyScale(this Transform aTransform, Vector3 aScale)
        {
            Vector3 parentScale = aTransform.parent != null ? aTransform.parent.lossyScale : Vector3.one;
            aTransform.localScale = new Vector3(
                parentScale.x != 0f ? aScale.x / parentScale.x : aScale.x,
                parentScale.y != 0f ? aScale.y / parentScale.y : aScale.y,
                parentScale.z != 0f ? aScale.z / parentScale.z : aScale.z);
        }

        /// <summary>
        /// Local position zero, rotation identity, scale one.
        /// </summary>
        public static void
        ResetLocalValues(this Transform aTransform)
        {
            aTransform.localPosition = Vector3.zero;
            aTransform.localRotation = Quaternion.identity;
            aTransform.localScale = Vector3.one;
        }

        /// <summary>
        /// Puts aGameObject and everything under it, inactive children included, on aLayer.
        /// </summary>
        public static void
        ChangeLayersRecursively(this GameObject aGameObject, int aLayer)
        {
            foreach (Transform child in aGameObject.GetComponentsInChildren<Transform>(true))
            {
                child.gameObject.layer = aLayer;
            }
        }
    }
}
