/*
 * Carries one move's chain result and its score breakdown. AddScore builds up the total, and
 * SetChainScore records the running total at that moment as the chain part. postScore is whatever
 * is added after that point.
 */
using UnityEngine;

public class PuzzleMoveCompleteEvent : ZGameEvent
{
    public PuzzleMoveCompleteEvent(int nChainLength, bool bQualifiedChain)
    {
        chainLength = nChainLength;
        chainQualified = bQualifiedChain;

        specialMultiplier = 1;
    }

    //chain length
    public int chainLength { get; private set; }

    //chain qualification
    public bool chainQualified { get; private set; }

    //scoring breakdown
    public int moveTotalScore { get; private set; }
    public int chainScore { get; private set; }
    public int postScore { get { return moveTotalScore - chainScore; } }

    public float specialMultiplier { get; private set; }

    public void AdjustSpecialMultiplier(float fAdjust)
    {
        // Adjustments multiply together: starting at 1, adjusting by 0.5 and then by 0.2 gives 1 ×
        // 1.5 × 1.2 = 1.8.
        specialMultiplier *= 1 + fAdjust;
    }

    public void SetChainScore()
    {
        chainScore = moveTotalScore;
    }

    public void AddScore(int nScore)
    {
        moveTotalScore += nScore;
    }
}
