// Stand-in for the ARCore SDK (GoogleARCore): which trackables a query returns.
namespace GoogleARCore
{
    public enum TrackableQueryFilter
    {
        /// <summary>Only those first seen this frame.</summary>
        New
    }
}
