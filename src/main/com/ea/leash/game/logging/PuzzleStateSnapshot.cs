/*
 * Captures the running puzzle's progress for logging, as a PuzzleLevelInfo subtype whose counters
 * live in the inherited m_Data map, keyed by their property names.
 * CreateSnapshotFromCurrentPuzzleState builds one for the current level and copies in the moves
 * and the score. It then zeroes every remaining-count property and adds the remaining objective
 * amounts from ObjectiveManager. Last, it adds obstacle counts from a scan of the board spots and
 * of the IceBlock components under the puzzle. The setters are protected, so the values are
 * written only by this capture path or by subclasses.
 */
using leash.core.logging;
using leash.core.subsystems;
using UnityEngine;


namespace leash.game.logging
{
	public class PuzzleStateSnapshot : PuzzleLevelInfo
	{
		public PuzzleStateSnapshot()
		{
		}

		#region data properties
		public int CurrentMovesTaken
		{
			// Values are stored boxed in m_Data and unboxed to int on read, so anything written
			// under these keys must be an int.
			get { return (int) GetData( "CurrentMovesTaken" ); }
			protected set { m_Data[ "CurrentMovesTaken" ] = value; }
		}

		public int CurrentScore
		{
			get { return (int) GetData( "CurrentScore" ); }
			protected set { m_Data[ "CurrentScore" ] =  value; }
		}

		public int CurrentClocksRemaining
		{
			get { return (int) GetData( "CurrentClocksRemaining" ); }
			protected set { m_Data[ "CurrentClocksRemaining" ] =  value; }
		}

		public int CurrentClimbersRemaining
		{
			get { return (int) GetData( "CurrentClimbersRemaining" ); }
			protected set { m_Data[ "CurrentClimbersRemaining" ] =  value; }
		}

		public int CurrentP1Remaining
		{
			get { return (int) GetData( "CurrentP1Remaining" ); }
			protected set { m_Data[ "CurrentP1Remaining" ] =  value; }
		}
		
		public int CurrentP2Remaining
		{
			get { return (int) GetData( "CurrentP2Remaining" ); }
			protected set { m_Data[ "CurrentP2Remaining" ] =  value; }
		}
		
		public int CurrentP3Remaining
		{
			get { return (int) GetData( "CurrentP3Remaining" ); }
			protected set { m_Data[ "CurrentP3Remaining" ] =  value; }
		}
		
		public int CurrentP4Remaining
		{
			get { return (int) GetData( "CurrentP4Remaining" ); }
			protected set { m_Data[ "CurrentP4Remaining" ] =  value; }
		}
		
		public int CurrentP5Remaining
		{
			get { return (int) GetData( "CurrentP5Remaining" ); }
			protected set { m_Data[ "CurrentP5Remaining" ] =  value; }
		}
		
		public int CurrentP6Remaining
		{
			get { return (int) GetData( "CurrentP6Remaining" ); }
			protected set { m_Data[ "CurrentP6Remaining" ] =  value; }
		}

		/// <summary>
		/// Sums the clock, climber and six P counters. For example, clocks 3 and P2 5 with the rest
		/// 0 gives 8. Droppers, reveal areas and obstacle layers are not part of this total.
		/// </summary>
		public int TotalRecipeItemsRemaining
		{
			get
			{
				return
				    CurrentClocksRemaining +
					CurrentClimbersRemaining +
					CurrentP1Remaining +
					CurrentP2Remaining +
					CurrentP3Remaining +
					CurrentP4Remaining +
					CurrentP5Remaining +
					CurrentP6Remaining;
			}
		}

		public int CurrentDroppersRemaining
		{
			get { return (int) GetData( "CurrentDroppersRemaining" ); }
			protected set { m_Data[ "CurrentDroppersRemaining" ] =  value; }
		}

		public int CurrentRevealAreasRemaining
		{
			get { return (int) GetData( "CurrentRevealAreasRemaining" ); }
			protected set { m_Data[ "CurrentRevealAreasRemaining" ] =  value; }
		}

		public int CurrentSquirrelsRemaining
		{
			get { return (int) GetData( "CurrentSquirrelsRemaining" ); }
			protected set { m_Data[ "CurrentSquirrelsRemaining" ] =  value; }
		}

		public int CurrentSquirrelsWithAcornsRemaining
		{
			get { return (int) GetData( "CurrentSquirrelsWithAcornsRemaining" ); }
			protected set { m_Data[ "CurrentSquirrelsWithAcornsRemaining" ] =  value; }
		}

		/// <summary>
		/// Counts every squirrel wall that was tallied, whether it needs one hit or more than one.
		/// </summary>
		public int TotalSquirrelsRemaining
		{
			get
			{
				return
					CurrentSquirrelsRemaining +
					CurrentSquirrelsWithAcornsRemaining;
			}

		}

