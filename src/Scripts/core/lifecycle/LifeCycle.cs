/*
 * Turns application focus changes into session pause and resume. Losing focus raises a PAUSE event
 * and records the time. Regaining focus raises RESUME and, if the app stayed away longer than the
 * configured inactivity limit, resets the game after a one-second delay. Memory warnings are only
 * logged.
 */
using leash.core.behaviour;
using leash.core.config;
using leash.core.localnotifications;
using leash.core.logging;
using leash.core.subsystems;
using leash.core.time;
using leash.game;
using System.Collections;

namespace leash.core.lifecycle
{
    public class LifeCycleChangeEvent : ZGameEvent
    {
        public enum State
        {
            PAUSE,
            RESUME
        }

        public State SessionState { get; private set; }
        public LifeCycleChangeEvent(State state) { SessionState = state; }
    }

    public class LifeCycle : BaseBehaviour
    {
        private long m_PauseTime = 0;
        private int kRestartIntervalSeconds = 1;
        /// <summary>
        /// Stays true until the first pause, so focus gained at startup raises no RESUME.
        /// </summary>
        private bool m_FirstRun = true;

        public LifeCycle() : base(LogGroups.Service, "LifeCycle") { }

        public void OnApplicationFocus(bool focus)
        {
            bool pause = !focus;
            OnPause(pause);
        }

        public void OnReceivedMemoryWarning(string message)
        {
            // Integer division by 1024*1024 truncates, e.g. 5,767,168 becomes 5.
            uint dirtyMem = SystemMemory.GetDirtyMemoryInUse() / (1024 * 1024);
            Log.Warning("OnReceivedMemoryWarning", "{0} DirtyMen: {1}", message, dirtyMem);
        }

        #region private methods

        void OnPause(bool pausing)
        {
            if (pausing)
            {
                // Note this event won't fire when this happens: 
                // Gameplay on iPhone -> Hold Sleep/Wake Button -> Slide to Shutdown -> Cancel
                ZEventSystem.Raise(new LifeCycleChangeEvent(LifeCycleChangeEvent.State.PAUSE));
                EndSession();

            }
            else if (!m_FirstRun)
            {
                ZEventSystem.Raise(new LifeCycleChangeEvent(LifeCycleChangeEvent.State.RESUME));
                RestartSession();
            }
        }

        private void RestartSession()
        {
            long delta = TimeManager.Instance.TimeInMilliseconds - m_PauseTime;

            long idleTime = ConfigSettings.AppInactivityLimit * 1000;
            // Example: a limit of 300 gives 300000 ms, so a 400000 ms absence triggers a restart;
            // a limit of 0 or less disables restarts.
            bool appRestart = idleTime > 0 && delta > idleTime;

            //Restart
            if (appRestart)
            {
                MonoSingleton<ZProcessor>.Instance.StartCoroutine(Restart());
            }

            // Reset to 0 until the next pause records a new time.
            m_PauseTime = 0;
        }

        private void EndSession()
        {
            m_PauseTime = TimeManager.Instance.TimeInMilliseconds;
            m_FirstRun = false;
        }

        #endregion

        public IEnumerator Restart()
        {
            // kRestartIntervalSeconds holds 1, so the reset happens one second after resuming.
            yield return new UnityEngine.WaitForSeconds(kRestartIntervalSeconds);
            SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().OnGameReset(0);
        }
    }
}
