/*
 * Debug-menu tool that places obstacles on the live puzzle board. Enabling it registers an
 * obstacle-level setting and one action per obstacle type under Puzzle/Add Obstacle. Each action
 * closes the debug menu, records the chosen type and subscribes to cell selection. The next
 * selected cell gets that obstacle; the type is then reset and the listener removed, so each menu
 * pick places one obstacle. Disabling cancels any pending pick and removes the menu entries.
 */
using UnityEngine;
using leash.core.behaviour;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.ui;

namespace leash.game.puzzle
{
    public class DebugObstacleCreator : BaseBehaviour
    {
        /// <summary>
        /// Invalid marks that no placement is pending; AddObstacle has no case for it.
        /// </summary>
        enum ObstacleType
        {
            Invalid,
            BreakableWall,
            Wrapper,
            Cage,
            Dirt,
            Frog,
            Squirrel,
            MoveableWall,
            HardFrog,
            NormanVent2x3,
            NormanVent3x3,
            BirdDistractor,
        }

        /// <summary>
        /// Character code of 'A'. Adding a column index gives that column's letter in ice block
        /// cell labels, so column 0 is 'A' and column 2 is 'C'.
        /// </summary>
        public const int kACharValue = 65;

        /// <summary>
        /// Set by StartAddObstacle, reset to Invalid by CancelAddObstacle, and switched on by
        /// AddObstacle.
        /// </summary>
        private ObstacleType m_ObstacleTypeToAdd = ObstacleType.Invalid;
        /// <summary>
        /// Read by AddObstacle at placement time, not when the menu action is picked, and clamped
        /// per type there.
        /// </summary>
        private int m_ObstacleLevel = 1;

        public DebugObstacleCreator() : base(LogGroups.Game, "DebugObstacleCreator") { }
        
        /// <summary>
        /// The listener stays until OnCellSelection or OnDisable calls CancelAddObstacle.
        /// </summary>
        private void StartAddObstacle(ObstacleType obstacleType)
        {
            IUIGlobal uiManager = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
            uiManager.CloseDebugMenu();

            m_ObstacleTypeToAdd = obstacleType;

            ZEventSystem.AddListener<CellSelectionEvent>(OnCellSelection);
        }
        private void CancelAddObstacle()
        {
            m_ObstacleTypeToAdd = ObstacleType.Invalid;

            ZEventSystem.RemoveListener<CellSelectionEvent>(OnCellSelection);
        }

