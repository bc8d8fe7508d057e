/*
 * Picks which popups to show when the game reaches a "surface moment" (a flags value) and shows
 * them, and also supplies the loading-screen tip prefab, the pet intro prefab and the minimum
 * loading-screen time. ShowDialogPopups splits the moment into single flags and runs repeated
 * selection passes over the configured dialog entries. Each pass checks per-flag priority, the
 * priority range's throttle limits, the entry's conditions and throttles, and runtime eligibility,
 * then queues one random winner and updates its saved view data. ProcessPopupQueue then credits
 * the session counter and shows each queued popup. Initialize must run first, because it binds the
 * save data held in player state that almost every other method reads or writes.
 */
#define ENABLE_LOG_WARNING

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using leash.core.config;
using leash.core.config.model;
using leash.core.iap;
using leash.core.facebook;
using leash.core.logging;
using leash.core.network;
using leash.core.subsystems;
using leash.core.time;
using leash.game.chase;
using leash.game.progress;
using leash.game.puzzle.localization;
using leash.game.resourcemanager;
using leash.game.state;
using leash.game.usermanager;
using leash.game.localization;

using com.ea.pets.model.proto;

namespace leash.game.ui
{
	public class DialogManager : ISubsystem, IDialogManager
	{
		#region ISubsystem implementation
		/// <summary>
		/// Shared by every instance and reached through the Log property; used for the warning when
		/// a surface moment has no tuning.
		/// </summary>
		private static LogEmitter s_LogEmitter = new LogEmitter (LogGroups.UI, "DialogManager");
		/// <summary>
		/// The loading screen stays up this long when a loading tip is shown.
		/// GetMinimumLoadingScreenTime returns it.
		/// </summary>
		private const float kMinSecondsForPuzzleLoading = 4f;
		/// <summary>
		/// The loading screen stays up this long when a pet intro was handed out. It takes
		/// precedence over the tip time.
		/// </summary>
		private const float kMinSecondsForIntro = 4f;
		private const int kTimesToSeeEachIntro = 3;
		/// <summary>
		/// The tip rotation counter wraps back to 0 on reaching this value, so the post-increment
		/// in GetLoadingScreenVariationPrefab cannot overflow Int32.
		/// </summary>
		private const int kMaxLoadingScreenIndex = Int32.MaxValue - 1;
		/// <summary>
		/// Turns the PerDuration throttle value, which is given in hours, into seconds so it can be
		/// compared with TimeManager seconds. For example, 24 hours becomes 86400 seconds.
		/// </summary>
		private const double kHoursToSeconds = 3600; // 60 * 60

		/// <summary>
		/// Set by GetPetIntroPrefab and cleared by the next GetMinimumLoadingScreenTime call. The
		/// intro must therefore be requested before the minimum time is asked for.
		/// </summary>
		private bool m_ShowingIntro;

		/// <summary>
		/// Only stored here; it is read and written solely through OnLoadShown.
		/// </summary>
		private bool m_OnLoadShown = false;

		/// <summary>
		/// The same object that sits in the player state DTO, so edits made through PersistentData
		/// land in the player's saved state. It is null until Initialize runs.
		/// </summary>
		private DialogManagerSaveData m_SavedData;

		/// <summary>
		/// Per-session popup counts, keyed by single surface-moment flags. Keys are added lazily by
		/// CheckSurfaceMomentSessionViews and raised by ProcessPopupQueue. These counts are not
		/// saved, so they restart with each new instance.
		/// </summary>
		private Dictionary<DialogConfig.SurfaceMomentType, int> m_SessionSurfaceMomentViews = new Dictionary<DialogConfig.SurfaceMomentType, int> ();
		/// <summary>
		/// Every enum value is cached once and used to split a combined flags value into single
		/// flags. A value of zero can never pass the (iType &amp; x) != 0 test, so it is never
		/// selected.
		/// </summary>
		private DialogConfig.SurfaceMomentType[] m_SurfaceMomentTypes = (DialogConfig.SurfaceMomentType[])Enum.GetValues(typeof (DialogConfig.SurfaceMomentType));

		/// <summary>
		/// The subsystems this one depends on; Initialize uses the user manager's player state, and
		/// the game manager is queried throughout.
		/// </summary>
		public Type[] GetDependencies()
		{
			return new Type[] {typeof (IGAEServiceSubsystem), typeof (IUserManager), typeof (IGameManager)};
		}

		/// <summary>
		/// Creates an empty save object in player state if none exists, then binds it and advances
		/// the per-dialog session counters. It subscribes to pause events and finishes in a single
		/// step.
		/// </summary>
		public IEnumerator Initialize(SubsystemContainer container)
		{
			// dialog popup persistent data
			PlayerStateDTO playerData = zCurrentUser.instance.GetPlayerStateDTO();
			if(playerData.DialogManagerSaveData == null)
			{
				playerData.DialogManagerSaveData = new DialogManagerSaveData();
			}

			InitializePersistentData(playerData.DialogManagerSaveData);

			// Shutdown removes this same listener.
			ZEventSystem.AddListener<ApplicationPauseEvent> (OnApplicationPauseEvent);

			yield break;
		}

		public void Shutdown()
		{
			ZEventSystem.RemoveListener<ApplicationPauseEvent> (OnApplicationPauseEvent);
		}
		#endregion

		public bool OnLoadShown
		{
			get {return m_OnLoadShown;}
			set { m_OnLoadShown = value;}
		}

		private DialogManagerSaveData PersistentData
		{
			get { return m_SavedData; }
		}

		private DialogConfig Config
		{
			get { return ConfigAsset<DialogConfig>.Instance; }
		}

