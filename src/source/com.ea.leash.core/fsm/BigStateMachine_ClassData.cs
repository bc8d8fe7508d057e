using System;
using System.Collections.Generic;

namespace leash.core.fsm
{
    /// <summary>
    /// Provides a state machine that owns a number of states.
    /// </summary>
    public class BigStateMachine : IStateOwner
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BigStateMachine"/> class.
        /// </summary>
        public BigStateMachine()
        {
        }

        /// <summary>
        /// Adds a state.
        /// </summary>
        /// <param name="state">A state.</param>
        void IStateOwner.AddState(State state)
        {
            // Keyed by runtime type, so only one state per concrete type is allowed. Adding a
            // second one throws ArgumentException.
            m_States.Add(state.GetType(), state);

            // Enter occurs at first State added.
            if (m_States.Count == 1)
            {
                // Only the first state added is entered automatically. States added after a
                // ClearState are not.
                m_CurrentState = state;
                state.Enter();
            }
        }

        /// <summary>
        /// Sets the current state.
        /// </summary>
        /// <typeparam name="T">The type of the state.</typeparam>
        /// <param name="stateSetupAction">Lambda to call after the state is ready and before it is entered.</param>
        /// <returns>True if the state was set; Otherwise, false.</returns>
        bool IStateOwner.SetState<T>(Action<T> stateSetupAction)
        {
            State state;
            // Matches exactly type T; a base type of a registered state does not match. On a miss
            // the current state is kept and no Leave runs.
            if (!m_States.TryGetValue(typeof(T), out state))
            {
                return false;
            }

            // Leave occurs before next state occurs.
            if (m_CurrentState != null)
            {
                m_CurrentState.Leave();
            }

            if (stateSetupAction != null)
            {
                // Runs after the old state's Leave and before the new state's Enter, while
                // m_CurrentState still points at the old state.
                stateSetupAction((T)state);
            }

            // Setting the state that is already current still runs Leave and then Enter on it.
            m_CurrentState = state;
            m_CurrentState.Enter();
            return true;
        }

        /// <summary>
        /// Clears the current state.
        /// </summary>
        void IStateOwner.ClearState()
        {
            if (m_CurrentState == null)
            {
                return;
            }

            m_CurrentState.Leave();
            m_CurrentState = null;
        }

        /// <summary>
        /// Gets a state.
        /// </summary>
        /// <typeparam name="T">The type of the state.</typeparam>
        /// <returns>Reference to the state.</returns>
        public T GetState<T>() where T : State
        {
            State state;
            if (!m_States.TryGetValue(typeof(T), out state))
            {
                // Returns null when no state of exactly type T was added.
                return null;
            }

            return (T)state;
        }

        /// <summary>
        /// Call each frame.
        /// </summary>
        public void Update()
        {
            if (m_CurrentState != null)
            {
                m_CurrentState.Update();
            }
        }

        /// <summary>
        /// State dictionary.
        /// </summary>
        private readonly Dictionary<Type, State> m_States = new Dictionary<Type, State>();

        /// <summary>
        /// Currently active state.
        /// </summary>
        private State m_CurrentState;
    }
}
