using System;
using System.Collections.Generic;
using UnityEngine;

namespace ResourceAssetLoader
{
    /// <summary>
    /// Loads prefabs by key from Resources and puts the instances under a parent. m_AssetPathList
    /// maps a key to its asset path ("Prefabs/X.prefab"); a key not in the list is taken as the
    /// Resources path itself.
    /// </summary>
    public class Loader : MonoBehaviour
    {
        [Serializable]
        public class AssetPathEntry
        {
            public string key;
            public string AssetPath;
        }

        public List<AssetPathEntry> m_AssetPathList = new List<AssetPathEntry>();

        protected Dictionary<string, string> m_ResourcePaths;

        protected virtual void
        Awake()
        {
            m_ResourcePaths = new Dictionary<string, string>();
            foreach (AssetPathEntry entry in m_AssetPathList)
            {
                // The Resources path is the asset path without its extension.
                m_ResourcePaths[entry.key] = entry.AssetPath.Split('.')[0];
            }
        }

        /// <summary>
        /// Instantiates the prefab of aKey under aParent. aResetPosition, aResetRotation and
        /// aResetScale set the instance's local position to zero, rotation to identity and scale
        /// to one; otherwise it keeps the prefab's own local values.
        /// </summary>
        public GameObject
        LoadAndAssignAssetAsChildren(string aKey, Transform aParent, bool aResetPosition = false, bool aResetRotation = false, bool aResetScale = false)
        {
            if (m_ResourcePaths == null)
            {
                Awake();
            }
            string path;
            if (!m_ResourcePaths.TryGetValue(aKey, out path))
            {
                path = aKey;
            }

            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                Debug.LogError("Loader: no prefab at Resources/" + path);
                return null;
            }

            GameObject instance = Instantiate(prefab, aParent, false);
            instance.name = prefab.name;
            if (aResetPosition)
            {
                instance.transform.localPosition = Vector3.zero;
            }
            if (aResetRotation)
            {
                instance.transform.localRotation = Quaternion.identity;
            }
            if (aResetScale)
            {
                instance.transform.localScale = Vector3.one;
            }
            return instance;
        }
    }
}
