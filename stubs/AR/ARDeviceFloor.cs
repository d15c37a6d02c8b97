// Stand-in for the AR device (ARKit / ARCore): the one surface it tracks, a horizontal plane at y = 0.
using UnityEngine;

internal static class ARDeviceFloor
{
    /// <summary>Where the device's ray through the screen point meets the plane y = 0: from where the device stands,
    /// along the main camera's ray (the device's own pose, whatever view matrix the game gives the camera).</summary>
    internal static bool
    HitTest(float screenX, float screenY, out Vector3 point)
    {
        point = Vector3.zero;
        Camera camera = Camera.main;
        if (camera == null) return false;
        Ray ray = new Ray(ARDevice.Pose.position, camera.ScreenPointToRay(new Vector3(screenX, screenY, 0f)).direction);
        float enter = ray.direction.y != 0f ? -ray.origin.y / ray.direction.y : -1f;
        if (enter <= 0f) return false;
        point = ray.origin + ray.direction * enter;
        return true;
    }
}
