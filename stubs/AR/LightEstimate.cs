// Stand-in for the ARCore SDK (GoogleARCore): the camera image's light level.
namespace GoogleARCore
{
    public struct LightEstimate
    {
        public LightEstimate(float pixelIntensity)
        {
            PixelIntensity = pixelIntensity;
        }

        /// <summary>Average brightness of the camera image, 0 (dark) to 1.</summary>
        public float PixelIntensity { get; private set; }
    }
}
