// Stand-in for the ARKit plug-in (UnityEngine.XR.iOS): the kinds of surface a hit test may report (the game names none; the plane at y = 0 answers every test).
namespace UnityEngine.XR.iOS
{
    [System.Flags]
    public enum ARHitTestResultType : long
    {
    }
}
