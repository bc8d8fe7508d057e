/*
 * Defines a component that gives a puzzle piece or board spot a special ability, plus two game
 * events that report on such mods. Awake and SetType look up the ability's logic in a global
 * dictionary keyed by m_Type. PieceAttached and SetBoardSpot track where the mod sits, and
 * getPuzzlePiece uses the spot as a fallback once the piece is gone. SetTriggered and PieceRemoved
 * handle detaching from the piece and playing the destroy effect. Static helpers map a mod type,
 * and optionally a piece colour, to prefabs held by the game manager's level-set prefab table.
 */
using System.Collections.Generic;
using UnityEngine;

using leash.core.subsystems;
using leash.game;

public class PuzzlePieceModEvent : ZGameEvent
{
    public enum actions
    {
        created = 0,
        activated,
        destroyed
    }
    public PuzzlePieceModEvent( GameObject ppmPrefab, actions eAction, BoardSpot boardSpot )
	{
        this.prefab = ppmPrefab;
        this.action = eAction;
        this.bs = boardSpot;
	}

    public GameObject prefab { get; private set; }
    public actions action { get; private set; }
    public BoardSpot bs { get; private set; }
    /// <summary>
    /// Calls GetComponent on every access rather than caching, and yields null if the prefab has no
    /// PuzzlePieceMod.
    /// </summary>
    public PuzzlePieceMod puzzlePieceMod { get { return this.prefab.GetComponent<PuzzlePieceMod>(); } }
}

public class PuzzlePieceModActivatedEvent : ZGameEvent
{
    public PuzzlePieceModActivatedEvent( BoardSpot bs, PuzzlePieceMod.eTypes pm )
    {
        this.boardSpot = bs;
        this.mod = pm;
    }
    public BoardSpot boardSpot { get; private set; }
    public PuzzlePieceMod.eTypes mod { get; private set; }
}

/// PuzzlePieceMod - modifies a puzzle piece with a special ability.
public class PuzzlePieceMod : MonoBehaviour
{
    /// <summary>
    /// Later members take implicit sequential values, so adding or removing one renumbers every
    /// member after it, including the uncommented ones after RadialAIMultiple (68 onward).
    /// </summary>
    public enum eTypes
    {
        invalid = 0,
        Clock,
        Dropper,     // 2
        UNUSED_01,   // 3
        UNUSED_02,   // 4
        UNUSED_03,   // 5
        UNUSED_04,   // 6
        UNUSED_05,   // 7
        UNUSED_06,   // 8
        UNUSED_07,   // 9
        UNUSED_08,   // 10
        UNUSED_09,   // 11
        UNUSED_10,   // 12
        UNUSED_11,   // 13
        UNUSED_12,   // 14
        UNUSED_13,   // 15
        UNUSED_14,   // 16
        FriendHammer,// 17
        NormanDash,  // 18
        UNUSED_16,   // 19
        UNUSED_17,   // 20
        UNUSED_18,   // 21
        UNUSED_19,   // 22
        UNUSED_20,   // 23
        UNUSED_21,   // 24
        UNUSED_22,   // 25
        UNUSED_23,   // 26
        RowClear,    // 27 
        ColumnClear, // 28 
        Bomb,        // 29
        Square,      // 30
        ColorBomb,   // 31
        ColorChanger,// 32

        UNUSED_24,   // 33
        UNUSED_25,   // 34
        RowAndColumnClear,  // 35
        DoubleBomb, // 36
        DoubleColorBomb,    // 37
        ReplaceColorBomb, // 38

        UNUSED_26, // 39 
        UNUSED_27, // 40 
        UNUSED_28, // 41
        UNUSED_29, // 42 
        UNUSED_30, // 43
        UNUSED_31, // 44
        UNUSED_32, // 45
        SmallMallet, // 46

        UNUSED_33, // 47
        UNUSED_34, // 48
        UNUSED_35, // 49
        UNUSED_36, // 50
        UNUSED_37, // 51
        UNUSED_38, // 52
        UNUSED_39, // 53
        UNUSED_40, // 54
        UNUSED_41, // 55
        UNUSED_42, // 56
        UNUSED_43, // 57
        UNUSED_44, // 58
        UNUSED_45, // 59
        UNUSED_46, // 60
        UNUSED_47, // 61
        UNUSED_48, // 62
        RadialAI, // 63
        RadialAIWithRowClear, // 64
        RadialAIWithColumnClear, // 65
        RadialAIWithBomb, // 66
        RadialAIMultiple, // 67
        ReplaceColorChanger,
        ColorBombPlusColorChanger,
        DoubleColorChanger,
        TripleRowAndColumnClear,
        UserTriggeredRowClear,
        Climber,
        UserTriggeredColClear,
        UserTriggeredRowColClear,
        MoveableWall,
        TileEater
    }

    public eTypes m_Type = eTypes.invalid;

