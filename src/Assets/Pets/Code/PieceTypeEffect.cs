using System;
using UnityEngine;

/// <summary>
/// On an effect prefab that looks different for each kind of piece: PieceEffect.PlayFX calls Play with the type of
/// the piece that the effect is played for, and only that type's part of the effect is shown.
/// </summary>
public class PieceTypeEffect : MonoBehaviour
{
	[Serializable]
	public class TypeEffect
	{
		public PuzzlePiece.eMatchingPieceType m_PieceType;
		public GameObject m_Effect;
	}

	public TypeEffect[] m_TypeEffects;

	public void Play(PuzzlePiece.eMatchingPieceType ePieceType)
	{
		if (m_TypeEffects == null)
		{
			return;
		}

		for (int i = 0; i < m_TypeEffects.Length; ++i)
		{
			TypeEffect typeEffect = m_TypeEffects[i];
			if (typeEffect != null && typeEffect.m_Effect != null)
			{
				typeEffect.m_Effect.SetActive(typeEffect.m_PieceType == ePieceType);
			}
		}
	}
}
