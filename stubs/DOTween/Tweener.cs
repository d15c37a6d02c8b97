// Stand-in for the DOTween plug-in (DG.Tweening): a tween that moves one value.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        /// <summary>Path tweens: how far ahead on the path (0-1) the target looks; 0 = no orientation.</summary>
        internal float m_LookAhead;
    }
}
