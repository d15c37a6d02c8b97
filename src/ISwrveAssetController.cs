using System.Collections.Generic;

/// <summary>
/// An interface for classes that load Swrve asset data.
/// </summary>
public interface ISwrveAssetController
{
	/// <summary>
	/// Get a list of Swrve asset URLs on disk.
	/// </summary>
	/// <returns>Returns the Swrve asset URLs.</returns>
	HashSet<string> GetAssetsOnDisk();

	/// <summary>
	/// Return a boolean indicating whether the specified asset exists in the Swrve
	/// cache.
	/// </summary>
	/// <param name="asset">The specified path of the asset to check.</param>
	/// <returns>Returns true if the specified asset in the cache, false otherwise.</returns>
	bool IsAssetInCache(string asset);
}
