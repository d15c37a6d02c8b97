// Stands in for the Unity engine: Animator and WrapMode (no animation is played).
namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class Animator : Behaviour
    {
    }
}
