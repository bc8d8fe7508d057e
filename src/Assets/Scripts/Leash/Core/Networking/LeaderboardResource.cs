/*
 * Fetches leaderboard scores as a singleton component. RetrieveScores serializes a
 * PlayerScoresRequest into a protobuf body, posts it with the session's user and session ids, and
 * stores the caller's callback in one field. When the reply arrives, PlayerScoresResponseCallback
 * tries to deserialize a PlayerScoresResponse. It then passes both the raw response and the parsed
 * result, or null, to that stored callback. Only one callback is held at a time, so a newer
 * RetrieveScores call replaces the callback that earlier replies will reach.
 */
using System;
using System.IO;
using com.ea.pets.model;
using com.ea.pets.model.proto;
using leash.core.logging;
using ProtoBuf.Meta;

namespace leash.core.network
{
    public class LeaderboardResource : zSingleton<LeaderboardResource>
    {
        private leash.core.logging.LogEmitter Log { get { return m_LogEmitter; } }
        
        public const string kLeaderboardEndpoint = "/rest/leaderboard/scores";

        private LogEmitter m_LogEmitter = new LogEmitter(LogGroups.Service, "LeaderboardResource");
        private Serializer m_Serializer = new Serializer();

        /// <summary>
        /// Set by RetrieveScores when a session exists, and read by InvokeLeaderboardCallback on
        /// both the success and the failure paths.
        /// </summary>
        private Action<HTTPResponse, PlayerScoresResponse> m_PlayerScoresResponseCallback;

        protected override void Awake()
        {
            InitializeSingleton();
        }

        public override string GetName()
        {
            return "LeaderboardResource";
        }
        
        #region Leaderboard service

        /// <summary>
        /// Retrieve leaderboard scores.
        /// Response will be PlayerScoresResponse
        /// </summary>
        public void RetrieveScores(PlayerScoresRequest playerScoresRequest, Action<HTTPResponse, PlayerScoresResponse> callback)
        {
            var userSession = Authentication.Session;
            if (userSession != null)
            {
                m_PlayerScoresResponseCallback = callback;

                var body = new MemoryStream();
                m_Serializer.Serialize(body, playerScoresRequest);

                // GAEHelper builds the URI from the endpoint path. The session's user and session
                // ids go with the POST, and the reply is routed to PlayerScoresResponseCallback.
                var request = new HTTPRequest(Singleton<GAEHelper>.Instance.CreateUri(kLeaderboardEndpoint))
                    .WithPostMethod()
                    .WithUser(userSession.UserID)
                    .WithSessionKey(userSession.SessionID)
                    .WithContentType("application/x-protobuf")
                    .WithData(body.ToArray(), "application/x-protobuf")
                    .WithCallback(PlayerScoresResponseCallback);

                request.Send();
            }
            else
            {
                Log.Warning("RetrieveScores", "Unable to retrieve leaderboard scores, no session");
                // Without a session no request is sent, and InvokeLeaderboardCallback receives a
                // null response and a null result.
                InvokeLeaderboardCallback(null, null);
            }
        }

        /// <summary>
        /// Handle response from leaderboard service
        /// </summary>
        public void PlayerScoresResponseCallback(HTTPResponse response)
        {
            PlayerScoresResponse serverResponse = null;

            // On a failed response, or when Bytes is null, serverResponse stays null and the
            // callback gets the response with a null result.
            if (response.IsSuccess)
            {
                Log.Info("PlayerScoresResponseCallback", "response SUCCESS, result: {0}", response.Result);

                if (response.Bytes != null)
                {
                    try
                    {
                        var data = new MemoryStream(response.Bytes, false);
                        // The as-cast yields null rather than throwing when the deserialized
                        // object is not a PlayerScoresResponse.
                        serverResponse = m_Serializer.Deserialize(data, null, typeof(PlayerScoresResponse)) as PlayerScoresResponse;
                    }
                    catch (EndOfStreamException e)
                    {
                        // Only EndOfStreamException is caught here. Any other exception from
                        // Deserialize propagates and skips the callback below.
                        Log.Error("PlayerScoresResponseCallback", "De-serialization failed #bytes: {0}\n{1}", response.Bytes == null ? 0 : response.Bytes.Length, e.Message);
                    }
                }
            }
            else
            {
                Log.Warning("PlayerScoresResponseCallback", "response FAIL, error: {0}", response.Error);
            }

            InvokeLeaderboardCallback(response, serverResponse);
        }

        private void InvokeLeaderboardCallback(HTTPResponse response, PlayerScoresResponse serverResponse)
        {
            // A null callback is tolerated, and the reply is then only logged.
            if (m_PlayerScoresResponseCallback != null)
            {
                m_PlayerScoresResponseCallback(response, serverResponse);
            }
        }
        #endregion
    }
}