		public int CurrentWrapperLayersRemaining
		{
			get { return (int) GetData( "CurrentWrapperLayersRemaining" ); }
			protected set { m_Data[ "CurrentWrapperLayersRemaining" ] =  value; }
		}
		
		public int CurrentBreakableWallLayersRemaining
		{
			get { return (int) GetData( "CurrentBreakableWallLayersRemaining" ); }
			protected set { m_Data[ "CurrentBreakableWallLayersRemaining" ] =  value; }
		}
		
		public int CurrentDirtLayersRemaining
		{
			get { return (int) GetData( "CurrentDirtLayersRemaining" ); }
			protected set { m_Data[ "CurrentDirtLayersRemaining" ] =  value; }
		}
		
		public int CurrentCageLayersRemaining
		{
			get { return (int) GetData( "CurrentCageLayersRemaining" ); }
			protected set { m_Data[ "CurrentCageLayersRemaining" ] =  value; }
		}

		public int CurrentStationaryTileDestroyersRemaining
		{
			get { return (int) GetData( "CurrentStationaryTileDestroyersRemaining" ); }
			protected set { m_Data[ "CurrentStationaryTileDestroyersRemaining" ] =  value; }
		}

		public int CurrentNormanVentsRemaining
		{
			get { return (int) GetData( "CurrentNormanVentsRemaining" ); }
			protected set { m_Data[ "CurrentNormanVentsRemaining" ] =  value; }
		}
		#endregion

		/// <summary>
		/// A single emitter in the Game log group, shared by all snapshots for their warnings.
		/// </summary>
		private static LogEmitter s_LogEmitter = new LogEmitter( LogGroups.Game, "PuzzleStateSnapshot" );

		private static LogEmitter Log
		{
			get { return s_LogEmitter; }
		}

		public static PuzzleStateSnapshot CreateSnapshotFromCurrentPuzzleState()
		{
			var gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();

			// When used in the puzzle builder, Puzzle.get always returns null since the instance no longer ever gets
			// set.  However, onRoundOverEvent will never be called so return null if we have no instance which will
			// then cause no logging for level completion or objective progress.
			if( Puzzle.get==null ||
				Puzzle.get.puzzleLevelData == null ||
				Puzzle.get.puzzleLevelData.PuzzleLevel == null ||
				gameManager == null )
			{
				return null;
			}

			// Stays -1 when no level runtime is selected, so the snapshot is still built, carrying
			// an overall index of -1.
			int overallLevelIndex = -1;
			if ( gameManager != null && gameManager.SelectedLevelRuntime != null )
			{
				overallLevelIndex = gameManager.SelectedLevelRuntime.OverallLevelIndex;
			}

			var level = Puzzle.get.puzzleLevelData.PuzzleLevel;
			// A PuzzleStateSnapshot is requested as the type, so the returned instance can take
			// the Current values set below.
			var levelInfo = CreatePuzzleLevelInfo<PuzzleStateSnapshot>( level, overallLevelIndex );

			levelInfo.CurrentMovesTaken = Puzzle.get.movesEvent.moveCountRaw;
			levelInfo.CurrentScore = Puzzle.get.progressEvent.score;

			// Must run before the two Add calls, because they only add to the counters with += and
			// would otherwise build on stale values.
			levelInfo.ResetCounts();
			levelInfo.AddCurrentObjectiveCounts();
			levelInfo.AddCurrentObstacleCounts();

			return levelInfo;
		}

		private void ResetCounts()
		{
			CurrentClocksRemaining = 0;
			CurrentClimbersRemaining = 0;
			CurrentP1Remaining = 0;
			CurrentP2Remaining = 0;
			CurrentP3Remaining = 0;
			CurrentP4Remaining = 0;
			CurrentP5Remaining = 0;
			CurrentP6Remaining = 0;

			CurrentDroppersRemaining = 0;

			CurrentRevealAreasRemaining = 0;

			CurrentSquirrelsRemaining = 0;
			CurrentSquirrelsWithAcornsRemaining = 0;

			CurrentWrapperLayersRemaining = 0;
			CurrentBreakableWallLayersRemaining = 0;
			CurrentDirtLayersRemaining = 0;
			CurrentCageLayersRemaining = 0;
			CurrentStationaryTileDestroyersRemaining = 0;
			CurrentNormanVentsRemaining = 0;
		}