		private static LogEmitter Log
		{
			get { return s_LogEmitter; }
		}

		#region Public
		/// <summary>
		/// Returns null unless ShouldShowLoadingTip holds. Otherwise it rotates through the tip
		/// prefab list picked by GetPossibleTransitionHelpPrefabs, using a saved counter.
		/// </summary>
		public UnityEngine.Object GetLoadingScreenVariationPrefab()
		{
			if(!ShouldShowLoadingTip())
			{
				return null;
			}

			// loop through
			int tipIndex = PersistentData.LastTransitionHelpIndex++;
			if (PersistentData.LastTransitionHelpIndex >= kMaxLoadingScreenIndex)
			{
				PersistentData.LastTransitionHelpIndex = 0;
			}

			List<WeakAssetReference> tipList = GetPossibleTransitionHelpPrefabs();
			if (tipList == null || tipList.Count == 0)
			{
				return null;
			}

			// The modulo keeps the rotation in range. For example, a counter of 5 with 3 tips
			// selects tip 2.
			WeakAssetReference assetRef = tipList[tipIndex % tipList.Count];
			if (assetRef == null)
			{
				return null;
			}

			return assetRef.LoadAsset<UnityEngine.Object>();
		}

		// check to see if we should spawn a pet's intro prefab
		public GameObject GetPetIntroPrefab()
		{
			// An intro is only handed out while moving into the puzzle state. Any other transition
			// clears m_ShowingIntro and returns null.
			IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager> ();
			if (gameManager.TransitioningToState == eStates.puzzle)
			{
				// checked saved data to see if we should spawn the intro yet
				List<int> petSeenCounts = zCurrentUser.instance.GetPetSeenCounts();
				if(petSeenCounts == null)
				{
					// With no saved list, this starts an empty list; the capacity does not add
					// elements, and the padding loop below fills the slots.
					petSeenCounts = new List<int>(PuzzleLevelGame.Instance.m_SceneResourceInfo.Count);
				}

				int selectedSceneResourceIndex = gameManager.SelectedLevelRuntime.SceneResourceIndex;

				// Ensure the petSeenCounts list is long enough to handle all current and future pets
				while (petSeenCounts.Count <= selectedSceneResourceIndex)
				{
					petSeenCounts.Add(0);
				}

				// The count is raised and written back on every call that reaches here, before the
				// intro asset is loaded.
				++petSeenCounts[selectedSceneResourceIndex];
				zCurrentUser.instance.SetPetSeenCounts(petSeenCounts);

				m_ShowingIntro = true;
				return gameManager.SelectedLevelRuntime.SceneResources.m_IntroPrefab.LoadAsset<GameObject>();
			}
			else
			{
				m_ShowingIntro = false;
				return null;
			}
		}

		/// <summary>
		/// An intro wins and clears its flag, so a second call in the same transition returns the
		/// tip time or 0 instead.
		/// </summary>
		public float GetMinimumLoadingScreenTime()
		{
			if(m_ShowingIntro)
			{
				m_ShowingIntro = false;
				return kMinSecondsForIntro;
			}

			if(ShouldShowLoadingTip())
			{
				return kMinSecondsForPuzzleLoading;
			}

			return 0f;
		}

		/// <summary>
		/// On resume (pause == false), and only when no puzzle round is in progress, runs the
		/// ReturnFromBackground surface moment.
		/// </summary>
		private void OnApplicationPauseEvent(ApplicationPauseEvent e)
		{
			// play a transactions type dialog
			if (e.pause == false && Puzzle.IsPuzzleRoundInProgress == false)
			{
				ShowDialogPopups(DialogConfig.SurfaceMomentType.ReturnFromBackground);
			}
		}
		#endregion
		/// <summary>
		/// True when the current state is puzzle and the target state is anything other than
		/// puzzle.
		/// </summary>
		private bool ShouldShowLoadingTip()
		{
			// Check if we're going to the puzzle
			IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager> ();
			return gameManager.gameState == eStates.puzzle && gameManager.TransitioningToState != eStates.puzzle;
		}

		/// <summary>
		/// used for new transistion help stuff.
		/// </summary>
		/// <returns>The possible transition help miniappear prefabs.</returns>
		private List<WeakAssetReference> GetPossibleTransitionHelpPrefabs()
		{
			// Starts from the default list and scans every override, letting an in-range match
			// replace the list.
			IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager> ();
			IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();

			// Level numbers are made 1-based to match the inclusive config ranges. For example,
			// OverallLevelIndex 9 becomes 10, which falls inside a 5..10 range.
			int selectedLvl = gameManager.SelectedLevelRuntime.OverallLevelIndex + 1;
			LevelRuntime furthest = playerProgress.GetFurthestUnlockedLevel();
			// Taken from the furthest unlocked level, also 1-based.
			int furthestCompleted = furthest.OverallLevelIndex + 1;

			DialogConfig.TransitionHelpOverrideType overrideType = DialogConfig.TransitionHelpOverrideType.MaxLevelCompleted;
			List<WeakAssetReference> returnList = Config.DefaultTransitionHelpPrefabs;

			for(int i = 0; i < Config.TransitionHelpOverrides.Count; i++)
			{
				DialogConfig.TransitionHelpOverride currentOverride = Config.TransitionHelpOverrides[i];
				// Overrides whose type compares above the current overrideType are skipped.
				// overrideType starts at MaxLevelCompleted and becomes LoadingSpecificLevel after
				// a level match, so the enum order decides which kinds can still replace the list.
				// Among the matches that are checked, the last in config order wins.
				if(overrideType < currentOverride.OverrideType)
				{
					continue;
				}

				// we give precedence to the help that is for the level loading!
				switch(currentOverride.OverrideType)
				{
				case DialogConfig.TransitionHelpOverrideType.LoadingSpecificLevel:
					if(selectedLvl >= currentOverride.LevelRangeMin && selectedLvl <= currentOverride.LevelRangeMax)
					{
						overrideType = DialogConfig.TransitionHelpOverrideType.LoadingSpecificLevel;
						returnList = currentOverride.TransitionHelpPrefabs;
					}
					break;

				// we still check this, to see if theyre in rnage. Doesn't  matter if precedence is lower.
				case DialogConfig.TransitionHelpOverrideType.MaxLevelCompleted:
					if(furthestCompleted >= currentOverride.LevelRangeMin && furthestCompleted <= currentOverride.LevelRangeMax)
					{
						overrideType = DialogConfig.TransitionHelpOverrideType.MaxLevelCompleted;
						returnList = currentOverride.TransitionHelpPrefabs;
					}	
					break;
				}
			}

			return returnList;
		}

