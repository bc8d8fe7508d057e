/*
 * Builds and tracks score-modifier zones that cover rectangular areas of the puzzle board.
 * BuildAll builds one prefab per zone entry under the puzzle, and Setup places and sizes it
 * between its corner cells. Each zone is added to a static list. Board code queries that list
 * through IsInAnyZone, MatchDetected and SingleHitDetected, which set animator triggers and play
 * sounds whose names end with a mode suffix. A zone's spawn effect plays when GoalsDisplayLoaded
 * is raised. PostLevelCleanUp empties the list, and Destroy removes the event listener.
 */
using System.Collections.Generic;
using leash.core;
using leash.core.logging;
using leash.core.subsystems;
using UnityEngine;

public class ScoreZone : MonoBehaviour
{
    /// <summary>
    /// The mode chooses which effect object is shown, which spawn prefab is used and which audio
    /// suffix is added. None is also what lookups return for a cell that lies in no zone.
    /// </summary>
    public enum Mode { Positive, Negative, None };
    public Animator m_Animator;

    public string m_PlayerMatch;
    public string m_PlayerMatchPartial;

    public string m_CascadeMatch;

    public string m_SinglePieceHit;

    public string m_ActivateZone;
    public string m_DeactivateZone;

    public GameObject m_PositiveEffect;
    public GameObject m_NegativeEffect;

    public GameObject m_SpawnEffect;
    public GameObject m_NegativeSpawnEffect;

    /// <summary>
    /// Resized in PerformScaleFit; quads with m_UVScale also have their texture tiled once per
    /// cell.
    /// </summary>
    public QuadsToScale[] m_Quads;

