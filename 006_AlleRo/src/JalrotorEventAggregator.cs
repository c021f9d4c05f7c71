/*
 * Routes published objects to handlers registered for their exact runtime type. Subscribe appends
 * a Subscriber to a per-type list, Publish snapshots that list and invokes each entry, and
 * UnSubscribe removes one by its target object. Handlers bound to an instance only weakly
 * reference it, so a collected subscriber is dropped the next time an event of its type is
 * published.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace AlleRo
{
    public class JalrotorEventAggregator
    {
        /// <summary>
        /// Each list is guarded by locking the list itself; the concurrent dictionary only makes
        /// creating the list for a type atomic.
        /// </summary>
        private readonly ConcurrentDictionary<Type, List<Subscriber>> _subscribers = new ConcurrentDictionary<Type, List<Subscriber>>();

        public void Subscribe<TEvent>(Action<TEvent> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var type = typeof(TEvent);

            var subscribers = _subscribers.GetOrAdd(type, key => new List<Subscriber>());
            lock (subscribers)
            {
                subscribers.Add(new Subscriber(action));
            }
        }

        public void UnSubscribe<TEvent>(Action<TEvent> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var type = typeof(TEvent);

            if (_subscribers.TryGetValue(type, out var subscribers))
            {
                lock (subscribers)
                {
                    // Matches on the target object alone, so the first subscriber of the same
                    // instance for this event type is removed, whichever method it wraps.
                    var subscriber = subscribers.FirstOrDefault(a => a.Target == action.Target);
                    if (subscriber != null)
                    {
                        subscribers.Remove(subscriber);
                    }
                }
            }
        }

        public void Publish(object publishObject)
        {
            if (publishObject == null)
                throw new ArgumentNullException(nameof(publishObject));

            // Lookup uses the exact runtime type, so handlers subscribed for a base class or
            // interface of the object are not called.
            if (_subscribers.TryGetValue(publishObject.GetType(), out var subscribers))
            {
                Subscriber[] subscriberArray;
                lock (subscribers)
                {
                    // Handlers run on a snapshot outside the lock, so they can subscribe or
                    // unsubscribe without changing the list being iterated.
                    subscriberArray = subscribers.ToArray();
                }
                foreach (var jalrotorSubscriber in subscriberArray)
                {
                    if (!jalrotorSubscriber.Invoke(publishObject))
                    {
                        lock (subscribers)
                        {
                            subscribers.Remove(jalrotorSubscriber);
                        }
                    }
                }
            }
        }

        private class Subscriber
        {
            private readonly WeakReference _reference;
            private readonly Delegate _method;

            public Subscriber(Delegate subscribeDelegate)
            {
                var target = subscribeDelegate.Target;

                if (target == null)
                {
                    _reference = null;
                    _method = subscribeDelegate;
                }
                else
                {
                    // An open delegate Action<TTarget, TArg> is built from the method so that only
                    // the weak reference refers to the target.
                    _reference = new WeakReference(target);

                    var arguments = subscribeDelegate.Method.GetParameters();
                    var argumentType = arguments[0].ParameterType;

                    var actionType = typeof(Action<,>).MakeGenericType(target.GetType(), argumentType);

                    _method = Delegate.CreateDelegate(actionType, subscribeDelegate.Method);
                }
            }

            private bool IsAlive => _reference == null || _reference.IsAlive;
            
            public object Target => _reference?.Target;

            public bool Invoke(object message)
            {
                // The target is read into a local before the liveness check so it stays strongly
                // referenced through the call; a false result tells Publish to drop this
                // subscriber.
                object target = null;
                if (_reference != null)
                {
                    target = _reference.Target;
                }

                if (!IsAlive)
                {
                    return false;
                }

                if (target == null)
                {
                    _method.DynamicInvoke(message);
                }
                else
                {
                    _method.DynamicInvoke(target, message);
                }

                return true;
            }
        }
    }
}
