// Stand-in for the DOTween plug-in (DG.Tweening): how a path tween joins its waypoints.
namespace DG.Tweening
{
    public enum PathType
    {
        Linear, CatmullRom
    }
}
