/*
 * Keeps a player's recent round results in two stores. A capped list of round entries is held as
 * JSON under the RoundOverHistory user key. It is loaded on first access, rewritten after every
 * added round, and walked from the newest entry back for streak queries. Per-level win and fail
 * counters are integer lists indexed by level, read and written with the LocalAndServer store
 * option. Each counter update also appends a success or fail record to a player game log capped at
 * 100.
 */
using System.Collections;
using System.Collections.Generic;
using Procurios.Public;
using leash.core.logging;
using leash.core.time;

namespace leash.game.progress
{
    public class RoundHistoryTracker
    {
        /// <summary>
        /// Static, so every tracker instance shares one emitter, exposed through Log.
        /// </summary>
        private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Game, "RoundHistoryTracker");

        #region LogEmitter
        private static LogEmitter Log
        {
            get
            {
                return s_LogEmitter;
            }
        }
        #endregion //LogEmitter

        /// <summary>
        /// Picks which result ends a streak count in GetGameHistoryStreak: Losing stops at the
        /// first completed round, Winning at the first uncompleted one.
        /// </summary>
        enum StreakType
        {
            Winning,
            Losing,
        }

        #region Private Members
        /// <summary>
        /// Null until RoundHistory first loads it; after that this instance keeps the cached list
        /// and does not re-read the stored string.
        /// </summary>
        private ArrayList m_RoundHistory;
        #endregion //Private Members

        #region Private Properties
        private ArrayList RoundHistory
        {
            get
            {
                // Loads only once. An absent or empty string, or JSON that doesn't decode to an
                // ArrayList, leaves the field null, and the check below then gives a fresh empty
                // list.
                if (m_RoundHistory == null)
                {
                    string roundHistoryString = ZUserKeys.GetString("RoundOverHistory", string.Empty);
                    if (!string.IsNullOrEmpty(roundHistoryString))
                    {
                        m_RoundHistory = JSON.JsonDecode(roundHistoryString) as ArrayList;
                    }

                    //verify if history is valid and if not, create a new array list
                    if (m_RoundHistory == null)
                    {
                        m_RoundHistory = new ArrayList();
                    }
                }
                return m_RoundHistory;
            }
        }
        #endregion //Private Properties

        #region Public Methods
        public void AddRoundEntry(int levelIndex, int chapterIndex, int questIndex, bool completed, int score, float stars, int purchasedCents)
        {
            //trim history
            if (RoundHistory.Count >= 100)
            {
                // Leaves 99 entries so the list holds at most 100 after the add. With 100 stored,
                // 100 - 100 + 1 = 1 is removed; a stored list of 105 loses its 6 oldest at once.
                RoundHistory.RemoveRange(0, RoundHistory.Count - 100 + 1);
            }

            //create entry
            Hashtable entry = new Hashtable();
            entry.Add("Level", levelIndex);
            entry.Add("Chapter", chapterIndex);
            entry.Add("Quest", questIndex);
            entry.Add("Completed", completed);
            entry.Add("Score", score);
            entry.Add("Stars", stars);
            entry.Add("PurchaseCents", purchasedCents);

            //add to history
            RoundHistory.Add(entry);

            //serialize history
            string roundHistory = JSON.JsonEncode(RoundHistory, false);
            // The whole list is re-encoded after each entry. If encoding gives null or an empty
            // string, the saved value stays as it was while the in-memory list keeps the new
            // entry.
            if (!string.IsNullOrEmpty(roundHistory))
            {
                ZUserKeys.SetString("RoundOverHistory", roundHistory);
            }
        }
        public int GetLosingStreak()
        {
            return GetGameHistoryStreak(StreakType.Losing);
        }
        public int GetWinningStreak()
        {
            return GetGameHistoryStreak(StreakType.Winning);
        }
        /// <summary>
        /// Counts consecutive entries from the newest backward until one breaks the streak. With
        /// win, lose, lose (oldest first), the losing streak is 2 and the winning streak 0; an
        /// empty history gives 0.
        /// </summary>
        private int GetGameHistoryStreak(StreakType streakType)
        {
            int streakCount = 0;

            for (int i = RoundHistory.Count - 1; i >= 0; i--)
            {
                Hashtable entry = RoundHistory[i] as Hashtable;
                if ((bool)entry["Completed"] == (streakType == StreakType.Losing))
                {
                    break;
                }

                streakCount++;
            }

            return streakCount;
        }

        /// <summary>
        /// Some levels are randomly generated - so the goal/objective can seem impossible.
        /// These values are used to detect when a player is stuck.
        /// </summary>
        public void AddWinToLevelIndex(int levelIndex)
        {
            // Explicitly use true, since this counter is only incremented upon round victory.
            IncrementLevelIndexCounterFromKey("CumulativeLevelWins", levelIndex, true);
        }
        public void AddFailToLevelIndex(int levelIndex)
        {
            // Explicitly use false, since this counter is only incremented upon round failure.
            IncrementLevelIndexCounterFromKey("CumulativeLevelFails", levelIndex, false);
        }
        /// <summary>
        /// Reads the list under key, updates it and writes it back, then saves one game log record.
        /// goalAchieved only sets that record's result, not which counter changes.
        /// </summary>
        public void IncrementLevelIndexCounterFromKey(string key, int levelIndex, bool goalAchieved)
        {
            List<int> listValue = zCurrentUser.instance.getListInt(key, UserDataStore.LocalAndServer);
            UpdateLevelIndexCounter(listValue, levelIndex);
            zCurrentUser.instance.setListInt(key, listValue, UserDataStore.LocalAndServer);
            SavePlayerGameLog(goalAchieved);
        }

        /// <summary>
        /// Negative indexes are ignored. An index past the end pads the missing levels with zeros,
        /// then appends 1; list [2] with levelIndex 3 becomes [2, 0, 0, 1].
        /// </summary>
        private void UpdateLevelIndexCounter(List<int> list, int levelIndex)
        {
            if (levelIndex >= 0)
            {
                if (levelIndex < list.Count)
                {
                    list[levelIndex] = list[levelIndex] + 1;
                }
                else
                {
                    while (list.Count < levelIndex)
                    {
                        list.Add(0);
                    }
                    list.Add(1);
                }
            }
        }
        /// <summary>
        /// Record Id is the NumPuzzleRoundsPlayed value, 0 if unset, and Time is AppTime.Now in
        /// ticks. After the add only the newest 100 are kept, so a log of 101 loses its oldest
        /// record.
        /// </summary>
        private static void SavePlayerGameLog( bool goalAchieved )
        {
            //Create the new PlayerGameLog and fill it with data
            com.ea.pets.model.proto.PlayerGameLog gameLog = new com.ea.pets.model.proto.PlayerGameLog();
            gameLog.Id = zCurrentUser.instance.getInt("NumPuzzleRoundsPlayed", 0, UserDataStore.LocalAndServer).ToString();
            PlayerGameLogResult logResult = goalAchieved ? PlayerGameLogResult.Success : PlayerGameLogResult.Fail;
            gameLog.Result = (int)logResult;
            gameLog.Time = AppTime.Now.Ticks;

            //Get the game history list, add in the new PlayerGameLog and then clip it at its maximum size
            List<com.ea.pets.model.proto.PlayerGameLog> gameHistory = zCurrentUser.instance.GetPlayerGameLog();
            gameHistory.Add(gameLog);                
            if(gameHistory.Count > 100)
            {
                gameHistory.RemoveRange(0, gameHistory.Count - 100);
            }

            zCurrentUser.instance.SetPlayerGameLog(gameHistory);
        }
        #endregion //Public Methods
    }
}
