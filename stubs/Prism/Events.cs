// STAND-IN for the Prism library (not served by any registry here): the members the WPF parts call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    /// <summary>
    /// Keeps each event's subscribers in a list, held weakly unless they are static or asked to be
    /// kept alive. Publish prunes collected subscribers under the lock and calls the rest
    /// synchronously outside it. Prism's ThreadOption also has UIThread and BackgroundThread, which
    /// this stub lacks.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>
        /// The subscriber is called on the thread that publishes, before Publish returns.
        /// </summary>
        PublisherThread
    }

    /// <summary>
    /// An event with its subscriptions. A subscription keeps its subscriber alive only when asked
    /// to; otherwise it ends once the subscriber is collected.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> m_Subscriptions = new List<Subscription>();

        protected void Subscribe(Delegate action, bool keepSubscriberReferenceAlive)
        {
            lock (m_Subscriptions)
                m_Subscriptions.Add(new Subscription(action, keepSubscriberReferenceAlive));
        }

        protected void Publish(params object[] arguments)
        {
            Subscription[] subscriptions;
            lock (m_Subscriptions)
            {
                m_Subscriptions.RemoveAll(s => !s.IsAlive);
                subscriptions = m_Subscriptions.ToArray();
            }
            foreach (Subscription subscription in subscriptions)
                subscription.Invoke(arguments);
        }

        private class Subscription
        {
            private readonly Delegate m_Strong;
            private readonly WeakReference m_Target;
            private readonly MethodInfo m_Method;

            public Subscription(Delegate action, bool keepSubscriberReferenceAlive)
            {
                if (keepSubscriberReferenceAlive || action.Target == null)
                {
                    m_Strong = action;
                }
                else
                {
                    m_Target = new WeakReference(action.Target);
                    m_Method = action.Method;
                }
            }

            public bool IsAlive => m_Strong != null || m_Target.IsAlive;

            public void Invoke(object[] arguments)
            {
                if (m_Strong != null)
                {
                    m_Strong.DynamicInvoke(arguments);
                    return;
                }
                object target = m_Target.Target;
                if (target != null)
                    m_Method.Invoke(target, arguments);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// Subscribe returns nothing in this stub, whereas Prism returns a SubscriptionToken for
        /// Unsubscribe; this stub has neither tokens nor Unsubscribe.
        /// </summary>
        public void Subscribe(Action action)
        {
            Subscribe(action, ThreadOption.PublisherThread, false);
        }

        public void Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            Subscribe((Delegate)action, keepSubscriberReferenceAlive);
        }

        public void Publish()
        {
            base.Publish();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action)
        {
            Subscribe(action, false);
        }

        public void Publish(TPayload payload)
        {
            base.Publish(payload);
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Hands out one instance of each event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> m_Events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (m_Events)
            {
                if (!m_Events.TryGetValue(typeof(TEventType), out EventBase existing))
                    m_Events[typeof(TEventType)] = existing = new TEventType();
                return (TEventType)existing;
            }
        }
    }
}
