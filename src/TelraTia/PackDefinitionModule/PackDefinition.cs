using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.PackDefinitionModule
{
    /// <summary>
    /// The content packs, in definition order, read once from Resources "Configs/PackDefinition".
    /// Which packs are sold and which are owned is the store's business, not this one's.
    /// </summary>
    public class PackDefinition : Singleton<PackDefinition>
    {
        private const string JSON_PATH = "Configs/PackDefinition";

        [Serializable]
        private class PackList
        {
            public List<Pack> Packs;
        }

        private List<Pack> m_Packs = new List<Pack>();

        public IEnumerable<Pack> Packs
        {
            get { return m_Packs; }
        }

        protected override void
        Initialize()
        {
            base.Initialize();
            m_Packs = JsonUtility.FromJson<PackList>(Resources.Load<TextAsset>(JSON_PATH).text).Packs;
        }

        public bool
        Contains(string packName)
        {
            return m_Packs.Exists(pack => pack.Name == packName);
        }

        /// <summary>
        /// A pack name gives that pack; an item name (enum form, e.g. "PERCY_DINO") gives the pack
        /// holding it; anything else gives null.
        /// </summary>
        public Pack
        GetPackForItem(string itemName)
        {
            return m_Packs.Find(pack => pack.Name == itemName) ?? m_Packs.Find(pack => pack.ItemNames.Contains(itemName));
        }

        public bool
        IsPackFree(string packName)
        {
            Pack pack = m_Packs.Find(p => p.Name == packName);
            return pack != null && pack.IsFree;
        }
    }
}
