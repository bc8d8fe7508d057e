/*
 * Keeps a live set of climber pieces from their created and destroyed events, and on each
 * next-move operation it is attached to, runs every climber's climb one after another. The
 * operation is held for the whole sequence, so it does not go on until the last climb coroutine
 * has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PieceClimberManager : MonoBehaviour
{
	private ZEventBank m_EventBank;
	private HashSet<PieceClimber> m_pAllClimberSet = new HashSet<PieceClimber>();
	
	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PieceClimber.CreatedEvent>(OnClimberCreated),
			ZEventBank.Listener<PieceClimber.DestroyedEvent>(OnClimberDestroyed));
	}

	void OnDisable()
	{
		if(m_EventBank != null)
		{
			m_EventBank.RemoveAll();
			m_EventBank = null;
		}
	}
	
	void OnClimberCreated(PieceClimber.CreatedEvent e)
	{
		m_pAllClimberSet.Add(e.m_pClimber);
	}
	
	void OnClimberDestroyed(PieceClimber.DestroyedEvent e)
	{
		m_pAllClimberSet.Remove(e.m_pClimber);
	}

	public void RemoveClimberPiece(PieceClimber piece)
	{
		m_pAllClimberSet.Remove(piece);
	}
	
	public void AttachNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
	{
		pNextMoveOperation.m_pDelegatePerform += PerformNextMoveOperation;
	}

	void PerformNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
	{
		// With no climbers, no coroutine starts and no hold is added, so the operation goes on at
		// once.
		if(m_pAllClimberSet.Count <= 0)
		{
			return;
		}
		
		StartCoroutine(crAllClimbersSequence(pNextMoveOperation));
	}
	
	IEnumerator crAllClimbersSequence(PuzzleNextMoveOperation pNextMoveOperation)
	{
		pNextMoveOperation.AddHold();
		
		// Copied so the set can change while climbs run without breaking the loop below.
		List<PieceClimber> pSortedClimbers = new List<PieceClimber>(m_pAllClimberSet);
		// Unplaced pieces come first, then placed pieces by ascending row. List.Sort is not
		// stable, so climbers in the same row have no fixed order.
		pSortedClimbers.Sort (
			delegate(PieceClimber pClimber1, PieceClimber pClimber2) 
			{ 
				if(pClimber1.m_pPuzzlePiece.boardSpot == null && pClimber2.m_pPuzzlePiece.boardSpot != null)
				{
					return -1;
				}
				
				if(pClimber1.m_pPuzzlePiece.boardSpot != null && pClimber2.m_pPuzzlePiece.boardSpot == null)
				{
					return 1;
				}
				
				if(pClimber1.m_pPuzzlePiece.boardSpot == null)
				{
					return 0;
				}
				
				return pClimber1.m_pPuzzlePiece.boardSpot.coordinates.row.CompareTo(pClimber2.m_pPuzzlePiece.boardSpot.coordinates.row);
			});

		foreach(PieceClimber pClimber in pSortedClimbers)
		{
			// Pieces on scroll-clipped spots skip their climb for this move.
			if(pClimber.m_pPuzzlePiece.boardSpot != null && pClimber.m_pPuzzlePiece.boardSpot.isScrollClipped)
			{
				continue;
			}
			
			yield return StartCoroutine(pClimber.crAttemptClimb());
		}

		pNextMoveOperation.RemoveHold();
	}
}
