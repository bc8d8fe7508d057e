/*
 * Subsystem that first checks whether the Facebook manager reports an automatic login; if so, it
 * logs an "automatic" Facebook sign-in analytics event. It then subscribes to application pause
 * events. Each time the app resumes, it sends a Facebook ActivateApp event. Shutdown removes the
 * subscription, so the listener is only active between Initialize and Shutdown.
 */
namespace leash.core.facebook
{
    using core.logging;
    using game.analytics;
    using game.facebook;
    using game.usermanager;
    using System;
    using System.Collections;
    using subsystems;

    public class FacebookAutomaticSignin : ISubsystem
    {
        private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Social, "FacebookAutomaticSignin");

        private LogEmitter Log
        {
            get
            {
                return FacebookAutomaticSignin.s_Log;
            }
        }

        /// <summary>
        /// Initialize reads IFacebookManager, so this subsystem relies on the container
        /// initializing these dependencies before it.
        /// </summary>
        public Type[] GetDependencies ()
        {
            return new Type[] {
                typeof(IUserManager),
                typeof(IFacebookManager),
                typeof(IAnalytics)
            };
        }

        public IEnumerator Initialize ( SubsystemContainer container )
        {
            // Read from the GameSystems container singleton rather than from the container
            // argument.
            var facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();

            // The FacebookManager is going to fire off a second SignIn request if we were logged in automatically.
            // Check if that's going to happen.
            if (facebookManager.LoggedInAutomatically)
            {
                Log.Info("Initialize", "Sending Automatic Facebook Login Telemetry");
                AnalyticsService.LogEvent_FacebookSignIn("automatic");
            }

            // Whenever the app resumes, fire off an Activate App event to facebook.
            ZEventSystem.AddListener<ApplicationPauseEvent>(this.OnApplicationPauseEvent);

            yield return InitializeResult.Success;
        }

        public void Shutdown ()
        {
            ZEventSystem.RemoveListener<ApplicationPauseEvent>(this.OnApplicationPauseEvent);
        }

        private void OnApplicationPauseEvent(ApplicationPauseEvent e)
        {
            // The event is raised for both pausing and resuming; only a resume, where pause is
            // false, sends ActivateApp.
            if (!e.pause)
            {
                Log.Info("OnApplicationPauseEvent", "Sending Facebook ActivateApp Event");
                game.facebook.FacebookUtil.SendActivateAppEvent();
            }
        }
    }
}
