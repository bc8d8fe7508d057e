/*
 * Writes one comma-separated line of end-of-round puzzle statistics to the "AI_Logs" file log.
 * ReportGameResultOffline gathers values from the progress and moves events, the objective
 * manager, the difficulty manager and the selected level, then BuildEndOfRoundAILog formats them
 * in a fixed column order.
 */
using System;
using System.Text;
using UnityEngine;

public static class AIFileLoggingUtility
{
	public static void ReportGameResultOffline(PuzzleProgressEvent pProgress, PuzzleMovesEvent pMoves)
	{
		int numObjectives = 0;
		int numObjectivesRemaining = 0;
		// Both counters start at zero and are filled by reference.
		ObjectiveManager.@get.CalcTotalObjectiveCounts(ref numObjectives, ref numObjectivesRemaining);
	
		// Level is one-based; a win needs the goal met without exceeding allowed moves; allotted
		// moves add those left at goal, and a quit failure reports the moves event's remaining
		// count.
		BuildEndOfRoundAILog(
			leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.OverallLevelIndex + 1,		//level index
			pProgress.goalAchieved && !(pMoves.moveCountRaw > pMoves.movesAllowed),				//win/loss
			DynamicDifficultyManager.@get.GetTargetPuzzleDifficulty(),									//difficulty
			numObjectives,																		//total objectives
			numObjectivesRemaining,																//remaining objectives
			DynamicDifficultyManager.@get.GetTargetPuzzleSeedID(),										//seed ID
			DynamicDifficultyManager.@get.GetTargetPuzzleSeed(),										//seed value
			pMoves.movesAllowed + pProgress.movesTimeLeftAtGoalAchieved,						//allotted moves
			pMoves.moveCountRaw,																//moves used
			(pProgress.quitFail ? pMoves.movesLeft : pProgress.movesTimeLeftAtGoalAchieved),	//moves left
			pProgress.score,																	//final score
			pProgress.preRoundOverScore															//pre-bonus score for this round
		);
	}

	private static void BuildEndOfRoundAILog(int levelIndex, bool didWin, float difficultyValue, int totalObjectives, int objectivesLeft, int seedID, int seedValue, int startingMoves, int movesTaken, int remainingMoves, int score, int preRoundOverScore)
	{
		// Columns follow parameter order, the bool prints as True or False, and each round ends in
		// the platform newline.
		StringBuilder sb = new StringBuilder();
		sb.Append(levelIndex);	sb.Append(", ");
		sb.Append(didWin.ToString());	sb.Append(", ");
		sb.Append(difficultyValue);	sb.Append(", ");
		sb.Append(totalObjectives);	sb.Append(", ");
		sb.Append(objectivesLeft);	sb.Append(", ");
		sb.Append(seedID);			sb.Append(", ");
		sb.Append(seedValue);		sb.Append(", ");
		sb.Append(startingMoves);	sb.Append(", ");
		sb.Append(movesTaken);		sb.Append(", ");
		sb.Append(remainingMoves);	sb.Append(", ");
		sb.Append(score);			sb.Append(", ");
		sb.Append(preRoundOverScore);
		sb.Append(Environment.NewLine);

		Singleton<FileLoggingUtility>.Instance.Log("AI_Logs", sb.ToString());
	}
}
