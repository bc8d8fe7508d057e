/*
 * Enum-driven state machine that calls a host object's non-public instance methods when a state is
 * entered, updated and left. The static constructor scans HostT once per closed generic type and
 * maps each enum value to delegates built from the enter, update and leave attributes; every
 * instance shares this map. An instance starts in the enum's default value and runs that state's
 * enter handler during construction. Setting State runs the old state's leave handler and then the
 * new state's enter handler, and Update runs the current state's update handler. Dispose runs
 * leave and releases the host, after which State assignments and Update calls are ignored.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;

namespace leash.core.fsm
{

    /// <summary>
    /// A lightweight wrapper over state execution that allows declaring attribute based methods to get callbacks on enter, update, and exit of a state.
    /// </summary>
    /// <typeparam name="HostT">The type of object the state machine Host should be.</typeparam>
    /// <typeparam name="EnumT">The enumeration that represents the state.</typeparam>
    public class SmallStateMachine<HostT, EnumT> : IDisposable where HostT: class where EnumT : struct, IComparable
    {
        HostT m_Host;
        EnumT m_State;
        /// <summary>
        /// Handlers of the current state, or null when that state has no attributed methods; cached
        /// so Update needs no dictionary lookup.
        /// </summary>
        StateActions m_StateActions;

        static readonly Dictionary<EnumT, StateActions> s_StateActionMap;
        static SmallStateMachine()
        {
            s_StateActionMap = CreateStateMap();
        }

        public SmallStateMachine(HostT host)
        {
            m_Host = host;
            // m_State still holds default(EnumT) here, so the handler for the enum value 0 runs
            // before the constructor returns.
            if (s_StateActionMap.TryGetValue(m_State, out m_StateActions))
            {
                if (m_StateActions.m_Enter != null)
                    m_StateActions.m_Enter(m_Host);
            }
        }

        /// <summary>
        /// Dispose sets m_Host to null, so a null host means the machine is disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return m_Host == null; }
        }
        public EnumT State
        {
            get { return m_State; }
            set
            {
                if (IsDisposed)
                    return;
                // Assigning the current value again does nothing: neither leave nor enter runs,
                // and LastState is not updated.
                if (m_State.CompareTo(value) != 0)
                {
                    if (m_StateActions != null && m_StateActions.m_Leave != null)
                        m_StateActions.m_Leave(m_Host);
                    // Updated only on a real change and after the leave handler has run, so that
                    // handler still sees the old value in State.
                    LastState = m_State;
                    m_State = value;
                    // For a state without handlers, TryGetValue sets m_StateActions to null, and
                    // the null checks in Update, the setter and Dispose rely on this.
                    if (s_StateActionMap.TryGetValue(m_State, out m_StateActions))
                    {
                        if (m_StateActions.m_Enter != null)
                            m_StateActions.m_Enter(m_Host);
                    }
                }
            }
        }
        /// <summary>
        /// The public setter lets callers overwrite this value without any handler running.
        /// </summary>
        public EnumT LastState { get; set; }
        public void Update()
        {
            if (IsDisposed)
                return;
            if (m_StateActions != null && m_StateActions.m_Update != null)
                m_StateActions.m_Update(m_Host);
        }
        
        public void Dispose()
        {
            if (!IsDisposed)
            {
                if (m_StateActions != null && m_StateActions.m_Leave != null)
                    m_StateActions.m_Leave(m_Host);
                m_Host = null;
            }
        }
        
        static Dictionary<EnumT, StateActions> CreateStateMap()
        {
            var newStateMap = new Dictionary<EnumT, StateActions>();
            // Only non-public instance methods are scanned, so public handlers are never
            // registered. Each handler must take no parameters and return void; otherwise
            // CreateDelegate throws inside the static constructor.
            foreach (var method in typeof(HostT).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                foreach (StateMachineAttributeBase stateUpdateAttrib in method.GetCustomAttributes(typeof(StateMethodAttribute), true))
                {
                    // Attributes whose State belongs to another enum type are skipped, so one host
                    // can carry handlers for several machines.
                    if (stateUpdateAttrib.State.GetType() == typeof(EnumT))
                    {
                        var methodCopyForClosure = method;
                        StateActions stateActions = null;
                        if (!newStateMap.TryGetValue((EnumT)stateUpdateAttrib.State, out stateActions))
                        {
                            stateActions = new StateActions();
                            newStateMap[(EnumT)stateUpdateAttrib.State] = stateActions;
                        }
                        // Building the delegate from a MethodInfo as Action<HostT> makes an
                        // open-instance delegate whose argument becomes the host. If two methods
                        // claim the same state and role, the later one in GetMethods order
                        // overwrites the earlier.
                        stateActions.m_Update = (Action<HostT>)Delegate.CreateDelegate(typeof(Action<HostT>), methodCopyForClosure);
                    }
                }
                foreach (StateMachineAttributeBase stateEnterAttrib in method.GetCustomAttributes(typeof(EnterStateMethodAttribute), true))
                {
                    if (stateEnterAttrib.State.GetType() == typeof(EnumT))
                    {
                        var methodCopyForClosure = method;
                        StateActions stateActions = null;
                        if (!newStateMap.TryGetValue((EnumT)stateEnterAttrib.State, out stateActions))
                        {
                            stateActions = new StateActions();
                            newStateMap[(EnumT)stateEnterAttrib.State] = stateActions;
                        }
                        stateActions.m_Enter = (Action<HostT>)Delegate.CreateDelegate(typeof(Action<HostT>), methodCopyForClosure);
                    }
                }

                foreach (StateMachineAttributeBase stateLeaveAttrib in method.GetCustomAttributes(typeof(LeaveStateMethodAttribute), true))
                {
                    if (stateLeaveAttrib.State.GetType() == typeof(EnumT))
                    {
                        var methodCopyForClosure = method;
                        StateActions stateActions = null;
                        if (!newStateMap.TryGetValue((EnumT)stateLeaveAttrib.State, out stateActions))
                        {
                            stateActions = new StateActions();
                            newStateMap[(EnumT)stateLeaveAttrib.State] = stateActions;
                        }
                        stateActions.m_Leave = (Action<HostT>)Delegate.CreateDelegate(typeof(Action<HostT>), methodCopyForClosure);
                    }
                }


            }
            return newStateMap;
        }
        /// <summary>
        /// Any of the three delegates can be null when a state has handlers for only some roles.
        /// </summary>
        public class StateActions
        {
            public Action<HostT> m_Update;
            public Action<HostT> m_Enter;
            public Action<HostT> m_Leave;
            
        }

    }
}
