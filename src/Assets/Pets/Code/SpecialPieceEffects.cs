/*
 * A serializable set of piece effects, plus a splash prefab, for one special piece type.
 */
using System;
using leash.core.subsystems;
using UnityEngine;

[Serializable]
public class SpecialPieceEffects
{
	public string m_Name;
	public PuzzlePieceMod.eTypes m_Type;

	public PieceEffect m_CreateEffect;
	public PieceEffect m_PendingEffect;
	public PieceEffect m_ActivateEffect;
	public PieceEffect m_TriggerEffect;

	public GameObject m_SplashPiecePrefab;
	public PieceEffect m_HitPieceEffect;
};