		/// <summary>
		/// Displays the correct dialog(s) for the passed in surface moment type
		/// </summary>
		/// <param name="surfaceMomentType">Surface moment type.</param>
		/// <returns>The total number of popups shown. NOTE: this does not include popups that are skipped due to already being shown in the session.</returns>
		public int ShowDialogPopups(DialogConfig.SurfaceMomentType surfaceMomentType)
		{
			// find entry
			DialogConfig.SurfaceMomentEntry surfaceMomentEntry = Config.SurfaceMomentEntries.Find(entry => (entry.SurfaceMomentTypes & surfaceMomentType) != 0);

			// if there's no tuning, no point in continuing
			if (surfaceMomentEntry == null)
			{
				// Only the first entry whose flags overlap the moment supplies the throttle
				// tuning.
				Log.Warning ("ShowDialogPopup", "Couldn't find surface moment tuning for surface type ({0}).", surfaceMomentType.ToString ());
				// Returns 0 without touching any counters or save data.
				return 0;
			}

			// Ensures each single flag of this moment has a session counter, so the dictionary
			// indexing below finds its key.
			CheckSurfaceMomentSessionViews (surfaceMomentType);

			// throttle specifies how many we can show per session for each surface
			// now throttle how many we can show that sequence
			Queue<UIDialogType> popupQueue = new Queue<UIDialogType>();
			// surfaceMomentPopupsCount counts the popups chosen in this call. sessionPopupsCount
			// is reloaded for each flag from that flag's session total.
			int surfaceMomentPopupsCount = 0;
			int sessionPopupsCount = 0;

			List<DialogConfig.SurfaceMomentType> checkTypes = GetSurfaceMomemntsToCheck (surfaceMomentType);
			// The default value means that nothing has been chosen. It is also the flag later
			// credited with every queued popup, so it reflects the last pass that found
			// candidates.
			DialogConfig.SurfaceMomentType maxCommonSurfaceMoment = default(DialogConfig.SurfaceMomentType);

			// Each pass queues at most one dialog type. A queued type is skipped in later passes,
			// so the loop ends at the latest once every entry type has been queued, and earlier
			// when a pass finds no candidate.
			while (true)
			{
				List <UIDialogType> validEntries = new List<UIDialogType>();
				// Lower numbers rank higher. A pass keeps only candidates with the smallest
				// priority found so far.
				int maxPriority = Int32.MaxValue;

				for (int i = 0; i < Config.DialogEntries.Count; ++i)
				{
					// check if dialog entry passes tests
					DialogConfig.DialogEntry dialogEntry = Config.DialogEntries[i];
					UIDialogType dialogType = dialogEntry.DialogType;

					DialogConfig.SurfaceMomentType maxCommonSurfaceMomentForEntry = default(DialogConfig.SurfaceMomentType);
					int highestPriority = Int32.MaxValue;
					// For this entry, finds the smallest priority that passes the throttle among
					// the moment's flags. On equal priority it keeps the largest flag value.
					foreach(DialogConfig.SurfaceMomentType checkType in checkTypes)
					{
						sessionPopupsCount = m_SessionSurfaceMomentViews[checkType];

						int priority = dialogEntry.GetPriority(checkType);

						// A negative priority means the entry is not set up for this flag.
						// Priorities worse than the pass best or the entry best are skipped.
						bool bahFailed = priority < 0 || priority > maxPriority || priority > highestPriority;
						if(bahFailed)
						{
							continue;
						}

						// The session limit is tested against the session total plus the picks
						// made in this call. For example, with a session limit of 3, a session
						// total of 2 and one pick already made, 3 is not below 3, so the test
						// fails.
						if(SurfaceMomentThrottleTest(dialogType, priority, surfaceMomentPopupsCount, (surfaceMomentPopupsCount + sessionPopupsCount), surfaceMomentEntry))
						{
							if(priority < highestPriority
								&& checkType > maxCommonSurfaceMomentForEntry)
							{
								highestPriority = priority;
								maxCommonSurfaceMomentForEntry = checkType;
							}
							else if(priority == highestPriority
								&& checkType > maxCommonSurfaceMomentForEntry)
							{
								maxCommonSurfaceMomentForEntry = checkType;
							}
							
						}
					}

					// No flag passed the priority and throttle tests for this entry.
					if(maxCommonSurfaceMomentForEntry == default(DialogConfig.SurfaceMomentType))
					{
						continue;
					}

					// A dialog type is shown at most once per call.
					if (popupQueue.Contains (dialogType))
					{
						continue;
					}

					// The config conditions and throttles are checked before the runtime
					// eligibility.
					if (TestEntry (dialogEntry) == false)
					{
						continue;
					}

					// confirm external eligibility
					if (IsEligible (dialogType, surfaceMomentType) == false)
					{
						continue;
					}

					// okay!
					// if priority is high than good, else if is equal
					if(highestPriority == maxPriority)
					{
						// add to viable
						// Note: we check if current is less than surface type check because of times where we've check top priorities first (and that didn't exist before)
						if(maxCommonSurfaceMoment == maxCommonSurfaceMomentForEntry)
						{
							validEntries.Add (dialogEntry.DialogType);
						}
						else if(maxCommonSurfaceMoment < maxCommonSurfaceMomentForEntry)
						{
							validEntries.Clear ();
							validEntries.Add (dialogEntry.DialogType);
							maxCommonSurfaceMoment = maxCommonSurfaceMomentForEntry;
						}
					}
					else if(highestPriority < maxPriority)
					{
						// reset max priority
						maxPriority = highestPriority;
						validEntries.Clear ();
						validEntries.Add (dialogEntry.DialogType);
						maxCommonSurfaceMoment = maxCommonSurfaceMomentForEntry;
					}
				}

				if (validEntries.Count > 0)
				{
					// randomize
					UIDialogType chosenEntry = AIUtils.RandomElement<UIDialogType> (validEntries);

					// save off info
					UpdateDialogPersistentData (chosenEntry);

					// add to queue
					popupQueue.Enqueue (chosenEntry);

					surfaceMomentPopupsCount++;

					continue;
				} 

				break;
			}

			// Every queued popup is credited to a single flag, maxCommonSurfaceMoment.
			return ProcessPopupQueue (maxCommonSurfaceMoment, popupQueue);
		}