        /// <summary>
        /// Does nothing when no board spot exists at coords. Layered types are clamped to how many
        /// entries the level resources hold for them, so menu level 6 with three blocker entries
        /// places a level 3 wall.
        /// </summary>
        private void AddObstacle(CRPair coords)
        {
            BoardSpot boardSpot = Puzzle.get.GetBoardSpot(coords); 
            if ( boardSpot != null )
            {
                int level = 1; // default level
                PuzzleLevelGameRes levelRes = Puzzle.get.puzzleLevelData.PuzzleLevelGameRes;
                switch ( m_ObstacleTypeToAdd )
                {
                case ObstacleType.BreakableWall:
                    // Walls and squirrels take the whole spot, so the current piece is removed
                    // first; wrappers, cages and dirt are set without removing it.
                    DestroyPiece( boardSpot );
                    level = Mathf.Clamp( m_ObstacleLevel, 1, levelRes.m_Blockers.Length );
                    boardSpot.SetBreakableWallValue( level );
                    break;
                case ObstacleType.Wrapper:
                    level = Mathf.Clamp( m_ObstacleLevel, 1, levelRes.m_Jellies.Length );
                    boardSpot.SetWrapperValue( level );
                    break;
                case ObstacleType.Cage:
                    level = Mathf.Clamp( m_ObstacleLevel, 1, levelRes.m_Case.Length );
                    boardSpot.SetCaseValue( level );
                    break;
                case ObstacleType.Dirt:
                    level = Mathf.Clamp( m_ObstacleLevel, 1, levelRes.m_LockWall.Length );
                    boardSpot.SetLockWallValue( level );
                    break;
                case ObstacleType.Squirrel:
                    DestroyPiece( boardSpot );
                    // Only level 1 gives a normal squirrel wall; any other level gives the mega
                    // type.
                    EvilWall.Type type = m_ObstacleLevel == 1 ? EvilWall.Type.Normal : EvilWall.Type.Mega;
                    boardSpot.InitializeEvilWall( type );
                    break;
                case ObstacleType.Frog:
                    AddObstaclePiece( boardSpot, CommonLevelSetRes.ePrefabTypes.TileEaterNormal );
                    break;
                case ObstacleType.HardFrog:
                    AddObstaclePiece( boardSpot, CommonLevelSetRes.ePrefabTypes.TileEaterHard );
                    break;
                case ObstacleType.MoveableWall:
                    AddObstaclePiece( boardSpot, CommonLevelSetRes.ePrefabTypes.MoveableWall );
                    break;
                case ObstacleType.NormanVent2x3:
                    // Vents and the birdhouse are multi-cell ice blocks with coords as top-left.
                    // If AddIceBlock refuses the area, its false result is ignored and nothing is
                    // built.
                    AddIceBlock(PuzzleLevel.IceBlockData.eIceBlockTypes.IceBlock1, coords, 2, 3);
                    break;
                case ObstacleType.NormanVent3x3:
                    AddIceBlock(PuzzleLevel.IceBlockData.eIceBlockTypes.IceBlock2, coords, 3, 3);
                    break;
                case ObstacleType.BirdDistractor:
                    AddIceBlock(PuzzleLevel.IceBlockData.eIceBlockTypes.BirdDistractor, coords, 2, 2);
                    break;
                }

                // Runs for every handled type, including a refused ice block.
                boardSpot.TempUpdateBoardReveal();
            }
        }
        /// <summary>
        /// Swaps the spot's piece for the prefab's PuzzlePiece through Puzzle.ReplacePiece. A
        /// missing prefab leaves the board unchanged.
        /// </summary>
        private void AddObstaclePiece(BoardSpot bs, CommonLevelSetRes.ePrefabTypes prefabType)
        {
            IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();

            GameObject prefab = gameManager.levelSetPrefabs.getPrefab( prefabType );
            if ( prefab != null )
            {
                PuzzlePiece newPiece = prefab.GetComponent<PuzzlePiece>();
                Puzzle.get.ReplacePiece( bs, newPiece );
            }
        }

        /// <summary>
        /// Labels corners as column letter plus row number. Top-left col 2 row 4 with width 2 and
        /// height 3 gives C4 and D6, as 2 + 2 - 1 = 3 is D and 4 + 3 - 1 = 6. Every covered piece
        /// is cleared before the block is built.
        /// </summary>
        public bool AddIceBlock(PuzzleLevel.IceBlockData.eIceBlockTypes type, CRPair topLeft, int width, int height)
        {
            // Check if we'll be in-bounds and if this block will cover all null cells,
            // otherwise don't add the block.
            for (int col = topLeft.col; col < topLeft.col + width; ++col)
            {
                for (int row = topLeft.row; row < topLeft.row + height; ++row)
                {
                    BoardSpot spot = Puzzle.get.GetBoardSpot(col, row);
                    if (spot == null || spot.boardCell == null || spot.boardCell.offBoard)
                    {
                        return false;
                    }
                }
            }

            // Build individual block data.
            PuzzleLevel.IceBlockData iceBlockData = new PuzzleLevel.IceBlockData();
            iceBlockData.m_HitsRequired = 10;
            iceBlockData.m_IceBlock = type;
            iceBlockData.m_TopLeft = ((char)(kACharValue + topLeft.col)).ToString() + topLeft.row;
            CRPair bottomRight = new CRPair(topLeft.col + width - 1, topLeft.row + height - 1);
            iceBlockData.m_BottomRight = ((char)(kACharValue + bottomRight.col)).ToString() + bottomRight.row;

            // Destroy any existing pieces from the board.
            for (int col = topLeft.col; col < topLeft.col + width; ++col)
            {
                for (int row = topLeft.row; row < topLeft.row + height; ++row)
                {
                    BoardSpot spot = Puzzle.get.GetBoardSpot(col, row);
                    if (spot != null)
                    {
                        DestroyPiece(spot);
                    }
                }
            }

            // Create our Ice Block object.
            System.Collections.Generic.List<PuzzleLevel.IceBlockData> iceBlockList = new System.Collections.Generic.List<PuzzleLevel.IceBlockData>();
            iceBlockList.Add(iceBlockData);
            // BuildAll takes a list, so the single block is wrapped in one.
            IceBlock.BuildAll(iceBlockList);

            return true;
        }
        /// <summary>
        /// Spots without a piece are skipped. The silent die mode is set before Die, and the piece
        /// reference on bs.bmp is cleared afterwards.
        /// </summary>
        private void DestroyPiece( BoardSpot bs )
        {
            if ( bs.puzzlePiece != null )
            {
                bs.puzzlePiece.m_DieMode = PuzzlePiece.eDieModes.silent;
                bs.puzzlePiece.Die( PuzzlePieceDestroyed.types.burned );
                bs.bmp.puzzlePiece = null;
            }
        }

