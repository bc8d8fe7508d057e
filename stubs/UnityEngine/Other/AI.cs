// Stand-in for Unity's UnityEngine.AI namespace: the game names it in a using directive and uses none of its types.
namespace UnityEngine.AI
{
	internal static class NamespaceAnchor
	{
	}
}
