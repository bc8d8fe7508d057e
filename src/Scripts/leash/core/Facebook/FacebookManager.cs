/*
 * Wraps the Facebook SDK as a subsystem and keeps local caches of the user's friends and app
 * requests. Initialize waits for FB.Init, records a session that already exists, and only then
 * starts the operation queue that later SDK requests are added to. Update queues a combined fetch
 * of friends and, when a deserializer has been set, app requests; when it finishes, the results
 * replace both caches, requests from non-friends are queued for deletion, and the caller and
 * listeners are notified. The read methods copy out of the caches while holding a lock on the
 * cache dictionary itself. LogOut clears both caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Facebook.Unity;
using leash.core.logging;
using leash.core.subsystems;
using leash.core.util.operations;
namespace leash.core.facebook
{
    public class FacebookManager : IFacebookManager, ISubsystem
    {
        private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Social, "FacebookManager"); 
        private LoggedInChangedCallback m_LoggedInStatusChanged;
        /// <summary>
        /// The add and remove accessors are Synchronized, so they lock on this instance; every
        /// raiser copies the delegate field to a local before the null check, so a concurrent
        /// unsubscribe cannot null it between the check and the call.
        /// </summary>
        public event LoggedInChangedCallback LoggedInStatusChanged 
        { [MethodImpl(MethodImplOptions.Synchronized)] add { m_LoggedInStatusChanged += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { m_LoggedInStatusChanged -= value; } }
        private UpdatedCallback m_Updated;
        public event UpdatedCallback Updated {[MethodImpl(MethodImplOptions.Synchronized)] add {m_Updated += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { m_Updated -= value; } }
        private UpdateStartedCallback m_UpdateStarted;
        public event UpdateStartedCallback UpdateStarted {[MethodImpl(MethodImplOptions.Synchronized)] add {m_UpdateStarted += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { m_UpdateStarted -= value; } }
        
        /// <summary>
        /// An empty array declares no dependencies on other subsystems.
        /// </summary>
        public Type[] GetDependencies() { return new Type[0]; }
        /// <summary>
        /// Null when the SDK holds no current token.
        /// </summary>
        public string AccessToken { get { return Facebook.Unity.AccessToken.CurrentAccessToken != null ? Facebook.Unity.AccessToken.CurrentAccessToken.TokenString : null;  } }
        /// <summary>
        /// Follows LoggedInUser, not FB.IsLoggedIn, so it turns true only after Initialize found a
        /// session or LogIn succeeded, and false after LogOut.
        /// </summary>
        public bool IsLoggedIn { get { return LoggedInUser != null; } }
        /// <summary>
        /// True only when Initialize found the SDK already logged in; a later LogIn leaves it
        /// false.
        /// </summary>
        public bool LoggedInAutomatically { get; private set; }
        
        public bool IsUpdating { get; private set; }
        public User LoggedInUser { get; private set; }
        
        private LogEmitter Log { get { return s_Log; } }
        #region Subsystem
        /// <summary>
        /// Coroutine: the FB.Init callback sets the flag and sends the ActivateApp event, and the
        /// loop yields InProgress once per step until that callback has run.
        /// </summary>
        public IEnumerator Initialize(SubsystemContainer container)
        {
            bool initialized = false;
            FB.Init(() =>
            {
                initialized = true;
                FB.ActivateApp();
            });
            while (!initialized) { yield return InitializeResult.InProgress; }
            
            if (FB.IsLoggedIn)
            {
                // The user carries only the token's user id; both names stay empty, and nothing in
                // this class fills them in later.
                LoggedInUser = new User(string.Empty, string.Empty, Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
                LoggedInAutomatically = true;
            }
            else
            {
                LoggedInAutomatically = false;
            }
            
            // Started only after FB.Init has reported completion and the login state has been
            // recorded.
            m_Operations.Start();
            yield return InitializeResult.Success;
        }

        public void Shutdown()
        {
            // The queue is cancelled before the SDK's static state is reset.
            m_Operations.Cancel();
            FB.ResetStaticVariables();
        }
        #endregion
        /// <summary>
        /// Read each time an update operation is built, so a change takes effect at the next
        /// Update; while it is null, Update fetches friends only.
        /// </summary>
        public void SetAppRequestDeserializer(IAppRequestDeserializer deserializer)
        {
            m_Deserializer = deserializer;
        }
        
        /// <summary>
        /// IsUpdating and the UpdateStarted event happen synchronously, before the fetch is queued;
        /// HandleUpdateOperationFinished clears the flag. It is a single flag, so with two Updates
        /// queued it turns false as soon as the first one finishes.
        /// </summary>
        public void Update(UpdatedCallback callback)
        {
            IsUpdating = true;
            UpdateStartedCallback updateStartEvent = m_UpdateStarted;
            if (updateStartEvent != null)
            {
                updateStartEvent(this);
            }
            m_Operations.AddOperation(MakeUpdateOperation(callback));
        }

        public void LogIn(LogInCallback callback)
        {
            // When already logged in, the callback runs at once with Success, no operation is
            // queued and LoggedInStatusChanged is not raised.
            if (IsLoggedIn)
            {
                Log.Info("LogIn", "Already logged in");
                if (callback != null)
                {
                    callback(new LogInResult(Status.Success, this));
                }
                return;
            }
        
            LogInOperation op = new LogInOperation();
            // The order is: set the user, run the caller's callback, then raise
            // LoggedInStatusChanged(true), and the event is raised only on success. A cancelled
            // login reaches the callback as Canceled and changes nothing.
            op.Completed += (succ) => 
            {
                // The completion flag is ignored because a cancelled login also completes with
                // true; only Result tells success from cancel.
                bool success = op.Result == Status.Success;
                Log.Info("LogIn", "Login complete. Status: {0}", op.Result);
                if (success)
                {
                    LoggedInUser = new User(string.Empty, string.Empty, Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
                }
            
                if (callback != null)
                {
                    callback(new LogInResult(op.Result, this));
                }
            
                if (success)
                {
                    LoggedInChangedCallback loginChanged = m_LoggedInStatusChanged;
                    if (loginChanged != null)
                    {
                        loginChanged(true);
                    }
                }
            };
        
            m_Operations.AddOperation(op);
        }
        
        /// <summary>
        /// Runs synchronously rather than through the queue. Both caches are cleared under their
        /// own locks, and LoggedInStatusChanged(false) is raised even if no user was logged in.
        /// </summary>
        public void LogOut()
        {
            FB.LogOut();
            LoggedInUser = null;
            
            lock (m_Friends)
            {
                m_Friends.Clear();
            }
            
            lock (m_AppRequests)
            {
                m_AppRequests.Clear();
            }

            LoggedInChangedCallback loginChanged = m_LoggedInStatusChanged;
            if (loginChanged != null)
            {
                loginChanged(false);
            }
        }
        
        /// <summary>
        /// Appends and never clears the given collection. A cached list matches when its key, the
        /// data's runtime type, can be assigned to T; for example, with T set to IAppRequestData
        /// every cached request is added. The cast through object is needed because the pair holds
        /// the data as the base interface.
        /// </summary>
        public void GetAppRequests<T>(ICollection<AppRequest<T>> requests) where T : IAppRequestData
        {
            Type dataType = typeof(T);
            
            lock (m_AppRequests)
            {
                foreach (var kvp in m_AppRequests)
                {
                    if (dataType.IsAssignableFrom(kvp.Key))
                    {
                        List<AppRequestInfoDataPair> pairs = kvp.Value;
                        for (int i = 0, count = pairs.Count; i < count; ++i)
                        {
                            AppRequestInfoDataPair pair = pairs[i];
                            requests.Add(new AppRequest<T>(pair.Info, (T)(object)pair.Data));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan over the given collection: true at the first request whose sender id
        /// matches, false for an empty collection.
        /// </summary>
        private bool HasRequestFromUserID<T>(ICollection<AppRequest<T>> requests, string userID) where T : IAppRequestData
        {
            foreach (var request in requests)
            {
                if (request.Info.From.Id == userID)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Same type matching as the overload above, but only request ids are appended.
        /// </summary>
        public void GetAppRequests<T>(ICollection<string> requests) where T : IAppRequestData
        {
            Type dataType = typeof(T);
            
            lock (m_AppRequests)
            {
                foreach (var kvp in m_AppRequests)
                {
                    if (dataType.IsAssignableFrom(kvp.Key))
                    {
                        List<AppRequestInfoDataPair> pairs = kvp.Value;
                        for (int i = 0, count = pairs.Count; i < count; ++i)
                        {
                            requests.Add(pairs[i].Info.Id);
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// The deletion goes through the queue. On success the request is removed from the cache
        /// and Updated is raised with a successful result before the caller's callback; on failure
        /// only the callback runs, with false.
        /// </summary>
        public void DeleteAppRequest(IAppRequest request, DeleteAppRequestCallback callback)
        {
            DeleteAppRequestOperation op = new DeleteAppRequestOperation(request.Info);
            op.Completed += (result) => 
            {
                if (result)
                {
                    RemoveAppRequestLocally(request);
                    
                    UpdatedCallback updated = m_Updated;
                    if (updated != null)
                    {
                        updated(new UpdateResult(true, this));
                    }
                }
                
                if (callback != null)
                {
                    callback(result);
                }
            };
            m_Operations.AddOperation(op);
        }
    
        /// <summary>
        /// The callback receives the operation's Result, not the completion flag.
        /// </summary>
        public void SendAppRequest(IEnumerable<string> friendIds, IAppRequestData request, string dialogTitle, SendAppRequestCallback callback)
        {
            SendAppRequestOperation op = new SendAppRequestOperation(request, dialogTitle, friendIds, SendAppRequestFilter.None, this);
            op.Completed += (result) =>
            {
                if (callback != null)
                {
                    callback(op.Result);
                }
            };
            m_Operations.AddOperation(op);
        }

        /// <summary>
        /// Wraps the single id in a one-element array and uses the list overload.
        /// </summary>
        public void SendAppRequest(string friendId, IAppRequestData request, string dialogTitle, SendAppRequestCallback callback)
        {
            SendAppRequest(new string[] { friendId, }, request, dialogTitle, callback);
        }

        /// <summary>
        /// No recipient list is given; the filter alone decides whom the dialog offers.
        /// </summary>
        public void SendAppRequest(IAppRequestData request, string dialogTitle, SendAppRequestFilter filter, SendAppRequestCallback callback)
        {
            SendAppRequestOperation op = new SendAppRequestOperation(request, dialogTitle, null, filter, this);
            op.Completed += (result) =>
            {
                if (callback != null)
                {
                    callback(op.Result);
                }
            };
            m_Operations.AddOperation(op);
        }
        
        /// <summary>
        /// An always-true filter returns every cached friend.
        /// </summary>
        public void GetFriends(ICollection<User> friends)
        {
            GetFriends(friends, user => true);
        }
        
        /// <summary>
        /// Appends and never clears. The filter runs while m_Friends is locked, so a slow filter
        /// holds up other threads that read the friends or apply an update.
        /// </summary>
        public void GetFriends(ICollection<User> friends, Func<User, bool> filter)
        {
            // Note. We MUST copy the elements since the out collection is owned by someone else, and we don't want to alias it
            lock (m_Friends)
            {
                foreach (var kvp in m_Friends)
                {
                    User friend = kvp.Value;
                    if (filter(friend))
                    {
                        friends.Add(friend);
                    }
                }
            }
        }

        /// <summary>
        /// Appends only the friend ids, which are the dictionary keys.
        /// </summary>
        public void GetFriends(ICollection<string> friends)
        {
            lock (m_Friends)
            {
                foreach (var kvp in m_Friends)
                {
                    friends.Add(kvp.Key);
                }
            }
        }
        
        public int GetFriendCount()
        {
            // A count of cached friends, zero before the first successful update and after LogOut.
            lock (m_Friends) { return m_Friends.Count; }
        }
        
        public User GetFriendById(string id)
        {
            // Checked first because a Dictionary lookup with a null key throws
            // ArgumentNullException; an unknown id also gives null, because TryGetValue leaves the
            // out value at default.
            if (id == null) return null;
            User friend;
            lock (m_Friends)
            {
                m_Friends.TryGetValue(id, out friend);
            }
            return friend;
        }
        
        /// <summary>
        /// Looks only among cached friends, so an id outside the friend list gives null and no
        /// request.
        /// </summary>
        public IProfilePicture GetProfilePicture(string id)
        {
            User user = GetFriendById(id);
            return GetProfilePicture(user);
        }
        
        /// <summary>
        /// The picture object is returned at once, with its texture filled in later by the queued
        /// operation; if that operation fails, the texture is never set.
        /// </summary>
        public IProfilePicture GetProfilePicture(User user)
        {
            if (user == null)
            {
                return null;
            }
            
            ProfilePicture picture = new ProfilePicture(user);
            GetProfilePictureOperation op = new GetProfilePictureOperation(picture);
            m_Operations.AddOperation(op);
            
            return picture;
        }
        
#region App Invites
        /// <summary>
        /// Calls FB.Mobile directly instead of going through the queue; the Uri constructor throws
        /// when either string is null or not a valid absolute URI. Cancel takes priority over an
        /// error, so a cancelled result that also has an error is reported as Canceled.
        /// </summary>
        public void SendAppInvite(string appLinkUrl, string previewImageUrl, AppInviteCallback callback)
        {
            FB.Mobile.AppInvite(new Uri(appLinkUrl), new Uri(previewImageUrl), (IAppInviteResult result) =>
            {
                Status status = Status.Success;
                if (result.Cancelled)
                {
                    status = Status.Canceled;
                }
                else if (result.Error != null)
                {
                    status = Status.Fail;
                }
                
                if (callback != null)
                {
                    callback(status);
                }
            });
        }
        
        public void SendActivateAppEvent()
        {
            // Before FB.Init has finished this is a silent no-op.
            if (FB.IsInitialized)
            {
                Log.Info("SendActivateAppEvent", "Sending Facebook ActivateApp Event");
                FB.ActivateApp();
            }
        }
#endregion
        
#region Debug
        /// <summary>
        /// Takes the lock that AddAppRequestLocally requires, then raises Updated. The added
        /// request lasts only until the next successful update that fetches app requests, which
        /// clears the cache, or until LogOut.
        /// </summary>
        public void Debug_AddAppRequest(IAppRequest request)
        {
            lock (m_AppRequests)
            {
                AddAppRequestLocally(request.Info, request.Data);
            }
            UpdatedCallback updated = m_Updated;
            if (updated != null)
            {
                updated(new UpdateResult(true, this));
            }
        }
#endregion

        /// <summary>
        /// The friends fetch is always included, and the app request fetch only when a deserializer
        /// is set; otherwise requestsOp stays null, which tells the finish handler to leave the app
        /// request cache as it is.
        /// </summary>
        private IOperation MakeUpdateOperation(UpdatedCallback callback)
        {
            MultiOperation operation = new MultiOperation();
            GetFriendsOperation friendsOp = new GetFriendsOperation();
            operation.AddOperation(friendsOp);
            
            GetAppRequestsOperation requestsOp = null;
            if (m_Deserializer != null)
            {
                requestsOp = new GetAppRequestsOperation(m_Deserializer);
                operation.AddOperation(requestsOp);
            }

            operation.Completed += (result) => HandleUpdateOperationFinished(result, friendsOp, requestsOp, callback);
            return operation;
        }
        
        private void HandleUpdateOperationFinished(bool success, GetFriendsOperation friendsOp, GetAppRequestsOperation appRequestsOp, UpdatedCallback callback)
        {
            // A logout while the fetch was running turns the result into a failure, so the caches
            // are not refilled for a user who is no longer logged in.
            if (!IsLoggedIn)
            {
                success = false;
            }
            
            UpdateResult result = new UpdateResult(success, this);
            if (success)
            {
                // Lock and unlock as soon as possible to prevent stalls
                lock (m_Friends)
                {
                    m_Friends.Clear();
                    foreach (User friend in friendsOp.Data)
                    {
                        m_Friends.Add(friend.Id, friend);
                    }
                }
            
                List<AppRequestInfo> invalidRequests = new List<AppRequestInfo>();
                
                if (appRequestsOp != null)
                {
                    // Lock and unlock as soon as possible to prevent stalls
                    lock (m_AppRequests)
                    {
                        // The cache is rebuilt from scratch, so requests added locally since the
                        // last update disappear unless the server returned them.
                        m_AppRequests.Clear();
                        // Add App Requests
                        foreach (DeserializedAppRequest request in appRequestsOp.Data)
                        {
                            User fromUser = GetFriendById(request.FromId);
                            AppRequestInfo info = new AppRequestInfo(request.Id, fromUser);

                            // A sender not in the friend list just fetched, for example someone
                            // removed as a friend, gets a null From and is never cached.
                            if (fromUser == null)
                            {
                                // Not a valid friend, delete it
                                s_Log.Info("HandleUpdateOperationFinish", "Removing app request from non-friend. From Id: {0}", request.FromId);
                                invalidRequests.Add(info);
                            }
                            else
                            {
                                AddAppRequestLocally(info, request.Data);
                            }
                        }
                    }
                }
                
                // Delete invalid app requests
                for (int i = 0, count = invalidRequests.Count; i < count; ++i)
                {
                    AppRequestInfo info = invalidRequests[i];
                    m_Operations.AddOperation(new DeleteAppRequestOperation(info));
                }
            }

            // Cleared before the callbacks so that they see IsUpdating as false. The caller's
            // callback runs on both success and failure, while Updated is raised only on success,
            // after the callback.
            IsUpdating = false;
            
            if (callback != null)
            {
                callback(result);
            }
            
            if (success)
            {
                UpdatedCallback updated = m_Updated;
                if (updated != null)
                {
                    updated(result);
                }
            }
        }
    
        /// <summary>
        /// The caller must hold the m_AppRequests lock. Requests are grouped by the runtime type of
        /// their data, and the list for a type is created the first time that type appears.
        /// </summary>
        private void AddAppRequestLocally(AppRequestInfo info, IAppRequestData data)
        {
            Type key = data.GetType();
            List<AppRequestInfoDataPair> pairs;

            if (!m_AppRequests.TryGetValue(key, out pairs))
            {
                pairs = new List<AppRequestInfoDataPair>();
                m_AppRequests[key] = pairs;
            }

            pairs.Add(new AppRequestInfoDataPair(info, data));
        }
        
        /// <summary>
        /// Removes every pair in the list for the data's runtime type whose Info equals the
        /// request's Info under ==; when no list exists for that type nothing happens.
        /// </summary>
        private void RemoveAppRequestLocally(IAppRequest request)
        {
            lock (m_AppRequests)
            {
                List<AppRequestInfoDataPair> pairs;
            
                if (m_AppRequests.TryGetValue(request.Data.GetType(), out pairs))
                {
                    pairs.RemoveAll((AppRequestInfoDataPair pair) =>
                    {
                        return request.Info == pair.Info;
                    });
                }
            }
        }

        private IAppRequestDeserializer m_Deserializer;
        /// <summary>
        /// Every SDK request apart from app invites, the activate event and logout is added here;
        /// it is started in Initialize and cancelled in Shutdown.
        /// </summary>
        private OperationQueue m_Operations = new OperationQueue();
        /// <summary>
        /// Keyed by the runtime type of the request data, each list in the order requests were
        /// added; the dictionary itself serves as its lock.
        /// </summary>
        private readonly Dictionary<Type, List<AppRequestInfoDataPair>> m_AppRequests = new Dictionary<Type, List<AppRequestInfoDataPair>>();
        /// <summary>
        /// Keyed by user id and also used as its own lock.
        /// </summary>
        private readonly Dictionary<string, User> m_Friends = new Dictionary<string, User>();
    }
}