		/// <summary>
		/// Returns the single flags that overlap the combined value, in the order Enum.GetValues
		/// gives them.
		/// </summary>
		private List<DialogConfig.SurfaceMomentType> GetSurfaceMomemntsToCheck(DialogConfig.SurfaceMomentType combinedSurfaceMoments)
		{
			// iterate through surface moment types flags to compile list of ones we should check
			List<DialogConfig.SurfaceMomentType> checkTypes = new List<DialogConfig.SurfaceMomentType> ();
			for (int i = 0; i < m_SurfaceMomentTypes.Length; i++)
			{
				DialogConfig.SurfaceMomentType iType = m_SurfaceMomentTypes [i];
				if ((iType & combinedSurfaceMoments) != 0)
				{
					checkTypes.Add (iType);
				}
			}

			return checkTypes;
		}

		// since they stack, we can use single dictionary for both app-session-wide View record + surface moment view record
		private void CheckSurfaceMomentSessionViews(DialogConfig.SurfaceMomentType surfaceMomentType)
		{
			// Adds a zero counter for each flag of the argument not yet seen this session.
			// Existing counts are left as they are.
			for (int i = 0; i < m_SurfaceMomentTypes.Length; i++)
			{
				DialogConfig.SurfaceMomentType iType = m_SurfaceMomentTypes [i];
				if ((iType & surfaceMomentType) != 0)
				{
					if (m_SessionSurfaceMomentViews.ContainsKey (iType) == false)
					{
						m_SessionSurfaceMomentViews [iType] = 0;
					}
				}
			}
		}

		/// <summary>
		/// Returns 0 on an empty queue without touching the counters. Otherwise it adds the queue
		/// length to the flag's session counter, then shows the popups in the order they were
		/// chosen.
		/// </summary>
		private int ProcessPopupQueue(DialogConfig.SurfaceMomentType surfaceMomentType, Queue<UIDialogType>	popupQueue)
		{
			// show popups!
			int queueCount = popupQueue.Count;

			// popup processing
			if (queueCount == 0)
			{
				return 0;
			}

			// The flag came from the moment's own single flags, so CheckSurfaceMomentSessionViews
			// has already created its key.
			m_SessionSurfaceMomentViews [surfaceMomentType] += popupQueue.Count;

			while (popupQueue.Count > 0)
			{
				UIDialogType popupType = popupQueue.Dequeue ();
				ShowPopup (popupType, surfaceMomentType);
			}


			return queueCount;
		}

		/// <summary>
		/// Some types have their own creation paths. ChaseDialog does nothing here, although it has
		/// already been counted and its view data recorded. Any other type gets a generic queued
		/// popup.
		/// </summary>
		private void ShowPopup(UIDialogType dialogType , DialogConfig.SurfaceMomentType surfaceMomentType)
		{
			switch (dialogType)
			{
			case UIDialogType.MapRewardPopup:
				UIMapReward.TryToDisplayMapRewardPopup();
				break;

			case UIDialogType.ChaseDialog:
				break;

			case UIDialogType.ChaseCollectDialog:
				IChaseManager chaseManager = SubsystemContainerSingleton<GameSystems>.Get<IChaseManager> ();
				chaseManager.ShowCollectRewardPopup ();
				break;

			case UIDialogType.EASquared:
				CreateEASquaredPoup (surfaceMomentType);
				break;

			case UIDialogType.IAPGiftBundleConfirm:
				IIAPManager iapManager = SubsystemContainerSingleton<GameSystems>.Get<IIAPManager> ();
				// Only peeks; the gift list is passed on in the event. IsEligible has already
				// required it to be non-null.
				List<BundledGift> bundledGifts = iapManager.PeekNextBundledGift();

				ZEventSystem.Raise(new ShowIAPGiftConfirmationEvent(bundledGifts));
				break;

			case UIDialogType.ViralPopup:
				CreateViralGatePopup ();
				break;

			case UIDialogType.InterstitialAd:
			// Both types take the same interstitial path, with the ad location derived from the
			// moment.
			case UIDialogType.StarterPack:
				CreateInterstitialAd(surfaceMomentType);
				break;

			case UIDialogType.PushNoteEnable:
				CreateEnablePushNotesDialog ();
				break;

			case UIDialogType.OrangeThronePreround:
				CreateNewOrangeThroneEventDialog ();
				break;

			default:
				Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(dialogType);
				break;
			}
		}

