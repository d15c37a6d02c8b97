/*
 * A singleton that holds the device performance tier. The tier is computed when the singleton
 * initializes and can be recomputed through ResetLevel, and other components read it through
 * Level.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.JsonUtilities;

/// <summary>
///LOD stands for Level O Detail
/// </summary>
public class LODManager : SingletonComponent<LODManager>
{
	public const string LOW_END = "LOW_END";
	public const string MID_END = "MID_END";
	public const string HIGH_END = "HIGH_END";
	/// <summary>
	/// Numeric order runs LOW_END &lt; MID_END &lt; HIGH_END, and comparisons elsewhere rely on it.
	/// </summary>
	public enum eDeviceStrength
	{
		LOW_END = 0,
		MID_END = 1,
		HIGH_END = 2,
	}

	string LOD_DEVICE_LIST = "LODDeviceList";

	/// <summary>
	/// Two-way maps between each tier and its string constant.
	/// </summary>
	public readonly Dictionary<eDeviceStrength, string> DeviceStrenghtStr = new Dictionary<eDeviceStrength, string>()
	{
		{eDeviceStrength.LOW_END, LOW_END},
		{eDeviceStrength.MID_END, MID_END},
		{eDeviceStrength.HIGH_END, HIGH_END}
	};

	readonly Dictionary<string, eDeviceStrength> DeviceStrenghtEnum = new Dictionary<string, eDeviceStrength>()
	{
		{LOW_END, eDeviceStrength.LOW_END},
		{MID_END, eDeviceStrength.MID_END},
		{HIGH_END, eDeviceStrength.HIGH_END}
	};

	JSONFile m_Information;

	eDeviceStrength m_Level;
	public eDeviceStrength Level { get { return m_Level; } }

	//============================================================
	// Methods
	//------------------------------------------------------------
	public virtual void ResetLevel()
	{
		Initialize();
	}

	protected override void Initialize()
	{
		base.Initialize();

		JSONFile file = DataServerClient.Instance.GetJSONFileForKey(LOD_DEVICE_LIST, null);
		string model = "Unknown";
		// A model string found in the map picks the tier directly. Otherwise Android falls back to
		// LOW_END and every other platform to MID_END.
		if (DeviceStrenghtEnum.ContainsKey(model))
		{
			m_Level = DeviceStrenghtEnum[model];
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			m_Level = eDeviceStrength.LOW_END
			;	
		}
		else
		{
			m_Level = eDeviceStrength.MID_END;
		}
	}
}
