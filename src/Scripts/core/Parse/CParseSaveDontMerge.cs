/// <summary>
/// The argument of a CParseWrapper save that writes the local state over the server's without merging
/// them first (after the player's progress was cleared on purpose).
/// </summary>
public class CParseSaveDontMerge
{
}
