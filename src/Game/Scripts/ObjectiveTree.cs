/*
 * Builds a tree of objectives from a level definition and answers questions about it; each node is
 * either a Single leaf wrapping one Objective or a Series or Parallel node over child trees.
 * GetActiveObjectives activates leaves: every child of a Parallel node at once, but only the first
 * child of a Series node that still has inactive leaves, which is how waves advance. The counting
 * methods walk every leaf, active or not, and waves are the direct children of a Series node.
 */
using System.Collections.Generic;

public class ObjectiveTree
{
    /// <summary>
    /// Single nodes use only m_pSingleObjective, and the other two use only m_pMultipleObjectives;
    /// every method switches on this value to pick the right field.
    /// </summary>
    public enum ProcessingType
    {
        Single,
        Series,
        Parallel,
    }

    #region Lifetime
    /// <summary>
    /// The definition-level constructors share one shape: a Single definition wraps its one
    /// objective, and any other type recursively builds one child tree per child definition, in
    /// order.
    /// </summary>
    public ObjectiveTree(ObjectiveTreeDefinition.Root pDefinition)
    {
        m_eProcessingType = pDefinition.m_Type;

        switch (m_eProcessingType)
        {
            case ProcessingType.Single:
                m_pSingleObjective = new Objective(pDefinition.m_SingleObjective);
                break;


            default:
                m_pMultipleObjectives = new List<ObjectiveTree>();

                for (int nIndex = 0; nIndex < pDefinition.m_MultipleObjectives.Count; ++nIndex)
                {
                    m_pMultipleObjectives.Add(new ObjectiveTree(pDefinition.m_MultipleObjectives[nIndex]));
                }
                break;                
        }              
    }

    public ObjectiveTree(ObjectiveTreeDefinition.Level1 pDefinition)
    {
        m_eProcessingType = pDefinition.m_Type;

        switch (m_eProcessingType)
        {
            case ProcessingType.Single:
                m_pSingleObjective = new Objective(pDefinition.m_SingleObjective);
                break;

            default:
                m_pMultipleObjectives = new List<ObjectiveTree>();

                for (int nIndex = 0; nIndex < pDefinition.m_MultipleObjectives.Count; ++nIndex)
                {
                    m_pMultipleObjectives.Add(new ObjectiveTree(pDefinition.m_MultipleObjectives[nIndex]));
                }
                break;                
        }              
    }

    public ObjectiveTree(ObjectiveTreeDefinition.Level2 pDefinition)
    {
        m_eProcessingType = pDefinition.m_Type;

        switch (m_eProcessingType)
        {
            case ProcessingType.Single:
                m_pSingleObjective = new Objective(pDefinition.m_SingleObjective);
                break;

            default:
                m_pMultipleObjectives = new List<ObjectiveTree>();

                for (int nIndex = 0; nIndex < pDefinition.m_MultipleObjectives.Count; ++nIndex)
                {
                    m_pMultipleObjectives.Add(new ObjectiveTree(pDefinition.m_MultipleObjectives[nIndex]));
                }
                break;                
        }              
    }

    /// <summary>
    /// A leaf definition always becomes a Single node.
    /// </summary>
    public ObjectiveTree(ObjectiveTreeDefinition.Leaf pDefinition)
    {
        m_eProcessingType = ProcessingType.Single;
        m_pSingleObjective = new Objective(pDefinition);
    }
    #endregion // Lifetime

    #region Public_Common
    /// <summary>
    /// Adds newly activated objectives to the list and returns true if it activated any. A leaf
    /// counts only while still inactive, so a Series moves to its next child as soon as the current
    /// one has been activated, finished or not; callers must ask again only after the current wave
    /// is done. Example: a Series of waves A and B yields A, then B, then false.
    /// </summary>
    public bool GetActiveObjectives(ref List<Objective> rActiveObjectives)
    {
        switch (m_eProcessingType)
        {
            case ProcessingType.Single:
                if (m_pSingleObjective.IsInactive)
                {
                    rActiveObjectives.Add(m_pSingleObjective);
                    m_pSingleObjective.Activate();
                    return true;
                }

                break;

            case ProcessingType.Series:
                for (int nIndex = 0; nIndex < m_pMultipleObjectives.Count; ++nIndex)
                {
                    if (m_pMultipleObjectives[nIndex].GetActiveObjectives(ref rActiveObjectives))
                        return true;
                }
                break;

            case ProcessingType.Parallel:
                bool bIsAnyActive = false;

                for (int nIndex = 0; nIndex < m_pMultipleObjectives.Count; ++nIndex)
                {
                    // Because |= keeps visiting every child, all parallel branches activate in one
                    // call.
                    bIsAnyActive |= m_pMultipleObjectives[nIndex].GetActiveObjectives(ref rActiveObjectives);
                }

                if (bIsAnyActive)
                    return true;

                break;
        }

        return false;
    }

