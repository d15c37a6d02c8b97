/*
 * Serializable weight table from wagon id to float chance, rebuilt from its serialized pair list
 * after each deserialization, for BaseStation's weighted roll.
 */
using System;
using UnityEngine;

[Serializable]
public class DictionaryOfWagonsConfigs : Utilities.EditableSerializableDictionary<GameEnums.eWagonId, float, WagonChancePair>
{
    public DictionaryOfWagonsConfigs() : base() { }

    public override void OnAfterDeserialize()
    {
        Clear();
        int totalEntriesInEnum = Enum.GetNames(typeof(GameEnums.eWagonId)).Length;
        for (int i = 0; i < m_KeyValuePairList.Count; ++i)
        {
            if (!ContainsKey(m_KeyValuePairList[i].Key))
            {
                Add(m_KeyValuePairList[i].Key, m_KeyValuePairList[i].Value);
            }
            else if (i < totalEntriesInEnum)
            {
                bool added = false;
                for (int j = 0; j < totalEntriesInEnum; ++j)
                {
                    if (!ContainsKey((GameEnums.eWagonId)j))
                    {
                        m_KeyValuePairList[i].Key = (GameEnums.eWagonId)j;
                        Add(m_KeyValuePairList[i].Key, m_KeyValuePairList[i].Value);
                        added = true;
                        break;
                    }
                }

                if (!added)
                {
                    Debug.LogError($"Could not add {m_KeyValuePairList[i]}, entry already exists in {nameof(DictionaryOfWagonsType)}.");
                }
            }
            else
            {
                Debug.LogWarning($"{nameof(DictionaryOfWagonsType)} is full. It can only contain {totalEntriesInEnum} entries.");
            }
        }
    }
}
