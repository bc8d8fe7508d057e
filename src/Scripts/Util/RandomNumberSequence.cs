/*
 * Wraps a System.Random that is seeded once through Init and offers int and float range draws
 * backed by private helpers. Init must run before any Range call, because until then the generator
 * field is null.
 */
using System;
using leash.core.logging;

public class RandomNumberSequence
{
    private Random m_pRandom = null;

    public void Init(int nSeed)
    {
        StaticLogEmitter.Assert(m_pRandom == null, LogGroups.Util, "RandomNumberSequence", "Init", "RandomNumberSequence already initialized.");

        m_pRandom = new Random(nSeed);
    }

    /// <summary>
    /// The upper bound is exclusive, since System.Random.Next(min, max) returns min up to max minus
    /// one. Equal bounds return min, and min greater than max throws ArgumentOutOfRangeException.
    /// </summary>
    public int Range(int nMinValue, int nMaxvalue)
    {
        return NextInt(nMinValue, nMaxvalue);
    }

    public float Range(float fMinValue, float fMaxValue)
    {
        return NextFloat(fMinValue, fMaxValue);
    }

    #region RANDOM

    private double NextDouble()
    {
        return m_pRandom.NextDouble();
    }

    private float NextFloat()
    {
        return (float)m_pRandom.NextDouble();
    }

    private float NextFloat(float fMaxValue)
    {
        return NextFloat() * fMaxValue;
    }

    /// <summary>
    /// Scales a draw in [0, 1) onto the range. For 2 and 6, a draw of 0.5 gives 0.5 * 4 + 2 = 4.
    /// </summary>
    private float NextFloat(float fMinValue, float fMaxValue)
    {
        return NextFloat() * (fMaxValue - fMinValue) + fMinValue;
    }

   private int NextInt()
    {
        return m_pRandom.Next();
    }

    private int NextInt(int nMaxValue)
    {
        return m_pRandom.Next(nMaxValue);
    }

    private int NextInt(int nMinValue, int nMaxValue)
    {
        return m_pRandom.Next(nMinValue, nMaxValue);
    }

    #endregion
}