    /// <summary>
    /// Set separately from m_Type; the shown code only assigns and reads m_Type, never this field.
    /// </summary>
    public eTypes m_UserTriggeredType = eTypes.invalid;     // spls that are triggered by the player
    public bool m_Removable = false;
    public bool m_PostRoundSpawnDisabled = false;
    public GameObject m_CreateFX = null;
    public GameObject m_DestroyFX = null;
	public GameObject m_AnimateTarget = null;
    public float m_AnimateToTargetRotation = 180.0f;
    public float m_AnimateToTargetScale = 0.2f;

    /// <summary>
    /// Public with a default of 1; nothing in this class reads it.
    /// </summary>
    public int destroyedByPieceAITargeterPower = 1;

    // various logic-bearing props
    public bool selected { get; private set; }
    public bool triggered { get; private set; }
    public bool removed { get; private set; }
    private PuzzlePiece m_CreationSpotPuzzlePiece = null;
    private Color m_PuzzlePieceFXColor = Color.white;

    public PuzzlePiece.eMatchingPieceType destroyedByPieceType { get; set; }
    public eTypes destroyedByPieceMod { get; set; }

    public GlobalLogic.SpecialPieceLogic specialPieceLogic { get; private set; }

    public PuzzlePiece puzzlePiece { get; private set; }
    public BoardSpot boardSpot { get; private set; }
    public GameObject prefab { get; set; }

    public PuzzleLevelData.AddonTracker aot { get; private set; }

    private void Awake()
    {
        if (Puzzle.get != null) {
            // When Puzzle.get is null, specialPieceLogic stays null and the destroyedBy defaults
            // are not set here.
            this.specialPieceLogic = Puzzle.get.puzzleLevelData.PuzzleLevelGameRes.m_GlobalLogic.splDict[this.m_Type];
            this.destroyedByPieceType = PuzzlePiece.eMatchingPieceType.none;
            this.destroyedByPieceMod = PuzzlePieceMod.eTypes.invalid;
        }
    }

    void Start()
    {
        GameObject fxGO = null;
        // The tint below uses m_CreationSpotPuzzlePiece, so SetCreationSpotPiecePrefab must run
        // before Start for the effect to take the piece's colour.
        fxGO = Prefabber.Build(this.m_CreateFX, this.transform, true);
        if ( this.m_CreationSpotPuzzlePiece != null ) {
            ParticleSystemColorOverride.TrySetColor( fxGO, this.m_CreationSpotPuzzlePiece.m_FXColor );
        }
    }

    public void Setup(PuzzleLevelData.AddonTracker aot)
    {
        this.aot = aot;
    }

    public void SetType(eTypes eType)
    {
        this.m_Type = eType;
        // Unlike Awake, this does not check Puzzle.get for null, so it needs a loaded puzzle.
        this.specialPieceLogic = Puzzle.get.puzzleLevelData.PuzzleLevelGameRes.m_GlobalLogic.splDict[this.m_Type];
    }

    // needed for client-side animation tracking
    public void InUse( bool bInUse )
    {
        // Finds the tracker on first use: it takes the first ModAddOn on the attached piece's set
        // data whose mod has the same type, and caches it in aot. This reads puzzlePiece.psd, so a
        // piece must already be attached. If nothing matches, the call returns and does nothing.
        if ( this.aot == null ) {
            PieceSetData psd = this.puzzlePiece.psd;
            if ( psd == null ) return;

            List<PieceSetData.ModAddOn> modAddOnLst = psd.modAddOn;
            if ( modAddOnLst == null ) return;

            foreach( PieceSetData.ModAddOn modAddOn in modAddOnLst ) {
                if ( modAddOn.aot.ppm.m_Type == this.m_Type ) {
                    this.aot = modAddOn.aot;
                    break;
                }
            }

            if ( this.aot == null ) return;
        }
        
        this.aot.InUse( bInUse );
    }

    public void SetTriggered()
    {
        // Set before the null check, so the mod counts as triggered even when no piece is
        // attached.
        this.triggered = true;
        if ( this.puzzlePiece == null ) return;
        
        // We need to unlink from piece and link to boardSpot
        if ( this.m_Removable && ( this.transform.parent != this.puzzlePiece.transform.parent ) ) {
            // Only removable mods that are not already siblings of the piece are moved. The mod is
            // reparented under the piece's parent and placed at the board spot's local position,
            // so it stays where it is when the piece moves or is destroyed.
            this.transform.parent = this.puzzlePiece.transform.parent;
            this.transform.localPosition = this.puzzlePiece.boardSpot.localPosition;
            // make sure the piece isn't pointing to the mod 
            // in case the mod was already in the middle of a process
            this.puzzlePiece.RemoveSPLMod();
        }
    }

    public void SetCreationSpotPiecePrefab( PuzzlePiece pp )
    {
        if ( pp != null ) {
            // A null argument is ignored, so an earlier creation piece stays in place.
            this.m_CreationSpotPuzzlePiece = pp;
        }
    } 
 
    public PuzzlePiece getPuzzlePiece {
        get {
            // After PieceAttached(null), boardSpot holds the old piece's spot, so this returns
            // whatever piece now occupies that spot.
            return ( ( this.puzzlePiece == null ) && ( this.boardSpot != null ) ) ? this.boardSpot.puzzlePiece : this.puzzlePiece;
        }
    }

