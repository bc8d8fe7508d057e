using System;
using System.Collections;
using leash.core.config;
using leash.core.facebook;
using leash.core.network;
using leash.core.subsystems;
using leash.core.time;
using leash.game.scores;
using leash.game.progress;

namespace leash.game.sync {
  /// <summary>
  /// While logged in, refreshes Facebook data on a fixed interval. Each finished update schedules
  /// the next one.
  /// </summary>
  public class SyncManager : ISubsystem, ISyncManager {
    private const string kConfigKeySyncMinutesInterval = "SyncManager_SyncMinutesInterval";

    private const int kDefaultSyncMinutesInterval = 10;

    private ITimerManager m_Timers;
    private IFacebookManager m_Facebook;

    private int m_SyncIntervalMinutes;

    private DateTime m_TimerSetTime;

    public SyncManager() {
    }

    public Type[] GetDependencies() {
      return new Type[]{
        typeof(IFacebookManager),
        typeof(ITimerManager),
        typeof(IGameConfigManager),
      };
    }

    public IEnumerator Initialize(SubsystemContainer container) {
      // Interval in minutes from game config; 10 when the value is not set.
      m_SyncIntervalMinutes = container.Get<IGameConfigManager>().GetValue<int>(kConfigKeySyncMinutesInterval, kDefaultSyncMinutesInterval);
      m_Timers = container.Get<ITimerManager>();
      m_Facebook = container.Get<IFacebookManager>();

      bool loggedIn = m_Facebook.IsLoggedIn;
      m_Facebook.LoggedInStatusChanged += FacebookLoggedInChanged;
      if (loggedIn) {
        m_Facebook.Update(FacebookUpdated);
      }
      
      yield return InitializeResult.Success;
    }

    public void Shutdown() {
      m_Facebook.LoggedInStatusChanged -= FacebookLoggedInChanged;
      // Changing m_TimerSetTime turns any pending timer into a no-op when it fires.
      m_TimerSetTime = new DateTime(0); //Clear the timer out
    }

    private void FacebookLoggedInChanged(bool loggedIn) {
      if (loggedIn) {
        m_Facebook.Update(FacebookUpdated);
      } else {
        m_TimerSetTime = new DateTime(0); //Clear the timer out
      }
    }

    private void FacebookUpdated(UpdateResult result) {
      // After logout the chain stops here, because no new timer is started.
      if (m_Facebook.IsLoggedIn) {
        StartTimer();
      }
    }

    private void StartTimer() {
      //We add more minutes to the current time because we want the trigger time to be relative to the server.
      //Well, actually we want local client app time because it's more consistent, but this ensures we always
      //have NOW to work off of, which is what we want. We want now on the server.
      m_TimerSetTime = AppTime.Now.AddMinutes(m_SyncIntervalMinutes);
      m_Timers.AddTimer(m_TimerSetTime, HandleTimer);
    }

    private void HandleTimer(DateTime timerTime) {
      // Only the most recently scheduled timer acts. Each StartTimer call overwrites
      // m_TimerSetTime, so older timers are ignored.
      if (timerTime != m_TimerSetTime) {
        return;
      }

      m_Facebook.Update(FacebookUpdated);
    }
  }
}
