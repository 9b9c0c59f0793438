// Stand-in for Caliburn.Micro 1.x written for this project (only the members the client uses):
// IHandle, IHandle<T>, IEventAggregator, EventAggregator and IoC.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;

    /// <summary>Marks a message handler.</summary>
    public interface IHandle { }

    /// <summary>Handles messages of type TMessage (and of types derived from it).</summary>
    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        /// <summary>Subscribes every IHandle&lt;T&gt; that the instance implements.</summary>
        void Subscribe(object instance);
        /// <summary>Delivers the message, on the UI thread, to every subscriber that handles its type.</summary>
        void Publish(object message);
    }

    /// <summary>Holds its subscribers weakly; a collected subscriber is dropped.</summary>
    public class EventAggregator : IEventAggregator
    {
        readonly List<WeakReference> subscribers = new List<WeakReference>();

        public virtual void Subscribe(object instance)
        {
            if (instance == null) throw new ArgumentNullException("instance");
            lock (subscribers)
            {
                if (Alive().Any(s => ReferenceEquals(s, instance))) return;
                subscribers.Add(new WeakReference(instance));
            }
        }

        public virtual void Publish(object message)
        {
            if (message == null) throw new ArgumentNullException("message");
            List<object> targets;
            lock (subscribers) targets = Alive().ToList();
            Execute.OnUIThread(() =>
            {
                foreach (var target in targets) Deliver(target, message);
            });
        }

        List<object> Alive()
        {
            subscribers.RemoveAll(w => w.Target == null);
            return subscribers.Select(w => w.Target).Where(t => t != null).ToList();
        }

        static void Deliver(object target, object message)
        {
            var messageType = message.GetType();
            foreach (var iface in target.GetType().GetInterfaces())
            {
                if (!iface.IsGenericType || iface.GetGenericTypeDefinition() != typeof(IHandle<>)) continue;
                if (!iface.GetGenericArguments()[0].IsAssignableFrom(messageType)) continue;
                try
                {
                    iface.GetMethod("Handle").Invoke(target, new[] { message });
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    /// <summary>Service locator; the bootstrapper sets its functions.</summary>
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) =>
        {
            throw new InvalidOperationException("IoC is not initialized: no bootstrapper has been started.");
        };

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }
    }
}
