using System;
using System.Collections;

using UnityEngine;

using com.ea.pets.model;
using com.ea.pets.model.proto;
using com.ea.pets.model.Types;

using leash.core.logging;
using leash.core.subsystems;
using leash.game.ui;

namespace leash.game.progress
{
    /// <summary>
    /// Handles all code for Player Life behavior and loading in progress
    /// </summary>
    public class PlayerLives : ISubsystem, IPlayerLives
    {
        // Constants
        public const string kProductIdRefillLives = "refilllives";

        #region Private Variables
        private static readonly TimeSpan MaximumUnlimitedLifeTime = new TimeSpan( 24, 0, 0 );

        // Event ownership
        readonly ZEventBank m_EventBank = new ZEventBank();

        // Internal variables
        int m_Lives;
        System.DateTime m_NextLifeRefreshTime;
        System.DateTime m_UnlimitedLivesEndTime;

        // Data
        private com.ea.pets.model.proto.PlayerLivesDTO m_PersistentData = null;

        private PuzzleLevelGame puzzleLevelGame;

        // Logging
        static LogEmitter s_LogEmitter = new LogEmitter( LogGroups.Game, "PlayerLives" );
        static LogEmitter Log { get { return s_LogEmitter; } }
        #endregion

        /// <summary>
        /// The player live count - persistent
        /// </summary>
        public int lives
        {
            get
            {
                // During unlimited lives the stored count is not read, and the maximum is reported
                // instead.
                if ( HasPurchasedUnlimitedLives )
                {
                    return zFriendFlixUser.MaxLives;
                }
                else
                {
                    return this.m_Lives;
                }
            }

            private set
            {
                // Look for a debug menu override
                if ( DebugMenu.GetBool( "Lives/Infinite Lives", false ) )
                {
                    this.m_Lives = zFriendFlixUser.MaxLives;
                    return;
                }

                if ( HasPurchasedUnlimitedLives )
                {
                    value = zFriendFlixUser.MaxLives;
                }
                else
                {
                    // Keeps the count within 0 and MaxLives.
                    value = Mathf.Max( 0, Mathf.Min( zFriendFlixUser.MaxLives, value ) );
                }

                // Check if we are over writing our values with the same number
                if( m_Lives == value )
                {
                    return;
                }

                this.m_Lives = value;

                SavePersistentData( "set lives" );
                ZEventSystem.Raise( new LivesUpdatedEvent() );
            }
        }

        public System.DateTime DateTimeFullUTC
        {
            get 
            {
                System.DateTime timerTime = default(System.DateTime);
                if(hasTimerStarted(out timerTime))
                {
                    // Finds when the last missing life arrives. The next life lands at timerTime,
                    // and each further life adds one interval. Example: with a maximum of 5, 2
                    // lives and 1800 seconds per life, the time is timerTime plus 3600 seconds.
                    int livesMissing = baseLives - lives;
                    float timeRemaining = (livesMissing - 1) * addLifeTime;

                    timerTime = timerTime.AddSeconds(timeRemaining);

                    return timerTime;
                }

                Log.Warning("DateTimeFullUTC", "needs refactor, using System.DateTime", new object[0]);

                return leash.core.time.AppTime.Now;
            }
        } 

        // How long before adding a life
        public float addLifeTime { get { return Config.getValue<float>( "AddLifeMinutes", 30 ) * 60; } }

        public float timeStart { get; private set; }

        // How many lives in stock
        public int baseLives { get { return zFriendFlixUser.MaxLives; } }

        // True if the player has acquired the maximum lives possible.
        public bool maxed { get { return lives >= baseLives; } }

        // True if player is out of lives and has no refill enabled
        public bool outOfLives { get { return lives <= 0 && !HasPurchasedUnlimitedLives; } }

        /// <summary>
        /// Returns true if the infinite lives timer is already running.
        /// </summary>
        public bool HasPurchasedUnlimitedLives
        {
            get
            {
                // This reads InfiniteLivesTimeRemaining, which may clamp the end time and save.
                // Even this check has that side effect. Zero remaining counts as not unlimited.
                return InfiniteLivesTimeRemaining.Ticks > 0;
            }
        }

