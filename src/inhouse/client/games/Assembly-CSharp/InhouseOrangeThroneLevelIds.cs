/*
 * Fetches the level id list for one Orange Throne event from the server. GetOrangeThroneLevelIds
 * stores the caller's callback in static state and sends a GET request.
 * OrangeThroneLevelIdsCallback parses the JSON array in the response and passes the ids to that
 * stored callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using leash.core.logging;
using leash.core.network;


public static class OrangeThroneLevelIds
{
    static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service, "OrangeThroneLevelIds");
    static LogEmitter Log
    {
        get { return s_LogEmitter; }
    }

    /// <summary>
    /// Set by each GetOrangeThroneLevelIds call and read by the response handler, so the handler
    /// always calls the callback from the most recent request.
    /// </summary>
    static Action<List<int>> s_CompleteCallback;
    static readonly string kOrangeThroneLevelsEndpoint = "/pets/ot/{0}";
    public static void GetOrangeThroneLevelIds(long eventId, Action<List<int>> callback)
    {
        s_CompleteCallback = callback;
        Log.Info("GetOrangeThroneLevelIds", "Get Orange Throne Level Ids for event {0}", eventId);
        string path = string.Format(kOrangeThroneLevelsEndpoint, eventId); 

        new HTTPRequest(Singleton<GAEHelper>.Instance.CreateUri(path))
            .WithGetMethod()
            .WithContentType("application/json")
            .WithCallback(OrangeThroneLevelIdsCallback)
            .Send();
    }

    public static void OrangeThroneLevelIdsCallback(HTTPResponse response)
    {
        // Stays null when the request fails or the decoded result is null, so the callback gets
        // null in those cases rather than an empty list.
        List<int> levels = null;
        if (response.IsSuccess)
        {
            Log.Info("OrangeThroneLevelIdsCallback", "result: {0}", response.Result);
            ArrayList jsonLevels = (ArrayList)ZMiniJSON.Decode(response.Result);
            if (jsonLevels != null)
            {
                levels = new List<int>();
                foreach (object level in jsonLevels)
                {
                    // Each decoded element is converted to an int, so the JSON array must hold
                    // numeric values.
                    levels.Add(System.Convert.ToInt32(level));
                }
            }
            else
            {
                Log.Warning("OrangeThroneLevelIdsCallback", "Invalid data format");
            }
        }
        else
        {
            Log.Info("OrangeThroneLevelIdsCallback", "result was FAIL, error: {0}", response.Error);
        }
        // The callback runs on success and on failure, so callers must check for null.
        if (s_CompleteCallback != null)
        {
            s_CompleteCallback(levels);    
        }
    }
}
