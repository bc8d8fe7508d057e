using System;
using System.Collections;
using System.Collections.Generic;
using com.ea.pets.model.proto;
using leash.core.facebook;
using leash.core.logging;
using leash.core.network;
using leash.core.subsystems;
using leash.game.progress;

namespace leash.game.scores {

  /*
    This high score data is admittedly a bit confusing due to the history of how the CAT levels were implemented.
    We keep our high score data per SCORABLE level. In ChasingCarrots, there are extra "scorable" levels that actually pass the
    scoring data onto parent levels. That's what all this "tuning index" stuff is doing. We convert the old
    chasing carrots tuning indices into the correct overall level index for each score. Then everything is consistent.
    There are three methods for getting the scoring data.

    GetUsersAtLevel()
      This will return ALL of the users who scored at a particular level. The friend manager sorts the player's friends
      intelligently, so that when you request a subset of that list, you get the most best friends first. This is mostly
      used by the map to render the avatars.
    GetHighScoresForLevel()
      This will return ALL of the users who scored at a particular level, but sorted by score, not best friend. This
      is used by the map to show the scores at the bottom of the screen.
    GetScoreForUser()
      This returns the scores for a certain user (normally just the current user).
  */
  internal class ScoreManager : ISubsystem, IScoreManager {
    private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Service, "ScoreManager");
    private IFacebookManager m_Facebook;

    private PlayerScoresResponse m_MostRecentSuccessfulResponse;

    public event Action Updated;

    /** { userid -> [score for level0, score for level1, ... score for level_max_index] } */
    private Dictionary<string, List<int>> m_CurrentScoresByUserID = new Dictionary<string, List<int>>();
    /// <summary>
    /// The New collections are scratch buffers. Parsing fills them, and HandleResponse swaps them
    /// with Current. After the swap they hold the cleared old Current, so every parse starts from
    /// empty.
    /// </summary>
    private Dictionary<string, List<int>> m_NewScoresByUserID = new Dictionary<string, List<int>>();

    /** [ScoredLevel1, ScoredLevel2, ...] */
    private List<OrangeThroneProgressEntry> m_CurrentOrangeThroneProgressByUserID = new List<OrangeThroneProgressEntry>();
    private List<OrangeThroneProgressEntry> m_NewOrangeThroneProgressByUserID = new List<OrangeThroneProgressEntry>();

    /** [ScoredLevel1, ScoredLevel2, ...] */
    private List<LevelHighScores> m_CurrentScoresByLevel = new List<LevelHighScores>();
    private List<LevelHighScores> m_NewScoresByLevel = new List<LevelHighScores>();

    private readonly ZEventBank m_EventBank = new ZEventBank();

    private LogEmitter Log {
      get { return s_Log; }
    }

    public ScoreManager() {
    }

    public Type[] GetDependencies() {
      return new Type[]{
        typeof(IFacebookManager),
      };
    }

    public IEnumerator Initialize(SubsystemContainer container) {
      m_Facebook = container.Get<IFacebookManager>();
      m_Facebook.Updated += HandleFacebookUpdated;

      m_EventBank.Add(
        ZEventBank.Listener<ProgressRoundOverCalculated>(OnProgressUpdated),
        //Because of the catbytes potential last second move, don't update the map level map (and resulting Caretaker)
        //until we click into the map. It looks weird to have the potential drop visibly move the player back a round
        ZEventBank.Listener<OrangeThroneSystemInitializedEvent>(RefilterPlayerScores),
        ZEventBank.Listener<OrangeThroneNewEventEnteredEvent>(RefilterPlayerScores)
      );

      yield return InitializeResult.Success;
    }

    public void Shutdown() {
      m_Facebook.Updated -= HandleFacebookUpdated;
      m_EventBank.RemoveAll();
    }

    public void GetUsersAtLevel(int levelIndex, ICollection<string> userIds) {
      if (userIds == null) {
        return;
      }

      lock (m_CurrentScoresByUserID) {
        foreach (KeyValuePair<string, List<int>> pair in m_CurrentScoresByUserID) {
          // A score list's length is one past the last level with a positive score. Example:
          // scores on levels 0..4 give Count 5, so that user is listed at levelIndex 5.
          if (pair.Value.Count == levelIndex) {
            userIds.Add(pair.Key);
          }
        }
      }
    }

