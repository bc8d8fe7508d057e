/*
 * Serializable description of one tutorial step on the puzzle board: step kind, text, delay, board
 * cells, powerup and an optional hand prefab held by weak reference. Board cells are stored as
 * strings and turned into CRPair values by Build, which must run before m_BoardSpotIndices is
 * read.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using leash.game.resourcemanager;

namespace leash.game.puzzle
{
    [System.Serializable]
    public class PuzzleFTUESteps 
    {
        public enum eSteps
        {
            infoOn = 0,
            infoOff,
            match3, // Match Objective Contains Column, Row index
            unlockPowerup,//Animation Of the Power Up in the Win Info, Get Indices of The Power from the Power Up Pannel
            selectPowerup,
            usePowerup,
            placePowerup,
            hintFTUE,
            triggerSpecialOrder, 
            highlightObjective, 
            unhighlightObjective
        }
        public eSteps m_Step;
        public string m_Text;
        public Sprite m_CustomIcon;

        public float m_Delay;
        public string m_BoardCoords;
        [WeakAssetReference(typeof(GameObject))]
        public WeakAssetReference m_HandPrefab;
        public string m_Powerup;
        public string m_StepName;
        public bool m_MatchAny;
        public bool m_TapToContinue; //DON'T WORK WITH THIS: because it doesn't exist in PuzzleFTUE.xml.
        
        public List<string> m_BoardSpots = new List<string>();
        /// <summary>
        /// Null until Build fills it; each Build call starts a new list.
        /// </summary>
        public List<CRPair> m_BoardSpotIndices { get; set; }
        public bool m_Match3WaitForMoveFinished = true;
        public bool m_BackgroundDimmer = true;
        
        public GameObject HandPrefab
        {
            get
            {
                // Each access calls LoadAsset on the weak reference; CleanUp unloads it only when
                // an object is loaded.
                return m_HandPrefab.LoadAsset<GameObject>();
            }
        }
    
        public void Build()
        {
            m_BoardSpotIndices = new List<CRPair>();
            foreach (string spot in m_BoardSpots)
            {
                CRPair pair = new CRPair(spot);
                m_BoardSpotIndices.Add(pair);
            }
        }
        
        internal void CleanUp()
        {
            if (m_HandPrefab.LoadedObject != null)
            {
                m_HandPrefab.UnloadAsset();
            }
        }

        public PuzzleFTUESteps Clone()
        {
            // The clone gets its own weak reference and string list, and a null m_HandPrefab stays
            // null. m_BoardSpotIndices still refers to the original's list until the clone's Build
            // runs.
            PuzzleFTUESteps clone = (PuzzleFTUESteps)this.MemberwiseClone();
            // Do a deep copy
            clone.m_HandPrefab = m_HandPrefab == null ? null : new WeakAssetReference(m_HandPrefab.GUID, m_HandPrefab.AssetName);
            clone.m_BoardSpots = new List<string>(m_BoardSpots);
            return clone;
        }
    }
}
