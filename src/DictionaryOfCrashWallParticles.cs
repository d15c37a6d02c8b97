/*
 * Rebuilds the lookup from crash wall type to particle system after Unity deserializes the
 * editable pair list. Keys are kept unique by moving a duplicate onto an unused enum value where
 * one exists.
 */
using UnityEngine;
using Utilities; // For Editable Serializable Dictionary

/// <summary>
/// Serializable dictonary from CrashWallType Enum, to the correct ParticleSystem.
/// </summary>
[System.Serializable]
public class DictionaryOfCrashWallParticles : EditableSerializableDictionary<GameEnums.eCrashWallType, ParticleSystem, CrashWallParticlesPair>
{
    public override void OnAfterDeserialize()
    {
        // Existing entries are dropped first so the lookup mirrors the serialized list; otherwise
        // keys from an earlier pass would make every entry look like a duplicate.
        Clear();

        int enumLength = System.Enum.GetNames(typeof(GameEnums.eCrashWallType)).Length;
        for (int i = 0; i < m_KeyValuePairList.Count; i++)
        {
            if (!ContainsKey(m_KeyValuePairList[i].Key))
            {
                Add(m_KeyValuePairList[i].Key, m_KeyValuePairList[i].Value);
            }
            else if (i < enumLength)
            {
                bool wasAdded = false;
                // Example: with three enum names and keys [0, 0], entry 1 is a duplicate, so its
                // stored key is rewritten to 1, the lowest unused integer in 0..2, and the editor
                // list shows that change.
                for (int j = 0; j < enumLength; j++)
                {
                    if (!ContainsKey((GameEnums.eCrashWallType)j))
                    {
                        m_KeyValuePairList[i].Key = (GameEnums.eCrashWallType)j;

                        Add(m_KeyValuePairList[i].Key, m_KeyValuePairList[i].Value);
                        wasAdded = true;
                        break;
                    }
                }

                if (!wasAdded)
                {
                    Debug.LogError("Could not add " + m_KeyValuePairList[i] + ", entry already exists in DictionaryOfWagonsType.");
                }
            }
            else
            {
                // A duplicate at index enumLength or beyond is only warned about and left out of
                // the lookup.
                Debug.LogWarning("DictionaryOfWagonsType is full. It can only contain " + enumLength + " entries.");
            }
        }
    }
}
