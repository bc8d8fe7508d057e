/*
 * Configuration asset that holds one MapZoneData per MapZoneType. Each entry is stored at the list
 * index equal to its enum value.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using leash.core.config;
using leash.game.resourcemanager;

namespace leash.game.puzzle
{
    public class MapZoneConfig : ConfigAsset<MapZoneConfig>
    {
        #region Enums

        public enum MapZoneType
        {
            DogParkSmall,
            DogParkLarge,
            BrooklynBridge,
            CentralPark,
            ConeyIsland,
        };

        #endregion

        #region Inner Classes

        [Serializable]
        public class MapZoneData
        {
            [SerializeField]
            public WeakAssetReference m_SagaMapAsset;

            [SerializeField]
            public Sprite m_MetaMapBackground;

            public MapZoneData()
            { }
        };

        #endregion Inner Classes

        #region Constructor
        /// <summary>
        /// Replaces the initializer's list with one sized for the enum count, 5. It starts empty,
        /// so entries come only from serialized data or from callers using MapZones.
        /// </summary>
        public MapZoneConfig()
        {
            int sEnumSize = Enum.GetValues(typeof(MapZoneType)).Length;
            m_MapZones = new List<MapZoneData>(sEnumSize);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Looks up by enum ordinal: CentralPark is 3 and needs at least four entries. A shorter
        /// list returns null.
        /// </summary>
        public MapZoneData GetMapZoneData(MapZoneType mapZone)
        {
            int index = (int)mapZone;
            if (index < m_MapZones.Count)
            {
                return m_MapZones[index];
            }

            return null;
        }
        #endregion Public Methods

        #region Public Properties
        public List<MapZoneData> MapZones
        {
            get { return m_MapZones; }
        }
        #endregion Public Properties

        #region Private Members
        [SerializeField]
        private List<MapZoneData> m_MapZones = new List<MapZoneData>();
        #endregion Private Members
    }
}
