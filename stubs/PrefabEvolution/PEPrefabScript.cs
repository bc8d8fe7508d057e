// Stand-in for the Prefab Evolution editor plug-in's PrefabEvolution.PEPrefabScript (plain MonoBehaviour base; the plug-in's prefab linking is editor-only and does nothing here).
using UnityEngine;

namespace PrefabEvolution
{
	public class PEPrefabScript : MonoBehaviour
	{
	}
}