        /// <summary>
        /// Returns the amount of time remaining that the 'infinite' lives is running.
        /// </summary>
        public TimeSpan InfiniteLivesTimeRemaining
        {
            get
            {
                TimeSpan timeout = m_UnlimitedLivesEndTime.Subtract( leash.core.time.AppTime.Now );

                // Clamp to max lives purchase time: This will need to be removed if Sales adjust the max life duration.
                if ( timeout > MaximumUnlimitedLifeTime )
                {
                    timeout = MaximumUnlimitedLifeTime;

                    // Update the save to clamp it to the max time so telemetry is correct.
                    zCurrentUser.instance.setDate( "PurchasedUnlimitedLivesTime", leash.core.time.AppTime.Now + MaximumUnlimitedLifeTime, zFriendFlixUser.getDateFormat(), UserDataStore.LocalAndServer );
                    zCurrentUser.instance.save( UserDataStore.LocalAndServer, "Clamping infinite lives timer" );

                    // Make sure our day time field is correct
                    m_UnlimitedLivesEndTime = leash.core.time.AppTime.Now + MaximumUnlimitedLifeTime;

                    SavePersistentData( "get Infinite Lives Time Remaining" );
                }

                if ( timeout.Ticks < 0 )
                {
                    // An expired end time is reset to MinValue in memory only. This getter does
                    // not save it.
                    m_UnlimitedLivesEndTime = DateTime.MinValue;
                }

                return timeout;
            }
        }


        /// <summary>
        /// Get the number of seconds before the next life is added to the stock.
        /// </summary>
        public int TimeInSecondsUntilNextLife
        {
            get
            {
                // Special case for unlimited lives.
                if ( HasPurchasedUnlimitedLives )
                {
                    // -1 is the sentinel for unlimited lives. Callers must not treat it as a
                    // countdown.
                    return -1;
                }

                int secondsUntilNextLife = 0;
                if ( !maxed )
                {
                    // Refresh the timer, in case we've crossed a life boundary that
                    // didn't get registered.
                    DateTime timerDate; 
                    // If the count is below the maximum and no timer is running, a timer is
                    // started here. Reading this property can therefore change state.
                    if (!hasTimerStarted(out timerDate))
                    {
                        timerDate = StartTimer();
                    }

                    TimeSpan remainingTimeUntilNextLife = timerDate - leash.core.time.AppTime.Now;
                    // Negative values become 0 when the due time has already passed but CheckAdd
                    // has not run yet.
                    secondsUntilNextLife = System.Math.Max( (int)remainingTimeUntilNextLife.TotalSeconds, 0 );
                }

                return secondsUntilNextLife;
            }
        }

        #region Initialization and Shutdown
        // Setup
        public System.Collections.IEnumerator Initialize(SubsystemContainer container)
        {
            DebugMenu.AddAction("Lives/LoseLife", DebugLoseLife);
            DebugMenu.AddAction("Lives/GainLife", DebugGainLife);
            DebugMenu.AddAction("Lives/ResetMaxLives", DebugResetMaxLives);
            DebugMenu.AddAction("Lives/LoseAllLife", DebugLoseAllLives);
            DebugMenu.AddAction("Lives/Purchase Infinite Lives", DebugSetInfiniteLives);

            // Registered before loading, so a reload of user data re-reads the lives blob.
            m_EventBank.Add(
                ZEventBank.Listener<UserLoaded>( this.OnNewUserDataLoaded )
            );

            // Initialize our persistent data.
            if (InitializePersistentDataFromCurrentPlayerState())
            {
                // The per-second checker starts only after persistent data loaded successfully.
                ICoroutineManager coroutineManager = SubsystemContainerSingleton<GameSystems>.Get<ICoroutineManager>();
                coroutineManager.StartCoroutine(LifeChecker());
                yield return InitializeResult.Success;
            }
            else
            {
                yield return InitializeResult.Failure;
            }
        }

        // dependencies
        public System.Type[] GetDependencies()
        {
            // Initialize resolves ICoroutineManager, so it must be set up first.
            return new System.Type[] { typeof(leash.game.usermanager.IUserManager), typeof(ICoroutineManager) };
        }

        public void Shutdown()
        {
            m_EventBank.RemoveAll();
        }
        #endregion

        // Check every second to see if we have a new life to add.
        IEnumerator LifeChecker()
        {
            for(;;)
            {
                CheckAdd();
                yield return new WaitForSeconds( 1.0f );

            }
        }

