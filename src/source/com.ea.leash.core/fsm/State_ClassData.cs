using System;
using UnityEngine;

namespace leash.core.fsm
{
    /// <summary>
    /// State implementation to use in a big state machine implementation.
    /// </summary>
    public abstract class State
    {
        /// <summary>
        /// Initialize the state.
        /// </summary>
        /// <param name="stateMachine">state machine that owns this state.</param>
        public virtual void Init(BigStateMachine stateMachine)
        {
            // Owner must be set before AddState. Adding the first state calls Enter, which may
            // already call GetState or SetState. Owner stays null until Init runs.
            Owner = stateMachine;
            Owner.AddState(this);
        }

        /// <summary>
        /// Event called when this state becomes the current state.
        /// </summary>
        public virtual void Enter()
        {
        }

        /// <summary>
        /// Event called when this state is updated.
        /// </summary>
        public virtual void Update()
        {
        }

        /// <summary>
        /// Event called when this state is no longer the current state.
        /// </summary>
        public virtual void Leave()
        {            
        }

        /// <summary>
        /// Gets another state from the state machine.
        /// </summary>
        /// <typeparam name="T">The type of state to get.</typeparam>
        /// <returns>Reference to the state to get.</returns>
        protected T GetState<T>() where T : State
        {
            return Owner.GetState<T>();
        }

        /// <summary>
        /// Sets the current state to another state.
        /// </summary>
        /// <typeparam name="T">The type of state to set as the new state.</typeparam>
        /// <param name="stateSetupAction">Lambda to call after the state is ready and before it is entered.</param>
        /// <returns>True if the state succeeded, false otherwise.</returns>
        protected bool SetState<T>(Action<T> stateSetupAction) where T : State
        {
            return Owner.SetState<T>(stateSetupAction);
        }

        /// <summary>
        /// Sets the current state to another state.
        /// </summary>
        /// <typeparam name="T">The type of state to set as the new state.</typeparam>
        /// <returns>True if the state succeeded, false otherwise.</returns>
        protected bool SetState<T>() where T : State
        {
            // Passing null skips the setup step.
            return Owner.SetState<T>(null);
        }

        /// <summary>
        /// Clears the active state, effectively disabling the state machine.
        /// </summary>
        protected void ClearState()
        {
            // After this no state receives Update calls until SetState is called again.
            Owner.ClearState();
        }

        /// <summary>
        /// Gets or sets the state machine that owns this state.
        /// </summary>
        private IStateOwner Owner { get; set; }
    }
}
