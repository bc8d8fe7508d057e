/*
 * Empty PEPrefabScript subclass; the empty AddComponentMenu path hides it from the menu.
 */
using UnityEngine;

namespace PrefabEvolution
{
    [AddComponentMenu("")]
    public class EvolvePrefab : PEPrefabScript
    {
        
    }
}
