/*
 * Static helpers for network code. GetMD5Hash renders an MD5 digest as lowercase hex.
 * ConvertJSONToDictionary turns a JSON object string into a string-keyed dictionary.
 * RaiseAndReturnNetworkAlarms maps the NotAuthenticated and EntityNotFound statuses to
 * UserNotAuthenticatedEvent or EntityNotFoundEvent by dispatching a cached action to the main
 * thread, and reports whether it did so.
 */
using System.Security.Cryptography;
using System.Text;
using System;
using leash.core.network;
using leash.core.logging;
using System.Collections.Generic;

public class NetworkUtility {

    /// <summary>
    /// Static, so every GetMD5Hash call shares this one buffer.
    /// </summary>
    private static StringBuilder s_StringBuilder = new StringBuilder();

	public static string GetMD5Hash(byte[] input) {
        using (MD5 md5 = MD5.Create()) {
            byte[] hash = md5.ComputeHash(input);
            // reset length rather than create a new object...
            s_StringBuilder.Length = 0;

            for (int i = 0; i < hash.Length; i++) {
                // important: x2 is lowercase followed by 2 as in, two char per byte.
                s_StringBuilder.Append(hash[i].ToString("x2"));
            }
            // A 16-byte MD5 hash yields 32 hex characters; for example, the byte 0x0A becomes
            // "0a".
            return s_StringBuilder.ToString();
        }
    }
    public static Dictionary<string, object> ConvertJSONToDictionary(string json) {
        // Null or empty input returns null before any parsing.
        if (json == null || json.Length == 0 ) {
            return null;
        }
        
        // The direct cast throws InvalidCastException if Decode returns anything other than a
        // Hashtable, while a null result is handled below.
        System.Collections.Hashtable hash = (System.Collections.Hashtable)ZMiniJSON.Decode(json);
        if( hash == null ) {
            return null;
        }

        Dictionary<string, object> dict = new Dictionary<string, object>();
        foreach( System.Collections.DictionaryEntry entry in hash ) {
            // Keys go through ToString, and values pass through exactly as the decoder produced
            // them.
            dict.Add( entry.Key.ToString(), entry.Value );
        }

        return dict;
    }

    /// <summary>
    /// ALARM_RAISED is zero, so a default-initialized Result reads as ALARM_RAISED, not ALL_OK.
    /// </summary>
    public enum Result
    {
        ALARM_RAISED = 0,
        ALL_OK,
    }

    /// <summary>
    /// Each action is created on first use and then reused for every later alarm of the same kind.
    /// </summary>
    static Action m_UserNotAuthenticatedAction;
    static Action m_EntityNotFoundAction;

    public static Result RaiseAndReturnNetworkAlarms(HTTPResponse response)
    {
        Result handled = Result.ALL_OK;

        // Only status codes ordered above OK in the enum are examined. Any of them other than
        // NotAuthenticated and EntityNotFound still returns ALL_OK.
        if (response != null && response.StatusCode > HttpResponseCode.HttpStatusCode.OK)
        {
            switch (response.StatusCode)
            {
                case HttpResponseCode.HttpStatusCode.NotAuthenticated:
                {
                    StaticLogEmitter.Warning(LogGroups.Network, "NetworkUtility", "HandleResponseCode",
                        "This is a 401 error, so the user is most likely playing on multiple devices.");

                    if (m_UserNotAuthenticatedAction == null)
                    {
                        m_UserNotAuthenticatedAction =()=>
                        {
                            ZEventSystem.Raise(new UserNotAuthenticatedEvent());
                        };
                    }
                    // The event is handed to Samite.DispatchToMainThread rather than raised here,
                    // and ALARM_RAISED is returned right after.
                    Samite.DispatchToMainThread(m_UserNotAuthenticatedAction);

                    handled = Result.ALARM_RAISED;
                }
                    break;
                case HttpResponseCode.HttpStatusCode.EntityNotFound:
                {
                    StaticLogEmitter.Warning(LogGroups.Network, "NetworkUtility", "HandleResponseCode",
                        "This is a 404 error, so the user is hitting the wrong env.");

                    if (m_EntityNotFoundAction == null)
                    {
                        m_EntityNotFoundAction = () =>
                        {
                            ZEventSystem.Raise(new EntityNotFoundEvent());
                        };
                    }
                    Samite.DispatchToMainThread(m_EntityNotFoundAction);

                    handled = Result.ALARM_RAISED;
                }
                    break;
            }
        }

        return handled;
    }
}
