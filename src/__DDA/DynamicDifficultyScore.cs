/*
 * Supplies the score given to a candidate match block during randomized fill. The base class
 * returns the precomputed score unchanged. The recipe variant doubles it when the block serves an
 * active objective: either it covers a clock piece while a clock objective is active, or its piece
 * type matches an active matching-type objective. Objectives are checked in active order, and the
 * first hit returns at once, so the score is doubled at most once.
 */
using MatchThree;
using System.Collections.Generic;
using System.Collections;

public class DynamicDifficultyScore
{
    /// <summary>
    /// Factor applied once to the score of a block that serves an objective; for example, 5 becomes
    /// 10.
    /// </summary>
    protected const int kScoreModifier = 2;

    public DynamicDifficultyScore()
    {

    }

    /// <summary>
    /// Default scoring, which simply passes matchData.m_fScore through.
    /// </summary>
    public virtual float GetScore(CBoardAnalyzer.CMatchBlock matchBlock, RandomizedFillHandler.MatchScoreData matchData)
    {
        return matchData.m_fScore;
    }
}

public class RecipeDynamicDifficultyScore: DynamicDifficultyScore
{
    /// <summary>
    /// Maps each matching-type objective to the piece type it counts; it is filled once in the
    /// constructor.
    /// </summary>
    private Dictionary<Objective.Types, PuzzlePiece.eMatchingPieceType> m_ObjectivePieceDictionary;

    public RecipeDynamicDifficultyScore()
    {
        m_ObjectivePieceDictionary = new Dictionary<Objective.Types, PuzzlePiece.eMatchingPieceType>();
        PopulateObjectivePieceDictionary(m_ObjectivePieceDictionary);
    }
    public override float GetScore(CBoardAnalyzer.CMatchBlock matchBlock, RandomizedFillHandler.MatchScoreData matchData)
    {
        for (int i = 0; i < ObjectiveManager.get.NumActiveObjectives; i++)
        {
            Objective objective = ObjectiveManager.get.GetActiveObjectiveByIndex(i);
            // Clock objectives are judged by board contents under the block's spans, not by piece
            // type.
            if (objective.ObjectiveType == Objective.Types.Clock)
            {
                for (int k = 0; k < matchBlock.m_pSpanList.Count; k++)
                {
                    CBoardAnalyzer.CSpan span = matchBlock.m_pSpanList[k];
                    IEnumerable<BoardSpot> squares = Puzzle.get.GetBoardSpots(span.m_oStart, span.m_oEnd);
                    foreach (BoardSpot square in squares)
                    {
                        // This relies on every clock prefab type lying between ClockCW_1 and
                        // ClockCCW_3 in enum order.
                        if (square.bmp.m_ePrefabType >= BoardMatchPrefab.PrefabType.ClockCW_1
                            && square.bmp.m_ePrefabType <= BoardMatchPrefab.PrefabType.ClockCCW_3)
                        {
                            return matchData.m_fScore * kScoreModifier;
                        }
                    }
                }

                // A clock objective never falls through to the piece-type table.
                continue;
            }

            foreach (KeyValuePair<Objective.Types, PuzzlePiece.eMatchingPieceType> pair in m_ObjectivePieceDictionary)
            {
                if (objective.ObjectiveType == pair.Key
                    && matchBlock.m_ePieceType == pair.Value)
                {
                    return matchData.m_fScore * kScoreModifier;
                }
            }
        }

        // The score is unchanged when no active objective matches the block.
        return matchData.m_fScore;
    }

    private void PopulateObjectivePieceDictionary(Dictionary<Objective.Types, PuzzlePiece.eMatchingPieceType> pDictionary)
    {
        pDictionary.Add(Objective.Types.MatchingTypeP1, PuzzlePiece.eMatchingPieceType.p1);
        pDictionary.Add(Objective.Types.MatchingTypeP2, PuzzlePiece.eMatchingPieceType.p2);
        pDictionary.Add(Objective.Types.MatchingTypeP3, PuzzlePiece.eMatchingPieceType.p3);
        pDictionary.Add(Objective.Types.MatchingTypeP4, PuzzlePiece.eMatchingPieceType.p4);
        pDictionary.Add(Objective.Types.MatchingTypeP5, PuzzlePiece.eMatchingPieceType.p5);
        pDictionary.Add(Objective.Types.MatchingTypeP6, PuzzlePiece.eMatchingPieceType.p6);
    }
}
