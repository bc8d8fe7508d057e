/*
 * Yield helpers for job coroutines. WaitForCallback objects hand out a delegate that sets Called.
 * WaitForEvent subscribes to an event type on construction and keeps the first event it receives.
 * WaitForEventResultHandler re-queues a job that yielded a WaitForEvent, with a readiness check
 * that turns true once that event is stored.
 */
using System;

namespace leash.core.jobs
{
    public class WaitForCallbackBase
    {
        public bool Called;
    }

    public class WaitForCallback : WaitForCallbackBase
    {
        public Action Callback
        {
            get { return OnCallback; }
        }

        void OnCallback()
        {
            Called = true;
        }
    }

    public class WaitForCallback<T> : WaitForCallbackBase
    {
        public Action<T> Callback
        {
            get { return OnCallback; }
        }

        void OnCallback(T arg)
        {
            // The argument is ignored; only the call is recorded.
            Called = true;
        }
    }

    public abstract class WaitForEvent
    {
        public ZGameEvent Event { get; private set; }

        readonly ZEventBank.ListenerSet m_ListenerSet;

        protected WaitForEvent(Type eventType)
        {
            Action<ZGameEvent> eventHandler = OnEvent;
            m_ListenerSet.del = eventHandler;
            m_ListenerSet.type = eventType;
            // Subscription starts in the constructor, so events raised before the object was
            // created are not seen.
            ZEventSystem.AddListener(m_ListenerSet);
        }

        void OnEvent(ZGameEvent e)
        {
            Event = e;
            // Unsubscribes with the same listener set used to subscribe, so only the first event
            // is kept.
            ZEventSystem.RemoveListener(m_ListenerSet);
        }
    }

    public class WaitForEvent<T> : WaitForEvent where T : ZGameEvent
    {
        public WaitForEvent() : base(typeof(T)) { }

        // Hides the base Event
        public new T Event
        {
            get { return (T)base.Event; }
        }
    }

    class WaitForEventResultHandler : JobQueue.CoroutineResultHandler
    {
        public override bool TryHandleResult(JobQueue queue, Job job, object coroutineResult)
        {
            var waitForEvent = coroutineResult as WaitForEvent;
            if (waitForEvent != null)
            {
                // No Post-Job required
                job.Internal_ReadyFunc = () => waitForEvent.Event != null;

                queue.Add(job);
                return true;
            }
            return false;
        }
    }
}
