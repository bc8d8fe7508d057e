/*
 * Attributes that mark a host's methods as the update, enter or leave handler for one state value;
 * SmallStateMachine reads them by reflection. AllowMultiple lets one method handle several states.
 */
using System;

namespace leash.core.fsm
{
    public abstract class StateMachineAttributeBase : Attribute
    {
        protected StateMachineAttributeBase()
        {
        }

        /// <summary>
        /// Typed as object so any enum value fits; SmallStateMachine skips attributes whose value
        /// is not its own enum type.
        /// </summary>
        public object State { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public class StateMethodAttribute : StateMachineAttributeBase
    {
        public StateMethodAttribute(object state)
        {
            State = state;
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public class EnterStateMethodAttribute : StateMachineAttributeBase
    {
        public EnterStateMethodAttribute(object state)
        {
            State = state;
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public class LeaveStateMethodAttribute : StateMachineAttributeBase
    {
        public LeaveStateMethodAttribute(object state)
        {
            State = state;
        }
    }
}