    /// <summary>
    /// Entries are already sorted highest score first. max caps how many are added, and a level
    /// past the known ones adds nothing.
    /// </summary>
    public void GetHighScoresForLevel(int levelIndex, ICollection<HighScoreEntry> scores, int max = int.MaxValue) {
      lock (m_CurrentScoresByLevel) {
        if (m_CurrentScoresByLevel.Count <= levelIndex) {
          return;
        }

        LevelHighScores levelScores = m_CurrentScoresByLevel[levelIndex];
        List<HighScoreEntry> entries = levelScores.ScoreEntries;
        for (int i = 0, count = entries.Count; i < count && i < max; i++) {
          HighScoreEntry entry = entries[i];
          scores.Add(entry);
        }
      }
    }

    public int GetHighScoresCountForLevel(int levelIndex) {
      lock (m_CurrentScoresByLevel) {
        if (m_CurrentScoresByLevel.Count <= levelIndex) {
          return 0;
        }

        LevelHighScores levelScores = m_CurrentScoresByLevel[levelIndex];
        return levelScores.ScoreEntries.Count;
      }
    }

    /// <summary>
    /// Returns the zero-based position in descending score order, or -1 when the level or the user
    /// is absent.
    /// </summary>
    public int GetRankForUser(int levelIndex, string userId) {
      lock (m_CurrentScoresByLevel) {
        if (m_CurrentScoresByLevel.Count > levelIndex) {
          LevelHighScores levelScores = m_CurrentScoresByLevel[levelIndex];
          List<HighScoreEntry> entries = levelScores.ScoreEntries;
          for (int i = 0, count = entries.Count; i < count; i++) {
            if (entries[i].UserId == userId) {
              return i;
            }
          }
        }
      }
      return -1;
    }

    /// <summary>
    /// Returns 0 for a null or unknown user and for an index out of range. 0 also means the user
    /// has no score on that level.
    /// </summary>
    public int GetScoreForUser(int levelIndex, string userId) {
      if (userId == null) {
        return 0;
      }

      lock (m_CurrentScoresByUserID) {
        List<int> scores;
        if (m_CurrentScoresByUserID.TryGetValue(userId, out scores) && levelIndex >= 0 && levelIndex < scores.Count) {
          return scores[levelIndex];
        }
      }
      return 0;
    }

    public int GetMapLevelNumberForUser(string userId) {
      if (userId == null) {
        return 0;
      }

      lock (m_CurrentScoresByUserID) {
        List<int> scores;
        if (!m_CurrentScoresByUserID.TryGetValue(userId, out scores)) {
          return 0;
        }

        // Gives a 1-based map number one past the list length. Example: Count 5 gives 6.
        return scores.Count + 1;
      }
    }

    /// <summary>
    /// Entries come out in ascending AccumulatedCarrots order, following the sort in
    /// ParseNewScoreDataFromResponse.
    /// </summary>
    public void GetFriendOrangeThroneProgress(ICollection<OrangeThroneProgressEntry> orangeThroneProgressCollection, int max = int.MaxValue) {
      lock (m_CurrentOrangeThroneProgressByUserID) {
        for (int i = 0, count = m_CurrentOrangeThroneProgressByUserID.Count; i < count && i < max; i++) {
          orangeThroneProgressCollection.Add(m_CurrentOrangeThroneProgressByUserID[i]);
        }
      }
    }

    /// <summary>
    /// Only a successful Facebook update sends a request. The request carries the friend ids the
    /// manager fills in.
    /// </summary>
    private void HandleFacebookUpdated(UpdateResult result) {
      if (!result.Success) {
        return;
      }

      //Query the server for the leaderboard data
      PlayerScoresRequest request = new PlayerScoresRequest();
      result.Manager.GetFriends(request.UserIds);

      leash.core.network.LeaderboardResource.Instance.RetrieveScores(request, HandleLeaderboardResponse);
    }

    /// <summary>
    /// Every early return keeps the previous scores. Updated fires only after a successful swap.
    /// </summary>
    private void HandleLeaderboardResponse(HTTPResponse response, PlayerScoresResponse data) {
      if (response == null) {
        Log.Warning("HandleLeaderboardResponse", "No response for RetrieveFriendHighScoresCallback");
        return;
      }

      if (response.Error != null) {
        Log.Warning("HandleLeaderboardResponse", "Call to getFriendsHighScores failed with error message: {0}", response.Error);
        return;
      }

      if (!response.IsSuccess) {
        return;
      }

      if (data == null) {
        Log.Warning("HandleLeaderboardResponse", "PlayerScoresResponse data is null");
        return;
      }

      // Cached so Orange Throne events can refilter it without a new request.
      m_MostRecentSuccessfulResponse = data;
      HandleResponse(data);

      if (Updated != null) {
        Updated();
      }
    }

