using System.Collections;
using UnityEngine;

namespace TelraTia.JsonUtilities
{
    /// <summary>
    /// A JSON TextAsset from Resources, decoded with SolnoLin.
    /// </summary>
    public class JSONFile : ScriptableObject
    {
        protected object m_Data;

        /// <summary>
        /// Reads Resources/aResourcePath (without extension); a missing or invalid file leaves no
        /// data, with an error logged.
        /// </summary>
        public void
        Initialize(string aResourcePath)
        {
            TextAsset textAsset = Resources.Load<TextAsset>(aResourcePath);
            m_Data = textAsset != null ? SolnoLin.jsonDecode(textAsset.text) : null;
            if (m_Data == null)
            {
                Debug.LogError("JSONFile: no JSON data at Resources/" + aResourcePath);
            }
        }

        /// <summary>
        /// The top-level value under aKey, or aDefaultValue when the file has none.
        /// </summary>
        public object
        GetObjectValue(string aKey, object aDefaultValue = null)
        {
            Hashtable table = m_Data as Hashtable;
            return table != null && table.ContainsKey(aKey) ? table[aKey] : aDefaultValue;
        }

        /// <summary>
        /// The data as JSON text, or null when nothing was read.
        /// </summary>
        public string
        ToJson(bool aPretty)
        {
            return m_Data != null ? SolnoLin.jsonEncode(m_Data, aPretty) : null;
        }
    }
}