		/// <summary>
		/// An entry passes when any one of its parameters passes. An entry with no parameters never
		/// passes.
		/// </summary>
		private bool TestEntry(DialogConfig.DialogEntry entry)
		{
			UIDialogType selectedType = entry.DialogType;
			for (int i = 0; i < entry.Parameters.Count; i++)
			{
				if (TestParameter (selectedType, entry.Parameters [i]))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Every condition must pass, and then the throttle must pass too. A parameter with no
		/// conditions depends only on its throttle.
		/// </summary>
		private bool TestParameter(UIDialogType dialogType, DialogConfig.DialogSurfaceParameter parameter)
		{
			// parameter must pass all tests
			for (int i = 0; i < parameter.Conditions.Count; i++)
			{
				if (TestCondition (dialogType, parameter.Conditions [i]) == false)
				{
					return false;
				}
			}

			return TestThrottle (dialogType, parameter.Throttle);
		}

		/// <summary>
		/// Checks a single condition. Condition types not handled here fail.
		/// </summary>
		private bool TestCondition(UIDialogType dialogType, DialogConfig.DialogSurfaceParameterCondition condition)
		{
			switch (condition.ConditionType)
			{
			case DialogConfig.SurfaceParameterConditionType.NoRequestsSentOverPeriod:
				// When no date is stored, the default is now, so a player who never sent a request
				// counts as 0 days. Days counts only whole days.
				DateTime lastAppRequestDate = zCurrentUser.instance.getDate("LastFacebookAppRequestTime", "yyyy-MM-ddTHH:mm:ssK", AppTime.Now, UserDataStore.LocalAndServer);
				int daysSinceLastRequest = AppTime.Now.Subtract(lastAppRequestDate).Days;

				return DialogConfig.Compare((int)condition.ConditionValue, daysSinceLastRequest, condition.ValueComparison);

			case DialogConfig.SurfaceParameterConditionType.BuildVersion:
				// current build must be outside of version range, except all (999.999.999)
				var requiredVersion = new Version(condition.ConditionString);
				var currentVersion = new Version(zApplication.GetPublicVersion());

				return DialogConfig.Compare(currentVersion, requiredVersion, condition.ValueComparison);

			case DialogConfig.SurfaceParameterConditionType.ConnectedToFacebook:
				bool isConnected = zCurrentUser.s_FacebookService != null && zCurrentUser.s_FacebookService.IsLoggedIn;
				// A value of 1 requires a logged-in Facebook service, and any other value requires
				// the opposite.
				bool requireConnect = ((int)condition.ConditionValue == 1);
				return (requireConnect == isConnected);

			case DialogConfig.SurfaceParameterConditionType.ConsecutiveWinCount:
				int winStreak = GetWinStreak ();
				// Passes when the streak is a positive multiple of the value. For example, with a
				// value of 3, streaks of 3 and 6 pass and a streak of 4 fails.
				int winningModifier = winStreak % (int)condition.ConditionValue;
				return winningModifier == 0 && winStreak > 0;

			case DialogConfig.SurfaceParameterConditionType.DialogViewCount:
				DialogSaveData dialogData = GetDialogPersistentData(dialogType);
				return DialogConfig.Compare(dialogData.ViewCount, (int)condition.ConditionValue, condition.ValueComparison);

			case DialogConfig.SurfaceParameterConditionType.MaxLevelCompleted:
				int currentLevel = GetMaxLevelCompleted ();
				return DialogConfig.Compare (currentLevel, (int)condition.ConditionValue, condition.ValueComparison);

			case DialogConfig.SurfaceParameterConditionType.Probability:
				// Random.Range with floats includes both ends. A value of 0.25 passes about a
				// quarter of the time, and a value of 1 always passes.
				return UnityEngine.Random.Range(0f, 1f) <= (float)condition.ConditionValue;

			case DialogConfig.SurfaceParameterConditionType.RequiredOnlineState:
				// Ignores ConditionValue and only asks whether the network is reachable.
				return DLCCache.IsNetworkAvailable();

			case DialogConfig.SurfaceParameterConditionType.SpenderStatus:
				bool isSpender = (zCurrentUser.instance.totalSpent > 0f);
				bool requireSpender = ((int)condition.ConditionValue == 1);
				return (requireSpender == isSpender);

			case DialogConfig.SurfaceParameterConditionType.NumberOfFacebookFriends:
				IFacebookManager fbManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager> ();

				// A missing Facebook manager counts as zero friends.
				int friendsCount = 0;
				if (fbManager != null) {
					friendsCount = fbManager.GetFriendCount();
				}

				return DialogConfig.Compare(friendsCount, (int)condition.ConditionValue, condition.ValueComparison);
					
			case DialogConfig.SurfaceParameterConditionType.NoParameters:
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks the parameter's throttle against the dialog's saved data or the player's
		/// progress. Throttle types not handled here fail.
		/// </summary>
		private bool TestThrottle(UIDialogType dialogType, DialogConfig.DialogSurfaceParameterThrottle throttle)
		{
			switch (throttle.ThrottleType)
			{
			case DialogConfig.SurfaceParameterThrottleType.SessionsSinceUpdate:
				DialogSaveData dialogData = GetDialogPersistentData(dialogType);
				// The counter is reset when the dialog is shown and when the app version changes.
				return dialogData.SessionsSinceVersionUpdate >= (int)throttle.ThrottleValue;

			case DialogConfig.SurfaceParameterThrottleType.PerDuration:
				DialogSaveData dialogData2 = GetDialogPersistentData(dialogType);
				// For example, a value of 24 needs LastViewedTime at or before now minus 86400
				// seconds. A never-viewed dialog stores 0.
				return dialogData2.LastViewedTime <= TimeManager.Instance.TimeInSeconds - ((int)(throttle.ThrottleValue * kHoursToSeconds));

			case DialogConfig.SurfaceParameterThrottleType.PerSessionCount:
				DialogSaveData dialogData3 = GetDialogPersistentData(dialogType);
				// The counter is raised once per Initialize and set back to 0 when the dialog is
				// chosen.
				return dialogData3.SessionsSinceLastViewed >= (int)throttle.ThrottleValue;

			case DialogConfig.SurfaceParameterThrottleType.WithinEndOfContent:
				IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();

				// Counts the levels left after the last completed one. For example, 100 levels
				// with last completed index 95 gives 99 - 95 = 4, which passes when the throttle
				// value is 4 or more.
				int totalLevelCount = playerProgress.GetTotalAvailableLevelCount() - 1;
				int lastCompletedLevelIndex = playerProgress.GetLastCompletedLevelIndex();
				int levelsLeft = totalLevelCount - lastCompletedLevelIndex;

				return levelsLeft <= (int)throttle.ThrottleValue;

			case DialogConfig.SurfaceParameterThrottleType.NoThrottle:
				return true;
			}

			return false;
		}

		/// <summary>
		/// Runtime checks made per dialog type. Any type without a case here returns false, so a
		/// configured type needs a case to ever be shown.
		/// </summary>
		private bool IsEligible(UIDialogType dialogType, DialogConfig.SurfaceMomentType surfaceMomentType)
		{
			switch (dialogType)
			{
			case UIDialogType.PushNoteEnable:
				return UINotificationReminder.HasEnabledNotifications() == false;

			case UIDialogType.ChaseDialog:
				IChaseManager chaseManager = SubsystemContainerSingleton<GameSystems>.Get<IChaseManager> ();
				return chaseManager.NewEventStarted;

			case UIDialogType.ChaseCollectDialog:
				IChaseManager chaseManager2 = SubsystemContainerSingleton<GameSystems>.Get<IChaseManager> ();
				return chaseManager2.HasAvailableReward;

			case UIDialogType.InterstitialAd:
			case UIDialogType.StarterPack:
				// Requires no interstitial kill switch and the ad manager allowing an interstitial
				// at the location mapped from this moment.
				return Singleton<leash.core.killswitches.KillSwitchManager>.Instance.IsKillSwitchPresent (KillSwitch.InterstitialAd) == false && zAdManager.instance.isInterstitialEnabled(GetAdLocationFromSurfaceMoment(surfaceMomentType));

			case UIDialogType.MapRewardPopup:
				return UIMapReward.HasAvailableMapRewards;

			case UIDialogType.SendInvites:
			// we've already popped up Invite Friends, and already have a chance to get one FB request.. this should be throttled now
			case UIDialogType.AskForLives:
				bool isNetworkAvailable = DLCCache.IsNetworkAvailable();
				bool isConnected = zCurrentUser.s_FacebookService != null && zCurrentUser.s_FacebookService.IsLoggedIn;
				return isNetworkAvailable && isConnected;

			case UIDialogType.SendEnergy:
				bool isNetworkAvailable2 = DLCCache.IsNetworkAvailable();
				bool isConnected2 = zCurrentUser.s_FacebookService != null && zCurrentUser.s_FacebookService.IsLoggedIn;
				// Adds the check that at least one friend is available for a request.
				return isNetworkAvailable2 && isConnected2 && UIInviteFriends.AnyFriendsAvailableForRequest();

			case UIDialogType.FacebookIncentive:
				return zCurrentUser.instance.IsOfAge && Singleton<leash.core.killswitches.KillSwitchManager>.Instance.IsKillSwitchPresent (KillSwitch.FACEBOOK) == false;

			case UIDialogType.PleaseRateDialog:
			{
				if (Singleton<leash.core.killswitches.KillSwitchManager>.Instance.IsKillSwitchPresent (KillSwitch.RateApp))
				{
					return false;
				}

				// Never shown again once the app has been reviewed.
				if (zCurrentUser.instance.getBool ("HasReviewedApp", false, UserDataStore.LocalAndServer))
				{
					return false;
				}

				string versionDeclinedReviewApp = zCurrentUser.instance.getString ("LastDeclinedReviewAppVersion", string.Empty, UserDataStore.LocalAndServer);
				// After a decline, shown again only when the bundle version differs from the
				// stored declined version.
				return versionDeclinedReviewApp.CompareTo (RenrobexPlugin.Instance.getBundleVersion ()) != 0;
			}

			case UIDialogType.EASquared:
				return zAdManager.instance != null && zAdManager.instance.CanShowVideoAd();

			case UIDialogType.IAPGiftBundleConfirm:
				IIAPManager iapManager = SubsystemContainerSingleton<GameSystems>.Get<IIAPManager> ();
				List<BundledGift> bundledGifts = iapManager.PeekNextBundledGift();
				// A non-null list passes, even when it is empty.
				return bundledGifts != null;

			case UIDialogType.ViralPopup:
				IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress> ();
				var viralChapter = playerProgress.GetCurrentActiveViralGateChapter();
				if (viralChapter != null && ChapterRuntime.GetViralGateBehavior() != ChapterRuntime.ViralGateBehavior.Off)
				{
					return true;
				}

				return false;

			case UIDialogType.OrangeThronePreround:
				IOrangeThroneSystem orangeThrone = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem> ();
				bool isOrangeThroneAvail = orangeThrone.IsActive () && orangeThrone.RequirementsMet ();
				if(isOrangeThroneAvail == false)
				{
					return false;
				}

				// Shown once per event ID. CreateNewOrangeThroneEventDialog stores the ID that
				// this line compares against.
				string lastLevel = zCurrentUser.instance.getString("LastOrangeThroneEventExperienced", string.Empty, UserDataStore.LocalAndServer);
				bool shouldShow = (lastLevel != orangeThrone.CurrentEventID.ToString ());

				if(shouldShow == false)
				{
					return false;
				}

				return true;

			}


			return false;
		}

		/// <summary>
		/// Finds the throttle range for the priority; without a range the test fails. A per-dialog
		/// override replaces both limits, and both counts must be strictly under their limits.
		/// </summary>
		private bool SurfaceMomentThrottleTest(UIDialogType dialogType, int priority, int surfaceMomentPopupsCount, int sessionPopupsCount, DialogConfig.SurfaceMomentEntry surfaceMomentEntry)
		{
			DialogConfig.PriorityRangeThrottle priorityRange = surfaceMomentEntry.GetPriorityRange(priority);
			if (priorityRange == null)
			{
				return false;
			}

			int perSessionLimit = priorityRange.PerSessionLimit;
			int perSurfaceMomentLimit = priorityRange.PerSurfaceMomentLimit;

			// see if there's an override
			DialogConfig.DialogSurfaceMomentOverride dialogOverride = priorityRange.GetDialogOverride(dialogType);
			if (dialogOverride != null)
			{
				perSessionLimit = dialogOverride.PerSessionLimit;
				perSurfaceMomentLimit = dialogOverride.PerSurfaceMomentLimit;
			}

			return sessionPopupsCount < perSessionLimit && surfaceMomentPopupsCount < perSurfaceMomentLimit;
		}
		#region algorithm specific
		/// <summary>
		/// Binds the save object, then builds the union of configured types and types already
		/// saved. Every one of them gets a record, created if missing, and is advanced by one
		/// session.
		/// </summary>
		private void InitializePersistentData(DialogManagerSaveData persistentData)
		{
			m_SavedData = persistentData;

			// make sure we update all values we know about
			HashSet<UIDialogType> cachedDialogTypes = new HashSet<UIDialogType>();

			// make sure we have saves for any preconfigured entries
			for(int i = 0; i < Config.DialogEntries.Count; i++)
			{
				cachedDialogTypes.Add(Config.DialogEntries[i].DialogType);
			}

			// also may have values from a type that's no longer configured. add prior saves in case we need to worry about them in the future.
			for (int i = 0; i < PersistentData.DialogSaves.Count; i++)
			{
				cachedDialogTypes.Add((UIDialogType)PersistentData.DialogSaves[i].DialogType);
			}

			// iterate through so we can check them for versioning
			foreach (UIDialogType cachedDialogType in cachedDialogTypes)
			{
				DialogSaveData saveData = GetDialogPersistentData(cachedDialogType);

				string currentAppVersion = RenrobexPlugin.Instance.getBundleVersion();
				// After a version change the counter is set to 0 and then raised below, so it ends
				// at 1.
				if (saveData.AppVersion.CompareTo(currentAppVersion) != 0)
				{
					saveData.AppVersion = currentAppVersion;
					saveData.SessionsSinceVersionUpdate = 0;
				}

				++saveData.SessionsSinceLastViewed;
				++saveData.SessionsSinceVersionUpdate;
			}
		}

		/// <summary>
		/// Find-or-create: callers never get null, and every lookup of a new type adds a record to
		/// the save list.
		/// </summary>
		private DialogSaveData GetDialogPersistentData(UIDialogType dialogType)
		{
			int dialogTypeIndex = (int)dialogType;
			DialogSaveData saveData = m_SavedData.DialogSaves.Find(data => data.DialogType == dialogTypeIndex);

			if (saveData == null)
			{
				saveData = CreateNewDialogPersistentData(dialogTypeIndex);
				saveData.DialogType = dialogTypeIndex;
				m_SavedData.DialogSaves.Add(saveData);
			}

			return saveData;
		}

		/// <summary>
		/// A new record starts with zero counters and the current bundle version, so
		/// InitializePersistentData sees no version change for it.
		/// </summary>
		private DialogSaveData CreateNewDialogPersistentData(int dialogTypeIndex)
		{
			DialogSaveData newSaveData = new DialogSaveData();
			newSaveData.DialogType = dialogTypeIndex;
			newSaveData.SessionsSinceLastViewed = 0;
			newSaveData.LastViewedTime = 0;
			newSaveData.ViewCount = 0;
			newSaveData.MaxLevelWhenShown = 0;
			newSaveData.SessionsSinceVersionUpdate = 0;
			newSaveData.AppVersion = RenrobexPlugin.Instance.getBundleVersion();

			return newSaveData;
		}

		/// <summary>
		/// Updates the dialog persistent data.
		/// Note: be sure to call this only after ensuring dialog passed tests
		/// </summary>
		/// <param name="dialogType">Dialog type.</param>
		private void UpdateDialogPersistentData(UIDialogType dialogType)
		{
			// Marks the dialog as just viewed: clears both session counters, raises the view
			// count, and stamps the time and the level index.
			DialogSaveData saveData = GetDialogPersistentData(dialogType);
			saveData.SessionsSinceLastViewed = 0;
			saveData.SessionsSinceVersionUpdate = 0;
			++saveData.ViewCount;
			saveData.LastViewedTime = TimeManager.Instance.TimeInSeconds;
			saveData.MaxLevelWhenShown = GetMaxLevelCompleted ();
		}

		/// <summary>
		/// The last completed level index, used by the MaxLevelCompleted condition and stored as
		/// MaxLevelWhenShown.
		/// </summary>
		private int GetMaxLevelCompleted ()
		{
			IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
			return playerProgress.GetLastCompletedLevelIndex();
		}

		/// <summary>
		/// The winning streak taken from the round history, read by the ConsecutiveWinCount
		/// condition.
		/// </summary>
		private int GetWinStreak ()
		{
			IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress> ();
			return playerProgress.RoundHistory.GetWinningStreak ();
		}

		#endregion

		#region popup creators
		/// <summary>
		/// Raises a video-ad event only for three moments, each needing the matching reward type.
		/// Any other combination shows nothing, although the popup has already been counted.
		/// </summary>
		private void CreateEASquaredPoup(DialogConfig.SurfaceMomentType surfaceMomentType)
		{
			VideoAdType vidAdType = zAdManager.GetVideoAdRewardType ();
			switch (surfaceMomentType)
			{
			case DialogConfig.SurfaceMomentType.RoundLoss:
				if (vidAdType == VideoAdType.TileDrop)
				{
					ZEventSystem.Raise (new ShowVideoAd(null, vidAdType, AdLocation.RoundEnd, false));
				}
				break;

			case DialogConfig.SurfaceMomentType.CanceledCoinPurchase:
				if (vidAdType == VideoAdType.Coin)
				{
					ZEventSystem.Raise (new ShowVideoAd(null, vidAdType, AdLocation.CoinStore, false));
				}
				break;

			case DialogConfig.SurfaceMomentType.OutOfEnergy:
				if (vidAdType == VideoAdType.Energy)
				{
					ZEventSystem.Raise (new ShowVideoAd(null, vidAdType, AdLocation.NoMoreLives, false));
				}
				break;
			}
		}

		/// <summary>
		/// Used for both the eligibility check and the ad load, so both ask about the same
		/// location. Any unlisted flag maps to APP_LOAD.
		/// </summary>
		private InterstitialAdLocation GetAdLocationFromSurfaceMoment(DialogConfig.SurfaceMomentType surfaceMomentType)
		{
			switch (surfaceMomentType)
			{
			case DialogConfig.SurfaceMomentType.RoundLoss:
				return InterstitialAdLocation.ROUND_LOSE;

			case DialogConfig.SurfaceMomentType.RoundWin:
				return InterstitialAdLocation.ROUND_WIN;

			case DialogConfig.SurfaceMomentType.OutOfEnergy:
				return InterstitialAdLocation.OUT_OF_ENERGY;

			case DialogConfig.SurfaceMomentType.CanceledCoinPurchase:
				return InterstitialAdLocation.TRANSACTIONS_DIALOG;

			default:
				return InterstitialAdLocation.APP_LOAD;
			}
		}

		private void CreateInterstitialAd(DialogConfig.SurfaceMomentType surfaceMomentType)
		{
			zAdManager.instance.LoadInterstitialAd (GetAdLocationFromSurfaceMoment(surfaceMomentType));
		}

		/// <summary>
		/// A two-button dialog: "No" only logs the answer, while "Yes" registers for push
		/// notifications and then logs.
		/// </summary>
		private void CreateEnablePushNotesDialog()
		{
			GameObject dialog = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.SmallTwoButtonDialog);
			ScreenDialog screenDialog = dialog.GetComponent<ScreenDialog>();

			string title = PetsLocalization.Get("strings", "#PromptNotifyTitle");
			string body = PetsLocalization.Get("strings", "#PromptNotifyDefault");

			ScreenDialog.ButtonOption[] options = new ScreenDialog.ButtonOption[]
			{
				new ScreenDialog.ButtonOption { 
					m_ButtonOption = "#PromptNotify_No",
					m_Action = delegate {
						AnalyticsService.LogEvent_PNPrompt("No");
					}
				},
				new ScreenDialog.ButtonOption { 
					m_ButtonOption = "#PromptNotify_Yes",
					m_Action = delegate {
						ZPushNotifications.Register();
						AnalyticsService.LogEvent_PNPrompt("Yes");
					}
				}
			};

			screenDialog.Init(title, body, options);
		}

		/// <summary>
		/// Stores the event ID before showing the dialog, so IsEligible rejects the same event
		/// afterwards.
		/// </summary>
		private void CreateNewOrangeThroneEventDialog()
		{
			IOrangeThroneSystem orangeThrone = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem> ();
			zCurrentUser.instance.setString ("LastOrangeThroneEventExperienced", orangeThrone.CurrentEventID.ToString (), UserDataStore.LocalAndServer);
			UIOrangeThronePreround.ShowOrangeThroneDialog (UIOrangeThronePreround.OrangeThronePreroundMode.NewEvent);
		}

		/// <summary>
		/// Setup runs only when the created popup has the component, using the last completed level
		/// index.
		/// </summary>
		private void CreateViralGatePopup()
		{
			GameObject popup = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.ViralPopup);
			ViralGatePopup viralGatePopup = popup.GetComponent<ViralGatePopup>();

			IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
			if (viralGatePopup != null)
			{
				viralGatePopup.Setup(playerProgress.GetLastCompletedLevelIndex());
			}
		}

		#endregion

	}
}
