using System;

/// <summary>
/// Describes a set of values, where the values are provided one value at a time, in a streaming fashion.
/// Values can be added using the <see cref="AddSample"/> method.
/// </summary>
public class OnlineStats
{
    /// <summary>
    /// Initializes a new instance of the <see cref="OnlineStats"/> class.
    /// </summary>
    public OnlineStats ()
    {
    }

    /// <summary>
    /// Gets the number of samples that have been added.
    /// </summary>
    /// <value>The total number of samples.</value>
    public long Count
    {
        get { return m_Count; }
    }

    /// <summary>
    /// Gets the latest sample value.
    /// </summary>
    /// <value>The latest sample.</value>
    public double LatestSample { get; private set; }

    /// <summary>
    /// Gets the arithmetic mean (= average) of all samples.
    /// https://en.wikipedia.org/wiki/Arithmetic_mean
    /// </summary>
    /// <value>The mean or average value.</value>
    public double Mean
    {
        get { return m_Mean; }
    }

    /// <summary>
    /// Gets the variance, that is, the squared standard deviation of the sampled values.
    /// https://en.wikipedia.org/wiki/Variance
    /// </summary>
    /// <value>The variance.</value>
    public double Variance
    {
        // Sample variance, dividing by n - 1. With fewer than two samples it reports 0 rather than
        // dividing by zero. Example: samples 2, 4 and 6 give M2 = 8, so the variance is 8 / 2 = 4.
        get { return m_Count >= 2 ? (m_M2 / (m_Count - 1)) : 0.0; }
    }

    /// <summary>
    /// Gets the standard deviation of the sampled values.
    /// https://en.wikipedia.org/wiki/Standard_deviation
    /// </summary>
    /// <value>The standard deviation.</value>
    public double StandardDeviation
    {
        get { return Math.Sqrt(Variance); }
    }
    
    /// <summary>
    /// Gets the smallest of the sampled values.
    /// https://en.wikipedia.org/wiki/Maxima_and_minima
    /// </summary>
    /// <value>The minimum sampled value.</value>
    public double Minimum
    {
        get { return m_Minimum; }
    }
    
    /// <summary>
    /// Gets the largest sampled value.
    /// https://en.wikipedia.org/wiki/Maxima_and_minima
    /// </summary>
    /// <value>The maximum sampled value.</value>
    public double Maximum
    {
        get { return m_Maximum; }
    }
    
    /// <summary>
    /// Adds a sample value.
    /// </summary>
    /// <param name="value">Sample value.</param>
    public void AddSample (double value)
    {
        // The count is raised first because the mean update divides by the new count.
        ++m_Count;
        LatestSample = value;
        
        // Update min/max
        m_Minimum = Math.Min(value, m_Minimum);
        m_Maximum = Math.Max(value, m_Maximum);
        
        // Updates mean & M2
        // Uses a streaming approximation to variance and average to avoid accumulating large values.
        double deltaFromMean = value - m_Mean;
        m_Mean += deltaFromMean / m_Count;
        // Must come after the mean update. deltaFromMean uses the old mean, while (value - m_Mean)
        // uses the new one. Example: adding 6 after 2 and 4 gives delta 3, mean 4, and M2 rising
        // by 3 * 2 = 6.
        m_M2 += deltaFromMean * (value - m_Mean);
    }

    long m_Count;
    double m_Mean;
    double m_M2;
    /// <summary>
    /// These start at the extremes so the first sample becomes both minimum and maximum. With no
    /// samples, Minimum reads double.MaxValue and Maximum reads double.MinValue.
    /// </summary>
    double m_Minimum = double.MaxValue;
    double m_Maximum = double.MinValue;
}
