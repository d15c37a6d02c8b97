// Stand-in for the DOTween plug-in (DG.Tweening): the ease curves the game names.
namespace DG.Tweening
{
    public enum Ease
    {
        Linear, InOutSine, InQuad, OutQuad, InOutQuad, OutCubic, InOutCubic, InQuart,
        InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, OutBack, OutBounce
    }
}
