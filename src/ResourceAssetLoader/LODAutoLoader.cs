using UnityEngine;

namespace ResourceAssetLoader
{
	/// <summary>
	/// Should be put on the LOD version of an ObjectLoader only
	/// </summary>
	[RequireComponent(typeof(Loader))]
	public class LODAutoLoader : AutoLoader 
	{
		public LODManager.eDeviceStrength m_AssociatedDeviceStrength = LODManager.eDeviceStrength.MID_END;

		/// <summary>
		/// Only the copy matching the device's LOD level loads; the rest never call base Start.
		/// </summary>
		protected override void Start()
		{
			if (m_AssociatedDeviceStrength != LODManager.Instance.Level)
			{
				return;
			}

			base.Start();	
		}
	}
}
