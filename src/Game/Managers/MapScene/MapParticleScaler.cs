/*
 * Keeps every child particle system's start size equal to m_Scale, checking each frame and
 * reapplying only after it changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapParticleScaler : MonoBehaviour
{
	public float m_Scale = 1f;
	public float m_ScaleOnAltMap = 1f;
	
	// Use this for initialization
	void Start () 
	{
		StartCoroutine(crUpdateScale());	
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	IEnumerator crUpdateScale()
	{
		// Starting at 0 makes the first pass apply m_Scale, unless m_Scale is itself 0.
		float currentScale = 0f;
		while(true)
		{
			float nextScale = m_Scale;
			if(currentScale != nextScale)
			{
				foreach(ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
				{
					particle.startSize = nextScale;
				}
				
				currentScale = nextScale;
			}
			
			yield return null;
		}
	}
}
