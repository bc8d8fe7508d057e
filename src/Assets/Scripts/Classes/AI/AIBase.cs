using System.Collections.Generic;
using MatchThree;

namespace leash.game.ai
{
	/// <summary>
	/// An AI player of the puzzle: of the board's potential moves it picks one (FindBestMatch, by the AI's own
	/// rule) and answers the two pieces to swap.
	/// </summary>
	public abstract class AIBase
	{
		private const int kSpotsPerBuildStep = 100;

		protected AIBase()
		{
		}

		public bool FindMove(CBoardAnalyzer analyzer, CBoardAnalyzer.CSimpleBoard board, out PuzzlePiece pieceA, out PuzzlePiece pieceB)
		{
			pieceA = null;
			pieceB = null;

			Puzzle puzzle = Puzzle.get;
			board.Fill(puzzle);
			if (!analyzer.ArePotentialMatchesReady())
			{
				analyzer.ClearPotentialMatches();
				while (!analyzer.ArePotentialMatchesReady())
				{
					analyzer.BuildPotentialMatches(kSpotsPerBuildStep, board, false, true);
				}
			}

			List<CBoardAnalyzer.CPotentialMatch> matches = analyzer.GetPotentialMatches();
			CBoardAnalyzer.CPotentialMatch bestMatch;
			if (matches == null || matches.Count == 0 || !FindBestMatch(board, matches, out bestMatch))
			{
				return false;
			}

			pieceA = puzzle.GetPiece(bestMatch.m_crFrom);
			pieceB = puzzle.GetPiece(bestMatch.m_crTo);
			return pieceA != null && pieceB != null;
		}

		protected abstract bool FindBestMatch(CBoardAnalyzer.CSimpleBoard board, List<CBoardAnalyzer.CPotentialMatch> matches, out CBoardAnalyzer.CPotentialMatch bestMatch);
	}
}
