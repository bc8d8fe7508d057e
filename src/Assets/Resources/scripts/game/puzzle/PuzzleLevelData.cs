/*
 * Builds the per-level puzzle data for the level the game manager has selected, then serves board
 * pieces during play. The constructor loads the level, the game-wide resource and its global set
 * resource. It then derives board size and score goal and builds add-on trackers and builder
 * lookups by enum index. It also sets up an optional shuffled wildcard colour mapping, resolves
 * every piece set through three layers of inheritance, maps fill coordinates to fillers and
 * collects tags. At runtime GetPieceSetData hands out queued piece inserts once their delay runs
 * out and otherwise asks the filler for the spot. CleanUp releases what the constructor loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using leash.game.progress;
using leash.core.subsystems;
using leash.core.logging;
using leash.game;
using leash.game.puzzle;

public class PuzzleLevelData
{
	//==========================================================================================
	// ----------- PUZZLE LEVEL DATA CONSTRUCTOR ----------------
	//==========================================================================================
	public PuzzleLevelData()
	{
		//
		// --------- MAP PUZZLE LEVEL DATA TO THIS PUZZLE LEVEL DATA OBJECT ------------------
		//
		
		m_SelectedLevelRuntime = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime;
		
		// Every later step reads PuzzleLevel, so the level must be loaded before anything else
		// here.
		this.PuzzleLevel = m_SelectedLevelRuntime.LoadLevel();
		
		//
		// --------- PUZZLE LEVEL GAME RESOURCES AND GLOBAL SET RESOURCE LOADER ------------------
		PuzzleLevelGameRes = (PuzzleLevelGameRes)UnityEngine.Resources.Load("PuzzleLevelGameRes");
		// The game resource must be built before its m_GlobalPuzzleSetRes is read, because the set
		// resource is loaded through it and then built in turn.
		PuzzleLevelGameRes.Build();
		
		PuzzleLevelSetRes = PuzzleLevelGameRes.m_GlobalPuzzleSetRes.LoadAsset<PuzzleLevelSetRes>();
		PuzzleLevelSetRes.Build();
		
		// Columns count the tokens of the first map row split on any of space, comma, period or
		// colon, so "A B,C" gives 3. Adjacent delimiters produce empty tokens, and those are
		// counted as columns too.
		columns = PuzzleLevel.m_Map[0].Split(PuzzleLevelData.delimiters).Length; 
		rows    = PuzzleLevel.m_Map.Length;
		// The score goal is the first entry of the level's star score list.
		scoreGoal = m_SelectedLevelRuntime.Metadata.StarScores[0];
		
		//
		// --------- CONSTRUCTORS OF CONTAINED COMPONENTS TO DO SOME QUICK MAPPING, GRAB REFERENCES ------------------
		//
		
		string[] puzzleDataSets = PuzzleLevel.m_NoShuffle.Split(',');
		// Entries are comma separated and empty ones are dropped, so "a,,b," yields two pairs.
		noShuffleCRPairs = new List<CRPair>( puzzleDataSets.Where(c => !string.IsNullOrEmpty(c)).Select(c => new CRPair(c)) );
		
		addOnTrackers = new List<AddonTracker>();
		foreach(PuzzleLevel.WeightedPieceModLimited wpml in PuzzleLevel.m_PieceAddOns)
		{
			// Trackers keep the level's add-on order, which is the order GetAddOn walks when it
			// rolls.
			addOnTrackers.Add( new AddonTracker(wpml) );
		}

		int n = System.Enum.GetNames( typeof(PuzzleLevel.ChainBuilder.eTypes) ).Length;
		chainBuilders = new List<PuzzleLevel.ChainBuilder>(n);
		for(int i=0; i<n; ++i)
		{
			// The list is indexed by enum ordinal. Slot i holds the first builder whose type
			// equals i, or null when the level defines none of that type.
			chainBuilders.Add( PuzzleLevel.m_ChainBuilders.Find( (PuzzleLevel.ChainBuilder cb) => {return (int)cb.m_Type == i;} ) );
		}
		
		n = System.Enum.GetNames( typeof(PuzzleLevel.MatchBuilder.eTypes) ).Length;
		matchBuilders = new List<PuzzleLevel.MatchBuilder>(n);
		for(int i=0; i<n; ++i)
		{
			// This uses the same ordinal indexing as the chain builders, so GetMatchBuilder may
			// also return null.
			matchBuilders.Add( PuzzleLevel.m_MatchBuilders.Find( (PuzzleLevel.MatchBuilder mb) => {return (int)mb.m_Type == i;} ) );
		}
		
		//
		// -------------------------------- WILDCARD SWAPPABLE LIST ---------------------------------
		//

		// Create a master list of potential shuffling elements that can be used to
		// compile sets per matching element.
		if(this.PuzzleLevel.m_WildcardAlignmentSwappableCount > 0)
		{
			// The list maps matching type i to a shuffled type. The values 0 to count-1 are
			// permuted with the puzzle random sequence, so a count of 4 could become [2,0,3,1],
			// sending type 0 to 2. When the count is zero the list stays null, and both Calc
			// methods then return their input unchanged.
			m_pWildcardSwappableList = new List<PuzzlePiece.eMatchingPieceType>();
			for(int i=0; i < this.PuzzleLevel.m_WildcardAlignmentSwappableCount; ++i)
			{
				m_pWildcardSwappableList.Add((PuzzlePiece.eMatchingPieceType)i);
			}
			AIUtils.Shuffle(m_pWildcardSwappableList, PuzzleRandomNumberSequence.Get());
		}
			
		// Runs after the wildcard list exists, because each PieceSetData.Build receives this
		// object.
		CompileAllPieceSetData();
		
		//
		// --------- SPECIAL PIECE REQUEST MANAGEMENT ------------------
		//
		
		m_PieceInserts = new List<PieceInsert>();
		
		//
		// --------- RECORD FILL AND CREATE DICTIONARY FOR IT ------------------
		//
		
		foreach(PuzzleFTUESteps pfs in LevelRuntime.Tuning.FTUESteps)
		{
			// FTUE steps are built here and released in CleanUp.
			pfs.Build();
		}
		
		fillerDict = new Dictionary<CRPair, Filler>();
		foreach(FillerData fd in PuzzleLevel.m_Fills)
		{
			Filler f = new Filler(fd);
			
			// The first fill in the level becomes the default filler, used for any spot without
			// its own coordinate entry.
			if(defaultFiller == null)
			{
				defaultFiller = f;
			}
			
			foreach(string coordinate in fd.m_Coordinates)
			{
				// Dictionary.Add throws if the same coordinate is listed twice, whether within one
				// fill or across fills.
				fillerDict.Add( new CRPair(coordinate), f );
			}
		}
		
		// Without a filler GetFillNext would dereference a null default, hence the assertion.
		Log.Assert(defaultFiller != null, "ctor", "Puzzle must have at least one filler: " + PuzzleLevel.name );
		
		// Tags are built last because they read m_PieceSets, fillerDict and defaultFiller.
		BuildTags();
	}
	
	
	//==========================================================================================
	//------ Nested Classes ------
	//==========================================================================================
	
	public class PieceInsert
	{
		/// <summary>
		/// The delay is stored relative to the insert ahead of this one in the queue, not as an
		/// absolute count; see PieceRequest.
		/// </summary>
		public PieceInsert(string sID, int nDelay) {id=sID; delay=nDelay;}
		
		public string id {get; private set;}
		public int delay {get; set;}
	}
	
	public class AddonTracker
	{
		/// <summary>
		/// 9999 stands in for no limit until the level's own limits overwrite it.
		/// </summary>
		public AddonTracker() {maxOnBoard = 9999; maxForPuzzle = 9999;}
		/// <summary>
		/// The base constructor stores the mod. Limits are only replaced when positive, so 0 or a
		/// negative value keeps the unlimited default.
		/// </summary>
		public AddonTracker(PuzzleLevel.WeightedPieceModLimited wpml) : this((PuzzlePieceSet.WeightedPieceMod)wpml) 
		{
			if(wpml != null)
			{
				if(wpml.m_MaxOnBoard > 0)
				{
					maxOnBoard = wpml.m_MaxOnBoard;
				}
				
				if(wpml.m_MaxForPuzzle > 0)
				{
					maxForPuzzle = wpml.m_MaxForPuzzle;
				}
			}
		}
		public AddonTracker(PuzzlePieceSet.WeightedPieceMod wpm) : this() {this.wpm = wpm;}
		
		public PuzzlePieceSet.WeightedPieceMod wpm {get; private set;}
		/// <summary>
		/// The mod prefab is looked up through the global Puzzle instance's level data, indexed by
		/// the mod type's ordinal.
		/// </summary>
		public PuzzlePieceMod ppm {get {return Puzzle.@get.puzzleLevelData.PuzzleLevelGameRes.m_PieceAddOns[(int)wpm.m_ModType];}}
		
		public int onboard {get; private set;}
		public int total   {get; private set;}
		public int maxOnBoard {get; private set;}
		public int maxForPuzzle {get; private set;}
		
		/// <summary>
		/// Both the on-board count and the whole-puzzle count must be under their limits.
		/// </summary>
		public bool canAdd {get {return (onboard < maxOnBoard) && (total < maxForPuzzle);}}
		
		/// <summary>
		/// Adding raises both counts, while removal lowers only onboard, so total keeps counting
		/// every add made during the puzzle.
		/// </summary>
		public void InUse(bool bInUse) 
		{
			if(bInUse)
			{
				++onboard;
				++total;
			}
			else
			{
				--onboard;
			}
		}
	}

	//==========================================================================================
	//------ Data Elements ------
	//==========================================================================================

	private LevelRuntime m_SelectedLevelRuntime;
	private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Game, "PuzzleLevelData");
	private static LogEmitter Log { get { return s_LogEmitter; } }

	public LevelRuntime		LevelRuntime {get{ return m_SelectedLevelRuntime;}}

	/// <summary>
	/// These delimiters are shared by the column count, GetMapSwatchID and BuildTags, so changing
	/// them changes all three.
	/// </summary>
	public static char[] delimiters = " ,.:".ToCharArray();

	//==========================================================================================
	//------ Constructor and such ------
	//==========================================================================================
	public void CompileAllPieceSetData() 
	{
		// The dictionary is rebuilt from scratch on each call.
		m_PieceSets = new Dictionary<string, PieceSetData>();
		
		//
		// ------------- EMPTY PIECE SET PSD ------------- 
		// NOTE: This is used for MOD SPOTS, which shouldn't be PieceSetData at all, except that is
		// is assumed to be a valid NON-NULL return, even when not even relevant.  As such, we make a default.
		
		m_PieceSets[string.Empty] = new PieceSetData(new PuzzlePieceSet(string.Empty), 0, PuzzleLevelSetRes);
		
		//
		// ------------- COMPILE ALL INERHITANCE DATA ------------- 
		
		PuzzlePieceSet[][] allSets = new PuzzlePieceSet[][]{PuzzleLevelGameRes.m_Sets, PuzzleLevelSetRes.m_Sets, PuzzleLevel.m_Sets};
		
		// Holds one dictionary per depth: 0 for game resource sets, 1 for global set resource
		// sets, 2 for the level's own sets. A later depth overwrites the same ID in m_PieceSets,
		// so level sets override global sets, which override game sets.
		List<Dictionary<string, PuzzlePieceSet>> depthyDict = new List<Dictionary<string, PuzzlePieceSet>>();
		int nDepth = 0;
		foreach(PuzzlePieceSet[] setArray in allSets)
		{
			Dictionary<string, PuzzlePieceSet> dDict = new Dictionary<string, PuzzlePieceSet>();
			depthyDict.Add(dDict);
		
			// A null array still gets an empty dictionary, keeping depth indices aligned with
			// allSets.
			if(setArray != null)
			{
				foreach(PuzzlePieceSet ps in setArray)
				{
					bool bHasID = !string.IsNullOrEmpty(ps.m_ID);
					Log.Assert(bHasID, "CompileAllPieceSetData", "Piece sets must have an ID specified.");
					if(bHasID)
					{
						Log.Assert(!dDict.ContainsKey(ps.m_ID), "CompileAllPieceSetData", "Duplicate IDs in Set: {0}", ps.m_ID);
						// Sets without an ID are asserted and skipped. For a duplicate within one
						// array the last set wins.
						dDict[ps.m_ID] = ps;
					
						// - HAPPEN AT THE SAME TIME -
						m_PieceSets[ps.m_ID] = new PieceSetData(ps, nDepth, PuzzleLevelSetRes);
					}
				}
			}
			++nDepth;
		}
		
		//
		// --------- BUILD BASED ON INHERITANCE ------------------
		//
		foreach(KeyValuePair<string, PieceSetData> kv in m_PieceSets)
		{
			// ToList on a Stack enumerates from the top. So for Z inheriting Y inheriting X, the
			// pushes Z, Y, X become [X, Y, Z], with the root ancestor first and the set itself
			// last.
			Stack<PuzzlePieceSet> wholeFamily = new Stack<PuzzlePieceSet>();
			
			PuzzlePieceSet psBase = kv.Value.pieceSetBase;
			wholeFamily.Push(psBase);
			
			// Parents are searched for starting at this set's own depth.
			nDepth = kv.Value.depth; 
			
			// Break down the family tree.
			string parentKey = psBase.m_Inherit;
			// A null or empty inherit key ends the chain.
			while( parentKey != null && parentKey.Length > 0)
			{
				PuzzlePieceSet parent = null;
				while(nDepth >= 0)
				{
					// The parent is searched from the current depth toward depth 0, skipping sets
					// already in the family. This lets a level set "C4" that inherits "C4" resolve
					// to a shallower C4 rather than itself, and it stops cycles. nDepth is not
					// reset, so each ancestor is found at the same or a shallower depth than the
					// one before.
					if( depthyDict[nDepth].TryGetValue(parentKey, out parent) && !wholeFamily.Contains(parent) )
					{
						//Found a valid set
						break;
					}
					
					// Valid set not found at this depth, check next level
					--nDepth;
				}
				// An unknown parent is logged, and the set is built with the chain found so far.
				if(nDepth < 0) 
				{
					// - PARENT DOESN'T EXIST -
					Log.Error("CompileAllPieceSetData", "Inherit ID not found in Sets: {0}", parentKey);
					break;
				}
				else
				{
					wholeFamily.Push(parent);
				}
					
				parentKey = parent.m_Inherit;
			}
			
			// Build receives the whole chain plus the level and this object.
			kv.Value.Build(wholeFamily.ToList(), this.PuzzleLevel, this );
		}
	}

	//==========================================================================================
	//------ Data Accessors ------
	//==========================================================================================
	public PuzzleLevel			PuzzleLevel { get; private set; }
	public PuzzleLevelGameRes	PuzzleLevelGameRes { get; private set; }
	public PuzzleLevelSetRes	PuzzleLevelSetRes { get; private set; }
	
	public int				columns                   {get; private set;}
	public int				rows                      {get; private set;}
	public int				scoreGoal                 {get; private set;}
	public List<CRPair>		noShuffleCRPairs          {get; private set;}
	
	public bool				isTimed                   {get{return PuzzleLevel.isTimed;}}
	public bool				isDropper                 {get; private set;}
	
	public Filler			defaultFiller             {get; private set;}
	public Dictionary<CRPair, Filler> fillerDict      {get; private set;}

	public List<PuzzleLevel.ChainBuilder> chainBuilders {get; private set;}
	public List<PuzzleLevel.MatchBuilder> matchBuilders {get; private set;}

	public Dictionary<string, PieceSetData> m_PieceSets {get; private set;}
	public List<PuzzlePiece.eMatchingPieceType> m_pWildcardSwappableList {get; private set;}
	
	public List<PieceInsert>		m_PieceInserts {get; private set;}
	
	//==========================================================================================
	//------ Piece Inserts ------
	//==========================================================================================
	public void PieceRequest(string sPSid, int nDelay)
	{
		// Each stored delay counts from the insert ahead of it. With A=2 and B=3 (absolute 2 and
		// 5), requesting C with 4 goes as follows: 4-2=2 carries on, then 2-3=-1 inserts C with 2
		// before B, and B drops to 1. The result is A at 2, C at 4 and B at 5.
		for(int i=0; i<m_PieceInserts.Count; ++i)
		{
			PieceInsert pi = m_PieceInserts[i];
			int nInsertAfter = nDelay - pi.delay;
			// An equal absolute delay gives zero, so the new insert goes ahead of the existing
			// one, which is left with delay 0.
			if(nInsertAfter <= 0)
			{
				m_PieceInserts.Insert(i, new PieceInsert(sPSid, nDelay));
				pi.delay -= nDelay;
				return;
			}
			nDelay = nInsertAfter;
		}
		// A request past every queued insert is appended with its remaining relative delay.
		m_PieceInserts.Add( new PieceInsert(sPSid, nDelay) );
	}
	
	public static bool IsValidSpawnForPieceSet(BoardSpot pBoardSpot, string sPieceSetID)
	{
		// A spawn is refused only when objectives exist and the objective manager rejects this
		// spot for the set; otherwise it is valid.
		if(ObjectiveManager.HasObjectives && !ObjectiveManager.@get.IsValidRespawnBoardSpot(pBoardSpot, sPieceSetID))
		{
			return false;
		}
		return true;
	}
	
	//==========================================================================================
	//------ Fills ------
	//==========================================================================================

	public void ResetTimedFillForMove()
	{
		// A filler mapped to several coordinates, including the default one, is reset once per
		// dictionary entry.
		if(defaultFiller != null) defaultFiller.ResetTimedFillForMove();
		
		foreach(KeyValuePair<CRPair, Filler> kv in fillerDict)
		{
			kv.Value.ResetTimedFillForMove();
		}
	}

	//==========================================================================================
	//------ Wildcard Swapping ------
	//==========================================================================================
	public PuzzlePiece.eMatchingPieceType CalcWildcardSwappablePieceType(PuzzlePiece.eMatchingPieceType eForPieceType)
	{
		if(m_pWildcardSwappableList == null)
		{
			return eForPieceType;
		}
		
		PuzzlePiece.eMatchingPieceType eSwapped = eForPieceType;
		int nIndex = (int)eForPieceType;
		// Types at or beyond the list count are left unchanged. With [2,0,3,1], type 1 maps to 0
		// and type 5 stays 5.
		if(m_pWildcardSwappableList.Count > nIndex)
		{
			eSwapped = m_pWildcardSwappableList[nIndex];
		}
		return eSwapped;
	}
	
	public CommonLevelSetRes.ePrefabTypes CalcWildcardSwappablePrefabType(CommonLevelSetRes.ePrefabTypes eForPrefabType)
	{
		if(m_pWildcardSwappableList == null)
		{
			return eForPrefabType;
		}
		
		CommonLevelSetRes.ePrefabTypes eSwapped = eForPrefabType;
		// Each family of six colour variants is swapped within its own family. Prefab types
		// outside these families are returned unchanged.
		switch(eForPrefabType)
		{
			case CommonLevelSetRes.ePrefabTypes.P1:
			case CommonLevelSetRes.ePrefabTypes.P2:
			case CommonLevelSetRes.ePrefabTypes.P3:
			case CommonLevelSetRes.ePrefabTypes.P4:
			case CommonLevelSetRes.ePrefabTypes.P5:
			case CommonLevelSetRes.ePrefabTypes.P6:
			{
				eSwapped = GetSwapPrefabType(eForPrefabType, CommonLevelSetRes.ePrefabTypes.P1);
				break;
			}
			case CommonLevelSetRes.ePrefabTypes.P1_Square:
			case CommonLevelSetRes.ePrefabTypes.P2_Square:
			case CommonLevelSetRes.ePrefabTypes.P3_Square:
			case CommonLevelSetRes.ePrefabTypes.P4_Square:
			case CommonLevelSetRes.ePrefabTypes.P5_Square:
			case CommonLevelSetRes.ePrefabTypes.P6_Square:
			{
				eSwapped = GetSwapPrefabType(eForPrefabType, CommonLevelSetRes.ePrefabTypes.P1_Square);
				break;
			}
			case CommonLevelSetRes.ePrefabTypes.P1_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P2_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P3_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P4_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P5_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P6_AreaBomb:
			{
				eSwapped = GetSwapPrefabType(eForPrefabType, CommonLevelSetRes.ePrefabTypes.P1_AreaBomb);
				break;
			}
			case CommonLevelSetRes.ePrefabTypes.P1_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P2_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P3_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P4_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P5_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P6_ColumnClear:
			{
				eSwapped = GetSwapPrefabType(eForPrefabType, CommonLevelSetRes.ePrefabTypes.P1_ColumnClear);
				break;
			}
			case CommonLevelSetRes.ePrefabTypes.P1_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P2_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P3_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P4_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P5_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P6_RowClear:
			{
				eSwapped = GetSwapPrefabType(eForPrefabType, CommonLevelSetRes.ePrefabTypes.P1_RowClear);
				break;
			}
			case CommonLevelSetRes.ePrefabTypes.P1_ColorChanger:
			case CommonLevelSetRes.ePrefabTypes.P2_ColorChanger:
			case CommonLevelSetRes.ePrefabTypes.P3_ColorChanger:
			case CommonLevelSetRes.ePrefabTypes.P4_ColorChanger:
			case CommonLevelSetRes.ePrefabTypes.P5_ColorChanger:
			case CommonLevelSetRes.ePrefabTypes.P6_ColorChanger:
			{
				eSwapped = GetSwapPrefabType(eForPrefabType, CommonLevelSetRes.ePrefabTypes.P1_ColorChanger);
				break;
			}
			case CommonLevelSetRes.ePrefabTypes.P1_Climber:
			case CommonLevelSetRes.ePrefabTypes.P2_Climber:
			case CommonLevelSetRes.ePrefabTypes.P3_Climber:
			case CommonLevelSetRes.ePrefabTypes.P4_Climber:
			case CommonLevelSetRes.ePrefabTypes.P5_Climber:
			case CommonLevelSetRes.ePrefabTypes.P6_Climber:
			{
				eSwapped = GetSwapPrefabType(eForPrefabType, CommonLevelSetRes.ePrefabTypes.P1_Climber);
				break;
			}
		}
		return eSwapped;
	}
	
	/// <summary>
	/// The caller has already checked that m_pWildcardSwappableList is not null, so this method
	/// only runs with an existing list.
	/// </summary>
	private CommonLevelSetRes.ePrefabTypes GetSwapPrefabType(CommonLevelSetRes.ePrefabTypes prefabType, CommonLevelSetRes.ePrefabTypes startingPrefabType)
	{
		int nStride = 1;
		switch(prefabType)
		{
			case CommonLevelSetRes.ePrefabTypes.P1_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P1_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P1_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P1_Square:
			case CommonLevelSetRes.ePrefabTypes.P2_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P2_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P2_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P2_Square:
			case CommonLevelSetRes.ePrefabTypes.P3_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P3_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P3_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P3_Square:
			case CommonLevelSetRes.ePrefabTypes.P4_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P4_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P4_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P4_Square:
			case CommonLevelSetRes.ePrefabTypes.P5_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P5_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P5_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P5_Square:
			case CommonLevelSetRes.ePrefabTypes.P6_RowClear:
			case CommonLevelSetRes.ePrefabTypes.P6_ColumnClear:
			case CommonLevelSetRes.ePrefabTypes.P6_AreaBomb:
			case CommonLevelSetRes.ePrefabTypes.P6_Square:
			{
				// For these four kinds the code treats one colour's prefab as four enum values
				// past the previous colour's. The other families use stride 1, meaning adjacent
				// values.
				nStride = 4;
				break;
			}
		}
		
		int nStart = (int)startingPrefabType;
		// This is the colour index within the family. If P3_ColumnClear sits eight values after
		// P1_ColumnClear, the index is 2. With list [2,0,3,1], entry 3 gives offset 12, landing on
		// P4_ColumnClear.
		int nIndex = ((int)prefabType - nStart) / nStride;
		if(m_pWildcardSwappableList.Count > nIndex)
		{
			int nOffset = (int)m_pWildcardSwappableList[nIndex] * nStride;
			prefabType = (CommonLevelSetRes.ePrefabTypes)(nOffset + nStart);
		}
		return prefabType;
	}
	
	public PieceSetData GetPieceSetData(BoardSpot bs = null)
	{		
		//
		// ---------------------- PIECE INSERT ---------------------
		//
		if(m_PieceInserts.Count > 0)
		{
			PieceInsert pi = m_PieceInserts[0];
			// Only the front insert's delay is counted down, one step per call. A delay of 0 is
			// served on the first call and a delay of 2 on the third. If the spot is rejected, the
			// insert stays at the front with a negative delay and is tried again on the next call.
			if(--pi.delay < 0)
			{
				if(IsValidSpawnForPieceSet(bs, m_PieceInserts[0].id))
				{
					// After the pop, the next insert's relative delay starts counting down on
					// later calls.
					return GetPieceSetData(AIUtils.PopFirst(m_PieceInserts).id);
				}
			}
		}
		
		//
		// ---------------------- FILL PIECE DEFAULT ---------------------
		//
		string sNextFill = GetFillNext(bs);
		return GetPieceSetData(sNextFill);
	}
	
	private string GetFillNext(BoardSpot bs)
	{
		Filler f;
		// A null spot or a coordinate without its own filler falls back to the default filler.
		if(bs != null && fillerDict.TryGetValue(bs.coordinates, out f))
		{
			return f.CalcNextFill(bs);
		}
		return defaultFiller.CalcNextFill(bs);
	}
	
	public PieceSetData GetPieceSetData(string sID)
	{
		// Null and unknown IDs both return null.
		if(sID != null)
		{
			PieceSetData psd;
			if(m_PieceSets.TryGetValue(sID, out psd))
			{
				return psd;
			}
		}
		return null;
	}
	
	public PieceSetData GetMapPieceSetData(CRPair cr)
	{
		string sID = GetMapSwatchID(cr);
		PieceSetData psd = GetPieceSetData(sID);
		
		if(psd == null)
		{
			// Logs the selected level's name with the missing ID, and still returns null to the
			// caller.
			Log.Warning("GetMapPieceSetData", "{0} - No Piece Set Data: {1}", SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().selectedLevelAndName, sID);
		}
		
		return psd;
	}
	
	public string GetMapSwatchID(CRPair cr)
	{
		string sRow = PuzzleLevel.m_Map[cr.row];
		string[] rowColData = sRow.Split(delimiters);
		// The row is re-split on every call. An empty token maps to the empty placeholder set
		// registered in CompileAllPieceSetData, and an out-of-range row or column throws.
		string sID = rowColData[cr.col].Trim();
		return sID;
	}
	
	public PuzzleLevel.ChainBuilder GetChainBuilder(PuzzleLevel.ChainBuilder.eTypes cbType)
	{
		// Returns null for a type the level defines no builder for.
		return chainBuilders[(int)cbType];
	}
	
	public PuzzleLevel.MatchBuilder GetMatchBuilder(PuzzleLevel.MatchBuilder.eTypes mbType)
	{
		return matchBuilders[(int)mbType];
	}
	
	public PuzzleLevelData.AddonTracker GetAOT(PuzzlePieceSet.WeightedPieceMod wpm)
	{
		foreach(PuzzleLevelData.AddonTracker aot in addOnTrackers)
		{
			// A tracker matches on both mod type and parameter, and the first match wins.
			if(aot.wpm.m_ModType == wpm.m_ModType &&
			   aot.wpm.m_Parameter == wpm.m_Parameter)
			{
				return aot;
			}
		}
			
		// Without a match, a fresh unlimited tracker is returned. It is not added to
		// addOnTrackers, so its counts are not kept between calls.
		return new PuzzleLevelData.AddonTracker(wpm);
	}
	
	//==========================================================================================
	//------ Addons ------
	//==========================================================================================
	public PuzzleLevelData.AddonTracker GetAddOn(PuzzlePiece ppPrefab, PieceSetData psd)
	{
		//
		// - Like the name implies, piece addon is for PUZZLE PIECES specifically,
		//    other items in the game are considered objectives, not pieces. -
		//
		if(ppPrefab == null)
		{
			return null;
		}
		
		//
		// ------------------- CHECK PSD SPECIFIC MODS FIRST --------------------
		//
		
		if(psd.modAddOn != null)
		{
			// This is a cumulative percentage roll in [0,100). Take mods of 30 and 20 with a roll
			// of 45: 45-30=15, then 15-20=-5 picks the second mod, while a roll of 60 picks
			// neither. Trackers at their limit are skipped without subtracting their share. If a
			// picked mod is blocked after the round, f is already negative, so the next addable
			// mod is picked.
			float f = PuzzleRandomNumberSequence.Get().Range(0.0f, 100.0f);
			foreach(PieceSetData.ModAddOn ao in psd.modAddOn)
			{
				if(ao.aot.canAdd)
				{
					f -= ao.wpm.m_Percentage;
					if(f < 0.0f)
					{
						if(!ao.aot.ppm.m_PostRoundSpawnDisabled || !Puzzle.@get.isPostRound)
						{
							return ao.aot;
						}
					}
				}
			}
		}
		
		//
		// ------------------- MATCHING PIECE OVERALL RANDOM MODS --------------------
		//
		if(!ppPrefab.IsMatchingType)
		{
			// Level-wide add-ons only apply to matching pieces.
			return null;
		}
		
		if(addOnTrackers.Count > 0)
		{
			float f = PuzzleRandomNumberSequence.Get().Range(0.0f, 100.0f);
			foreach(PuzzleLevelData.AddonTracker aot in addOnTrackers)
			{
				if(aot.canAdd)
				{
					// The test here is <= 0, so a roll landing exactly on the cumulative sum
					// selects that mod.
					if((f -= aot.wpm.m_Percentage) <= 0.0f)
					{
						return aot;
					}
				}
			}
		}
		
		//
		// ------------------- NO MOD FOUND --------------------
		//
		
		return null;
	}
	
	/// <summary>
	/// The order comes from the level's add-on list and decides roll priority in GetAddOn.
	/// </summary>
	public List<PuzzleLevelData.AddonTracker> addOnTrackers  {get; private set;}
	
	public string tags {get; private set;}
	
	private void BuildTags()
	{

		// The hash set removes duplicate tags gathered from all the sources below.
		HashSet<string> tagHash = new HashSet<string>();
		tagHash.Add("OBJ_Score");
		tagHash.Add("AS_" + PuzzleLevel.m_AssistanceStyle);
		
		if(isTimed)
		{
            tagHash.Add("Timed");
		}
		
		if(PuzzleLevel.m_IceBlocks.Count > 0)
		{
            tagHash.Add("IceBlock");
		}
		
		
		// One tag is added per distinct transport type name.
		foreach(Transport.eTypes t in new HashSet<Transport.eTypes>(PuzzleLevel.m_Transports.Select(t => t.m_Type)))
		{
			tagHash.Add( t.ToString() ); 
		}
		
		if( LevelRuntime.Tuning.FTUESteps.Count > 0 )
		{
			tagHash.Add( "FTUE" );
		}
		
		//Go through entire map and gather the tags of every piece set used
		var distinctAllIds = PuzzleLevel.m_Map.SelectMany(row => row.Split(delimiters)).Distinct();
        // This covers every distinct map token, including empty ones that resolve to the
        // placeholder set. Map sets contribute both their tags and their board tags.
        foreach(string sID in distinctAllIds)
        {
        	PieceSetData psd = GetPieceSetData( sID );
			Log.Assert(psd != null, "BuildTags", "ID is not defined: {0}", sID);
			
			if(psd != null)
			{
				psd.Diagnostics( Log, true );
		       	tagHash.UnionWith( psd.tags );
		       	tagHash.UnionWith( psd.tagsBoard );
			}
        }
        
		// The default filler is combined with every mapped filler, and each distinct piece set ID
		// they can fill with adds only its tags.
		var sAllPSDs = AIUtils.Add(fillerDict.Values, defaultFiller).SelectMany(filler => filler.allPSDs).Distinct();

        foreach(string sID in sAllPSDs)
        {
			PieceSetData psd = GetPieceSetData( sID );
			Log.Assert(psd != null, "BuildTags", "ID is not defined: {0}", sID);
			
			if(psd != null)
			{
				psd.Diagnostics( Log, false );
		       	tagHash.UnionWith( psd.tags );
			}
        }
        
        if(!string.IsNullOrEmpty(PuzzleLevel.m_Tags))
		{
			// Level tags are split on commas and trimmed only at the join below.
			tagHash.UnionWith(PuzzleLevel.m_Tags.Split(','));
        }
        
        // The order follows HashSet enumeration, so it is not guaranteed to be stable.
        tags = string.Join(",", tagHash.Select(s => s.Trim()).ToArray());
	}
	
	internal void CleanUp()
	{
		PuzzleLevelSetRes.Cleanup();
		
		// The scene object and the FTUE popup are unloaded only when loaded, before the level
		// itself is unloaded.
		if(PuzzleLevel.m_SceneObjectRef.LoadedObject != null)
		{
			PuzzleLevel.m_SceneObjectRef.UnloadAsset();
		}
		
		if (LevelRuntime.Tuning.FtuePopupPrefab.LoadedObject != null) {
			LevelRuntime.Tuning.FtuePopupPrefab.UnloadAsset();
		}
        m_SelectedLevelRuntime.UnloadLevel();

		foreach(PuzzleFTUESteps pfs in LevelRuntime.Tuning.FTUESteps)
		{
			// Releases the FTUE steps built in the constructor.
			pfs.CleanUp();
		}
	}
	
	// For older levels who's fill lists don't contain upgraded colors on first pass.
	public void AddExtraPieceToFills()
	{
		//This is a very ugly way of inserting upgraded pieces into the color fill wheel.
		HashSet<Filler> fillCompletedThusFar = new HashSet<Filler>();
		// The default filler goes first. The set then makes sure a filler mapped under several
		// coordinates, or also used as the default, is upgraded once.
		AddExtraPieceToFill(this.defaultFiller);
		fillCompletedThusFar.Add(this.defaultFiller);
		
		foreach(KeyValuePair<CRPair, Filler> fillDictItem in fillerDict)
		{
			Filler fillerFromDict = fillDictItem.Value;
			if(!fillCompletedThusFar.Contains(fillerFromDict) )
			{
				AddExtraPieceToFill(fillerFromDict);
				fillCompletedThusFar.Add(fillerFromDict);
			}
		}
	}

	void AddExtraPieceToFill(Filler fill)
	{
		// Fillers without a fill loop are left as they are.
		if(fill.FillLoop == null || !fill.hasLoop) return;
		
		//We need to insert an upgraded piece.
		for(int i = 0; i < fill.FillLoop.Length; ++i)
		{
			string fillPSD = fill.FillLoop[i];
			if(fillPSD != null)
			{
				PieceSetData newPSD;
				switch(fillPSD)
				{
					default:
					{
						break;
					}
					case "C4":
					{
						// Each slot is rewritten once, in place, so a C4 becomes C5 and not C6.
						fill.FillLoop[i] = "C5";
						break;
					}
					case "C5":
					{
						fill.FillLoop[i] = "C6";
						break;
					}
					case "ZZ":
					{
						// A ZZ slot is replaced by the upgraded ID only when the ZZ set directly
						// inherits C4 or C5. Deeper ancestors are not checked.
						newPSD = GetPieceSetData("ZZ");
						if(newPSD != null)
						{
							if(newPSD.pieceSetBase != null && !string.IsNullOrEmpty(newPSD.pieceSetBase.m_Inherit))
							{
								string inheritsFromPSD = newPSD.pieceSetBase.m_Inherit;
								switch(inheritsFromPSD)
								{
									default:
									{
										break;
									}
									case "C4":
									{	
										fill.FillLoop[i] = "C5";
										break;
									}
									case "C5":
									{	
										fill.FillLoop[i] = "C6";
										break;
									}
								}
							}
						}
						break;
					}
				}
			}
		}
	}
}
