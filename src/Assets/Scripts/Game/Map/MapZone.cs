/*
 * Lays out one chapter's level nodes along a ribbon spline on the saga map. SetupNodes is a
 * coroutine that takes nodes from the pool one per frame, unless a wipe is running. It stops early
 * at an unavailable level, or past the chapter's last node, placing an end gate in those cases. It
 * then builds the ribbon mesh, samples evenly spaced spline points, and moves each node, and the
 * gate after them, onto those points. Later lookups turn an overall level index into a node index
 * by subtracting the chapter's first level index, and the jiggle and brighten coroutines animate
 * the ribbon during an unlock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using leash.game;
using leash.game.progress;
using leash.game.ui;
using leash.core.logging;
using leash.core.subsystems;

public class MapZone : MonoBehaviour
{
    public enum UnlockingState
    {
        NotStarted,
        Jiggling,
        Finished
    }
    
    public float MinXExtent;
    public float MaxXExtent;
    public Transform OffsetTransform;

    public Transform m_SplineStartPoint;
    public Transform m_SplineEndPoint;
    public Transform[] m_SplinePoints;
    public Transform m_RelationshipLocations;

    public MapCharacter m_Character;
    public float m_MaxSplineWidth;
    public float m_SplinePointSpacing;

    public UIMapRewardBuilder m_RewardBuilder;
    public UIUpcomingPetBuilder m_UpcomingPetBuilder;

    /// <summary>
    /// New nodes are parked here until the end of SetupNodes moves them onto the spline.
    /// </summary>
    static readonly Vector3 kOffscreenPosition = new Vector3( 0f, 1000f, 0f );
    private static LogEmitter s_LogEmitter = new LogEmitter( LogGroups.Map, "MapZone" );
    
    private static LogEmitter Log
    {
        get
        {
            return s_LogEmitter;
        }
    }

    /// <summary>
    /// List of relationship-location transforms for each map node including the ViralGate, in ascending-order.
    /// </summary>
    public List<Transform> orderedRelationshipLocations { get; private set; }

    /// <summary>
    /// # of nodes in this zone raw spline data sorted in ascending order.
    /// </summary>
    public List<Vector3> orderedTrans { get; private set; }

    /// <summary>
    /// # of nodes in this zone raw spline data sorted in ascending order.
    /// </summary>
    public int orderedTransCount { get { return orderedTrans != null ? orderedTrans.Count : 0; } }

    private SplineMesh m_RibbonMesh = new SplineMesh();
	private List<MapNode> m_Nodes;
	private int m_FirstLevelIndex;
	private int m_HighestUnlockedNode;
	private int m_NodeCount;
	private List<int> m_LastRibbonSectionIndices;
	private ContentEndGate m_EndGate;
    private int m_SetIndex;

    // The spline's length between two nodes (a zone of one node has none).
    private float SplineSectionSize { get { return m_NodeCount > 1 ? 1f / (m_NodeCount - 1) : 0f; } }

    public IEnumerator SetupNodes(int setIndex, int firstNodeIndex, int lastVisibleNodeIndex)
    {
		m_SetIndex = setIndex;
		m_Nodes = new List<MapNode>();	
        
		var playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
		SagaMap MapUI = SagaMap.Get;

		var set = playerProgress.Chapters[setIndex];
		m_FirstLevelIndex = set.FirstLevelIndex;

		int lastNodeIndex = set.LastMapNodeIndex;
		// For example, firstNodeIndex 10 and lastVisibleNodeIndex 14 give 5 node slots.
		m_NodeCount = lastVisibleNodeIndex - firstNodeIndex + 1;

        for(int i = 0; i < m_NodeCount; ++i)
        {
            // Levels are looked up from the chapter's first level index plus i, while the
            // chapter-end checks compare firstNodeIndex + i with the last map node index.
            var level = playerProgress.GetLevelFromOverallIndex(m_FirstLevelIndex + i);

            if(level == null || !level.IsAvailable)
            {
                // A missing or unavailable level ends the zone with the content end gate.
                CreateEndGate(MapUI.m_ContentEndGate);
                break;
            }

            if(firstNodeIndex + i > lastNodeIndex)
            {
                // The chapter end gate appears only in the highest unlocked zone; in other zones
                // the loop just stops with no gate.
                if(m_SetIndex == SagaMap.Get.HighestUnlockedZone)
                {
                    CreateEndGate(MapUI.m_ChapterEndGate);
                }
                break;
            }            

            // The chapter's last node uses the viral button and the chapter's last level index
            // when the chapter has a viral gate.
            if(firstNodeIndex + i == lastNodeIndex && set.HasViralGate)
            {
                AddNode(MapUI.m_MapButtonViral, set.LastLevelIndex);
            }
            else
            {
                AddNode( MapUI.m_MapButton, level.OverallLevelIndex );
            }

            // During a wipe, all nodes are created in a single frame. Otherwise the coroutine
            // yields after each node and then checks that the map still exists.
            if(!SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().inWipe)
            {
                yield return null;

                // we've exited the sagamap state during the wait, likely because of an app quit/pause.
                if(SagaMap.Get == null)
                {
                    Log.Info("SetupNodes", "Terminating SetupNodes because we are no longer in the SagaMap state.");
                    yield break;
                }
            }
        }

        // This runs after every node is added, so m_HighestUnlockedNode is final. The mesh is
        // built before sampling because CalcOrderedPoints reads its spline.
        BuildRibbonMesh();
        this.orderedTrans = this.CalcOrderedPoints();
        this.orderedRelationshipLocations = this.CalcOrderedRelationshipPoints();

        // orderedTrans holds m_NodeCount points and at most that many nodes were added, so each
        // node has a point.
        for(int i = 0; i < m_Nodes.Count; ++i)
        {
            m_Nodes[i].transform.position = this.orderedTrans[i];
        }

        if(m_EndGate != null)
        {
            // A gate exists only if the loop broke before filling every slot, so the point after
            // the last node is within range.
            m_EndGate.transform.position = this.orderedTrans[m_Nodes.Count];
        }
    }

	void CreateEndGate(GameObject gatePrefab)
    {
		// The gate is parented under the spline start with an identity transform. Its final
		// position is set at the end of SetupNodes.
		GameObject endGate = Object.Instantiate(gatePrefab);
        endGate.transform.parent = m_SplineStartPoint;             
        endGate.transform.rotation = Quaternion.identity;
        endGate.transform.position = Vector3.zero;
        endGate.transform.localScale = Vector3.one;

        m_EndGate = endGate.GetComponent<ContentEndGate>();
	}
	
	/// <summary>
	/// Does nothing for the last chapter. Otherwise the gate is removed, and the ribbon rebuilt,
	/// only once the next chapter's first level is available.
	/// </summary>
	public void RemoveEndGate()
    {        
		var playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();

	    if (m_SetIndex >= playerProgress.Chapters.Count - 1)
		{
			return;//there is no next chapter
		}

		var nextSet = playerProgress.Chapters[m_SetIndex + 1];

		if (m_EndGate != null && nextSet.FirstLevel.IsAvailable)
		{
			Object.Destroy(m_EndGate.gameObject);
			m_EndGate = null;
			BuildRibbonMesh();
		}
	}
	
	// Add node to the map in the context of a specific zone
	void AddNode(GameObject prefab, int nLevel) {
        if(SagaMap.Get == null)
        {
            Log.Warning("AddNode", "Trying to add a node while the SagaMap instance isn't set.");
            return;
        }

		var nodeComponent = SagaMap.Get.GetMapNodeFromPool(prefab, m_SplineStartPoint);
        nodeComponent.transform.rotation = Quaternion.identity;
        nodeComponent.transform.position = kOffscreenPosition;
        nodeComponent.transform.localScale = Vector3.one;
		var node = nodeComponent.GetComponent<MapNode>();
        m_Nodes.Add(node);
		node.Set(nLevel);

		// Each unlocked node overwrites this value, so it ends as the index of the last unlocked
		// node added. It keeps its previous value, initially 0, if none are unlocked.
		if(node.CurrentState == MapNode.eState.unlocked)
		{
			m_HighestUnlockedNode = m_Nodes.Count - 1;
		}
    }

    public void SetNodeState( int levelIndex, MapNode.eState nodeState, MapNode.eTransitionType transition )
    {
        // With a first level index of 40, level 42 maps to node 2; indexes out of range are
        // ignored.
        int i = levelIndex - m_FirstLevelIndex;
        if ( m_Nodes != null && i < m_Nodes.Count && i >= 0)
        {
            MapNode node = m_Nodes[i];
			if(node != null)
			{
				node.SetState( nodeState, transition );
			}
        }
    }

	public void SetNodesAlpha(float alpha)
    {
		if(m_Nodes != null)
		{
			for (int i = 0; i < m_Nodes.Count; ++i)
            {
                m_Nodes[i].SetAlpha(alpha);
            }
		}

		if(m_EndGate != null)
		{
			m_EndGate.SetAlpha(alpha);
		}

        m_RibbonMesh.SetAlpha(alpha);
	}

    public Vector3 GetNodePosition( int levelIndex )
    {
        int i = levelIndex - m_FirstLevelIndex;
        if ( orderedTrans != null && i < orderedTrans.Count && i >= 0)
        {
            return orderedTrans[i];
        }
        // Levels outside this zone, or a zone not yet laid out, give the origin.
        return Vector3.zero;
    }

    public MapNode GetNode( int levelIndex )
    {
        int i = levelIndex - m_FirstLevelIndex;
        if ( m_Nodes != null && i < m_Nodes.Count && i >= 0)
        {
            return m_Nodes[i];
        }
        return null;
    }

    /// <summary>
    /// Returns the midpoint between a node and the node before it. For example, nodes at x=0 and
    /// x=4 give x=2; the first node returns its own position.
    /// </summary>
    public Vector3 GetUnlockLookAtPosition( int levelIndex )
    {
        int i = levelIndex - m_FirstLevelIndex;
        if ( orderedTrans != null && i < orderedTrans.Count && i >= 0 )
        {
            if ( i == 0 )
            {
                return orderedTrans[i];
            }
            return ( orderedTrans[i] + orderedTrans[i-1] ) / 2f;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Find ViralGate
    /// </summary>
    /// <returns></returns>
    public MapNode GetViralGateNode()
    {
        // Returns the first node marked as a viral gate, or null if there is none.
        for ( int i = 0; i< m_Nodes.Count; i++ )
        {
            if ( m_Nodes[i] != null && m_Nodes[i].isViralGate )
            {
                return m_Nodes[ i ];
            }
        }
        return null;
    }
    

    public IEnumerator JiggleSequence( int levelIndex )
    {
        int unlockingNodeIndex = levelIndex - m_FirstLevelIndex;
        if ( unlockingNodeIndex < 0 || unlockingNodeIndex >= orderedTrans.Count )
        {
            yield break;
        }

        // The start point divides by the node count, not by SplineSectionSize. For example, node 2
        // of 5 starts at 0.4, while its resting t is 0.5.
        m_RibbonMesh.StartJiggleAnimation( unlockingNodeIndex / (float)m_NodeCount );

        bool done = false;
        while ( !done )
        {
            // Each frame advances the ribbon jiggle and moves every node to its jiggled spline
            // position, until UpdateJiggleAnimation reports done.
            done = m_RibbonMesh.UpdateJiggleAnimation(SagaMap.Get.m_JiggleTime, SagaMap.Get.m_JigglePropagationSpeed, SagaMap.Get.m_JiggleAnimation);
            for( int i = 0; i < m_Nodes.Count; ++i )
            {
                m_Nodes[i].transform.position = m_RibbonMesh.GetSplinePositionAtT(SplineSectionSize * i, SagaMap.Get.m_JiggleTime, SagaMap.Get.m_JigglePropagationSpeed, SagaMap.Get.m_JiggleAnimation);
            }
            yield return null;
        }
    }

    public IEnumerator RibbonBrightenSequence( int levelIndex )
    {        
        // Reapplies the ribbon section colour every frame for m_RibbonBrightenTime seconds, so it
        // follows the previous node's animating colour.
        float brightenFinishTime = Time.time + SagaMap.Get.m_RibbonBrightenTime;
        
        while ( Time.time < brightenFinishTime )
        {
            SetLastRibbonSegmentBrightness( levelIndex );
            yield return null;
        } 
    }

    List<Vector3> CalcOrderedPoints()
    {
        // Takes m_NodeCount samples spaced evenly from t = 0 to 1; a single node samples only t =
        // 0.
        List<Vector3> orderedTrans = new List<Vector3>( m_NodeCount );
        for ( int i = 0; i < m_NodeCount; i++ )
        {         
             orderedTrans.Add(m_RibbonMesh.GetSplinePositionAtT(SplineSectionSize * i));
        }
        return orderedTrans;
    }

    void BuildRibbonMesh()
    {
        if(SagaMap.Get == null)
        {
            Log.Warning("BuildRibbonMesh", "Trying to build ribbon mesh while the SagaMap instance isn't set.");
            return;
        }

        // The MeshFilter and MeshRenderer are added on the first build with the ribbon material;
        // later builds reuse them.
        var meshFilterComponent = OffsetTransform.GetComponent<MeshFilter>();
        if ( meshFilterComponent == null )
        {
            meshFilterComponent = OffsetTransform.gameObject.AddComponent<MeshFilter>();
            var meshRendererComponent = OffsetTransform.gameObject.AddComponent<MeshRenderer>();

            meshRendererComponent.material = SagaMap.Get.m_RibbonMaterial;
        }

        float splineSectionSize = SplineSectionSize;
        // The unlock band covers the section ending at the highest unlocked node. For example,
        // with 5 nodes and node 3 highest, it runs from t = 0.5 to 0.75; for node 0 the start is
        // clamped to 0.
        float ribbonUnlockSplineT = m_HighestUnlockedNode * splineSectionSize;

        m_RibbonMesh.Build(
            SplineMesh.SplineType.Horizontal,
            OffsetTransform.position,
            m_SplinePoints,
            SagaMap.Get.m_RibbonSpacing,
            SagaMap.Get.m_RibbonWidth,
            SagaMap.Get.m_RibbonUVMultiplier,
            SagaMap.Get.m_RibbonUnlockedColor,
            SagaMap.Get.m_RibbonLockedColor,
            Mathf.Max(ribbonUnlockSplineT - splineSectionSize, 0f),
            ribbonUnlockSplineT,
            SagaMap.Get.LevelUnlockInProgress);

        meshFilterComponent.mesh = m_RibbonMesh.ConstructedMesh;
    }

    List<Transform> CalcOrderedRelationshipPoints()
    {
        if ( m_RelationshipLocations == null )
        {
            return null;
        }
        List<Transform> orderedTrans = new List<Transform>( m_RelationshipLocations.childCount );
        foreach ( Transform trans in m_RelationshipLocations )
        {
            orderedTrans.Add( trans );
        }

        // Children are ordered by name with string.Compare, not by hierarchy order, so "Node10"
        // sorts before "Node2".
        orderedTrans.Sort((Transform a, Transform b) => { return string.Compare( a.name, b.name ); });

        return orderedTrans;
    }

    void SetLastRibbonSegmentBrightness( int levelIndex )
    {
        // Already highlighted by default: first level in the set and viral gate
        int i = levelIndex - m_FirstLevelIndex;
        // Index 0 has no earlier node and is left unchanged. Otherwise the ribbon's special
        // section takes the previous node's animated image colour.
        if ( i > 0 )
        {
			m_RibbonMesh.SetSpecialSectionColor( ( (UnityEngine.UI.Graphic)m_Nodes[ i - 1 ].m_ColorAnimatedImage ).color );
        }
    }
}
