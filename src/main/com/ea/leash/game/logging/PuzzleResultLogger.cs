/*
 * Collects round-over results from the log stream. Log ignores any event that is outside the Game
 * group or whose message does not start with the round-over tag. For the rest, it reads the nested
 * "puzzle" dictionary from the message data and turns its fields into a PuzzleResult. Results are
 * kept oldest-first in a linked list capped at kEntryLimit. Clear empties the list, and Shutdown
 * does nothing.
 */
using leash.core.logging;
using System.Collections.Generic;

namespace leash.game.logging
{
	public class PuzzleResultLogger : BasicLogger, ILogger
	{
		public class PuzzleResult
		{
			public PuzzleResult(int levelIndex, int seed, float difficulty, int moves, int movesRemaining, int preRoundOverScore, int score, bool isWin)
			{
				LevelIndex = levelIndex;
				Seed = seed;
				Difficulty = difficulty;
				Moves = moves;
				MovesRemaining = movesRemaining;
				PreRoundOverScore = preRoundOverScore;
				Score = score;
				IsWin = isWin;
			}
			
			public int LevelIndex { get; set; }
			public int Seed { get; set; }
			public float Difficulty { get; set; }
			public int Moves { get; set; }
			public int MovesRemaining { get; set; }
			public bool IsWin { get; set; }
			public int Score { get; set; }
			public int PreRoundOverScore { get; set; }
			
		}
		
		LinkedList<PuzzleResult> m_Results = new LinkedList<PuzzleResult>();
		
		private const int kEntryLimit = 5000;
		
		private const string kLogMessageIdentifier = "[Puzzle.RoundOver]";
		
		public PuzzleResultLogger()
		{
		}
		
		public LinkedList<PuzzleResult> Results 
		{
			get
			{
				return m_Results;
			}
		}
		
		public void Log(LogEvent logEvent)
		{
			// The length check comes first so that Substring never reads past the end of a message
			// shorter than the tag.
			if( logEvent.LogGroup != LogGroups.Game || logEvent.Message.Length < kLogMessageIdentifier.Length || logEvent.Message.Substring(0, kLogMessageIdentifier.Length) != kLogMessageIdentifier )
			{
				return;
			}
			
			var messageData = logEvent.MessageData as Dictionary<string, object>;
			if( messageData == null )
			{
				return;
			}
			
			object puzzleObject;
			if( !messageData.TryGetValue("puzzle", out puzzleObject) )
			{
				return;
			}
			
			var puzzleData = puzzleObject as Dictionary<string, object>;
			if( puzzleData == null )
			{
				return;
			}

			// Each value is unboxed with a direct cast, so the logged dictionary must hold exactly
			// these types (int, float or bool) under these keys. The level index is taken from the
			// "chapter" key.
			int levelIndex = (int)puzzleData["chapter"];
			float difficulty = (float)puzzleData["difficulty"];
			int seed = (int)puzzleData["seed"];
			bool isWin = (bool)puzzleData["win"];
			int moves = (int)puzzleData["moves"];
			int score = (int)puzzleData["score"];
			int movesRemaining = (int)puzzleData["movesRemaining"];
			int preRoundOverScore = (int)puzzleData["preRoundOverScore"];
				
			AddResult(new PuzzleResult(levelIndex, seed, difficulty, moves, movesRemaining, preRoundOverScore, score, isWin));
		}
		
		public void Shutdown()
		{
		}
		
		public void Clear()
		{
			m_Results.Clear();
		}
		
		/// <summary>
		/// New results go to the tail. With kEntryLimit at 5000, adding the 5001st result removes
		/// the head, so the count stays at 5000 and only the newest 5000 are kept.
		/// </summary>
		private void AddResult(PuzzleResult result)
		{
			m_Results.AddLast(result);
			
			if( m_Results.Count > kEntryLimit )
			{
				m_Results.RemoveFirst();
			}
		}
		
		#region ILogger implementation
		/// <summary>
		/// The explicit ILogger members forward to the base class's SetEnv and SetUserID.
		/// </summary>
		void ILogger.SetEnv(string env)
		{
			this.SetEnv(env);
		}
		
		void ILogger.SetUserID(string userID)
		{
			this.SetUserID(userID);
		}
		#endregion
	}
}