		private void AddCurrentObjectiveCounts()
		{
			// Without an ObjectiveManager, every objective counter keeps the zero that ResetCounts
			// gave it.
			if( ObjectiveManager.get == null )
				return;

			CurrentClimbersRemaining += GetRemainingObjectiveValue( Objective.Types.Climber );
			CurrentClocksRemaining += GetRemainingObjectiveValue( Objective.Types.Clock );
			CurrentP1Remaining += GetRemainingObjectiveValue( Objective.Types.MatchingTypeP1 );
			CurrentP2Remaining += GetRemainingObjectiveValue( Objective.Types.MatchingTypeP2 );
			CurrentP3Remaining += GetRemainingObjectiveValue( Objective.Types.MatchingTypeP3 );
			CurrentP4Remaining += GetRemainingObjectiveValue( Objective.Types.MatchingTypeP4 );
			CurrentP5Remaining += GetRemainingObjectiveValue( Objective.Types.MatchingTypeP5 );
			CurrentP6Remaining += GetRemainingObjectiveValue( Objective.Types.MatchingTypeP6 );

			// The four dropper objective types share one counter. For example, remaining amounts
			// of 2, 0, 1 and 0 give 3.
			CurrentDroppersRemaining += GetRemainingObjectiveValue( Objective.Types.Dropper1 );
			CurrentDroppersRemaining += GetRemainingObjectiveValue( Objective.Types.Dropper2 );
			CurrentDroppersRemaining += GetRemainingObjectiveValue( Objective.Types.Dropper3 );
			CurrentDroppersRemaining += GetRemainingObjectiveValue( Objective.Types.Dropper4 );

			// Reveal objectives and digging objectives also share one counter.
			CurrentRevealAreasRemaining += GetRemainingObjectiveValue( Objective.Types.BoardRevealAny );
			CurrentRevealAreasRemaining += GetRemainingObjectiveValue( Objective.Types.BoardDiggingAny );
		}

		/// <summary>
		/// Returns the active objective's Remaining value, or 0 when no objective of that type is
		/// active, so a missing objective adds nothing.
		/// </summary>
		private int GetRemainingObjectiveValue( Objective.Types type )
		{
			var objective = ObjectiveManager.get.GetActiveObjectiveByType( type );
			if( objective != null )
			{
				return objective.Remaining;
			}

			return 0;
		}

		private void AddCurrentObstacleCounts()
		{
			// Without a board, a warning is logged and every obstacle counter stays at zero, while
			// the objective counts already added are kept.
			if( Puzzle.get.board == null )
			{
				Log.Warning( "AddCurrenObstacleCounts", "Puzzle board no longer exists!  Cannot gather obstacle data.");
				return;
			}

			// Walks board positions 0 to Count-1 and skips null spots.
			int count = Puzzle.get.board.Count;

			for( int i = 0; i < count; i++ )
			{
				BoardSpot spot = Puzzle.get.board[i];

				if( spot == null ) 
					continue;

				if( spot.SquirrelWall != null )
				{
					// Only walls needing at least one hit are counted. A value of 1 goes to plain
					// squirrels, 2 or more goes to squirrels with acorns, and 0 or less goes to
					// neither.
					int requiredHits = spot.SquirrelWall.GetRequiredHits();

					if( requiredHits == 1 )
					{
						CurrentSquirrelsRemaining += 1;
					}
					else if( requiredHits > 1 )
					{
						CurrentSquirrelsWithAcornsRemaining += 1;
					}
				}

				// Each spot's m_Jelly is added to the wrapper counter, m_LockWall to the dirt
				// counter and m_Case to the cage counter, unchanged. For example, a spot with
				// m_Jelly 2 adds 2 wrapper layers.
				CurrentWrapperLayersRemaining += spot.m_Jelly;
				CurrentDirtLayersRemaining += spot.m_LockWall;
				CurrentCageLayersRemaining += spot.m_Case;

				// Only positive m_Block values are added; zero or negative values leave the
				// counter as it is.
				if( spot.m_Block > 0 )
				{
					CurrentBreakableWallLayersRemaining += spot.m_Block;
				}

				// Each spot whose piece has the TileEater logic type adds one to the stationary
				// tile destroyer total.
				if ( spot.puzzlePiece != null && 
				     spot.puzzlePiece.specialPieceLogicType == PuzzlePieceMod.eTypes.TileEater )
				{
					CurrentStationaryTileDestroyersRemaining += 1;
				}
			}

			// Passing true includes inactive children, so IceBlocks on disabled objects are
			// counted too, unless they are marked destroyed.
			IceBlock[] iceBlocks = Puzzle.get.GetComponentsInChildren<IceBlock>( true );
			for( int i = 0; i < iceBlocks.Length; i++ )
			{
				if ( iceBlocks[i] != null && 
				     !iceBlocks[i].destroyed )
				{
					CurrentNormanVentsRemaining += 1;
				}
			}


		}
	}




}
