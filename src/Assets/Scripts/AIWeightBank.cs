/*
 * Holds a serialized list of named AI weight sets and hands out either one chosen by name or the
 * configured default. Both lookups return null rather than throwing when the list is missing, the
 * name has no match, or the default index falls outside the list.
 */
using leash.core.config;
using System;
using UnityEngine;

namespace leash.game.ai
{
    public class AIWeightBank : ConfigAsset<AIWeightBank>
    {
        [Serializable]
        public class AIWeightPair
        {
            [SerializeField]
            private string m_Name;

            [SerializeField]
            private AIWeights m_Weights;


            public string Name
            {
                get { return m_Name; }
            }


            public AIWeights Weights
            {
                get { return m_Weights; }
            }
        }

        [SerializeField]
        private int m_DefaultIndex = 0;

        [SerializeField]
        private AIWeightPair[] m_AIWeights;


        public AIWeightPair[] AIWeights
        {
            get { return m_AIWeights;  }
        }


        public int DefaultWeightIndex
        {
            get { return m_DefaultIndex; }
        }


        /// <summary>
        /// Array.Find returns the first entry whose Name equals the argument, so with duplicate
        /// names the earlier entry wins.
        /// </summary>
        public AIWeights GetAIWeights(string name)
        {
            if (m_AIWeights != null)
            {
                AIWeightPair weightSet = Array.Find(m_AIWeights, (weights) =>
                    {
                        return weights.Name == name;
                    });

                if (weightSet != null)
                {
                    return weightSet.Weights;
                }
            }

            return null;
        }

        public AIWeights GetDefaultAIWeights()
        {
            // The index is range-checked first, so with three entries a default index of 3 or -1
            // yields null.
            if (m_AIWeights != null && m_DefaultIndex >= 0 && m_DefaultIndex < m_AIWeights.Length)
            {
                AIWeightPair weightSet = m_AIWeights[m_DefaultIndex];
                if (weightSet != null)
                {
                    return weightSet.Weights;
                }
            }

            return null;
        }
    }
}