        void DebugLoseLife(int dummy)
        { 
            LostLife();
        }

        void DebugGainLife(int dummy)
        { 
            if(lives < zFriendFlixUser.MaxLives)
            {
                lives = Mathf.Min(lives + 1, zFriendFlixUser.MaxLives);
            }
        }

        void DebugResetMaxLives(int dummy)
        { 
            SetMaxed();
        }

        void DebugLoseAllLives(int dummy)
        {
            // Under unlimited lives, lives always reports the maximum, so the loop below would
            // never end.
            if ( HasPurchasedUnlimitedLives )
            {
                return;
            }

            while ( lives > 0 )
            {
                LostLife();
            }
        }

        void DebugSetInfiniteLives(int dummy)
        {
            PurchaseInfiniteLives( leash.core.time.AppTime.Now.AddHours( 2 ) );
        }

        public void PurchaseInfiniteLives( DateTime endTime )
        {
            // A purchase can only extend the end time. An earlier end time is ignored.
            if ( endTime > m_UnlimitedLivesEndTime )
            {
                //Save this out to local so we don't need to wait for network to restart timer.
                zCurrentUser.instance.setDate( "PurchasedUnlimitedLivesTime", endTime, zFriendFlixUser.getDateFormat(), UserDataStore.LocalAndServer );
                zCurrentUser.instance.save( UserDataStore.LocalAndServer, "Purchased Infinite Lives" );

                m_UnlimitedLivesEndTime = endTime;
                // The count is filled and the refresh timer is cleared to MinValue, the marker for
                // not started.
                m_Lives = zFriendFlixUser.MaxLives;
                m_NextLifeRefreshTime = System.DateTime.MinValue;

                SavePersistentData( "Purchase Infinite Lives" );
                ZEventSystem.Raise( new LivesUpdatedEvent() );
            }
        }

        /// <summary>
        /// Gets a human readable string representation of the current life status.
        /// </summary>
        /// <returns></returns>
        public string GetLivesTelemetryDescription()
        {
            return "Energy " + lives;
        }

        public bool hasTimerStarted(out DateTime timerDate)
        {
            // A refresh time more than one interval in the future means the clock moved backwards,
            // so the timer restarts from now. When the timer has not started, the time is MinValue
            // and the difference is hugely negative, so no reset happens.
            TimeSpan diff = m_NextLifeRefreshTime.Subtract(leash.core.time.AppTime.Now);
            if (diff.TotalSeconds > addLifeTime)
            {
                // Clock probably got reset/changed, clamping
                m_NextLifeRefreshTime = StartTimer();
            }
            timerDate = m_NextLifeRefreshTime;

            // MinValue is the marker for a timer that has not started.
            return m_NextLifeRefreshTime != System.DateTime.MinValue;
        }

        public void CheckAdd()
        {
            if ( !maxed )
            {
                // The out argument is the same field that hasTimerStarted reads and may reset, so
                // the field ends up holding the value the call returns.
                if (hasTimerStarted(out m_NextLifeRefreshTime))
                {
                    System.DateTime now = leash.core.time.AppTime.Now;
                    bool dataChanged = false;

                    // handle possible time skips
                    while (m_NextLifeRefreshTime.CompareTo(now) < 0 &&
                           !maxed)
                    {
                        dataChanged = true;
                        // This writes the field directly, bypassing the setter's clamp, save and
                        // event. The loop condition keeps the count at or below the maximum, and
                        // the single save below covers every increment.
                        m_Lives++;
                        ZEventSystem.Raise(new LivesUpdatedEvent());
                        ZEventSystem.Raise(new IncrementDisplayEvent(zFriendFlixUser.GiftTypes.life, 1));
                        if (maxed)
                        {
                            // At the maximum there is no next life, so the refresh time is pinned
                            // to now rather than advanced.
                            m_NextLifeRefreshTime = now;
                            break;
                        }

                        m_NextLifeRefreshTime = m_NextLifeRefreshTime.AddSeconds(addLifeTime);
                    }

                    if (dataChanged)
                    {
                        SavePersistentData("Check Add Lives");
                    }
                }
                else
                {
                    StartTimer();
                }
            }
        }

