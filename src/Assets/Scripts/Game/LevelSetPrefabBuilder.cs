/*
 * Builds the level-set prefab of the chosen type under an anchor. This happens on Start when
 * m_BuildOnStart is set, or whenever BuildObjectFromPrefab is called; the anchor falls back to
 * this transform when unset.
 */
using leash.core.subsystems;
using UnityEngine;
using leash.game;

public class LevelSetPrefabBuilder : MonoBehaviour
{
    public GameObject go { get; private set; }

    public CommonLevelSetRes.ePrefabTypes m_PrefabType;
    public bool m_NextLevel;
    public Transform m_Anchor;
    public eQuality m_MinQuality = eQuality.low;
    public bool m_BuildOnStart = true;

    void Start()
    {
        if ( m_BuildOnStart )
        {
            BuildObjectFromPrefab();
        }
    }

    public GameObject BuildObjectFromPrefab()
    {
        IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
        // When the game's quality level is below m_MinQuality, nothing is built and null is
        // returned.
        if ( gameManager.qualityLevel < m_MinQuality )
        {
            return null;
        }

        if ( m_Anchor == null )
        {
            m_Anchor = transform;
        }

        CommonLevelSetRes li = gameManager.levelSetPrefabs;
        GameObject prefab = li.getPrefab( m_PrefabType );

        return Prefabber.Build( prefab, m_Anchor );


    }
}
