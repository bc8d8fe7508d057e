/*
 * Picks level seeds for dynamic difficulty from a per-level seed table held in static state. Start
 * registers debug-menu entries and calls LoadOfflineSeeds. That method reads the table from a
 * cache file, or sends an HTTP GET when the last fetch is older than a configured number of hours
 * or the cache gives no table. The request's callback parses the JSON, rebuilds the table, writes
 * the cache and records the fetch time. The two TrySelect methods look up a level's seed list and
 * return one seed from it, or a random number when no list exists.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using MiniJSON;
using System.Collections.Generic;
using leash.core.behaviour;
using leash.core.subsystems;
using leash.core.path;
using leash.core.time;
using leash.core.logging;

using Log = zUnity.MyDebug;

public class DynamicDifficultySeeds : BaseBehaviour
{
    //used to for limiting the amount of time we need to hit to check to see
    // if there are new propabilties for the offline users seeds (default 3 days)
    private const int kDefaultNextCheckForOffineSeedsHours = 3 * 24;

    //used for the offline test
    private const int kDefaultMaxSeedValue = 100;

    private const string kDefaultOfflineSeedEndpointURL = "http://assets.example/prm/em/dxp/pets/{0}/seed.txt";
    private const string kDDSeedTableFile = "DDSeedTable";

    /// <summary>
    /// Static, so every instance shares these; the flag stops a second request from being sent
    /// while one is already outstanding.
    /// </summary>
    private static bool s_FetchingDifficultySeeds = false;
    /// <summary>
    /// Null until a parse runs; maps each level key from the JSON to its seeds in ascending
    /// "dffclty_" order.
    /// </summary>
    private static Dictionary<string, List<int>> s_OfflineSeedTable = null;

    private string m_DDSeedFilePath;

    private DynamicDifficultySeeds()
    : base(LogGroups.Game, BaseBehaviour.MakeName<DynamicDifficultySeeds>())
    {
        m_DDSeedFilePath = Path.Combine(Application.persistentDataPath, kDDSeedTableFile);
    }

    private void Start()
    {
        DebugMenu.AddBool("Dynamic Difficulty/Seed/Always Fetch", false, null, true);
        
        //these are to help test adjacent seed matches
        DebugMenu.AddBool("Dynamic Difficulty/Seed/Force Seed Index", false);
        DebugMenu.AddInt("Dynamic Difficulty/Seed/Forced Seed Index", 0, 0, 20);

        DebugMenu.AddAction("Dynamic Difficulty/Seed/Fetch Seeds", DebugFetchOfflineSeeds);

        LoadOfflineSeeds();
    }

    private void LoadOfflineSeeds()
    {
        // If the key was never set, the default is now, so the interval check fails and the cached
        // file is tried first; with no cache the table stays null and a fetch follows.
        DateTime lastCheckedForSeeds = ZUserKeys.GetDate("DDSeedTableLastFetched", AppTime.Now);
        int nextCheckForOffineSeedsHours = Config.getValue("NextCheckForOffineSeedsHours", kDefaultNextCheckForOffineSeedsHours);

        bool fetchOfflineSeeds = false;

        // With the default of 72 hours, a fetch at noon is repeated only once the clock passes
        // noon three days later.
        if (lastCheckedForSeeds.AddHours(nextCheckForOffineSeedsHours) < AppTime.Now)
        {
            fetchOfflineSeeds = true;
        }
        else
        {
            //try to read the seeds from the user cache
            byte[] seedData = FileUtils.ReadFileBytes(m_DDSeedFilePath);
            if (seedData != null)
            {
                string seedJSON = UTF8Encoding.UTF8.GetString(seedData);
                if (! string.IsNullOrEmpty(seedJSON))
                {
                    BuildOfflineSeedTable(seedJSON);
                }
            }

            // Null means no build, here or earlier, produced a table, so a download is the only
            // remaining source.
            if (s_OfflineSeedTable == null)
            {
                //try to fetch if we don't have a valid cache from last time
                fetchOfflineSeeds = true;
            }
        }

        // The debug toggle forces a download even when the cache is fresh.
        if (fetchOfflineSeeds || DebugMenu.GetBool("Dynamic Difficulty/Seed/Always Fetch"))
        {
            FetchOfflineSeeds();
        }
    }

    private void FetchOfflineSeeds()
    {
        if (!s_FetchingDifficultySeeds)
        {
            s_FetchingDifficultySeeds = true;

            Log.Info("Load Offline Seeds [Start] Loading DD", string.Empty);

            // The endpoint from config is a format string whose {0} receives the platform name.
            string seedJSonLocation = Config.getValue("DDOfflineSeedEndpoint", leash.core.config.ConfigSettings.DDOfflineSeedEndpoint);

            string platform = "android";

            new HTTPRequest(string.Format(seedJSonLocation, platform))
                .WithGetMethod()
                .WithCallback(LoadOfflineSeedCallback)
                .Send();
        }
    }

    private void LoadOfflineSeedCallback( HTTPResponse response )
    {
        try
        {
            if ( response.IsSuccess )
            {
                // Only a successful response with a non-empty body replaces the table, the cache
                // file and the fetch time; a failure just logs and leaves the current table in
                // place.
                Log.Info("Load Offline Seeds [Complete] Loaded '{0}' bytes", response.Result.Length.ToString() );
                string offlineSeedsJSON = response.Result;
                s_FetchingDifficultySeeds = false;
                if (! string.IsNullOrEmpty(offlineSeedsJSON) )
                {
                    BuildOfflineSeedTable(offlineSeedsJSON);
                    FileUtils.SaveFile(m_DDSeedFilePath, offlineSeedsJSON);
                    FileUtils.ExcludeFromBackup(m_DDSeedFilePath);
                    // This timestamp is what LoadOfflineSeeds adds the check interval to on the
                    // next start.
                    ZUserKeys.SetDate("DDSeedTableLastFetched", AppTime.Now, "o");
                }
            }
            else
            {
                Log.Info("Load Offline Seeds [Complete] Failed to load ERROR='{0}'", response.Error);
            }
        }
        catch (Exception ex)
        {
            Log.Error ("Load Offline Seeds callback threw an exception. {0}", ex.Message);	
        }
	}

    private void BuildOfflineSeedTable(string offlineSeedsJSON)
    {
        try
        {
            // Expected shape: an object keyed by level asset, each value an object holding a count
            // under "aa_n_dffclty" and entries "dffclty_0000", "dffclty_0001" and so on, each an
            // array whose first element is the seed.
            Dictionary<string, object> levelJSONData = Json.Deserialize(offlineSeedsJSON) as Dictionary<string, object>;

            // A new dictionary replaces the old table before the loop, so only keys in this JSON
            // remain.
            s_OfflineSeedTable = new Dictionary<string, List<int>>();

            foreach (var JSONData in levelJSONData.Keys)
            {
                Dictionary<string, object> difficultyLevel = levelJSONData[JSONData] as Dictionary<string, object>;
                List<int> offlineSeeds = new List<int>();
                int difficultyTuneAmount = Convert.ToInt32(difficultyLevel["aa_n_dffclty"]);

                for (int difficultyTunning = 0; difficultyTunning < difficultyTuneAmount; difficultyTunning++)
                {
                    // D4 pads the index to four digits, so 7 becomes "dffclty_0007".
                    string seedID = "dffclty_" + difficultyTunning.ToString("D4");
                    // Missing entries are skipped, so a list can be shorter than the count and
                    // list positions then differ from the key numbers.
                    if ( difficultyLevel.ContainsKey(seedID) )
                    {
                        List<object> seedInfo = difficultyLevel[seedID] as List<object>;
                        int seedAssertID = Convert.ToInt32(seedInfo[0]);
                        offlineSeeds.Add(seedAssertID);
                    }
                }

                s_OfflineSeedTable.Add(JSONData, offlineSeeds);
            }
        }
        catch (Exception e)
        {
            Log.Warning("BuildOfflineSeedTable", "Can't parse JSON string {0}", e.Message);
        }
    }

    /// <summary>
    /// Returns a seed value and gives its list index through chosenSeedID; a higher difficultyValue
    /// picks an earlier index.
    /// </summary>
    public int TrySelectOfflineSeedFromDifficultyValue(string requestedLevelAsset, float difficultyValue, out int chosenSeedID)
    {
        if (s_OfflineSeedTable != null)
        {
            List<int> levelSeeds = null;
            s_OfflineSeedTable.TryGetValue(requestedLevelAsset, out levelSeeds);

            if (levelSeeds != null && levelSeeds.Count > 0)
            {
                //calc a seed based on our experience
                int seedID = Mathf.RoundToInt((float)levelSeeds.Count * (1.0f - difficultyValue));

                //add a little randomness to try to give ourselfs space between seeds
                //arbtrary choice based on selected offline seed count
                //NOTE: random here is unity and doesn't need to be stable for offline
                int seedIDOffset = 3;
                // Example with 10 seeds and difficulty 0.3: round(10 * 0.7) = 7, the offset of -3
                // to 3 gives 4 to 10, and the clamp below turns 10 into 9.
                seedID += UnityEngine.Random.Range(-seedIDOffset, seedIDOffset + 1); //NOTE: range is inclusive

                //clamp to keep us in bounds
                seedID = Mathf.Clamp(seedID, 0, levelSeeds.Count-1);

                //debugging menu choices
                if (DebugMenu.GetBool("Dynamic Difficulty/Seed/Force Seed Index"))
                {
                    // The modulo keeps the forced index inside a list shorter than the menu's 0 to
                    // 20 range.
                    seedID = DebugMenu.GetInt("Dynamic Difficulty/Seed/Forced Seed Index") % levelSeeds.Count;
                }

                int chosenSeed = levelSeeds[seedID];
                chosenSeedID = seedID;
                return chosenSeed;

            }
        }

        //oh well just fall back to random
        chosenSeedID = 0;
        // Integer Range excludes its upper bound, so the fallback seed is 0 to 99 and the reported
        // index is 0.
        int selectedSeed = UnityEngine.Random.Range(0, kDefaultMaxSeedValue);
        return selectedSeed;
    }

    /// <summary>
    /// Walks through a level's seeds one step per call, with the position kept in user keys so the
    /// walk continues across sessions.
    /// </summary>
    public int TrySelectRandomSeed(string requestedLevelAsset, out int chosenSeedID)
    {
        if (s_OfflineSeedTable != null)
        {
            List<int> levelSeeds = null;
            s_OfflineSeedTable.TryGetValue(requestedLevelAsset, out levelSeeds);

            if (levelSeeds != null && levelSeeds.Count > 0)
            {
                // -1 marks no saved position, so the first call starts at a random index.
                int seedOffset = ZUserKeys.GetInt("CurrentDifficultySeedOffset", -1);
                if(seedOffset < 0)
                    seedOffset = UnityEngine.Random.Range(0, levelSeeds.Count);
                
                //debugging menu choices
                if (DebugMenu.GetBool("Dynamic Difficulty/Seed/Force Seed Index"))
                {
                    seedOffset = DebugMenu.GetInt("Dynamic Difficulty/Seed/Forced Seed Index");
                }
                
                // The modulo wraps the stored offset: with 4 seeds and an offset of 5 this picks
                // index 1, then stores 6 for the next call.
                int seedID = seedOffset % levelSeeds.Count;
                int chosenSeed = levelSeeds[seedID];
                chosenSeedID = seedID;
                // The offset saved is the one before wrapping, so it keeps growing and only the
                // modulo keeps it in range.
                seedOffset = Mathf.Max(0,seedOffset+1); //up the difficulty
                ZUserKeys.SetInt("CurrentDifficultySeedOffset", seedOffset);
                
                return chosenSeed;
                
            }
        }
        
        //oh well just fall back to random
        chosenSeedID = 0;
        int selectedSeed = UnityEngine.Random.Range(0, kDefaultMaxSeedValue);
        return selectedSeed;
    }

    /// <summary>
    /// The int parameter only fits the debug menu's action signature.
    /// </summary>
    private void DebugFetchOfflineSeeds(int unused)
    {
        FetchOfflineSeeds();
    }
}