    public void PieceAttached(PuzzlePiece pp)
    {
        // On detach, the old piece's spot is saved before the reference is cleared, so
        // getPuzzlePiece and the FX colour still work afterwards.
        if ( pp == null && this.puzzlePiece != null ) {
            this.boardSpot = this.puzzlePiece.boardSpot;
        }
        this.puzzlePiece = pp;
        if ( this.puzzlePiece != null ) {
            // The colour is captured now so that PieceRemoved can tint the destroy effect after
            // the piece has gone.
            this.m_PuzzlePieceFXColor = this.puzzlePiece.m_FXColor;

            SpecialPiece sp = this.GetComponent<SpecialPiece>();
            if(sp != null) // this check is necessary because some PuzzlePieceMods are not spls (eg. ScorpionPuppetMod) 
            {
                sp.SetPuzzlePiece ( pp );
            }
        }
    } 

    public void SetBoardSpot( BoardSpot bs )
    {
        this.boardSpot = bs;
    }

    void PieceRemoved()
    {
        // The removed flag makes the destroy effect play at most once per mod. The effect is
        // parented to the piece if one is attached, otherwise to the mod itself.
        if ( !this.removed )
        {
            this.removed = true;
            GameObject fxGO = Prefabber.Build( this.m_DestroyFX, ( this.puzzlePiece != null ) ? this.puzzlePiece.transform : this.transform, false );

            FxTintColor tint = ( fxGO != null ) ? fxGO.GetComponent<FxTintColor>() : null;
            if ( tint != null ) {
                tint.SetColor( m_PuzzlePieceFXColor );
            }
        }
    }

    public void SetSelected( bool bSelected )
    {
        this.selected = bSelected;
    }


    public static PuzzlePiece GetPowerupPrefab(PuzzlePieceMod.eTypes eType, PuzzlePiece.eMatchingPieceType ePieceType)
    {
        int nIndex = -1;
        int nPuzzleSpecialStart = 24;

        // Only matching piece types p1 through p6 have powerup prefabs. Any other type, and any
        // mod type not handled by the switch, returns null.
        if ( ePieceType <  PuzzlePiece.eMatchingPieceType.p1 ||
             ePieceType >  PuzzlePiece.eMatchingPieceType.p6 ) {
            return null;
        }

        switch ( eType ) {
        case eTypes.ColorBomb:
            // ColorBomb uses one slot for every piece colour.
            nIndex = 48;
            break;
        case eTypes.ColorChanger:
            nIndex = 66 + (int)(ePieceType);
            break;
        case eTypes.RowClear:
            // Each piece type owns four consecutive slots after 24, in the order RowClear,
            // ColumnClear, Bomb, RadialAI. For example, a piece type that casts to 2 gives 32, 33,
            // 34 and 35.
            nIndex = nPuzzleSpecialStart + ( (int)ePieceType * 4 );
            break;
        case eTypes.ColumnClear:
            nIndex = nPuzzleSpecialStart + ( (int)ePieceType * 4 ) + 1;
            break;
        case eTypes.Bomb:
            nIndex = nPuzzleSpecialStart + ( (int)ePieceType * 4 ) + 2;
            break;
        case eTypes.RadialAI:
            nIndex = nPuzzleSpecialStart + ( (int)ePieceType * 4 ) + 3;
            break;
        }
        
        if ( nIndex < 0 ) {
            return null;
        }

        CommonLevelSetRes.ePrefabTypes nPrefabIndex = (CommonLevelSetRes.ePrefabTypes)nIndex;
        PuzzlePiece pp = GameSystems.Get<IGameManager>().levelSetPrefabs.getPrefab(nPrefabIndex).GetComponent<PuzzlePiece>();
        return pp;
    }

    public static GameObject GetPowerupMod( eTypes eType )
    {
        int nIndex = -1;

        switch ( eType ) {
        case eTypes.ColorBomb:
            nIndex = 7;
            break;
        case eTypes.ColorChanger:
            nIndex = 18;
            break;
        case eTypes.RowClear:
            nIndex = 0;
            break;
        case eTypes.ColumnClear:
            nIndex = 1;
            break;
        case eTypes.Bomb:
            nIndex = 2;
            break;
        case eTypes.Square:
        // Square and RadialAI share the same combo prefab.
        case eTypes.RadialAI:
            nIndex = 3;
            break;
        }

        if ( nIndex < 0 ) {
            return null;
        }

        CommonLevelSetRes.eComboPrefabTypes eModType = (CommonLevelSetRes.eComboPrefabTypes)(nIndex); 
        GameObject modGO = GameSystems.Get<IGameManager>().levelSetPrefabs.getComboPrefab( eModType );

        return modGO;
    }

    public static bool IsRowOrColumnClear( eTypes pm )
    {
        // Only the two basic clears count; RowAndColumnClear and the user-triggered variants
        // return false.
        return pm == eTypes.RowClear || pm == eTypes.ColumnClear;
    }

}
