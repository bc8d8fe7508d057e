/// <summary>
/// Static lookups over the PuzzleLevelGame singleton's resource lists and over the current puzzle's
/// level data and board. Each search is linear and returns the first match, or null or false when
/// nothing matches.
/// </summary>
public static class ObjectiveUtils
{
	/// <summary>
	/// resourceIndex is written only on a match; on a miss it keeps the caller's value and null is
	/// returned.
	/// </summary>
	public static SceneResourceInfo GetSceneResourceInfo( string sSceneResource, ref int resourceIndex )
	{
		PuzzleLevelGame levelGame = PuzzleLevelGame.Instance;

		for ( int i = 0; i < levelGame.m_SceneResourceInfo.Count; ++i )
		{
			if ( levelGame.m_SceneResourceInfo[ i ].m_SceneResource.Equals( sSceneResource ) )
			{
				resourceIndex = i;
				return levelGame.m_SceneResourceInfo[ i ];
			}
		}

		return null;
	}

	public static bool HasTimedFilledData()
	{
		PuzzleLevelData levelData = Puzzle.@get.puzzleLevelData;
		
		if ( null != levelData )
		{
			PuzzleLevel level = levelData.PuzzleLevel;
			
			if ( null != level )
			{
				for ( int i = 0; i < level.m_Fills.Count; ++i )
				{
					FillerData fill = level.m_Fills[ i ];
					
					// Null fill entries are skipped, and the search stops at the first fill with
					// any timed data.
					if ( ( null != fill ) && ( fill.m_TimedFillDataList.Count > 0 ) )
					{
						return true;
					}
				}
			}
		}
		
		return false;
	}

	public static ObjectiveResourceInfo GetObjectiveResourceInfo( Objective.Types eType )
	{
		PuzzleLevelGame levelGame = PuzzleLevelGame.Instance;
		
		for ( int i = 0; i < levelGame.m_ObjectiveResourceInfo.Count; ++i )
		{
			if ( levelGame.m_ObjectiveResourceInfo[ i ].m_Objective.Equals( eType ) )
			{
				return levelGame.m_ObjectiveResourceInfo[ i ];
			}
		}
		
		return null;
	}

	public static SceneResourceInfo.ObjectiveOverrides TryGetObjectiveOverride( string sSceneResource, Objective.Types eType )
	{
		int resourceIndex = 0;
		
		// Only the returned info is used here; the index result is discarded.
		SceneResourceInfo sceneResourceInfo = ObjectiveUtils.GetSceneResourceInfo( sSceneResource, ref resourceIndex );
		
		if ( null != sceneResourceInfo )
		{
			for ( int j = 0; j < sceneResourceInfo.m_ObjectiveOverrides.Count; ++j )
			{
				if ( sceneResourceInfo.m_ObjectiveOverrides[ j ].m_Type.Equals( eType ) )
				{
					return sceneResourceInfo.m_ObjectiveOverrides[ j ];
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Counts board spots whose offBoard flag is false: a 10-spot board with 3 off-board spots
	/// gives 7.
	/// </summary>
	public static int GetPaintTargetCount()
	{
		int count = 0;
		foreach (BoardSpot spot in Puzzle.get.board)
		{
			if (!spot.offBoard)
			{
				++count;
			}
		}
		return count;
	}
}
