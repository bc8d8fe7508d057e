/*
 * Combines two saved player states into a new PlayerStateDTO field by field, with a separate rule
 * for each field. Level progress and per-position int lists take maximums, string lists take a
 * union, and game logs are interleaved by time with expiry and a cap. Powerup inventories stored
 * as JSON merge by index, and several single-value fields prefer b when b holds a usable value.
 * MergeAB is the entry point, but each helper is public and works alone.
 * MergeDialogManagerSaveData removes entries from b's list, so it changes its input.
 */
using System;
using System.Collections.Generic;
using com.ea.pets.model.proto;
using leash.core.logging;
using leash.core.time;
using leash.game.progress;

public static class MergeUserGameState
{
    /// <summary>
    /// Logs older than this many whole days, counted by the truncating TimeSpan.Days, are dropped;
    /// an entry 7 days and 23 hours old still passes.
    /// </summary>
    public const int kGameLogExpirationDays = 7;
    public const int kGameLogRecordCap = 100;

    private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service, "MergeUserGameState");
    private static LogEmitter Log { get { return s_LogEmitter; } }

    public static PlayerStateDTO MergeAB(PlayerStateDTO a, PlayerStateDTO b)
    {
        var merged = new PlayerStateDTO();

        // Only logs the first null it finds and does not stop the merge, so a null a or b still
        // throws at the first field access below.
        CheckForNRE_Debug(a, b);

        merged.LastCompletedLevelIndex = Math.Max(a.LastCompletedLevelIndex, b.LastCompletedLevelIndex);
        MergeOnGreaterValue(a.LevelHighScores, b.LevelHighScores, merged.LevelHighScores);
        MergeOnGreaterValue(a.LevelStarCounts, b.LevelStarCounts, merged.LevelStarCounts);
        MergeOnGreaterValue(a.PetSeenCounts, b.PetSeenCounts, merged.PetSeenCounts);
        merged.Powerups = MergePowerups(a.Powerups, b.Powerups);
        MergeGameLogs(a.GameLogs, b.GameLogs, merged.GameLogs);
        merged.SwrveUserId = MergeSwrveUserId(a.SwrveUserId, b.SwrveUserId);
        merged.ExtendedPlayerState = MergeExtendedPlayerState(a.ExtendedPlayerState, b.ExtendedPlayerState);
        merged.ChaseData = MergeChaseData(a.ChaseData, b.ChaseData);
        MergeStringLists(a.PetUnlocksSeen, b.PetUnlocksSeen, merged.PetUnlocksSeen);
        merged.DialogManagerSaveData = MergeDialogManagerSaveData(a.DialogManagerSaveData, b.DialogManagerSaveData);
        merged.PlayerProgress = PlayerProgressTools.MergePlayerProgress(a.PlayerProgress, b.PlayerProgress);
        merged.PlayerLives = PlayerLives.MergeSaveData(a.PlayerLives, b.PlayerLives);
        // Once either side has received the reward, the merged state keeps it.
        merged.HasReceivedScratchReward = a.HasReceivedScratchReward || b.HasReceivedScratchReward;

        return merged;
    }

    /// <summary>
    /// Checks run in a fixed order and log at most one null, so later null fields go unreported.
    /// </summary>
    public static void CheckForNRE_Debug(PlayerStateDTO a, PlayerStateDTO b)
    {
        if (a == null)
        {
            Log.Warning("CheckForNRE_Debug", "a is null");
        }
        else if (b == null)
        {
            Log.Warning("CheckForNRE_Debug", "b is null");
        }
        else if (a.LevelHighScores == null)
        {
            Log.Warning("CheckForNRE_Debug", "a.LevelHighScores is null");
        }
        else if (b.LevelHighScores == null)
        {
            Log.Warning("CheckForNRE_Debug", "b.LevelHighScores is null");
        }
        else if (a.LevelStarCounts == null)
        {
            Log.Warning("CheckForNRE_Debug", "a.LevelStarCounts is null");
        }
        else if (b.LevelStarCounts == null)
        {
            Log.Warning("CheckForNRE_Debug", "b.LevelStarCounts is null");
        }
        else if (a.PetSeenCounts == null)
        {
            Log.Warning("CheckForNRE_Debug", "a.PetSeenCounts is null");
        }
        else if (b.PetSeenCounts == null)
        {
            Log.Warning("CheckForNRE_Debug", "b.PetSeenCounts is null");
        }
        else if (a.Powerups == null)
        {
            Log.Warning("CheckForNRE_Debug", "a.Powerups is null");
        }
        else if (b.Powerups == null)
        {
            Log.Warning("CheckForNRE_Debug", "b.Powerups is null");
        }
        else if (a.GameLogs == null)
        {
            Log.Warning("CheckForNRE_Debug", "a.GameLogs is null");
        }
        else if (b.GameLogs == null)
        {
            Log.Warning("CheckForNRE_Debug", "b.GameLogs is null");
        }
    }

    /// <summary>
    /// A sorted-merge walk that expects both lists in ascending Time order. Entries of b at or
    /// before the current entry of a are emitted first, and a b entry with exactly the same Time is
    /// dropped as a duplicate. Example: a times [1,3] and b times [1,2,4] give [a1, b2, a3, b4],
    /// because b1 ties with a1 and is skipped while b4 comes from the tail loop.
    /// </summary>
    public static void MergeGameLogs(List<PlayerGameLog> a, List<PlayerGameLog> b, List<PlayerGameLog> merged)
    {
        var iterB = b.GetEnumerator();
        PlayerGameLog logB = null;

        if (iterB.MoveNext())
        {
            logB = iterB.Current;
        }

        for (int idxA = 0; idxA < a.Count; idxA += 1)
        {
            var logA = a[idxA];
            while (logB != null && logB.Time <= logA.Time)
            {
                // Avoid duplicates, assuming duplicates would have same timestamp and event type
                if (logB.Time != logA.Time)
                {
                    var appNow = AppTime.Now;
                    // Time is in ticks, the same unit as AppTime.Now.Ticks. A future timestamp
                    // gives a negative span, so it is kept.
                    var diff = TimeSpan.FromTicks(appNow.Ticks - logB.Time);
                    if (diff.Days <= kGameLogExpirationDays)
                    {
                        merged.Add(iterB.Current);
                    }
                }

                // Clearing logB before MoveNext lets both loops end once b is exhausted.
                logB = null;
                if (iterB.MoveNext())
                {
                    logB = iterB.Current;
                }
            }

            // Check value of A to make sure it hasn't expired
            if (TimeSpan.FromTicks(AppTime.Now.Ticks - logA.Time).Days <= kGameLogExpirationDays)
            {
                merged.Add(logA);
            }
        }

        // Keep the records of B that come after the last record of A
        while (logB != null)
        {
            // Tail entries of b are checked for expiry only, since no a entries remain to match.
            if (TimeSpan.FromTicks(AppTime.Now.Ticks - logB.Time).Days <= kGameLogExpirationDays)
            {
                merged.Add(logB);
            }

            logB = null;
            if (iterB.MoveNext())
            {
                logB = iterB.Current;
            }
        }

        // Trim off any excess
        if (merged.Count > kGameLogRecordCap)
        {
            // Removes from the front; for example, 130 merged entries lose the first 30, leaving
            // 100.
            merged.RemoveRange(0, merged.Count - kGameLogRecordCap);
        }
    }

    public static void MergeOnGreaterValue(List<int> a, List<int> b, List<int> merged)
    {
        // Select the greater value at each position of the two int lists
        // Add the result to merged state container

        var iterA = a.GetEnumerator();
        var iterB = b.GetEnumerator();
        var isDone = false;

        while (!isDone)
        {
            // The loop ends only when both enumerators are exhausted.
            isDone = true;
            // An exhausted side contributes int.MinValue, so the other side's value is taken; for
            // example, a [5,2] and b [3,4,9] give [5,4,9].
            var valueA = int.MinValue;
            var valueB = int.MinValue;

            if (iterA.MoveNext())
            {
                isDone = false;
                valueA = iterA.Current;
            }

            if (iterB.MoveNext())
            {
                isDone = false;
                valueB = iterB.Current;
            }

            if (!isDone)
            {
                merged.Add(valueA > valueB ? valueA : valueB);
            }
        }
    }

    /// <summary>
    /// Parses both JSON strings and folds each of b's items into a's item with the same
    /// PowerupIndex, creating one when a lacks it. It then returns a's inventory as JSON. If either
    /// side fails to parse or has no list, the usable side is returned as is, or "{}" when neither
    /// is.
    /// </summary>
    public static string MergePowerups(string a, string b)
    {
        PowerupInventoryEvent inventoryA = null;
        PowerupInventoryEvent inventoryB = null;

        if (!string.IsNullOrEmpty(a))
        {
            inventoryA = CreatePowerupInventory(a);
        }

        if (!string.IsNullOrEmpty(b))
        {
            inventoryB = CreatePowerupInventory(b);
        }

        if ((inventoryA == null || inventoryB == null) ||
            (inventoryA.invList == null || inventoryB.invList == null))
        {
            Log.Warning("MergePowerups", "One of the inventories or inventory lists was null, that shouldn't ever really happen");
            if (inventoryA != null && inventoryA.invList != null)
            {
                return inventoryA.GetInventoryAsJSON();
            }
            if (inventoryB != null && inventoryB.invList != null)
            {
                return inventoryB.GetInventoryAsJSON();
            }
            return "{}";
        }

        var mergedList = inventoryA.invList;
        var mergingList = inventoryB.invList;

        // Since power ups could be held by index order, we need to do some indexed merges

        var indexedMergedList = new Dictionary<int, PowerupInventoryItem>(mergedList.Count);

        // A repeated PowerupIndex in a overwrites the earlier entry in this lookup, so b's item
        // merges into the last one.
        for (int i = 0, count = mergedList.Count; i < count; i += 1)
        {
            var pui = mergedList[i];
            indexedMergedList[pui.PowerupIndex] = pui;
        }

        for (int i2 = 0, count2 = mergingList.Count; i2 < count2; i2 += 1)
        {
            PowerupInventoryItem containedPowerup = null;

            var mergingPowerup = mergingList[i2];
            var mergingPowerupIndex = mergingPowerup.PowerupIndex;

            indexedMergedList.TryGetValue(mergingPowerupIndex, out containedPowerup);

            if (containedPowerup == null)
            {
                // Added to a's list so the new item appears in the returned JSON.
                containedPowerup = new PowerupInventoryItem(inventoryA, mergingPowerupIndex);
                mergedList.Add(containedPowerup);
            }

            containedPowerup.Merge(mergingPowerup);
        }

        return inventoryA.GetInventoryAsJSON();
    }

    /// <summary>
    /// Any constructor exception is logged together with the raw data, and the caller gets null.
    /// </summary>
    private static PowerupInventoryEvent CreatePowerupInventory(string data)
    {
        PowerupInventoryEvent inventory;

        try
        {
            inventory = new PowerupInventoryEvent(data);
        }
        catch (Exception e)
        {
            Log.Error("CreatePowerupInventory", "Failed to create a powerup inventory!\nException: {0}\nData: {1}", e, data);
            inventory = null;
        }

        return inventory;
    }

    /// <summary>
    /// Always take the most recent Swrve user ID (or as close to it)
    /// </summary>
    /// <returns>The merged SwrveUserId</returns>
    public static string MergeSwrveUserId(string a, string b)
    {
        // Null or empty b falls back to a, which may itself be null or empty.
        if (string.IsNullOrEmpty(b))
        {
            return a;
        }
        return b;
    }

    /// <summary>
    /// b wins only when it has at least one chase object and the first object's State is not UNSET,
    /// and only element 0 is checked.
    /// </summary>
    public static ChaseManagerDTO MergeChaseData(ChaseManagerDTO a, ChaseManagerDTO b)
    {
        if (b == null)
        {
            return a;
        }
        if ((b.ChaseObjects == null) || (b.ChaseObjects.Count == 0))
        {
            return a;
        }
        if (b.ChaseObjects[0].State == ChaseState.UNSET)
        {
            return a;
        }
        return b;
    }

    /// <summary>
    /// Order-preserving union with a's entries first, then b's. Anything already in merged,
    /// including repeats within a single list, is not added again.
    /// </summary>
    public static void MergeStringLists(List<string> a, List<string> b, List<string> merged)
    {
        if (a != null)
        {
            for (var i = 0; i < a.Count; ++i)
            {
                if (!merged.Contains(a[i]))
                {
                    merged.Add(a[i]);
                }
            }
        }

        if (b != null)
        {
            for (var i = 0; i < b.Count; ++i)
            {
                if (!merged.Contains(b[i]))
                {
                    merged.Add(b[i]);
                }
            }
        }
    }

    /// <summary>
    /// A non-empty b replaces a whole, and the same array instance is returned.
    /// </summary>
    public static byte[] MergeExtendedPlayerState(byte[] a, byte[] b)
    {
        if (b != null && b.Length > 0)
        {
            return b;
        }
        return a;
    }


    /// <summary>
    /// When one side is null, the other side's object is returned itself, which may also be null.
    /// </summary>
    public static DialogManagerSaveData MergeDialogManagerSaveData(DialogManagerSaveData a, DialogManagerSaveData b)
    {
        var merged = new DialogManagerSaveData();

        if (a == null)
        {
            merged = b;
        }
        else if (b == null)
        {
            merged = a;
        }
        else
        {
            // Keep all unique dialog saves
            for (var i = 0; i < a.DialogSaves.Count; i++)
            {
                // Example: a holds X(time 5) and Y, and b holds X(time 8) and Z, so merged becomes
                // [b's X, a's Y, Z]. Z arrives through the AddRange of b's leftovers.
                var currentADialogSave = a.DialogSaves[i];
                // Find returns only the first save of that type, so other saves of the same type
                // in b stay and are added later by AddRange.
                var currentBDialogSave = b.DialogSaves.Find(data => data.DialogType == currentADialogSave.DialogType);
                // If there's not a matching type between them just keep the one it exists in
                if (currentBDialogSave == null)
                {
                    merged.DialogSaves.Add(currentADialogSave);
                    continue;
                }
                // otherwise check which is older
                if (currentADialogSave.LastViewedTime < currentBDialogSave.LastViewedTime)
                {
                    // Reached only when b's save is strictly newer; on equal times a's save is
                    // kept.
                    merged.DialogSaves.Add(currentBDialogSave);
                }
                else
                {
                    merged.DialogSaves.Add(currentADialogSave);
                }
                // remove it from b since it has been handled
                b.DialogSaves.Remove(currentBDialogSave);
            }

            // add all unique saves
            merged.DialogSaves.AddRange(b.DialogSaves);

            // Take the higher transition index
            merged.LastTransitionHelpIndex = a.LastTransitionHelpIndex <= b.LastTransitionHelpIndex ? b.LastTransitionHelpIndex : a.LastTransitionHelpIndex;
        }

        // When both sides exist, b's DialogSaves list has lost its matched entries, and merged
        // shares save instances with both inputs. LastTransitionHelpIndex takes the larger of the
        // two.
        return merged;
    }
}