        private void OnEnable()
        {
            // The delegate stores the chosen value in m_ObstacleLevel for later placements.
            DebugMenu.AddInt("Puzzle/Add Obstacle/Obstacle Level", 1, 1, 6, delegate(int i) { m_ObstacleLevel = i; }, false);
            DebugMenu.AddAction("Puzzle/Add Obstacle/Wall", AddBreakableWall);
            DebugMenu.AddAction("Puzzle/Add Obstacle/Leash", AddMovableWall);
            DebugMenu.AddAction("Puzzle/Add Obstacle/Wrapper", AddWrapper);
            DebugMenu.AddAction("Puzzle/Add Obstacle/Cage", AddCage);
            DebugMenu.AddAction("Puzzle/Add Obstacle/Dirt", AddDirt);
            DebugMenu.AddAction("Puzzle/Add Obstacle/Frog", AddFrog);
            DebugMenu.AddAction("Puzzle/Add Obstacle/Hard Frog", AddHardFrog);
            DebugMenu.AddAction("Puzzle/Add Obstacle/Squirrel", AddSquirrel);
            DebugMenu.AddAction("Puzzle/Add Obstacle/2x3 Norman Vent", AddNormanVent2x3);
            DebugMenu.AddAction("Puzzle/Add Obstacle/3x3 Norman Vent", AddNormanVent3x3);
            DebugMenu.AddAction("Puzzle/Add Obstacle/Birdhouse", AddBirdDistractor);
        }
        private void OnDisable()
        {
            // Cancelling first leaves no cell-selection listener after the component is disabled.
            CancelAddObstacle();

            DebugMenu.RemoveStartsWith( "Puzzle/Add Obstacle" );
        }

        private void OnCellSelection( CellSelectionEvent e )
        {
            Log.Info( "OnCellSelection", "Replacing piece at {0} with obstacle type {1}", e.Coord, m_ObstacleTypeToAdd );

            // Clears the board's selected list before placing; the cancel afterwards keeps later
            // taps from placing more.
            Puzzle.get.selectedList.Clear();
            AddObstacle( e.Coord );
            CancelAddObstacle();
        }

        /// <summary>
        /// The int only matches the debug menu action signature and is ignored; each handler below
        /// starts a pick for one type.
        /// </summary>
        private void AddBreakableWall( int dummy )
        {
            StartAddObstacle( ObstacleType.BreakableWall );
        }
        private void AddMovableWall( int dummy )
        {
            StartAddObstacle( ObstacleType.MoveableWall );
        }
        private void AddCage( int dummy )
        {
            StartAddObstacle( ObstacleType.Cage );
        }
        private void AddDirt( int dummy )
        {
            StartAddObstacle( ObstacleType.Dirt );
        }
        private void AddWrapper( int dummy )
        {
            StartAddObstacle( ObstacleType.Wrapper );
        }
        private void AddFrog( int dummy )
        {
            StartAddObstacle( ObstacleType.Frog );
        }
        private void AddHardFrog( int dummy )
        {
            StartAddObstacle( ObstacleType.HardFrog );
        }
        private void AddSquirrel( int dummy )
        {
            StartAddObstacle( ObstacleType.Squirrel );
        }
        private void AddNormanVent2x3( int dummy )
        {
            StartAddObstacle( ObstacleType.NormanVent2x3 );
        }
        private void AddNormanVent3x3( int dummy )
        {
            StartAddObstacle( ObstacleType.NormanVent3x3 );
        }
        private void AddBirdDistractor( int dummy )
        {
            StartAddObstacle( ObstacleType.BirdDistractor );
        }
    }
}