    private void HandleResponse(PlayerScoresResponse data) {
      // Parses into the New buffers outside the locks, so readers keep seeing the previous data
      // until the swap.
      ParseNewScoreDataFromResponse(data);

      // Locks are taken by-user first, then by-level, the same order as in
      // UpdateCurrentUserProgress. Keep that order.
      lock (m_CurrentScoresByUserID) {
        lock (m_CurrentScoresByLevel) {

          // Clearing before the swap leaves an empty buffer for the next parse.
          // ParseNewScoreDataForUser calls Dictionary.Add, which would throw on a user id left
          // over.
          m_CurrentScoresByUserID.Clear();
          Dictionary<string, List<int>> scoresByLevelsSwap = m_CurrentScoresByUserID;
          m_CurrentScoresByUserID = m_NewScoresByUserID;
          m_NewScoresByUserID = scoresByLevelsSwap;


          m_CurrentScoresByLevel.Clear();
          List<LevelHighScores> scoresSwap = m_CurrentScoresByLevel;
          m_CurrentScoresByLevel = m_NewScoresByLevel;
          m_NewScoresByLevel = scoresSwap;

          m_CurrentOrangeThroneProgressByUserID.Clear();
          List<OrangeThroneProgressEntry> orangeThroneProgressSwap = m_CurrentOrangeThroneProgressByUserID;
          m_CurrentOrangeThroneProgressByUserID = m_NewOrangeThroneProgressByUserID;
          m_NewOrangeThroneProgressByUserID = orangeThroneProgressSwap;
        }
      }

      // Replaces the current user's server scores with local progress so recent plays show at
      // once.
      UpdateCurrentUserProgress();
    }

    private void ParseNewScoreDataFromResponse(PlayerScoresResponse response) {
      for (int i = 0; i < response.PlayerScoresDTO.Count; i++) {
        PlayerScoresDTO scoreData = response.PlayerScoresDTO[i];
        ParseNewScoreDataForUser(scoreData);
      }

      SortScores(m_NewScoresByLevel);

      m_NewOrangeThroneProgressByUserID.Sort(((a, b) => a.AccumulatedCarrots.CompareTo(b.AccumulatedCarrots)));
    }

    private void SortScores(List<LevelHighScores> scores) {
      for (int i = 0; i < scores.Count; i++) {
        LevelHighScores levelScores = scores[i];
        // Sorts highest score first. Example: comparing 900 with 1200 gives 300, so 1200 comes
        // first.
        levelScores.ScoreEntries.Sort((x, y) => y.Score - x.Score);
      }
    }

    /// <summary>
    /// Builds one user's per-level scores from the legacy list and then from progress, keeping the
    /// higher value per level.
    /// </summary>
    private void ParseNewScoreDataForUser(PlayerScoresDTO scoreData) {
      List<int> scores = new List<int>();

      //The server still uses the "old" format of high scores, with a list of scores for each level ONLY, no extra info
      ParseLegacyScoreList(scoreData.LevelHighScores, scores);

      ParsePlayerProgress(scoreData.PlayerProgress, scores);

      OrangeThroneSaveData orangeThrone = scoreData.PlayerProgress != null ? scoreData.PlayerProgress.OrangeThrone : null;
      IOrangeThroneSystem orangeThroneSystem = GameSystems.Get<IOrangeThroneSystem>();

      // Orange Throne entries are added only when both the save data and the system exist. The
      // user's level scores are added either way.
      if (orangeThrone != null && orangeThroneSystem != null) {
        //Only include points for Orange Throne if it was earned in the current event that we're
        //in right now. Otherwise just count the points
        bool shouldCountPointsForOrangeThrone = false;

        // With no current event, a friend counts when their event or their last completed event
        // matches the player's saved event. Otherwise the player must be in the most recent event,
        // and the friend's active event (or last completed one, if none is active) must match.
        if (orangeThroneSystem.CurrentEventID == 0L) {
          if (orangeThrone.EventID == orangeThroneSystem.SavedEventID ||
              orangeThrone.PreviouslyCompletedEventID == orangeThroneSystem.SavedEventID) {
            shouldCountPointsForOrangeThrone = true;
          }
        } else {
          long playerCurEventID = orangeThroneSystem.SavedEventID;
          if (playerCurEventID != 0 && playerCurEventID == orangeThroneSystem.MostRecentEventID) {
            long userCurEventID = orangeThrone.EventID;
            if (userCurEventID == 0) {
              userCurEventID = orangeThrone.PreviouslyCompletedEventID;
            }

            if (userCurEventID == playerCurEventID) {
              shouldCountPointsForOrangeThrone = true;
            }
          }
        }

        if (shouldCountPointsForOrangeThrone) {
          m_NewOrangeThroneProgressByUserID.Add(new OrangeThroneProgressEntry(scoreData.UserId, orangeThrone.AccumulatedCarrots, orangeThrone.HasDefeatedSnowball));
        }
      }

      // Dictionary.Add throws if one response holds the same user id twice.
      m_NewScoresByUserID.Add(scoreData.UserId, scores);

      UpdateScoresByLevels(m_NewScoresByLevel, scoreData.UserId, scores);
    }

