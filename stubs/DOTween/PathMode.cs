// Stand-in for the DOTween plug-in (DG.Tweening): the path tween's space (only 3D is used).
namespace DG.Tweening
{
    public enum PathMode
    {
        Full3D
    }
}
