/*
 * Holds only an icon prefab reference and has no behaviour.
 */
using UnityEngine;

public class PuzzlePieceIcon : MonoBehaviour 
{
	public GameObject m_IconPrefab = null;
}