    private void ParseLegacyScoreList(List<int> legacyScoreList, List<int> destination) {
      for (int i = 0; i < legacyScoreList.Count; i++) {
        int score = legacyScoreList[i];
        // Zero scores are skipped, so they never lengthen the list.
        if (score > 0) { //No point in saving 0s
          //Convert legacy ChasingCarrots index to final CHASINGCARROTS game index
          int levelIndex = PlayerProgressTools.GetLevelIndexFromOldTuningIndex(i);
          // A negative index means the legacy slot maps to no level, so the score is dropped.
          if (levelIndex >= 0) {
            UpdateLevelScore(destination, levelIndex, score);
          }
        }
      }
    }

    private void ParsePlayerProgress(PlayerProgressSaveData saveData, List<int> destination) {
      if (saveData != null) {
        // index runs across chapters as the overall level index. Example: after a 3-level chapter
        // 0, chapter 1's first level is index 3. It advances even for unscored levels.
        int index = 0;
        for (int i = 0; i < saveData.Chapters.Count; i++) {
          ChapterSaveData chapterSaveData = saveData.Chapters[i];
          for (int j = 0; j < chapterSaveData.Levels.Count; j++) {
            LevelSaveData levelData = chapterSaveData.Levels[j];
            if (levelData.Scores > 0) {
              UpdateLevelScore(destination, index, levelData.Scores);
            }
            index++;
          }
        }
      }
    }

    private void UpdateScoresByLevels(List<LevelHighScores> scoresByLevels, string userID, List<int> scores) {
      // Pads so every scored index has a bucket. Buckets only grow and never shrink.
      while (scoresByLevels.Count < scores.Count) {
        scoresByLevels.Add(new LevelHighScores());
      }

      for (int i = 0; i < scores.Count; i++) {
        int score = scores[i];
        if (score > 0) { //No point in saving 0s
          HighScoreEntry newEntry = new HighScoreEntry(userID, score);
          List<HighScoreEntry> highScoreEntries = scoresByLevels[i].ScoreEntries;
          bool shouldAdd = true;
          // Replaces this user's existing entry, so each user appears at most once per level.
          for (int j = 0; j < highScoreEntries.Count; j++) {
            if (highScoreEntries[j].UserId == userID) {
              highScoreEntries[j] = newEntry;
              shouldAdd = false;
              break;
            }
          }

          if (shouldAdd) {
            highScoreEntries.Add(newEntry);
          }
        }
      }
    }

    private void UpdateLevelScore(List<int> levelScores, int levelIndex, int score) {
      // Pads with zeros up to the index. Example: index 3 on an empty list gives [0,0,0,score].
      while (levelScores.Count <= levelIndex) {
        levelScores.Add(0);
      }

      levelScores[levelIndex] = Math.Max(levelScores[levelIndex], score);
    }

    /** Push anything done locally in the last few minutes up so that we can show it in the leaderboard */
    private void UpdateCurrentUserProgress() {
      lock (m_CurrentScoresByUserID) {
        lock (m_CurrentScoresByLevel) {

          User current = GameSystems.Get<IFacebookManager>().LoggedInUser;
          if (current != null) {
            List<int> scores = null;

            string curUserID = current.Id;
            PlayerStateDTO playerStateDTO = zCurrentUser.instance.GetPlayerStateDTO();
            if (!m_CurrentScoresByUserID.TryGetValue(curUserID, out scores)) {
              scores = new List<int>();
            } else {
              scores.Clear();
            }

            ParsePlayerProgress(playerStateDTO.PlayerProgress, scores);

            m_CurrentScoresByUserID[curUserID] = scores;
            UpdateScoresByLevels(m_CurrentScoresByLevel, curUserID, scores);
            SortScores(m_CurrentScoresByLevel);
          }
        }
      }
    }

    /// <summary>
    /// A finished round refreshes the local user's entries without a network call.
    /// </summary>
    private void OnProgressUpdated(ZGameEvent e) {
      UpdateCurrentUserProgress();
    }

    /// <summary>
    /// Reparses the cached response because the Orange Throne event ids decide which entries count.
    /// </summary>
    private void RefilterPlayerScores(ZGameEvent e) {
      if (m_MostRecentSuccessfulResponse != null) {
        HandleResponse(m_MostRecentSuccessfulResponse);
      }
    }
  }
}
