// Stand-in for the DOTween plug-in (DG.Tweening): how a rotation tween reaches its end value.
namespace DG.Tweening
{
    public enum RotateMode
    {
        Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd
    }
}
