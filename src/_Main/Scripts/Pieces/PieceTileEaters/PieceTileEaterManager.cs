using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// Manager for all PieceTileEater actions.
public class PieceTileEaterManager : MonoBehaviour
{
    /// Event Bank for our listeners.
    private ZEventBank m_EventBank;

    /// Set of all PieceTileEaters.
    private HashSet<PieceTileEater> m_pAllEaterSet = new HashSet<PieceTileEater>();

    /// OnEnable event to initialize member variables.
    void OnEnable()
    {
        // Created and destroyed events keep the eater set current while this manager is enabled.
        m_EventBank = new ZEventBank(
                  ZEventBank.Listener<PieceTileEater.CreatedEvent>( OnEaterCreated )
                , ZEventBank.Listener<PieceTileEater.DestroyedEvent>( OnEaterDestroyed )
            );
    }
    /// OnDisable event to cleanup.
    void OnDisable()
    {
        if ( m_EventBank != null )
        {
            m_EventBank.RemoveAll();
            m_EventBank = null;
        }
    }

    /// Event Callback for PieceTileEater.CreatedEvent.
    /// We Add(e) the PieceTileEater to m_pAllEaterSet.
    private void OnEaterCreated( PieceTileEater.CreatedEvent e )
    {
        // A HashSet, so a repeated created event adds nothing.
        m_pAllEaterSet.Add( e.m_pTileEater );
    }
    /// Event Callback for PieceTileEater.DestroyedEvent.
    /// We Remove(e) the PieceTileEater from m_pAllEaterSet.
    private void OnEaterDestroyed( PieceTileEater.DestroyedEvent e )
    {
        m_pAllEaterSet.Remove( e.m_pTileEater );
    }

    /// Attach Self to a PuzzleNextMoveOperation.
    public void AttachNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
    {
        // Each call adds another subscription, so attaching twice runs the sequence twice.
        pNextMoveOperation.m_pDelegatePerform += PerformNextMoveOperation;
    }

    /// Performs PuzzleNextMoveOperation setup.
    private void PerformNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
    {
        // With no eaters, no hold is added and the move operation is not delayed.
        if ( m_pAllEaterSet.Count <= 0 )
        {
            return;
        }
        // Start sequence.
        StartCoroutine( crAllEatersSequence( pNextMoveOperation ) );
    }

    /// All Eaters Sequence.
    /// This one will calculate the All Potential Match Board Spots
    /// and then tell all the eaters to eat. We wait for all eaters to finish
    /// before we leave this method.
    private IEnumerator crAllEatersSequence( PuzzleNextMoveOperation pNextMoveOperation )
    {
        // Add hold so we wait at end until all Eaters are done.
        pNextMoveOperation.AddHold();

        // Start sequence to build potential matches.
        StartCoroutine( Puzzle.get.MatchThree_crBuildPotentialMoves( 100 ) );

        // Wait for it to finish.
        while ( Puzzle.get.IsBuildingPotentialMoves() )
        {
            // The potential match spots are read only after the build has finished.
            yield return null;
        }

        // Calc set of spots that could potentially match.
        HashSet<BoardSpot> pAllPotentialMatchBoardSpotSet
            = Puzzle.get.CalcAllPotentialMatchBoardSpotSet();

        // Calculate matching objective type.
        HashSet<Objective.Types> pMatchingObjectiveTypeSet
            = ObjectiveManager.get.GetActiveMatchingPieceObjectiveTypeSet();

        // Tell every eater to eat.
        foreach ( PieceTileEater pEater in m_pAllEaterSet )
        {
            // Every eater gets the same spot set and objective set.
            pEater.DoEat( pAllPotentialMatchBoardSpotSet, pMatchingObjectiveTypeSet );
        }

        // Wait for all Eaters to be done.
        while ( true )
        {
            // Assume done.
            bool bAllDone = true;
            // Checked once per frame until no eater reports m_bEating.
            foreach ( PieceTileEater pEater in m_pAllEaterSet )
            {
                // Not done?
                if ( pEater.m_bEating )
                {
                    // Not done.
                    bAllDone = false;
                    break;
                }

                // Loop again.
            }

            // Done?
            if ( bAllDone )
            {
                break;
            }

            // Wait for next frame.
            yield return null;
        }

        // Remove Hold.
        pNextMoveOperation.RemoveHold();
        // The hold is released only after every eater has finished.
        yield break;
    }
}
