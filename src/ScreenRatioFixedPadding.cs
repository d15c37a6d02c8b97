/*
 * A serializable dictionary from screen ratio to padding, together with its key-value pair type.
 */
using System;
using UnityEngine;
using Utilities;

[Serializable]
public class ScreenRatioFixedPadding : SerializableKeyValuePair<ScaleToDevice.eScreenRatio, float> {}

[Serializable]
public class DictionaryOfScreenToRatioFixedPadding : EditableSerializableDictionary<ScaleToDevice.eScreenRatio, float, ScreenRatioFixedPadding>
{
	/// <summary>
	/// Rebuilds the dictionary from the serialized list and resolves duplicate keys.
	/// </summary>
	public override void OnAfterDeserialize()
	{
		this.Clear();

		int screenRatioCount = Enum.GetNames(typeof(ScaleToDevice.eScreenRatio)).Length;
		for (int i = 0; i < m_KeyValuePairList.Count; ++i)
		{
			// The first pair with a given key is added as it stands.
			if (!ContainsKey(m_KeyValuePairList[i].Key))
			{
				Add(m_KeyValuePairList[i].Key, m_KeyValuePairList[i].Value);
			}
			else if (i < screenRatioCount)
			{
				bool addedPair = false;
				// A duplicate among the first N pairs, where N is the number of ratios, is rekeyed
				// in place. It takes the lowest cast index j whose ratio is still missing. For
				// example, list keys [0, 0] with ratios 0 to 3 turn the second pair into ratio 1.
				for (int j = 0; j < screenRatioCount; ++j)
				{
					ScaleToDevice.eScreenRatio screenRatio = (ScaleToDevice.eScreenRatio)j;
					if (!ContainsKey(screenRatio))
					{
						m_KeyValuePairList[i].Key = screenRatio;
						Add(m_KeyValuePairList[i].Key, m_KeyValuePairList[i].Value);
						addedPair = true;
						break;
					}
				}

				if (!addedPair)
				{
					Debug.LogError("Could not add " + m_KeyValuePairList[i] + ", entry already exists in DictionaryOfScreenToRatioFixedPadding.");
				}
			}
			else
			{
				// A duplicate beyond the first N pairs is not added, and only a warning is logged.
				Debug.LogWarning("DictionaryOfScreenToRatioFixedPadding is full. It can only contain " + screenRatioCount + " entries.");
			}
		}
	}
}
