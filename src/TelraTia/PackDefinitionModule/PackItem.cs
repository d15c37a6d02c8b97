namespace TelraTia.PackDefinitionModule
{
    public class PackItem
    {
        public PackItem(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Enum form of the item's asset name.
        /// </summary>
        public string Name { get; private set; }
    }
}