        // Losing a life
        public void LostLife()
        {
            bool wasMaxed = maxed;

            // The setter clamps at 0, so losing a life at 0 changes nothing.
            --this.lives;

            // Start the timer if we just dropped below the maximum
            if (wasMaxed && !maxed)
            {
                StartTimer();
            }
        }

        public void BuyLives()
        {
            // Logged before SetMaxed so the count reflects the lives actually granted.
            AnalyticsService.LogEvent_EnergyEarned( zFriendFlixUser.MaxLives - lives, "purchase" );

            SetMaxed();
            zCurrentUser.instance.save( UserDataStore.LocalAndServer, "Buy Lives Refill" );
            // Saves even when the setter returned early because lives were already at the maximum.
            SavePersistentData( "Buy Lives" );
        }

        public void SetMaxed()
        {
            lives = zFriendFlixUser.MaxLives;
        }

        /// <summary>
        /// Adds a life gifted to the users lives.
        /// </summary>
        /// <param name="nQuantity"></param>
        public void GiftedLife(int nQuantity, string source, bool showDoober)
        {
            int startLife = lives;
            // Gifts never raise the count above baseLives. Example: with a maximum of 5, 4 lives
            // and a gift of 3, only 1 life is added. At the maximum, 0 is logged and no doober
            // shows.
            if (lives < baseLives)
            {
                lives = Mathf.Min(lives + nQuantity, baseLives);
            }

            AnalyticsService.LogEvent_EnergyEarned( lives - startLife, source );

            if ( showDoober && (lives - startLife) > 0 )
            {
                IUIGlobal globalUi = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
                UIDoober doober = globalUi.CreateDoober(zFriendFlixUser.GiftTypes.life, lives - startLife);
                if (doober != null)
                {
                    doober.Launch(DooberBehavior.Single);
                }
            }
        }

        public void RewardedLives( int nQuantity, string source )
        {
            // The setter clamps the stored count, but analytics receives nQuantity as passed.
            lives = lives + nQuantity;

            AnalyticsService.LogEvent_EnergyEarned( nQuantity, source );
        }
  
        public void RestoreLive()
        {
            lives = lives + 1;
        }

        /// <summary>
        /// Start the timer to get the next life
        /// </summary>
        /// <returns>The time the next life is due.</returns>
        private System.DateTime StartTimer()
        {
            return m_NextLifeRefreshTime = leash.core.time.AppTime.Now.AddSeconds(addLifeTime);
        }

        /// <summary>
        /// Initializes our persistent save settings based on the current user
        /// profile.
        /// </summary>
        /// <returns>True if we loaded/created some persistent data.</returns>
        private bool InitializePersistentDataFromCurrentPlayerState()
        {
            var playerState = zCurrentUser.instance.GetPlayerStateDTO();

            // Sanity
            if( playerState == null )
            {
                Log.Error( "InitializePersistentDataFromCurrentPlayerState", "Current user has a null playerstate.", new object[] { } );
                return false;
            }

            // Fixup for forward facing version
            if (playerState.PlayerLives == null)
            {
                RunPlayerStateFixup(playerState);
            }

            return LoadFromPersistentData( playerState.PlayerLives );
        }

        /// <summary>
        /// Helper to patch in new player state save data.
        /// </summary>
        /// <param name="playerState"></param>
        private void RunPlayerStateFixup(com.ea.pets.model.proto.PlayerStateDTO playerState)
        {
            playerState.PlayerLives = new PlayerLivesDTO();
            if (ZUserKeys.HasKey("Lives"))
            {
                // Migrates the older per-key save into the DTO. Missing keys default to full lives
                // and a timer that has not started.
                playerState.PlayerLives.LivesCount = ZUserKeys.GetInt("Lives", zFriendFlixUser.MaxLives);
            }
            else
            {
                playerState.PlayerLives.LivesCount = zFriendFlixUser.MaxLives;
            }

            if (ZUserKeys.HasKey("LivesRefreshDate"))
            {
                playerState.PlayerLives.NextLifeRefreshTicks = ZUserKeys.GetDate("LivesRefreshDate", System.DateTime.MinValue).Ticks;
            }
            else
            {
                playerState.PlayerLives.NextLifeRefreshTicks = System.DateTime.MinValue.Ticks;
            }

            if (zCurrentUser.instance.hasKey("PurchasedUnlimitedLivesTime", UserDataStore.LocalAndServer))
            {
                playerState.PlayerLives.UnlimitedLivesEndTicks = zCurrentUser.instance.getDate( "PurchasedUnlimitedLivesTime", zFriendFlixUser.getDateFormat(), leash.core.time.AppTime.Now, UserDataStore.LocalAndServer ).Ticks;
            }
            else
            {
                // An end time of now leaves zero time remaining, so unlimited lives are not
                // active.
                playerState.PlayerLives.UnlimitedLivesEndTicks = leash.core.time.AppTime.Now.Ticks;
            }
        }

