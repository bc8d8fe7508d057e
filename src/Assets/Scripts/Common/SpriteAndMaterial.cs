using System;
using UnityEngine;

/// <summary>
/// A sprite with the material it is drawn with (an objective's HUD icon per tile set).
/// </summary>
[Serializable]
public class SpriteAndMaterial
{
	public Sprite Sprite;
	public Material Material;
}
