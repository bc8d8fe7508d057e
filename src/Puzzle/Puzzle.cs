/*
 * Handles the bookkeeping and end-of-round presentation of a puzzle round. When a round starts, a
 * life is taken up front, or the event system is notified for OrangeThrone event levels, and the
 * user is saved. When the round ends, that life is given back and taken again only on a real loss;
 * score, stars, fail streaks, round history, analytics and achievements are then updated before a
 * save. The win coroutine waits for the last move to settle, plays out the bonus flow and finishes
 * the round, while the loss coroutine shows the out-of-moves popup unless the player quit. The
 * in-flight move is tracked through moveCompleteEvent, and the round and post-round state through
 * roundOver and isPostRound.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using Assets.Pets.Scripts;
using leash.core.behaviour;
using leash.core.events;
using leash.core.logging;
using leash.core.subsystems;
using leash.game;
using leash.game.analytics;
using leash.game.chapters;
using leash.game.powerups;
using leash.game.progress;
using leash.game.puzzle;
using leash.game.puzzle.animation;
using leash.game.ui;
using leash.game.winflowcontrol;
using JsonFx.Json;
using Object = UnityEngine.Object;

#pragma warning disable 162, 429, 649

/*
Disable documentation warnings - not for code distribution yet

1591	Missing XML comment for publicly visible type or member 'Type_or_Member'

 */

#pragma warning disable 1591

public partial class Puzzle : BaseBehaviour
{
	/// <summary>
	/// Taking the life at round start means a round that is abandoned without reaching OnRoundOver
	/// still costs a life; OnRoundOver restores it and removes it again only on a non-simulated
	/// loss.
	/// </summary>
	private void OnRoundStarted(PuzzleRoundStartEvent e)
	{
		m_IsPuzzleRoundInProgress = true;
		IGameManager pGameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
		LevelRuntime pLevel = pGameManager.SelectedLevelRuntime;

		// log gameplay progression start
		AnalyticsEventData progEventData = Analytics.CreateEventData(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_START);
		if (progEventData != null)
		{
			progEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_USER_LEVEL_DATA, (pLevel.OverallLevelIndex + 1).ToString());
			SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEvent(progEventData);
		}

		zCurrentUser.instance.addInt("NumPuzzleRoundsPlayed", 1, 0, UserDataStore.LocalAndServer);

		// custom event logging
		AnalyticsService.LogCustomEvent_RoundStart(pLevel, e);

		// PELBERIX custom event logging
		AnalyticsService.LogCustomEvent_RoundStartPELBERIX1(pLevel);
		AnalyticsService.LogCustomEvent_RoundStartPELBERIX2(pLevel);

		// Update lives
		IPlayerLives pPlayerLives;
		// OrangeThrone event levels never touch lives; the event system is told the level started
		// instead.
		if (!SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.IsOrangeThroneEventLevel)
		{
			pPlayerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
			pPlayerLives.LostLife();
		}
		else
		{
			IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
			orangeThroneSystem.OnEventLevelStarted();
		}

		zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Puzzle Round Started");
	}

	/// <summary>
	/// Runs once per round end. It computes outcome flags, persists per-level progress, builds one
	/// structured log entry and several analytics events, then raises progress and billboard events
	/// and saves the user.
	/// </summary>
	private void OnRoundOver(PuzzleRoundOverEvent e)
	{ 
		m_IsPuzzleRoundInProgress = false;
		bool isCurrentLevel; 
		bool needSave = false;
		IGameManager pGameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
		IPlayerLives pPlayerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
		bool isChallenge = false;
		IPlayerProgress pPlayerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();

		bool fWin;
		LevelRuntime pLevel = pGameManager.SelectedLevelRuntime;
		int levelNumber = pLevel.OverallLevelIndex + 1;

		if (TestSetup.Get.m_SimulationSetup.m_IsCheckinTest)
			Singleton<CheckInTestManager>.Instance.AdvanceCheckinTest();

		isCurrentLevel = (pLevel == pPlayerProgress.GetFurthestUnlockedLevel());

		Dictionary<string, object> logData = null;

		// Update lives
		if (!SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.IsOrangeThroneEventLevel)
		{
			// Gives back the life taken in OnRoundStarted; the loss branch below takes it again,
			// so a win or a simulated loss ends up costing nothing.
			pPlayerLives.RestoreLive();
		}

		if (progressEvent.goalAchieved == false)
		{
			if (TestSetup.IsSimulating == false
				&& !SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.IsOrangeThroneEventLevel)
			{
				pPlayerLives.LostLife();

				IDialogManager pDialogManager = SubsystemContainerSingleton<GameSystems>.Get<IDialogManager>();
				pDialogManager.ShowDialogPopups(DialogConfig.SurfaceMomentType.RoundLoss); 
			}
		}
		else
		{
			if (isCurrentLevel)
			{
				progressEvent.m_GameResultPELBERIX = PuzzleProgressEvent.GameResultPELBERIX.pass_level_up;
			}
			else
			{
				progressEvent.m_GameResultPELBERIX = PuzzleProgressEvent.GameResultPELBERIX.pass_not_level_up;
			}

			// Any powerup use or bought moves downgrades a win to NotTrueWin, even when the goal
			// was reached.
			if (movesEvent.powerupsUsed.Count > 0 || movesEvent.movesBought > 0)
			{
				progressEvent.m_RoundResult = PuzzleProgressEvent.RoundResult.NotTrueWin;
			}
			else
			{
				progressEvent.m_RoundResult = PuzzleProgressEvent.RoundResult.TrueWin;
			}

			// update push notificaiton milestone state
			if (pLevel.HasProgress)
			{
				SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().UpdatePushNotificationMilestoneState(pLevel.OverallLevelIndex + 1);
			}
		}

		int consecutiveFails = 0;

		if (isCurrentLevel)
		{
			// Worked example: stored count 2. A loss logs 3 and stores 3; a win logs 2 and resets
			// the stored count to 0, together with the stored cents.
			consecutiveFails = ZUserKeys.GetInt("FailedCurrentLevelCount", 0);
			consecutiveFails += progressEvent.goalAchieved ? 0 : 1;
			if (progressEvent.goalAchieved)
			{
				ZUserKeys.SetInt("FailedCurrentLevelCount", 0);
				ZUserKeys.SetInt("CurrentLevelCents", 0);
			}
			else
			{
				ZUserKeys.AddInt("FailedCurrentLevelCount", 1);
			}

			int tDurationSinceLastCompletedNewLevel = ZUserKeys.GetInt("DurationSinceLastCompletedNewLevel", 0);
			// Round time is truncated to whole units by the int cast before it is added to the
			// running total.
			ZUserKeys.SetInt("DurationSinceLastCompletedNewLevel", tDurationSinceLastCompletedNewLevel + (int)e.puzzle.puzzleTime);

			ZUserKeys.Save();
		}

		if (pLevel.IsChallengeLevel)
		{
			logData = new Dictionary<string, object>
			{
				{ "quest", pLevel.ChapterLevelIndex + 1 },
			};

			if (progressEvent.goalAchieved)
			{
				// A challenge win only overwrites the stored score when it beats it, and stars are
				// then recalculated from the new score rather than taken from the event.
				isChallenge = progressEvent.goalAchieved && progressEvent.score > pLevel.Score;

				if (isChallenge)
				{
					// get the current high score and update the DB
					pLevel.Score = progressEvent.score;

					int starLevel = e.puzzle.puzzleLevelData.PuzzleLevel.CalcStarLevel(progressEvent.score);
					pLevel.Stars = starLevel;

				}
				pLevel.ContainingChapter.UpdateGateState();
				// Every challenge win forces the next auto-sync, even when no new high score was
				// set.
				needSave = true;
			}
		}
		else
		{
			int prevScore = pLevel.Score;
			isChallenge = progressEvent.goalAchieved && progressEvent.score > prevScore;

			if (progressEvent.goalAchieved)
				FeedbackUI.Show(FeedbackUI.EFeedbackTypes.LevelSuccess);

			if (progressEvent.goalAchieved)
			{
				// Max keeps a replay from lowering the best score or stars; for example, stored 3
				// stars and a 2-star replay stay at 3.
				pLevel.Score = Mathf.Max(pLevel.Score, progressEvent.score);
				pLevel.Stars = Mathf.Max(pLevel.Stars, (int)progressEvent.starLevel);

				if (pLevel.IsLastLevelInChapter && pLevel.ContainingChapter != null)
					pLevel.ContainingChapter.StartGateTimerIfNeeded();
				pPlayerProgress.RoundHistory.AddWinToLevelIndex(pLevel.OverallLevelIndex);
			}
			else
			{
				pPlayerProgress.RoundHistory.AddFailToLevelIndex(pLevel.OverallLevelIndex);
			}

			// "replay" is true when the level had any earlier score, and "highScore" reuses
			// isChallenge, meaning the new score beat the previous one.
			logData = new Dictionary<string, object>
			{
				{ "level", levelNumber },
				{ "replay", prevScore > 0 },
				{ "highScore", isChallenge },
				{ "stars", progressEvent.starLevel },
			};
		}

		if (logData != null)
		{
			logData.Add("chapter", pLevel.OverallLevelIndex + 1);
			logData.Add("difficulty", DynamicDifficultyManager.@get.GetTargetPuzzleDifficulty());
			logData.Add("seed", DynamicDifficultyManager.@get.GetTargetPuzzleSeed());
			logData.Add("dda", DynamicDifficultyManager.@get.IsEnabled());
			// Counts as a win only when the goal was reached within the allowed moves, so rounds
			// extended with bought moves log false.
			logData.Add("win", progressEvent.goalAchieved && movesEvent.moveCountRaw <= movesEvent.movesAllowed);
			logData.Add("fails", consecutiveFails);
			logData.Add("quit", progressEvent.quitFail);
			logData.Add("moves", movesEvent.moveCountRaw);
			logData.Add("score", progressEvent.score);
			logData.Add("preRoundOverScore", progressEvent.preRoundOverScore);
			logData.Add("movesRemaining", progressEvent.movesTimeLeftAtGoalAchieved);
			logData.Add("extendedPlay", movesEvent.movesBought);
			logData.Add("coinValueSpent", progressEvent.coinValueSpent);
			logData.Add("purchaseCents", progressEvent.totalPurchaseCents);
			logData.Add("simulated", TestSetup.IsSimulating);

			// record powerups used
			var powerups = SubsystemContainerSingleton<GameSystems>.Get<IPowerupDefinitionManager>().PowerupsDB.m_Powerups;
			foreach (Powerup ppu in powerups)
			{
				int count = 0;
				// Counts by reference equality. For example, if powerupsUsed holds [A, A, B], then
				// A logs 2, B logs 1 and every other powerup logs 0.
				movesEvent.powerupsUsed.ForEach((pu) => count += (pu != ppu ? 0 : 1));

				// Dictionary.Add throws on a repeated key, so display names must be distinct from
				// each other and from the fixed keys above.
				logData.Add(ppu.m_DisplayName, count);
			}
			Log.Data(StaticLogEmitter.MakeLogData("puzzle", logData)).Info("RoundOver", "result: {0}", progressEvent.goalAchieved);

			// round logging to round history
			int chapterNum = 0;
			if (pLevel.ContainingChapter != null)
			{
				chapterNum = pLevel.ContainingChapter.ChapterIndex + 1;
			}

			// The quest slot holds the 1-based chapter level index for challenge levels and 0
			// otherwise; chapterNum stays 0 for levels without a containing chapter.
			pPlayerProgress.RoundHistory.AddRoundEntry(levelNumber, chapterNum,
						pLevel.IsChallengeLevel ? pLevel.ChapterLevelIndex + 1 : 0, progressEvent.goalAchieved,
						progressEvent.score, progressEvent.starLevel, progressEvent.totalPurchaseCents);
		}

		AnalyticsEventData progEventData;
		// A quit is reported as a quit event rather than a completion; either way the event is
		// skipped when CreateEventData returns null.
		if (progressEvent.quitFail)
		{
			progEventData = Analytics.CreateEventData(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_QUIT);
		}
		else
		{
			progEventData = Analytics.CreateEventData(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_COMPLETE);
		}
		if (progEventData != null)
		{
			progEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_USER_LEVEL_DATA, (pLevel.OverallLevelIndex + 1).ToString());
			progEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, movesEvent.moveCount.ToString());
			progEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, progressEvent.movesTimeLeftAtGoalAchieved.ToString());
			progEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, pLevel.IsChallengeLevel ? "Quest" : (isCurrentLevel ? "Level" : "Replay"));
			progEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, movesEvent.powerupsUsed.Select(ppu => ppu.m_CoinProductID).ToString());
			progEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, "0");
			progEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, progressEvent.goalAchieved.ToString());
			SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEvent(progEventData);
		}

		AnalyticsEventData timeEventData = Analytics.CreateEventData(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_TIME_SPENT);
		if (timeEventData != null)
		{
			timeEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_USER_LEVEL_DATA, (pLevel.OverallLevelIndex + 1).ToString());
			timeEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, movesEvent.timeElapsed.ToString());
			timeEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, progressEvent.movesTimeLeftAtGoalAchieved.ToString());

			SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEvent(timeEventData);
		}

		AnalyticsEventData scoreEventData = Analytics.CreateEventData(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_SCORE);
		if (scoreEventData != null)
		{
			scoreEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_USER_LEVEL_DATA, (pLevel.OverallLevelIndex + 1).ToString());
			scoreEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, progressEvent.score.ToString());

			SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEvent(scoreEventData);
		}

		// custom event logging
		AnalyticsService.LogCustomEvent_RoundEnd(pLevel, e);

		// PELBERIX custom event logging
		AnalyticsService.LogCustomEvent_RoundEndPELBERIX1(pLevel, e);
		AnalyticsService.LogCustomEvent_RoundEndPELBERIX2(e);

		// True only when this was the furthest unlocked level before the round and no longer is
		// after the updates above, meaning the round moved the player forward.
		fWin = isCurrentLevel && pLevel != pPlayerProgress.GetFurthestUnlockedLevel();
		if (fWin)
			ZEventSystem.Raise(new PlayerMadeProgressEvent());

		if (isChallenge == true)
		{
			needSave = true;
		}

		ZEventSystem.Raise(new ProgressRoundOverCalculated(pLevel));

		if (needSave)
		{
			// Only rounds that changed stored challenge or high-score data force the next
			// automatic sync.
			zFriendFlixUser.ForceNextShouldAutoSync();
		}

		AchievementTracker.Instance.PushPuzzleAchievementProgress();
		AchievementTracker.Instance.AchievementInfo.SaveLocalAchievementProgress();
		// The same total star count is pushed to all three star achievements, and each one judges
		// its own threshold.
		AchievementTracker.Instance.SetAchievementProgress(AchievementInfo.AchievementType.Collect100Stars, pPlayerProgress.GetTotalStarCount());
		AchievementTracker.Instance.SetAchievementProgress(AchievementInfo.AchievementType.Collect300Stars, pPlayerProgress.GetTotalStarCount());
		AchievementTracker.Instance.SetAchievementProgress(AchievementInfo.AchievementType.Collect600Stars, pPlayerProgress.GetTotalStarCount());

		// Save user
		zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Puzzle Round Finished");

		// round_end is always raised first, followed by exactly one of round_won or round_lost.
		ZEventSystem.Raise(new DisplayBillboardEvent("round_end"));
		if (progressEvent.goalAchieved)
		{
			ZEventSystem.Raise(new DisplayBillboardEvent("round_won"));
		}
		else
		{
			ZEventSystem.Raise(new DisplayBillboardEvent("round_lost"));
		}
	}

	/// <summary>
	/// Drives the winning end of a round. Setting roundOver and pausing the timer stops further
	/// play, the loop waits for any move still resolving, and then the bonus flow, star adjustment
	/// and FinishRound run in sequence.
	/// </summary>
	private IEnumerator crFinishRoundWin()
	{
		roundOver = true;
		progressEvent.addScoresToPreRoundOverScore = false;
		ZEventSystem.Raise(new WinFlowControlEvent(WinFlowControlStage.ShowBonusMovesPopup));

		timerEvent.Pause();

		while (moveCompleteEvent != null)
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);

		// Timed levels credit the seconds left, and move-based levels credit the moves left.
		progressEvent.OnGoalAchieved(puzzleLevelData.isTimed ? timerEvent.timeLeft : movesEvent.movesLeft);
		isPostRound = true;

		Log.Assert(moveCompleteEvent == null, "crFinishRoundWin", "moveCompleteEvent set!");

		moveCompleteEvent = new PuzzleMoveCompleteEvent(0, false);

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.RoundOverLastCall, true));
		yield return StartCoroutine(FillAndWait(PuzzleLevel.ChainBuilder.eTypes.fill));

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.RoundOverRemainingMoves, true));

		if (WinFlowController.IsShowingPopup)
			yield return StartCoroutine(WinFlowController.crWaitForPopUpToEnd());

		yield return StartCoroutine(PerformControlledWinFlow());

		// Without a score objective, reaching the goal is guaranteed at least one star.
		if (!ObjectiveManager.@get.CalcIsAnyActiveObjectiveOfType(Objective.Types.Score))
			progressEvent.BumpToOneStar();

		ZEventSystem.Raise(moveCompleteEvent);
		moveCompleteEvent = null;
		isPostRound = false;

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.RoundOverGoalAchieved, true));

		// below code put here to make sure that we wait for
		// win animation to finish before showing the reward popup
		if (WinFlowController.IsCharacterAnimationPlaying == true)
		{
			yield return StartCoroutine(WinFlowController.crWaitForWinAnimationToFinish());
		}

		FinishRound();
		
		if (SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.IsOrangeThroneEventLevel)
		{
			// On OrangeThrone event levels, leftover moves are banked here after the round
			// finishes, since PerformControlledWinFlow skips turning them into combos for those
			// levels.
			yield return StartCoroutine(crHandleRemainingMovesBankMoves(@get.puzzleLevelGameRes.m_MovesLeftReward));
		}
	}

	/// <summary>
	/// The bonus phase runs only when moves remain or some piece HasSPL, and it is skipped entirely
	/// when m_ForceSkipBonusFlow is set. Otherwise existing combos play out first, then leftover
	/// moves become combos, and those combos play out too. A new cascade-limit process wraps each
	/// blow-up stage.
	/// </summary>
	private IEnumerator PerformControlledWinFlow()
	{
		ZEventSystem.Raise(new WinFlowControlEvent(WinFlowControlStage.PrepForWinFlow));

		if (movesEvent.movesLeft > 0 || allPieces.Any(pp => pp.HasSPL))
		{
			if (!m_ForceSkipBonusFlow)
			{
				if (WinFlowController.IsShowingPopup)
					yield return StartCoroutine(WinFlowController.crWaitForPopUpToEnd());

				// Adds fill points where the visible board meets scroll-clipped rows, so refills
				// during the bonus flow land in view.
				CreateEndRoundFillers();

				PuzzleLevelGameRes.MovesLeftReward mlr = @get.puzzleLevelGameRes.m_MovesLeftReward;

				EndRoundCascadeLimitProcess endRoundCascadeLimitProcess = new EndRoundCascadeLimitProcess();
				StartCoroutine(endRoundCascadeLimitProcess.Process(true));
				ZEventSystem.Raise(new WinFlowControlEvent(WinFlowControlStage.ExistingCombosPlayOut));
				yield return StartCoroutine(crBlowUpPieces(mlr));
				bool extraPieceAdded = endRoundCascadeLimitProcess.IsExtraPieceAdded;
				endRoundCascadeLimitProcess.Shutdown();

				if (!SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.IsOrangeThroneEventLevel)
				{
					ZEventSystem.Raise(new WinFlowControlEvent(WinFlowControlStage.MovesBecomeCombos));
					yield return StartCoroutine(crHandleRemainingMoves(mlr));
				}
				endRoundCascadeLimitProcess = new EndRoundCascadeLimitProcess();
				// The second cascade limiter is told whether the first already added its extra
				// piece, so the two stages together add at most one, as far as Process honours the
				// flag.
				StartCoroutine(endRoundCascadeLimitProcess.Process(!extraPieceAdded));
				ZEventSystem.Raise(new WinFlowControlEvent(WinFlowControlStage.BonusCombosPlayOut));
				yield return StartCoroutine(crBlowUpPieces(mlr));
				endRoundCascadeLimitProcess.Shutdown();
			}
		}

		// Bonus sounds are cut off before the win popup is shown.
		SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopAllSFX();

		ZEventSystem.Raise(new WinFlowControlEvent(WinFlowControlStage.ShowWinPopup));
		if (WinFlowController.IsShowingPopup)
			yield return StartCoroutine(WinFlowController.crWaitForPopUpToEnd());
	}

	/// <summary>
	/// For each column, walks from the highest row index down and stops at the first missing spot.
	/// The first clipped spot met after a visible one gets a fill point just above it in index. For
	/// example, with rows 8 to 5 visible and row 4 clipped, AddFillPointOnBoard(col, 5) is called,
	/// once per column at most.
	/// </summary>
	private void CreateEndRoundFillers()
	{
		for (int col = 0; col < cols; ++col)
		{
			bool encounteredVisibleFill = false;
			for (int row = rows - 1; row >= 0; --row)
			{
				BoardSpot spot = GetBoardSpot(col, row);
				if (spot == null)
				{
					break;
				}

				if (spot.isScrollClipped)
				{
					if (encounteredVisibleFill)
					{
						AddFillPointOnBoard(col, row + 1);
						break;
					}
				}
				else
				{
					encounteredVisibleFill = true;
				}
			}
		}
	}

	/// <summary>
	/// Walks up in row index from the target and marks the first cell that is not pass-through as a
	/// fill point; it stops without adding one when it runs off the board.
	/// </summary>
	private void AddFillPointOnBoard(int targetCol, int targetRow)
	{
		for (int row = targetRow; row <= rows; ++row)
		{
			BoardSpot spot = GetBoardSpot(targetCol, row);
			if (spot == null)
			{
				break;
			}

			if (spot.boardCell.passThru)
			{
				continue; // we need to find a valid fill cell
			}

			SetFillPoint(spot.boardCell, true);
			break; // just add one fill point per vertical validFillArea
		}
	}

	/// <summary>
	/// Ends a lost round. It stops play, waits for the last move plus half a second, and shows the
	/// out-of-moves popup only when the player did not quit.
	/// </summary>
	private IEnumerator crFinishRoundLoss()
	{
		roundOver = true;
		progressEvent.addScoresToPreRoundOverScore = false;
		timerEvent.Pause();

		// wait for last move to resolve
		while (moveCompleteEvent != null)
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);

		if (progressEvent.quitFail)
		{
			yield break;
		}

		showOutOfMoves(0);
	}

	/// <summary>
	/// Repeats passes until one finds no end-round trigger pieces. Each pass gathers visible,
	/// hittable pieces in destroy-order mod groups, each group sorted by coordinates, then triggers
	/// or hits them and waits for the board to refill, which can create new triggers for the next
	/// pass.
	/// </summary>
	private IEnumerator crBlowUpPieces(PuzzleLevelGameRes.MovesLeftReward mlr)
	{
		bool blowupSpecialPieces = true;
		List<PuzzlePiece> allPiecesToDestroy = new List<PuzzlePiece>();
		List<PuzzlePiece> piecesToAdd = new List<PuzzlePiece>();

		// Clocks are queued only before the first pass, so they are hit once; in that pass they
		// also occupy the first indices and push back the staggered delays of the trigger pieces
		// after them.
		allPiecesToDestroy.AddRange(allPieces.Where(pp => pp.IsClock())); // always destroy clocks in end round blowup (that's how player can still gain time)
		allPiecesToDestroy.Sort(PuzzlePiece.ComparisonByCoordinates);

		while (blowupSpecialPieces == true)
		{
			blowupSpecialPieces = false;

			HitInfo pHitInfo = new HitInfo();

			for (int i = 0; i < mlr.m_DestroyOrder.Count; ++i)
			{
				PuzzlePieceMod.eTypes modToCheck = mlr.m_DestroyOrder[i];

				piecesToAdd.Clear();

				piecesToAdd.AddRange(allPieces.Where(pp => pp != null
					&& !pp.isScrollClipped
					&& PuzzlePieceCanBeHit(pp, pHitInfo)
					&& (pp.HasMod(modToCheck) || (PuzzlePieceMod.IsRowOrColumnClear(modToCheck) && pp.HasRowOrColumnClearMod()))));

				if (piecesToAdd.Count > 0)
				{
					piecesToAdd.Sort(PuzzlePiece.ComparisonByCoordinates);
					allPiecesToDestroy.AddRange(piecesToAdd);
				}
			}

			for (int i = 0; i < allPiecesToDestroy.Count; i++)
			{
				PuzzlePiece piece = allPiecesToDestroy[i];
				
				if (piece.IsEndRoundTrigger == true)
				{
					blowupSpecialPieces = true;

					if (piece.IsSpecialPiece && piece.IsAvailable)
						StartCoroutine(crHitPieceWithDelay(piece, pHitInfo, mlr.m_TriggerTime * i));
					else
						TriggerPiece(piece);
				}
				if (piece.IsClock())
				{
					@get.HitPuzzlePiece(piece, pHitInfo);
				}
			}

			allPiecesToDestroy.Clear();

			yield return StartCoroutine(FillAndWait(PuzzleLevel.ChainBuilder.eTypes.fill));
		}
	}

	private IEnumerator crHitPieceWithDelay(PuzzlePiece pp, Puzzle.HitInfo hitInfo, float delay)
	{
		yield return new WaitForSeconds(delay);

		// Checked again after the delay because the piece may have been consumed by another hit in
		// the meantime.
		if (pp.IsAvailable)
			HitPuzzlePiece(pp, hitInfo);
	}

	/// <summary>
	/// Banks leftover moves on OrangeThrone event levels. The event system is told the result with
	/// the move count taken before it is zeroed, and the moves, plus any carrots, are then flown to
	/// the round-over UI.
	/// </summary>
	private IEnumerator crHandleRemainingMovesBankMoves(PuzzleLevelGameRes.MovesLeftReward mlr)
	{
		if (mlr == null){
			yield break;
		}

		yield return new WaitForSeconds(0.5f);
		
		ZEventSystem.Raise(new RemainingMovesBannerEvent());
		UIGameHUD pHUD = UIGameHUD.@get;
		if (pHUD != null)
		{
			m_MovesLeftRewardMarker.position = pHUD.MovesLeftRewardTransform.position;
		}

		UIPrePostGame prePostGame = m_UIRoundOver.GetComponent<UIPrePostGame>();
		Transform extraMovesTarget = prePostGame.m_ExtraMovesIcon.transform;
		Transform carrotsTarget = prePostGame.m_CarrotsIcon.transform;

		int carrots = 0;
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
		if (orangeThroneSystem.IsAtFinalLevel)
		{
			Objective obj = ObjectiveManager.@get.GetActiveObjectiveByType(Objective.Types.BoardRevealAny);
			if (obj != null)
			{
				// Carrots equal the progress made on the reveal objective; for example, target 20
				// with 5 remaining gives 15.
				carrots = obj.Target - obj.Remaining;
			}
		}

		orangeThroneSystem.OnEventLevelComplete(movesEvent.movesLeft,
			SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.IsLastLevelInChapter, carrots);

		if (movesEvent.movesLeft > 0)
		{
			ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.MovesLeftRewardsBegin, true));

			// Waits for OnMovesLeftRewardsEvent unless the rewards were already triggered, which
			// lets the presentation started above finish first.
			m_bCanTriggerMovesLeftRewards = !m_bTriggeredMovesLeftRewards;
			while (!m_bCanTriggerMovesLeftRewards)
			{
				yield return null;
			}

			int remainingMoves = movesEvent.movesLeft;
			// Drains all remaining moves at once; the count saved on the line before drives the
			// banked-moves doober amount.
			movesEvent.AddMoves(-movesEvent.movesLeft, true);

			IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
			if (carrots > 0)
			{
				StartCoroutine(uiGlobal.ShowDooberCluster(zFriendFlixUser.GiftTypes.Carrots, carrots, UIGameHUD.@get.GetFlyTarget(Objective.Types.BoardRevealAny), carrotsTarget));
			}
			if (remainingMoves > 0)
			{
				yield return StartCoroutine(uiGlobal.ShowDooberCluster(zFriendFlixUser.GiftTypes.BankedMoves, remainingMoves, pHUD.m_MovesAddTarget.transform, extraMovesTarget));
			}
		}

		timerEvent.DisableAdds();

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.DoggySpawnComplete, true));
		yield return new WaitForSeconds(1.0f);
	}

	/// <summary>
	/// Picks the reward mod by cycling through the awarded list; for example, with 3 entries, index
	/// 4 uses entry 1. A generic line-clear entry is resolved to row or column at random, with even
	/// odds.
	/// </summary>
	private PuzzlePieceMod.eTypes GetNextRewardModType(PuzzleLevelGameRes.MovesLeftReward mlr, int index)
	{
		int rewardAwardIdx = index % mlr.m_PiecesAwarded.Count;
		PuzzlePieceMod.eTypes nextRewardMod = mlr.m_PiecesAwarded[rewardAwardIdx];

		// if the next reward mod is for a clear line reward type,
		// we pick the concrete mod instead (row or column)
		if (PuzzlePieceMod.IsRowOrColumnClear(nextRewardMod))
		{
			nextRewardMod = (PuzzleRandomNumberSequence.Get().Range(0, 2) == 0) ? PuzzlePieceMod.eTypes.RowClear : PuzzlePieceMod.eTypes.ColumnClear;
		}

		return nextRewardMod;
	}

	private void OnMovesLeftRewardsEvent(MovesLeftRewardsEvent e) {
		m_bCanTriggerMovesLeftRewards = true;
	}

	/// <summary>
	/// Flies a clone of the reward piece from the HUD marker to the piece's board position, while
	/// the real piece is hidden at zero scale. The clone-to-piece map lets
	/// OnAnimateToTargetCompleteEvent find the real piece when the flight ends. Nothing happens
	/// without a HUD.
	/// </summary>
	private void StartMovesLeftRewardMove(PuzzlePiece rewardPiece, float moveTime, PuzzleLevelGameRes.MovesLeftReward mlr)
	{
		UIGameHUD pHUD = UIGameHUD.@get;
		if (pHUD != null)
		{
			if (m_HiddenDoggyBags == null)
			{
				m_HiddenDoggyBags = new Dictionary<Transform, PuzzlePiece>();
			}

			m_EventBank.Add(ZEventBank.Listener<AnimateToTargetCompleteEvent>(OnAnimateToTargetCompleteEvent));

			GameObject gumballClone = Object.Instantiate(rewardPiece.gameObject) as GameObject;
			m_HiddenDoggyBags.Add(gumballClone.transform, rewardPiece);
			rewardPiece.transform.localScale = Vector3.zero;

			if (mlr.m_RewardFlightFX) Prefabber.Build(mlr.m_RewardFlightFX, gumballClone.transform, true);
			
			ZEventSystem.Raise(new AnimateToTargetEvent(
				gumballClone,
				m_MovesLeftRewardMarker,
				rewardPiece.gameObject.transform, // rewardPiece is a board transform
				gameObject.transform,
				AnimateToTargetEvent.eAnimType.HUDToPuzzle_doggybagreward));
		}
	}
}
