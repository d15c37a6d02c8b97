// Stand-in for the DOTween plug-in (DG.Tweening): a tween callback.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}
