/// <summary>
/// Adds nothing to its base, so every call logs the missing define and returns zero or null.
/// </summary>
public class CameraTexture : CameraTextureBase
{
}
