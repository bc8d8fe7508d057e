// Stand-in for the RSG Promise library's namespace: src/ only imports it (using RSG;) and names none of its types,
// so this holds no API, only what makes the namespace exist.
namespace RSG
{
	internal static class NamespaceStandIn
	{
	}
}
