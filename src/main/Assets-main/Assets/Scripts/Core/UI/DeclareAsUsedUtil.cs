/// <summary>
/// Marks a field as used, for fields that only some builds read.
/// </summary>
public static class DeclareAsUsedUtil
{
	public static void DeclareAsUsed(object value)
	{
	}
}
