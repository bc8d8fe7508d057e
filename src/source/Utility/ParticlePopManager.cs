/*
 * Keeps one ParticlePop instance per prefab, parented under the current puzzle, and rebuilds it
 * when missing or destroyed. Each pop is offset by the prefab's local position.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticlePopManager
{
	private Dictionary<ParticlePop, ParticlePop> m_PrefabToInstance = new Dictionary<ParticlePop, ParticlePop>();

	public static ParticlePopManager get
	{
		get;
		set;
	}
	
	public void PlayPop(ParticlePop prefab, Vector3 vPosition, Color color)
	{
		ParticlePop instance = null;
		// The !instance test catches instances Unity has destroyed that are still in the
		// dictionary.
		if (!m_PrefabToInstance.TryGetValue(prefab, out instance) || !instance)
		{
			instance = Prefabber.Build(prefab.gameObject, Puzzle.get.transform, true).GetComponent<ParticlePop>();
			instance.transform.parent = Puzzle.get.transform;
			instance.transform.ResetLocal();

			m_PrefabToInstance[prefab] = instance;
		}

		instance.PlayPop(vPosition + prefab.transform.localPosition, color);
	}
}