    /// <summary>
    /// Appends leaves depth-first in child order.
    /// </summary>
    public void PopulateLeafObjectives(ref List<Objective> pLeafObjectives)
    {
        switch (m_eProcessingType)
        {
            case ProcessingType.Single:
                pLeafObjectives.Add(m_pSingleObjective);
                break;

            case ProcessingType.Series:
            case ProcessingType.Parallel:
                for (int nIndex = 0; nIndex < m_pMultipleObjectives.Count; ++nIndex)
                {
                    m_pMultipleObjectives[nIndex].PopulateLeafObjectives(ref pLeafObjectives);
                }
                break;
        }
    }

    /// <summary>
    /// Counts leaves: a Parallel of two Singles and a Series of three Singles gives 5.
    /// </summary>
    public int GetNumObjectives()
    {
        switch (m_eProcessingType)
        {    
            case ProcessingType.Single:
                return 1;

            case ProcessingType.Series:
            case ProcessingType.Parallel:
                int nNum = 0;

                for (int nIndex = 0; nIndex < m_pMultipleObjectives.Count; ++nIndex)
                {
                    nNum += m_pMultipleObjectives[nIndex].GetNumObjectives();
                }

                return nNum;
        }

        return 0;
    }

    /// <summary>
    /// A Series with three children reports 3; a lone child or any non-Series node reports 0, so a
    /// one-wave level has no wave count.
    /// </summary>
    public int GetNumWaves()
    {
        if (m_eProcessingType != ProcessingType.Series)
        {
            return 0;
        }

        if (m_pMultipleObjectives.Count <= 1)
        {
            return 0;
        }

        return m_pMultipleObjectives.Count;
    }

    /// <summary>
    /// Finds the first wave with any unfinished leaf and counts that wave and every wave after it.
    /// With four waves and the first two finished, i stops at 2 and gives 2; all finished gives 0.
    /// Unlike GetNumWaves, a Series with a single child can report 1 here.
    /// </summary>
    public int GetNumWavesRemaining()
    {
        if (m_eProcessingType != ProcessingType.Series)
        {
            return 0;
        }

        for (int i = 0; i < m_pMultipleObjectives.Count; ++i)
        {
            List<Objective> pWaveLeaves = new List<Objective>();
            m_pMultipleObjectives[i].PopulateLeafObjectives(ref pWaveLeaves);

            for (int j = 0; j < pWaveLeaves.Count; ++j)
            {
                if (!pWaveLeaves[j].IsComplete)
                {
                    return m_pMultipleObjectives.Count - i;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Adds each leaf's Target and Remaining to the running totals; callers reset them first.
    /// </summary>
    public void AddObjectiveCounts(ref int nTotal, ref int nRemaining)
    {
         switch (m_eProcessingType)
        {
            case ProcessingType.Single:
                nTotal += m_pSingleObjective.Target;
                nRemaining += m_pSingleObjective.Remaining;
                break;
            case ProcessingType.Series:
            case ProcessingType.Parallel:
                for (int nIndex = 0; nIndex < m_pMultipleObjectives.Count; ++nIndex)
                {
                    m_pMultipleObjectives[nIndex].AddObjectiveCounts(ref nTotal, ref nRemaining);
                }
                break;
        }   
    }

    /// <summary>
    /// True only if every leaf has at most count left, and the walk stops at the first leaf that
    /// does not. Example: leaves with 2 and 5 remaining and a count of 3 give false.
    /// </summary>
    public bool IsInvidualObjectiveClose(int count)
    {
        switch (m_eProcessingType)
        {
            case ProcessingType.Single:
                return m_pSingleObjective.Remaining <= count;

            case ProcessingType.Series:
            case ProcessingType.Parallel:
                for (int i = 0; i < m_pMultipleObjectives.Count; ++i)
                {
                    if (!m_pMultipleObjectives[i].IsInvidualObjectiveClose(count))
                        return false;
                }
                return true;

            default:
                return true;
        }
    }

    public ProcessingType GetProcessingType()
    {
        return m_eProcessingType;
    }
    #endregion // Public_Common

    #region Private_Data

    List<ObjectiveTree> m_pMultipleObjectives = null;
    Objective m_pSingleObjective = null;
    ProcessingType m_eProcessingType = ProcessingType.Single;
    #endregion // Private_Data
}
