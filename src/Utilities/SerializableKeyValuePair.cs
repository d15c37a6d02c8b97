using System;

namespace Utilities
{
    /// <summary>
    /// A key and value as fields, so a list of them can be serialized where a dictionary can't.
    /// </summary>
    [Serializable]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;

        public override string
        ToString()
        {
            return "[" + Key + ", " + Value + "]";
        }
    }
}
