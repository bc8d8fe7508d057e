// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction): plain runtime listeners that Invoke calls; no persistent (serialized) calls.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase<TAction> where TAction : System.Delegate
    {
        protected readonly List<TAction> m_Listeners = new List<TAction>();

        public void AddListener(TAction call)
        {
            if (call != null)
            {
                m_Listeners.Add(call);
            }
        }

        public void RemoveListener(TAction call)
        {
            m_Listeners.RemoveAll(listener => listener.Equals(call));
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        // Listeners added or removed while invoking take effect from the next Invoke, as in Unity.
        protected TAction[] Snapshot()
        {
            return m_Listeners.ToArray();
        }
    }

    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (UnityAction call in Snapshot())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Snapshot())
            {
                call(arg0);
            }
        }
    }
}
