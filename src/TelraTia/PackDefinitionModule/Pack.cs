using System;
using System.Collections.Generic;

namespace TelraTia.PackDefinitionModule
{
    /// <summary>
    /// A content pack as the data lists it: its name (also its store product id), whether every
    /// player has it, and its items.
    /// </summary>
    [Serializable]
    public class Pack
    {
        public string Name;
        public bool IsFree;
        /// <summary>
        /// Item names in enum form, e.g. "PERCY_DINO".
        /// </summary>
        public List<string> ItemNames = new List<string>();

        private List<PackItem> m_Items;

        public IEnumerable<PackItem> Items
        {
            get { return m_Items ?? (m_Items = ItemNames.ConvertAll(itemName => new PackItem(itemName))); }
        }
    }
}