    static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "ScoreZone");

    ZEventBank m_EventBank;
    PuzzleLevel.ScoreModZonesData m_ScoreZoneData;

    /// <summary>
    /// Corner cells taken from the zone data; IsInZone tests a node against this pair.
    /// </summary>
    CRPair m_crMin;
    CRPair m_crMax;
    Mode m_CurrentMode = Mode.None;

    /// <summary>
    /// Uniform scale for the spawn effect, equal to the smaller of the zone's cell counts.
    /// </summary>
    float m_ParticleScale;

    [System.Serializable]
    public struct QuadsToScale
    {
        public GameObject m_Quad;
        public bool m_UVScale;
    }

    /// <summary>
    /// Must run before the GoalsDisplayLoaded event, because OnActivate relies on the mode and
    /// particle scale set here. The zone is centred halfway between the positions of its two corner
    /// cells. For example, corner columns 2 and 4 give a size of 2 and a width of 3 cells for
    /// PerformScaleFit.
    /// </summary>
    private void Setup( PuzzleLevel.ScoreModZonesData zone )
    {
        m_ScoreZoneData = zone;
        m_CurrentMode = zone.m_Mode;
        Puzzle p = Puzzle.get;

        m_crMin = new CRPair( m_ScoreZoneData.m_TopLeft );
        m_crMax = new CRPair( m_ScoreZoneData.m_BottomRight );

        CRPair crSize = m_crMax - m_crMin;
        // A negative size means the corners are swapped.
        s_Log.Assert( crSize.row >= 0 && crSize.col >= 0, "Setup", "Score Zone Size Failure: " + zone.m_TopLeft + "," + zone.m_BottomRight );

        Vector3 vPosMin = p.CalcPos( m_crMin );
        Vector3 vPosMax = p.CalcPos( m_crMax );

        Vector3 vPos = Vector3.Lerp( vPosMin, vPosMax, 0.5f );

        transform.localPosition = vPos;

        Vector3 vScale = Vector3.forward + (Vector3)( crSize + CRPair.m_Relatives[3] ).asVector;
        vScale.x = vScale.y;

        PerformScaleFit( crSize.col + 1, crSize.row + 1 );

        if( m_PositiveEffect != null )
        {
            m_PositiveEffect.SetActive( m_ScoreZoneData.m_Mode == Mode.Positive );
        }
        else
        {
            Debug.LogWarning( "ScoreZone.cs::Setup() - m_PositiveEffect is null on the Prefab." );
        }

        if( m_NegativeEffect != null )
        {
            m_NegativeEffect.SetActive( m_ScoreZoneData.m_Mode == Mode.Negative );
        }
        else
        {
            Debug.LogWarning( "ScoreZone.cs::Setup() - m_NegativeEffect is null on the Prefab." );
        }

        // The listener stays registered until Destroy is called.
        m_EventBank = new ZEventBank( ZEventBank.Listener<GoalsDisplayLoaded>( OnActivate ));
    }

    /// <summary>
    /// Builds the spawn prefab for the current mode, scales it by m_ParticleScale and sets the
    /// activate trigger. Nothing happens when there is no Animator, the mode is None or no prefab
    /// is set.
    /// </summary>
    void OnActivate( GoalsDisplayLoaded e )
    {
        if( m_Animator != null )
        {
            GameObject spawn = null;
            if( m_CurrentMode == Mode.Positive)
            {
                if( m_SpawnEffect != null  )
                {
                    spawn = Prefabber.Build( m_SpawnEffect, transform, false );
                }
            }
            else if( m_CurrentMode == Mode.Negative && m_NegativeSpawnEffect )
            {
                spawn = Prefabber.Build( m_NegativeSpawnEffect, transform, false );
            }

            if( spawn != null )
            {
                spawn.transform.localScale = new Vector3( m_ParticleScale, m_ParticleScale, m_ParticleScale );
                m_Animator.SetTrigger( m_ActivateZone );
            }
        }
    }

    public void Destroy()
    {
        if( m_EventBank != null )
        {
            m_EventBank.RemoveAll();
        }
    }

    public bool IsInZone( CRPair node )
    {
        return node.InRange( m_crMin, m_crMax );
    }

    /// <summary>
    /// Unlike PlayEffect, this sound name gets no mode suffix.
    /// </summary>
    public void PlaySingleHitEffect()
    {
        if( m_Animator != null )
        {
            m_Animator.SetTrigger( m_SinglePieceHit );
            SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX( "sfx_medium", Assets.Pets.Scripts.SFXFlags.None );
        }
    }

    /// <summary>
    /// A player match lying wholly in one zone uses the large sound, a partial player match the
    /// medium one, and a cascade the small one. For example, a full player match in a Negative zone
    /// plays "sfx_large_negative".
    /// </summary>
    public void PlayEffect( bool completelyWithinZone, bool playerMatch )
    {
        if( m_Animator != null )
        {
            if( playerMatch == true )
            {
                if( completelyWithinZone == true )
                {
                    m_Animator.SetTrigger( m_PlayerMatch );
                    SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX( "sfx_large" + GetModeAudioSuffix(), Assets.Pets.Scripts.SFXFlags.None );
                }
                else
                {
                    
                    m_Animator.SetTrigger(m_PlayerMatchPartial);
                    SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX( "sfx_medium" + GetModeAudioSuffix(), Assets.Pets.Scripts.SFXFlags.None );
                    
                }
            }
            else
            {
                m_Animator.SetTrigger( m_CascadeMatch );
                SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX( "sfx_small" + GetModeAudioSuffix(), Assets.Pets.Scripts.SFXFlags.None );
            }
        }
    }

    /// <summary>
    /// Null or empty input returns at once. The list is created on first use and appended to, not
    /// cleared, so zones from earlier calls stay in it until PostLevelCleanUp. Every zone is built
    /// from the same ScoreZone prefab.
    /// </summary>
    public static void BuildAll( List<PuzzleLevel.ScoreModZonesData> zoneData )
    {
        if( zoneData == null ||
            zoneData.Count == 0 )
        {
            return;
        }

        if( s_ActiveZones == null )
        {
            s_ActiveZones = new List<ScoreZone>();
        }

        for( int i = 0; i < zoneData.Count; i++ )
        {
            CommonLevelSetRes.ePrefabTypes sz = CommonLevelSetRes.ePrefabTypes.ScoreZone;
            GameObject prefab = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().levelSetPrefabs.getPrefab( sz );
            GameObject newZoneObj = Prefabber.Build( prefab, Puzzle.get.transform, true );
            s_Log.Assert( newZoneObj != null, "BuildAll", "Score Zone Not Built: " + sz.ToString() );

            ScoreZone newZone = newZoneObj.GetComponent<ScoreZone>();
            s_Log.Assert( newZone != null, "BuildAll", "ScoreZone component required!" );
            newZone.Setup( zoneData[ i ] );
            s_ActiveZones.Add( newZone );
        }
    }

    /// <summary>
    /// Only empties the list; it neither destroys the zone objects nor removes their listeners.
    /// </summary>
    public static void PostLevelCleanUp()
    {
        if( s_ActiveZones != null )
        {
            s_ActiveZones.Clear();
        }
    }

    /// <summary>
    /// Zones are checked in build order, so where zones overlap the first one built decides the
    /// mode.
    /// </summary>
    public static Mode IsInAnyZone( CRPair node )
    {
        if( s_ActiveZones == null )
        {
            return Mode.None;
        }

        for( int i = 0; i < s_ActiveZones.Count; i++ )
        {
            if( s_ActiveZones[ i ].IsInZone( node ) == true )
            {
                return s_ActiveZones[ i ].m_CurrentMode;
            }
        }

        return Mode.None;
    }

    /// <summary>
    /// Every distinct zone that contains a spot plays once. The match counts as complete only when
    /// every spot is in a zone and all of them are in the same one. For example, two spots in zone
    /// A and one outside play the partial effect on A. An empty list plays nothing.
    /// </summary>
    public static void MatchDetected( List<BoardSpot> pSpots, bool userHit )
    {
        List<ScoreZone> zones = new List<ScoreZone>();
        bool completelyWithinZone = true;
        for( int i = 0; i < pSpots.Count; i++ )
        {
            ScoreZone zone = GetContainingZone( pSpots[ i ].coordinates );
            if( zone != null )
            {
                if( zones.Contains( zone ) == false )
                {
                    zones.Add( zone );
                }
            }
            else
            {
                completelyWithinZone = false;
            }
        }
        completelyWithinZone &= ( zones.Count == 1 );

        for( int i = 0; i < zones.Count; i++ )
        {
            zones[ i ].PlayEffect( completelyWithinZone, userHit );
        }
    }

    public static void SingleHitDetected( BoardSpot spot )
    {
        ScoreZone zone = GetContainingZone( spot.coordinates );
        if( zone != null )
        {
            zone.PlaySingleHitEffect();
        }
    }

    // This function exists to center the zone effects by scaling the outer quads to the exact same size.
    void PerformScaleFit( int nCellCountWidth, int nCellCountHeight )
    {
        Vector3 vScale = ( Puzzle.get.m_PieceSpacing * Puzzle.get.fPuzzleScale );
        RectTransform rt = GetComponent<RectTransform>();
        if( rt == null )
        {
            return;
        }
        float fWidth = rt.rect.width;
        float fHeight = rt.rect.height;
        float fCalcWidth = vScale.x * nCellCountWidth * fWidth;
        float fCalcHeight = vScale.y * nCellCountHeight * fHeight;

        rt.sizeDelta = new Vector2( fCalcWidth, fCalcHeight );

        if( m_PositiveEffect != null )
        {
            rt = m_PositiveEffect.GetComponent<RectTransform>();
            if( rt != null )
            {
                rt.sizeDelta = new Vector2( fCalcWidth, fCalcHeight );
            }
        }

        if( m_NegativeEffect != null )
        {
            rt = m_NegativeEffect.GetComponent<RectTransform>();
            if( rt != null )
            {
                rt.sizeDelta = new Vector2( fCalcWidth, fCalcHeight );
            }
        }

        for( int i = 0; i < m_Quads.Length; i++ )
        {
            MeshRenderer mRenderer = m_Quads[ i ].m_Quad.GetComponent<MeshRenderer>();
            if( mRenderer != null )
            {
                mRenderer.transform.localScale = new Vector3( fCalcWidth, fCalcHeight, 1f );

                if( m_Quads[ i ].m_UVScale == true )
                {
                    // Reading .material gives this renderer its own material instance, so tiling
                    // one zone does not change the others.
                    Material mat = mRenderer.material;
                    if( mat != null )
                    {
                        mat.mainTextureScale = new Vector2( nCellCountWidth, nCellCountHeight );
                    }
                }
            }
        }

        // For example, a zone 3 cells wide and 5 high gets a particle scale of 3.
        m_ParticleScale = nCellCountWidth <= nCellCountHeight ? nCellCountWidth : nCellCountHeight;
    }

    /// <summary>
    /// Returns the first zone in build order that contains the node, or null if none does or no
    /// zones were built.
    /// </summary>
    static ScoreZone GetContainingZone( CRPair node )
    {
        if( s_ActiveZones == null )
        {
            return null;
        }

        for( int i = 0; i < s_ActiveZones.Count; i++ )
        {
            if( s_ActiveZones[ i ].IsInZone( node ) == true )
            {
                return s_ActiveZones[ i ];
            }
        }
        return null;
    }

    /// <summary>
    /// Shared by every ScoreZone; it is null until the first BuildAll call with data.
    /// </summary>
    static List<ScoreZone> s_ActiveZones;

    /// <summary>
    /// Returns the suffix to append to this score zones audio effect before calling PlaySFX.
    /// Will return "" if no suffix is necessary.
    /// </summary>
    string GetModeAudioSuffix()
    {
        if ( m_CurrentMode == Mode.Positive )
        {
            return "_positive";
        }
        else if( m_CurrentMode == Mode.Negative )
        {
            return "_negative";
        }
        else
        {
            return string.Empty;
        }
    }
}
