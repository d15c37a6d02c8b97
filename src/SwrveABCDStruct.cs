/// <summary>
/// Groups four public unsigned 32-bit fields in one internal value type.
/// </summary>
internal struct SwrveABCDStruct
{
	public uint A;

	public uint B;

	public uint C;

	public uint D;
}
