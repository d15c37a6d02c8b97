// Stand-in for the AR device (ARKit / ARCore): the phone the player holds, where its camera stands in the room and
// where it looks. The session reports it (Frame.Pose); the host turns it.
using UnityEngine;

public static class ARDevice
{
    /// <summary>How the player holds the device at first: 1.5 m up and back from the floor's origin, looking down at it.</summary>
    private static readonly Pose HELD = new Pose(new Vector3(0f, 1.5f, -1.5f), Quaternion.Euler(45f, 0f, 0f));

    public static Pose Pose { get; private set; } = HELD;

    static ARDevice()
    {
        // The engine was reset: a new device, held as at first.
        EngineLoop.Resetting += () => Pose = HELD;
    }

    /// <summary>Turns the device where it stands so that what the screen shows at the point comes to its centre.</summary>
    public static void
    Aim(float screenX, float screenY)
    {
        Pose = new Pose(Pose.position, Quaternion.LookRotation(Camera.main.ScreenPointToRay(new Vector3(screenX, screenY, 0f)).direction));
    }
}
