using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utilities
{
    /// <summary>
    /// A dictionary filled from a serialized list of pairs (m_KeyValuePairList, the list an editor
    /// edits) by OnAfterDeserialize.
    /// </summary>
    [Serializable]
    public class EditableSerializableDictionary<TKey, TValue, TPair> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
        where TPair : SerializableKeyValuePair<TKey, TValue>
    {
        [SerializeField]
        protected List<TPair> m_KeyValuePairList = new List<TPair>();

        public void
        OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Rebuilds the dictionary from the list; a key seen again keeps its first value.
        /// </summary>
        public virtual void
        OnAfterDeserialize()
        {
            Clear();
            foreach (TPair pair in m_KeyValuePairList)
            {
                if (!ContainsKey(pair.Key))
                {
                    Add(pair.Key, pair.Value);
                }
            }
        }
    }
}
