namespace leash.game.logging
{
	/// <summary>
	/// A collection of pieces for spawning in the Puzzle.  
	/// 
	/// This primarily accounts for inheritance in PuzzlePieceSets that are defined 
	/// in the puzzle and elsewhere in the game.  For performance, the link to the resource-based
	/// PuzzlePieceSet was extended to a dictionary-based pair lookup. This
	/// class also supports clones on its data, so the runtime data may be 
	/// modified during gameplay.
	/// </summary>
	public class PuzzleLevelPieceSetCollection
	{
		private System.Collections.Generic.Dictionary<string, PuzzlePieceSet> m_PieceSets = new System.Collections.Generic.Dictionary<string, PuzzlePieceSet>();


		public PuzzleLevelPieceSetCollection( PuzzleLevel puzzleLevel )
		{
			var puzzleLevelDefinitions = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<PuzzlePieceSet, int>>();
			var res = (PuzzleLevelGameRes)UnityEngine.Resources.Load( "PuzzleLevelGameRes" );
			// Order matters: index 0 holds the game-wide sets and index 1 the level's own.
			// Inheritance searches only at or below a set's index, so level sets can inherit from
			// game-wide ones but not the reverse.
			PuzzlePieceSet[][] allPuzzlePieceSets = { res.m_Sets, puzzleLevel.m_Sets };
			var allPuzzlePieceSetDictionaries = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, PuzzlePieceSet>>();
			
			// store the index so we can check entries that is lower than the current level
			int index = 0;
			
			// store all puzzle level set which is defined in the level
			foreach( var pieceSets in allPuzzlePieceSets )
			{
				// A dictionary is added even for a null array so list positions always match
				// index.
				System.Collections.Generic.Dictionary<string, PuzzlePieceSet> dict = new System.Collections.Generic.Dictionary<string, PuzzlePieceSet> ();
				allPuzzlePieceSetDictionaries.Add( dict );

				if( pieceSets == null )
					continue;

				foreach( PuzzlePieceSet set in pieceSets )
				{
					if ( string.IsNullOrEmpty( set.m_ID ) ) 
						continue;

					// With duplicate IDs the later set wins in the lookup. Both are still queued
					// below, and the one processed last ends up in m_PieceSets, so a level set
					// overrides a game-wide set of the same ID.
					dict [set.m_ID] = set;
					puzzleLevelDefinitions.Add( new System.Collections.Generic.KeyValuePair<PuzzlePieceSet, int>( set, index ));
				}
				
				index++;
			}
			
			// traverse through all definitions, and assign each definitions to the m_PieceSets
			foreach( var psetAndIndex in puzzleLevelDefinitions )
			{
				// usedSets lets a set inherit from a same-named set lower down, and stops a cycle
				// from looping forever.
				var usedSets = new System.Collections.Generic.HashSet<PuzzlePieceSet> { psetAndIndex.Key };
				var newSet = psetAndIndex.Key.Clone();
				index = psetAndIndex.Value;
				
				// start at the index and keep traversing down in the list
				// until the inherited name is denoted "" or null
				string inherit = newSet.m_Inherit;
				while( inherit != null && inherit.Length > 0 )
				{
					PuzzlePieceSet inheritPSet = null;
					
					// index is not reset between inherit steps, so each further parent is found
					// only at or below where the previous one was.
					for(;index >= 0;index--)
					{
						// a pset with the same name is found, and we ensure
						// it isn't a recursion by adding to the usedSets.
						// If it it recursion, we skip and search in current list
						// if not found then traverse down
						if(allPuzzlePieceSetDictionaries[index].TryGetValue( inherit, out inheritPSet ) &&
						   !usedSets.Contains( inheritPSet ))
						{
							break;
						}
					}
					
					// cannot find inherit psets, halt
					if( index < 0 )
					{
						// An unresolved name ends the chain, keeping the pieces gathered so far.
						break;
					}
					
					// append the inherit pset into current set
					for( int i = 0; i < inheritPSet.m_Pieces.Length; i++ )
					{
						// Inherited pieces go after the set's own pieces. They are cloned so
						// runtime changes don't reach the loaded resources.
						System.Array.Resize( ref newSet.m_Pieces, newSet.m_Pieces.Length + 1 );
						newSet.m_Pieces[ newSet.m_Pieces.Length - 1] = inheritPSet.m_Pieces[i].Clone();
					}
					
					inherit = inheritPSet.m_Inherit;
					usedSets.Add( inheritPSet );
				}

				m_PieceSets[newSet.m_ID] = newSet;
			}
		}
		
		/// <summary>
		/// Returns null for an unknown id; a null id throws from the dictionary lookup.
		/// </summary>
		public PuzzlePieceSet GetCombinedPieceSet( string id )
		{
			PuzzlePieceSet pset;
			
			// the pset collection converts all source level psets into a list 
			// with a string key for faster lookup
			if( m_PieceSets.TryGetValue( id, out pset ) )
			{
				return pset;
			}
			
			return null;
		}
	}
}
