// Stand-in for the Parse Unity SDK's namespace: src/ only imports it (using Parse;) and names none of its types,
// so this holds no API, only what makes the namespace exist.
namespace Parse
{
	internal static class NamespaceStandIn
	{
	}
}
