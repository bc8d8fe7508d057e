/*
 * Fills one UI label with a game value chosen by m_ProcessType. Start builds a matching closure
 * into m_Action and runs it once. When the object is active and m_UpdateRate is positive, Start
 * also launches crLabel to rerun it periodically, and while enabled each UIConnectorUpdateEvent
 * reruns it too. Closures write through SetUILabel, and many expand a localized string with
 * ProcessVars, which replaces @ScoreGoal and @LevelNumber with values from the selected level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using leash.core.assetbundles;
using leash.core.logging;
using leash.core.localization;
using leash.core.localization.ui;
using leash.core.native;
using leash.core.subsystems;
using leash.core.time;
using leash.core.wallet.common.models;
using leash.game;
using leash.game.ui;
using leash.game.progress;
using leash.game.localization;
using leash.game.state;

public class UIConnector : MonoBehaviour
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.UI, "UIConnector");

	/// <summary>
	/// A value with no case in Start reaches the default branch, which logs a warning and leaves
	/// m_Action a no-op, so the label keeps its authored text.
	/// </summary>
	public enum eProcesses
	{
		LevelObjective,
		LevelObjectiveLabel,
		LevelSelectedLabel,
		ScoreTargetLabel,
		ProgressLabel,
		LivesCountUpdated,
		LivesTimerUpdated,
		CollectibleProgress,
		LoginRewardQuantity,
		Allowance,
		LevelOrChallenge,
		CurrentLevelLabel,
		ScoreTargetTitle,
		AppVersion,
		LocalFriendRewardQuantity,
		MaxLocalFriendsRewardQuantity,
		CoinBalance,
		CoinCost,
        placeholder,
		DailyCoinBonus,
		ShareReward,
		LevelFail,
		StarterPackMoveCount,
		ShareRewardCollect,
		DailyRewardTimerUpdated,
		GoldenHeartDays,
		GoldenHeartTime,
		LivesFull,
		StarterPackPriceDisplay,
		IncentivizedInviteReward,
		AppUpdateRewardQuantity,
		EnableLocalNotificationsReward,
		IncentivizedCrossPromotionAppReward,
		TitleVersion,
		SynergyID,
		ScoreTargetStar0,
		ScoreTargetStar1,
		ScoreTargetStar2,
		QuestTimerUpdated,
		LevelWin,
		IncentivizedLoginReward,
		InfiniteLivesLoginReward,
	}

	/// <summary>
	/// If this is neither a TMPro_LocalizedLabel nor a Text, SetUILabel falls back to those
	/// components on this GameObject and does nothing when neither exists.
	/// </summary>
	public Component m_Component;
	public GameObject m_SecondaryComponent;
	public eProcesses m_ProcessType;		// Script function to call
	/// <summary>
	/// Runs per second: crLabel waits 1 / m_UpdateRate, so 2 means every 0.5 seconds. Zero or less
	/// leaves Start and update events as the only refreshes.
	/// </summary>
	public float m_UpdateRate;				// 0 = no update

	/// <summary>
	/// Read only by CoinCost, as the product id.
	/// </summary>
	public string m_Data;

	const string kScoreGoalVariable = "ScoreGoal";
	const string kLevelNumberVariable = "LevelNumber";

	/// <summary>
	/// Stays a no-op until Start assigns a closure, so OnEnable and crLabel can call it earlier.
	/// </summary>
	private Action m_Action;
	/// <summary>
	/// Scratch list for ProcessVariable, which fills it with both variable names and clears it on
	/// each call.
	/// </summary>
	private List<string> m_PossibleVariables;

	public UIConnector()
		: base()
	{
		m_Action = () => { };
		m_PossibleVariables = new List<string>();
	}

	void Start()
	{
		// Captured by the closures, which read SelectedLevelRuntime on every run and so follow
		// level changes.
		var game = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();
		switch (m_ProcessType)
		{
		case eProcesses.TitleVersion:
			{
				m_Action = () =>
				{
						// Sets text directly rather than via SetUILabel. The label is blank unless
						// ShowMapVersion is on; otherwise it reads '<#Version> R', extended to
						// '<#Version> R / A:B' when the asset bundle version B differs from the
						// runtime version R.
						string sText = string.Empty;
						bool version = UIManager.Get.ShowMapVersion;
						if (version)
						{
							string runtimeVersion = RenrobexPlugin.Instance.getBundleVersion();
							string assetbundleVersion = SubsystemContainerSingleton<GameSystems>.Get<IAssetBundleSystem>().ActiveVersion;

							sText = string.Format("{0} {1}", PetsLocalization.Get("strings", "#Version"), runtimeVersion);

							if (assetbundleVersion != runtimeVersion)
							{
								sText = string.Format("{0} / A:{1}", sText, assetbundleVersion);
							}
						}
						var localized = GetComponent<TMPro_LocalizedLabel>();
						if (localized != null)
						{
							localized.text=sText;
						}
				};
				// The forced m_Action call after the switch still runs, but activeInHierarchy is
				// then false, so no timed loop starts.
				gameObject.SetActive(false);
			} break;
		case eProcesses.LevelOrChallenge:
			{
				m_Action = () => { SetUILabel(PetsLocalization.Get("strings", game.SelectedLevelRuntime.IsChallengeLevel ? "#Challenge" : "#Level") + " " + ProcessVars("#Level_Number")); };
			} break;
		case eProcesses.LevelObjective:
			{
				m_Action = () => { SetUILabel(ProcessVars(game.SelectedLevelRuntime.SceneResources.m_ObjectiveText)); };
			} break;
		case eProcesses.LevelObjectiveLabel:
			{
				m_Action = () => { SetUILabel(ProcessVars("#Objective_Title")); };
			} break;
		case eProcesses.LevelSelectedLabel:
			{
				m_Action = () => { SetUILabel(ProcessVars("#Level_Number")); };
			} break;
		case eProcesses.CurrentLevelLabel:
			{
				m_Action = () => { SetUILabel(ProcessVars("#Current_Level")); };
			} break;

		case eProcesses.LoginRewardQuantity:
			{
				m_Action = () => {
					var rewardItem = new RewardItem("IncentivizedLoginCoinReward");
					SetUILabel(string.Format("+{0}", rewardItem.m_Quantity));
				};
			} break;

		case eProcesses.LocalFriendRewardQuantity:
			{
				m_Action = () => { SetUILabel(string.Format("+{0}", Config.getValue("IncentivizedLocalFriendGiftQuantity", 3))); };
			} break;

		case eProcesses.MaxLocalFriendsRewardQuantity:
			{
				m_Action = () => { SetUILabel(string.Format("x{0}", Config.getValue("MaxLocalFriendsGiftQuantity", 3))); };
			} break;

		case eProcesses.ScoreTargetLabel:
			{
				m_Action = () => {
					// The stored Score is replaced by the live round score once a puzzle round is
					// over. A result of zero or less, or a retry, shows the first star target
					// instead; e.g. on the map with Score 0 it shows StarScores[0]. Puzzle.@get is
					// only read in puzzle state.
					var level = game.SelectedLevelRuntime;
					int score = level.Score;
					bool isRetry = (game.gameState == eStates.puzzle) && Puzzle.@get.isRetry;
					if (game.gameState == eStates.puzzle && Puzzle.@get.progressEvent.IsRoundOver)
					{
						score = Puzzle.@get.progressEvent.score;
					}
					score = score <= 0 || isRetry ? level.Metadata.StarScores[0] : score;
					SetUILabel(PetsLocalization.FormatNumber(score));
				};
			} break;

		case eProcesses.ScoreTargetStar0:
			{
				m_Action = () => {
					var starscore0 = game.SelectedLevelRuntime.Metadata.StarScores[0];
					SetUILabel(PetsLocalization.FormatNumber(starscore0));
				};
			} break;
		case eProcesses.ScoreTargetStar1:
			{
				m_Action = () => {
					var starscore1 = game.SelectedLevelRuntime.Metadata.StarScores[1];
					SetUILabel(PetsLocalization.FormatNumber(starscore1));
				};
			} break;
		case eProcesses.ScoreTargetStar2:
			{
				m_Action = () => {
					var starscore2 = game.SelectedLevelRuntime.Metadata.StarScores[2];
					SetUILabel(PetsLocalization.FormatNumber(starscore2));
				};
			} break;
		case eProcesses.ScoreTargetTitle:
			{
				m_Action = () => {
					// On the map the short-circuit leaves Puzzle.@get unread. A failed challenge
					// counts as no score. Failing a normal level whose Score is 500 shows
					// #UI_HighScore; a reached goal or no positive score shows #UI_Score.
					bool failed = (game.gameState == eStates.map || !Puzzle.@get.progressEvent.goalAchieved);
					int displayScore = game.SelectedLevelRuntime.Score;
					if(failed && game.SelectedLevelRuntime.IsChallengeLevel)
					{
						displayScore = 0;
					}
					string key = displayScore <= 0 || !failed ? "#UI_Score" : "#UI_HighScore";
					SetUILabel(PetsLocalization.Get("strings", key));
				};
			} break;

		case eProcesses.ProgressLabel:
			{
				m_Action = () =>
					{
						// When either object is null, the label keeps its old text and the error
						// is logged again on each run.
						if(Puzzle.@get != null && Puzzle.@get.progressEvent != null)
						{
							SetUILabel(string.Format("{0}/{1}", PetsLocalization.FormatNumber(Puzzle.@get.progressEvent.score), PetsLocalization.FormatNumber(Puzzle.@get.progressEvent.scoreGoal)));
						}
						else
						{
							s_Log.Error("ProgressLabel", "UIConnector ProgressLabel process type selected with null Puzzle or ProgressEvent.");
						}
				};
			} break;

		case eProcesses.LivesCountUpdated:
			{
				m_Action = () =>
					{
						var lives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
						if (lives.HasPurchasedUnlimitedLives)
						{
							SetUILabel(string.Empty);
							if (m_SecondaryComponent != null)
							{ m_SecondaryComponent.SetActive(true); }
						}
						else
						{
							SetUILabel(lives.lives.ToString());
							if (m_SecondaryComponent != null)
							{ m_SecondaryComponent.SetActive(false); }
						}
					};
			} break;

		case eProcesses.LivesTimerUpdated:
			{
				m_Action = () =>
					{
						IPlayerLives lives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
						var sLivesTimer = string.Empty;
						// Counts down the infinite lives time when unlimited lives are owned.
						// Otherwise it counts down to the next refill, shown only while lives are
						// not full and a timer runs, and is blank in every other case. A refill
						// time already past shows 00:00:00.
						if (lives.HasPurchasedUnlimitedLives)
						{
							sLivesTimer = FormatTimeSpan(lives.InfiniteLivesTimeRemaining);
						}
						else
						{
							DateTime refillTime;
							if (!lives.maxed && lives.hasTimerStarted(out refillTime)) {
								sLivesTimer = FormatTimeSpan(refillTime.Subtract(AppTime.Now));
							}
						}
						SetUILabel(sLivesTimer);
					};
			} break;

		case eProcesses.QuestTimerUpdated:
			{
				m_Action = () =>
				{
					IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();

					ChapterRuntime chapter = playerProgress.GetCurrentActiveViralGateChapter();
					if (chapter != null && !chapter.IsGateCompletionTimeReached)
					{
						TimeSpan dTimeRemaining = chapter.GateCompletionTime.Subtract(AppTime.Now);
						string sTimer = FormatTimeSpan(dTimeRemaining);
						SetUILabel(sTimer);
					}
					else
					{
						SetUILabel(string.Empty);
					}
				};
			}
			break;

		case eProcesses.LivesFull:
			{
				m_Action = () =>
					{
						var lives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
						var bFull = !lives.HasPurchasedUnlimitedLives && lives.maxed;
						SetUILabel(bFull ? "#Lives_Full" : string.Empty);
					};
			} break;

		
		case eProcesses.DailyRewardTimerUpdated:
			{
				m_Action = () =>
					{
					};
			} break;

		case eProcesses.AppVersion:
			{
				m_Action = () => { SetUILabel(string.Format("v{0}", zApplication.getVersion())); };
			} break;

		case eProcesses.CoinBalance:
			{
				m_Action = () => { SetUILabel(zFriendFlixUser.coins().ToString()); };
			} break;

		case eProcesses.CoinCost:
			{
				m_Action = () => { SetUILabel(CoinPurchaseProducts.instance.getProduct(m_Data).Cost.ToString()); };
			} break;

		case eProcesses.LevelFail:
			{
                m_Action = () => { SetUILabel(ProcessVars(game.SelectedLevelRuntime.SceneResources.m_FailText)); };
			} break;

		case eProcesses.LevelWin:
			{
                m_Action = () => { SetUILabel(ProcessVars(game.SelectedLevelRuntime.SceneResources.GetRandomWinText())); };
			} break;
		case eProcesses.IncentivizedInviteReward:
			{
				m_Action = () => { SetUILabel("+" + zFriendFlixUser.GetNumCoinsForIncentivizedInvites()); };
			} break;

		case eProcesses.IncentivizedLoginReward:
			{
				m_Action = () => {
					var rewardItem = new RewardItem("IncentivizedLoginCoinReward");
					SetUILabel("+" + rewardItem.m_Quantity);
				};
			} break;

		case eProcesses.EnableLocalNotificationsReward:
			{
				m_Action = () => { SetUILabel("+" + zFriendFlixUser.GetNumCoinsForEnablingLocalNotifications()); };
			} break;
		case eProcesses.InfiniteLivesLoginReward:
			{
				m_Action = () =>
				{
					var rewardItem = new RewardItem("IncentivizedLoginLivesReward");
					// m_Quantity is taken as hours: 24 becomes a 24-hour TimeSpan.
					var timeLocString = StringUtils.DateToUltraShortString(new TimeSpan(rewardItem.m_Quantity, 0, 0));
					SetUILabel("+" +  timeLocString.ProcessedString);
				};
			} break;
		default: {
			s_Log.Warning("Start", "UIConnector Process not found: " + m_ProcessType);
		} break;

		}
		// Force label update
		m_Action();

		// StartCoroutine fails on an inactive object, and TitleVersion deactivates itself above.
		if (gameObject.activeInHierarchy && m_UpdateRate > 0)
		{
			StartCoroutine(crLabel());
		}
	}

	/// <summary>
	/// Resolves the component the same way as SetUILabel, but writes raw text even to a
	/// TMPro_LocalizedLabel and also sets its enabled flag.
	/// </summary>
	void SetUIEnable(bool bEnable, string sText)
	{
		var localised = m_Component as TMPro_LocalizedLabel;
		var textComponent = m_Component as Text;

		if (localised == null && textComponent == null)
		{
			localised = GetComponent<TMPro_LocalizedLabel>();
			textComponent = GetComponent<Text>();

			if (localised == null && textComponent == null)
			{
				return;
			}
		}

		if (textComponent)
		{
			textComponent.text = sText;
			textComponent.enabled = bEnable;
		} else {
			localised.text = sText;
			localised.enabled = bEnable;
		}
	}

	/// <summary>
	/// Tries m_Component first, then this GameObject's own components, where Text wins if both
	/// exist. A Text gets sText verbatim; a TMPro_LocalizedLabel gets a loc string built from sText
	/// in the "strings" table, which is the path that keys such as #Lives_Full depend on.
	/// </summary>
	void SetUILabel(string sText)
	{
		var localised = m_Component as TMPro_LocalizedLabel;
		var textComponent = m_Component as Text;

		if (localised == null && textComponent == null)
		{
			localised = GetComponent<TMPro_LocalizedLabel>();
			textComponent = GetComponent<Text>();

			if (localised == null && textComponent == null)
			{
				return;
			}
		}

		if (textComponent)
		{
			textComponent.text = sText;
		} else {
			localised.LocalizedString = PetsLocalization.CreateLocString("strings", sText);
		}
	}

	// ############################################################
	// Events

	void OnEnable()
	{
		// Unity calls OnEnable before Start, so on first activation m_Action is still the no-op;
		// crLabel reads m_Action on each tick and picks up the closure once Start assigns it.
		// Re-enabling restarts the loop that deactivation stopped.
		ZEventSystem.AddListener<UIConnectorUpdateEvent>(OnUIConnectorUpdateEvent);

		if (m_Action != null && m_UpdateRate > 0)
		{
			m_Action();
			StartCoroutine(crLabel());
		}
	}

	void OnDisable()
	{
		ZEventSystem.RemoveListener<UIConnectorUpdateEvent>(OnUIConnectorUpdateEvent);
	}

	private void OnUIConnectorUpdateEvent( UIConnectorUpdateEvent e)
	{
		// Runs whatever m_UpdateRate is, so labels with rate 0 still refresh on this event.
		m_Action();
	}

  
	// ############################################################
	// Loops

	IEnumerator crLabel()
	{
		while (true)
		{
			// Only started with m_UpdateRate > 0, so the division is defined. The loop never exits
			// on its own and stops with the object.
			yield return new WaitForSeconds(1.0f / m_UpdateRate);

			m_Action();
		}
	}

	// ############################################################
	// Tools

	string ProcessVars(string key)
	{			
		// E.g. for 'Reach @ScoreGoal!': '@' is at index 6, so 'Reach ' is copied. ProcessVariable
		// appends the star target and sets endIndex to 6+9+1=16. No '@' follows, so '!' is
		// appended.
		var builder = new StringBuilder();

		var text = PetsLocalization.Get("strings", key);

		var index = text.IndexOf('@');
		var endIndex = 0;
		while (index >= 0)
		{
			var segmentLength = index - endIndex;
			if (segmentLength > 0)
			{
				builder.Append(text.Substring(endIndex, segmentLength));
			}

			ProcessVariable(text, builder, index, ref endIndex);

			index = text.IndexOf('@', endIndex);
		}

		if (endIndex < text.Length)
		{
			builder.Append(text.Substring(endIndex));
		}

		return builder.ToString();
	}

    void ProcessVariable(string text, StringBuilder stringbuilder, int startIndex, ref int endIndex)
    {
		// Figure out which variable
		m_PossibleVariables.Add(kScoreGoalVariable);
		m_PossibleVariables.Add(kLevelNumberVariable);
		var found = false;
		var charIndex = 0;
		while (!found)
		{
			found = true;
			var varIndex = 0;
			while (varIndex < m_PossibleVariables.Count)
			{
				var variable = m_PossibleVariables[varIndex];
				if (variable.Length <= charIndex)
				{ ++varIndex; continue; }

				var stringIndex = charIndex + startIndex + 1;
				if (stringIndex >= text.Length || variable[charIndex] != text[stringIndex])
				{
					m_PossibleVariables.RemoveAt(varIndex);
				}
				else
				{
					++varIndex;
					found = false;
				}
			}
			++charIndex;
		}

		string longest = null;
		if (m_PossibleVariables.Count >= 1)
		{
			longest = m_PossibleVariables[0];
			for (var index = 1; index < m_PossibleVariables.Count; ++index)
			{
				if (m_PossibleVariables[index].Length > longest.Length)
				{
					longest = m_PossibleVariables[index];
				}
			}
		}

		if (longest == null)
		{
			// With no match, including an '@' at the very end, the '@' is kept literally and
			// scanning resumes just after it.
			stringbuilder.Append ("@");
			endIndex = startIndex + 1;
		}
		else
		{
			var selectedLevel = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime;

			switch (longest)
			{
			case kScoreGoalVariable:
				stringbuilder.Append(PetsLocalization.FormatNumber(selectedLevel.Metadata.StarScores[0]));
				break;

			case kLevelNumberVariable:
				// Indexes are zero-based: challenges use their chapter index and other levels
				// their overall index, so index 4 shows 5.
				stringbuilder.Append(((selectedLevel.IsChallengeLevel ? selectedLevel.ChapterLevelIndex : selectedLevel.OverallLevelIndex) + 1).ToString());
				break;
			}

			endIndex = startIndex + longest.Length + 1;
		}

		m_PossibleVariables.Clear();
    }
	// ############################################################
	// Misc

	// converts a TimeSpan to a zero-padded, colon-separated string of total hours, minutes and seconds
	// e.g. "79:15:00" instead of "3:7:15:0"
	public static string FormatTimeSpan(TimeSpan ts){
		// Negative spans show 00:00:00. Hours are not capped, so 100 hours print with three
		// digits.
		if (ts.Ticks < 0L)
		{ ts = new TimeSpan(); }
		int daysFraction = ts.Days * 24 + ts.Hours;
		return daysFraction.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
	}
}
