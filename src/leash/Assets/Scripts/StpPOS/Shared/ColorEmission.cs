/*
 * Serializable pair of a color and an integer emission burst value, editable in the Unity
 * inspector.
 */
using UnityEngine;
using System;

[Serializable]
public struct ColorEmission
{
	public Color m_Color;
	public int m_EmissionBurst;
}
