/// <summary>
/// Defines the fixed set of pack identifiers as twelve static readonly instances of this class, one
/// for each pack, including UNLOCK_ALL and DEFAULT_TERRAINS_AND_TRACKS. Code refers to a pack
/// through one of these fields rather than a raw value. The class adds no fields or methods of its
/// own beyond what TypeSafeEnum provides.
/// </summary>
public class PackDefinitionData : TypeSafeEnum
{
    public static readonly PackDefinitionData MINI_PACK_1 = new PackDefinitionData();
    public static readonly PackDefinitionData MINI_PACK_2 = new PackDefinitionData();
    public static readonly PackDefinitionData MINI_PACK_3 = new PackDefinitionData();
    public static readonly PackDefinitionData MINI_PACK_4 = new PackDefinitionData();
    public static readonly PackDefinitionData COUNTRYSIDE = new PackDefinitionData();
    public static readonly PackDefinitionData AQUA_PARK = new PackDefinitionData();
    public static readonly PackDefinitionData SPOOKY_FOREST = new PackDefinitionData();
    public static readonly PackDefinitionData CITY_BLOCK = new PackDefinitionData();
    public static readonly PackDefinitionData JURASSIC_COVE = new PackDefinitionData();
    public static readonly PackDefinitionData WINTER_WONDERLAND = new PackDefinitionData();
    public static readonly PackDefinitionData UNLOCK_ALL = new PackDefinitionData();
    public static readonly PackDefinitionData DEFAULT_TERRAINS_AND_TRACKS = new PackDefinitionData();

}
