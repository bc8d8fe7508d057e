using UnityEngine;

/// <summary>
/// The edge between two map zones: SagaMap places it at a zone's border and scales the stencils that
/// mask the zone on its left and on its right.
/// </summary>
public class ZoneDivider : MonoBehaviour
{
	public Renderer LeftStencil;
	public Renderer RightStencil;
}
