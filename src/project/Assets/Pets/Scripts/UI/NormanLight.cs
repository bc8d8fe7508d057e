/*
 * Shows one board spot's light in three states, playing an animator trigger picked from the old
 * and new state. Start sizes the edge parent to the grid space, then starts the light Unlit with
 * every edge hidden. Edges mark which on-board neighbours, in CRPair.m_Relatives order, are still
 * Unlit, so SetBoardSpot must run before any state change that updates edges. Leaving or entering
 * Unlit makes each neighbour recompute its own edges, and reaching Lit collects the objective
 * through the tracker.
 */
using UnityEngine;

using leash.core.logging;
using leash.core.behaviour;
using leash.core.subsystems;

using Assets.Pets.Scripts;

public class NormanLight : BaseBehaviour
{
	public enum NormanLightState
	{
		Unlit = 0,
		HalfLit,
		Lit
	}

	public Animator m_Animator;
	public ObjectiveTracker m_ObjectiveTracker;
	public GameObject m_Lit;
	public GameObject m_Unlit;
	public GameObject m_EdgeParent;
	/// <summary>
	/// Indexed in step with CRPair.m_Relatives, so it needs an entry for every relative index that
	/// can hold an on-board neighbour.
	/// </summary>
	public GameObject[] m_Edges;

	BoardSpot m_BoardSpot;

	public NormanLight() : base( LogGroups.Game, "NormanLight" )
	{ }

	/// <summary>
	/// Set from outside; NormanLightManager turns off HalfLit lights whose LitRound is below its
	/// current round.
	/// </summary>
	public int LitRound 
	{ 
		get;
		set;
	}

	public NormanLightState LightState
	{
		get;
		private set;
	}

	void Start()
	{
		var edgeParentSprite = m_EdgeParent.GetComponent<SpriteRenderer>();

		if (edgeParentSprite != null)
		{
			// Fit the edges to the longest side of the grid space.
			FitSpriteToPuzzleGridSpace.PerformScaleFitLocalSpace(
				edgeParentSprite, 
				FitSpriteToPuzzleGridSpace.FitMethod.LargestDim, 1, 1, 1f);

			// We only needed the sprite renderer component for it's editor visual aid, visually sizing the edges, and no more.
			Destroy(edgeParentSprite);
		}
		else
		{
			Log.Warning("Start", "No SpriteRenderer Component found on m_EdgeParent object be not scale correctly");
		}

		LightState = NormanLightState.Unlit;

		for (int i = 0; i < m_Edges.Length; i++)
		{
			m_Edges[i].SetActive(false);
		}
	}

	public void SetBoardSpot(BoardSpot boardSpot)
	{
		m_BoardSpot = boardSpot;
	}

	public void SetLightState(NormanLightState lightState)
	{
		if (LightState != lightState)
		{
			// Neighbours' edges depend only on whether this light is Unlit, so HalfLit to Lit or
			// back needs no neighbour refresh, while Unlit to HalfLit does.
			bool updateEdges = LightState == NormanLightState.Unlit || lightState == NormanLightState.Unlit;

			switch (lightState)
			{
				case NormanLightState.Unlit:
        	        m_Animator.SetTrigger(s_AnimateHalfLitToOffHash);
					break;

				case NormanLightState.HalfLit:
					// This light's own edges are recomputed only on entering HalfLit; other states
					// keep the edges last set.
					UpdateHalfLitEdges();
        	        m_Animator.SetTrigger(s_AnimateOffToHalfLitHash);
					break;

				case NormanLightState.Lit:
					// Runs once per entry into Lit, because the outer check skips repeated
					// requests for the current state.
					m_ObjectiveTracker.ManuallyCollect(true);
					// The trigger depends on the previous state: from Unlit it plays OffToLit,
					// from HalfLit it plays HalfLitToLit.
					m_Animator.SetTrigger(LightState == NormanLightState.Unlit ? s_AnimateOffToLitHash : s_AnimateHalfLitToLitHash); 
					break;
			}

			LightState = lightState;

			if (updateEdges)
			{
				UpdateRelativeEdges();
			}
		}
	}

	/// <summary>
	/// Each on-board neighbour sets its edge to show when that neighbour is Unlit; missing or
	/// off-board neighbours leave their edge unchanged.
	/// </summary>
	private void UpdateHalfLitEdges()
	{
		CRPair coordinates = m_BoardSpot.coordinates;

		for (int i = 0; i < CRPair.m_Relatives.Count; i++)
		{
			CRPair relative = CRPair.m_Relatives[i] + coordinates;
			BoardSpot relativeBoardSpot = Puzzle.get.GetBoardSpot(relative);

			if (relativeBoardSpot != null && !relativeBoardSpot.offBoard)
			{
				m_Edges[i].SetActive(relativeBoardSpot.m_NormanLight.LightState == NormanLightState.Unlit);
			}
		}
	}

	/// <summary>
	/// Runs after LightState is assigned, so neighbours read this light's new state when they
	/// recompute their edges.
	/// </summary>
	private void UpdateRelativeEdges()
	{
		CRPair coordinates = m_BoardSpot.coordinates;

		for (int i = 0; i < CRPair.m_Relatives.Count; i++)
		{
			CRPair relative = CRPair.m_Relatives[i] + coordinates;
			BoardSpot relativeBoardSpot = Puzzle.get.GetBoardSpot(relative);

			if (relativeBoardSpot != null && !relativeBoardSpot.offBoard)
			{
				relativeBoardSpot.m_NormanLight.UpdateHalfLitEdges();
			}
		}
	}


    /// <summary>
    /// Trigger hashes are computed once and shared by every instance.
    /// </summary>
    static int s_AnimateOffToLitHash = Animator.StringToHash("OffToLit");
    static int s_AnimateHalfLitToLitHash = Animator.StringToHash("HalfLitToLit");
    static int s_AnimateOffToHalfLitHash = Animator.StringToHash("OffToHalfLit");
    static int s_AnimateHalfLitToOffHash = Animator.StringToHash("HalfLitToOff");
}
