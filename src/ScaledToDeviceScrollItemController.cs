/*
 * A scroll item whose fixed padding is stored separately for each screen ratio.
 */
using UnityEngine;

public class ScaledToDeviceScrollItemController : ScrollItemController 
{
	#region Fields
	[HideInInspector]
	public DictionaryOfScreenToRatioFixedPadding m_FixedPaddings = new DictionaryOfScreenToRatioFixedPadding()
	{
		{ ScaleToDevice.eScreenRatio.iPad_4_3, 0 },
		{ ScaleToDevice.eScreenRatio.iPhone_3_2, 0 },
		{ ScaleToDevice.eScreenRatio.iPhone_16_9, 0 },
		{ ScaleToDevice.eScreenRatio.ratio_16_10, 0 }
	};
	#endregion

	#region Properties
	/// <summary>
	/// Getting and setting both use the entry for the ratio the device reports now.
	/// </summary>
	public override float FixedPadding
	{
		get
		{
			return m_FixedPaddings[ScaleToDevice.ScreenRatio];
		}
		set
		{
			m_FixedPaddings[ScaleToDevice.ScreenRatio] = value;
		}
	}
	#endregion
}