        /// <summary>
        /// Updates the player lives from the given persistent data blob.
        /// </summary>
        /// <param name="saveData"></param>
        /// <returns></returns>
        public bool LoadFromPersistentData( PlayerLivesDTO saveData )
        {
            if( saveData == null )
            {
                Log.Error( "LoadFromPersistentData", "Cannot initialize persistent data with a null save data object.", new object[] { } );
                return false;
            }

            // A reference to the DTO is kept so SavePersistentData writes into the same object
            // held by the player state.
            this.m_PersistentData = saveData;
            this.m_Lives = this.m_PersistentData.LivesCount;
            this.m_NextLifeRefreshTime = new System.DateTime( this.m_PersistentData.NextLifeRefreshTicks );
            this.m_UnlimitedLivesEndTime = new System.DateTime( this.m_PersistentData.UnlimitedLivesEndTicks );
            return true;
        }

        /// <summary>
        /// Updates our persistent player state save data with our current values
        /// so that it can be saved.
        /// </summary>
        /// <param name="savePoint">The save point to use when calling save on the user.</param>
        /// <returns>True if updating it succeeded.</returns>
        public bool SavePersistentData( string savePoint )
        {
            // Grab the current player state
            var playerState = zCurrentUser.instance.GetPlayerStateDTO();

            // Sanity
            if( playerState == null )
            {
                Log.Error( "SavePersistentData", "Current user has a null playerstate.", new object[] { } );
                return false;
            }

            // Always create a blob in case we never created one
            if( playerState.PlayerLives == null )
            {
                playerState.PlayerLives = new PlayerLivesDTO();
                // Creates and rebinds the blob when the player state has none. Otherwise writes go
                // into the blob bound at load.
                this.m_PersistentData = playerState.PlayerLives;
            }

            // Copy our data over
            this.m_PersistentData.LivesCount = this.m_Lives;
            this.m_PersistentData.NextLifeRefreshTicks = this.m_NextLifeRefreshTime.Ticks;
            this.m_PersistentData.UnlimitedLivesEndTicks = this.m_UnlimitedLivesEndTime.Ticks;

            zCurrentUser.instance.save( UserDataStore.LocalAndServer, savePoint );
            return true;
        }

        private void OnNewUserDataLoaded( UserLoaded e )
        {
            // Might have recieved an out of the blue save load, lets recacheit
            InitializePersistentDataFromCurrentPlayerState();
        }

        /// <summary>
        /// Runs a merge between two sets of save data to calculate a new version.
        /// </summary>
        /// <param name="saveA">One of the two sets, may be null</param>
        /// <param name="saveB">One of the two sets, may be null</param>
        /// <returns>The merged set, will be the value of one of the two inputs.</returns>
        public static PlayerLivesDTO MergeSaveData( PlayerLivesDTO saveA, PlayerLivesDTO saveB )
        {
            // Degenerate set handling
            if( saveA == null )
            {
                return saveB;
            }
            else if( saveB == null )
            {
                return saveA;
            }

            // We prefer higher infinite lives ticks
            if( saveA.UnlimitedLivesEndTicks > saveB.UnlimitedLivesEndTicks )
            {
                return saveA;
            }
            else if( saveB.UnlimitedLivesEndTicks > saveA.UnlimitedLivesEndTicks )
            {
                return saveB;
            }

            // Prefer higher next life ticks
            if( saveA.NextLifeRefreshTicks > saveB.NextLifeRefreshTicks )
            {
                return saveA;
            }
            else if( saveB.NextLifeRefreshTicks > saveA.NextLifeRefreshTicks )
            {
                return saveB;
            }

            // Same set or a wash, doesn't matter
            return saveA;
        }
    }
}
