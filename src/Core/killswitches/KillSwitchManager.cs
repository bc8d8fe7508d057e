using leash.core.config.model;
using leash.core.network;
using System.Diagnostics.CodeAnalysis;

namespace leash.core.killswitches
{
    public class KillSwitchesUpdatedEvent : ZGameEvent
    {

    }

    [SuppressMessage("Microsoft.Dynamic", "CA1404:CallGCKeepAliveWhenUsingNativeResources", Justification = "No Native Handles")]
    public class KillSwitchManager : Singleton<KillSwitchManager>
    {
        /// <summary>
        /// Check if Kill Switch is present
        /// </summary>
        /// <param name="killSwitch">KillSwitch</param>
        /// <returns>return true if Kill Switch is found</returns>
        public bool IsKillSwitchPresent(KillSwitch killSwitch)
        {
            // False when there is no app config or no kill-switch list. Entries are matched
            // against killSwitch.ToString().
            return GAEHelper.AppConfig != null &&
                   GAEHelper.AppConfig.killSwitches != null &&
                   GAEHelper.AppConfig.killSwitches.Count > 0 &&
                   GAEHelper.AppConfig.killSwitches.Contains(killSwitch.ToString());
        }

        protected override void InitSingleton()
        {
            base.InitSingleton();
        }

        /// <summary>
        /// Notify any change to kill switches has been made
        /// </summary>
        public void NotifyUpdateToKillswitches()
        {
            // Only raises KillSwitchesUpdatedEvent so listeners can query again. Nothing here
            // changes the list.
            ZEventSystem.Raise(new KillSwitchesUpdatedEvent());
        }
    }
}
