/*
 * In-process publish/subscribe hub with typed subscriptions per item type T and untyped
 * subscriptions per event name. Publishers call TriggerChanges with a ChangedItems batch,
 * TriggerIdChanges with a map from id to item, or Trigger with a name. Each of these runs the
 * matching callbacks synchronously, in the order they were added. Per-type lists live in a
 * TypedCallbacks<T> stored under the nongeneric TypedCallbacks base, so one dictionary holds all
 * types. Subscribing creates containers on demand, while unsubscribing and triggering never do.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileClientLayer.Events
{
	public class Distributor
	{
	
	    /// <summary>
	    /// Keyed by typeof(T), and the value stored under that key is always a
	    /// TypedCallbacks&lt;T&gt; for that exact T. The cast in GetTypedCallbacks depends on this.
	    /// </summary>
	    private readonly Dictionary<Type, TypedCallbacks> _typedSubscribers;
        private readonly Dictionary<string, UntypedCallbacks> _untypedSubscribers;

	    public Distributor()
	    {
	        _typedSubscribers = new Dictionary<Type, TypedCallbacks>();
            _untypedSubscribers = new Dictionary<string, UntypedCallbacks>();
	    }

	    public void TriggerChanges<T>(ChangedItems<T> changedItems)
        {
            // An empty batch returns at once and calls no subscriber, not even the batch
            // subscribers.
            if (!changedItems.Any()) return;
            var typedCallbacks =  this.GetTypedCallbacks<T>();

            if (typedCallbacks != null)
            {
                // Callbacks must not add or remove subscriptions to this same list while it is
                // enumerated, because List enumeration then throws InvalidOperationException.
                foreach (var callback in typedCallbacks.MultiChangedItemsSubscribers)
                    callback(changedItems);

                // Per-item callbacks fire only when T implements IObjectWithId. Only updated and
                // deleted items reach them; added items and IdChanges do not.
                if (typeof(AlleRo.IObjectWithId).IsAssignableFrom(typeof(T)))
                {
                    foreach (var item in changedItems.UpdatedItems)
                    {
                        // T has no interface constraint here, so the item is cast at runtime after
                        // the IsAssignableFrom check above.
                        var id = ((AlleRo.IObjectWithId)item).Id;
                        // Items whose Id has no single-item subscriber are skipped.
                        if (typedCallbacks.SingleChangedItemSubscribers.ContainsKey(id))
                        {
                            foreach (var callback in typedCallbacks.SingleChangedItemSubscribers[id])
                                callback(ChangeAction.Updated, item);
                        }
                    }
                    foreach (var item in changedItems.DeletedItems)
                    {
                        var id = ((AlleRo.IObjectWithId)item).Id;
                        if (typedCallbacks.SingleChangedItemSubscribers.ContainsKey(id))
                        {
                            foreach (var callback in typedCallbacks.SingleChangedItemSubscribers[id])
                                callback(ChangeAction.Deleted, item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each key selects that id's single subscribers, and each of them receives the mapped
        /// item. Batch subscribers get the whole dictionary first.
        /// </summary>
        public void TriggerIdChanges<T>(Dictionary<Guid, T> dict) where T: AlleRo.IObjectWithId
        {
            if (!dict.Any()) return;
            var typedCallbacks = this.GetTypedCallbacks<T>();
            if (typedCallbacks != null)
            {
                foreach(var callback in typedCallbacks.MultiChangedIdsSubscribers)
                    callback(dict);
                
                foreach (var kvp in dict)
                {
                    if (typedCallbacks.SingleChangedIdSubscribers.ContainsKey(kvp.Key))
                        typedCallbacks.SingleChangedIdSubscribers[kvp.Key].ForEach(c => c(kvp.Value));
                }
            }
        }


        /// <summary>
        /// An unknown event name does nothing.
        /// </summary>
        public void Trigger(string eventName)
        {
	        var callbacks = GetCallbacks(eventName);
	        if (callbacks == null) return;
	        foreach (var cb in callbacks.Subscribers) 
	            cb();
        }

        /// <summary>
        /// Nothing prevents duplicates, so the same delegate added twice runs twice per trigger.
        /// </summary>
        public void SubscribeChanges<T>(Action<ChangedItems<T>> changedItemsAction) => GetTypedCallbacks<T>(true).MultiChangedItemsSubscribers.Add(changedItemsAction);

	    public void UnsubscribeChanges<T>(Action<ChangedItems<T>> changedItemsAction)
	    {
	        var typedCallbacks = GetTypedCallbacks<T>();
	        // Remove deletes only the first matching delegate, so a handler subscribed twice stays
	        // subscribed once.
	        if (typedCallbacks != null && typedCallbacks.MultiChangedItemsSubscribers.Contains(changedItemsAction))
	            typedCallbacks.MultiChangedItemsSubscribers.Remove(changedItemsAction);
	    }

        public void SubscribeIdChanges<T>(Action<Dictionary<Guid,T>> idsChangedAction) => this.GetTypedCallbacks<T>(true).MultiChangedIdsSubscribers.Add(idsChangedAction);
        
        public void UnsubscribeIdChanges<T>(Action<Dictionary<Guid, T>> idsChangedAction)
        {
            var typedCallbacks = this.GetTypedCallbacks<T>();
            if (typedCallbacks != null && typedCallbacks.MultiChangedIdsSubscribers.Contains(idsChangedAction))
                typedCallbacks.MultiChangedIdsSubscribers.Remove(idsChangedAction);
        }

        public void Subscribe(string eventName, Action action)
        {
            this.GetCallbacks(eventName,true).Subscribers.Add(action);
        }

        public void Unsubscribe(string eventName, Action action)
        {
            var callbacks = this.GetCallbacks(eventName);
            if (callbacks!=null&&callbacks.Subscribers.Contains(action))
                callbacks.Subscribers.Remove(action);
        }
        
        public void SubscribeChange<T>(Guid id, Action<ChangeAction,T> itemChangedAction) where T: AlleRo.IObjectWithId
        {
            var typedCallbacks = this.GetTypedCallbacks<T>(true);
            // The per-id list is created on the first subscription for that id.
            if (!typedCallbacks.SingleChangedItemSubscribers.ContainsKey(id)) typedCallbacks.SingleChangedItemSubscribers.Add(id,new List<Action<ChangeAction,T>>());
            typedCallbacks.SingleChangedItemSubscribers[id].Add(itemChangedAction);
        }
        
        public void UnsubscribeChange<T>(Guid id, Action<ChangeAction,T> itemChangedAction) where T: AlleRo.IObjectWithId
        {
            var typedCallbacks = this.GetTypedCallbacks<T>();
            if (typedCallbacks != null && typedCallbacks.SingleChangedItemSubscribers.ContainsKey(id))
            {
                var actions = typedCallbacks.SingleChangedItemSubscribers[id];
                if (actions.Contains(itemChangedAction))
                    actions.Remove(itemChangedAction);
            }
        }
        
        public void SubscribeIdChange<T>(Guid id, Action<T> itemIdChangedAction) where T: AlleRo.IObjectWithId
        {
            var typedCallbacks = this.GetTypedCallbacks<T>(true);
            if (!typedCallbacks.SingleChangedIdSubscribers.ContainsKey(id)) typedCallbacks.SingleChangedIdSubscribers.Add(id, new List<Action<T>>());
            typedCallbacks.SingleChangedIdSubscribers[id].Add(itemIdChangedAction);
        }
        
        public void UnsubscribeIdChange<T>(Guid id, Action<T> itemIdChangedAction) where T: AlleRo.IObjectWithId
        {
            var typedCallbacks = this.GetTypedCallbacks<T>();
            if (typedCallbacks !=null && typedCallbacks.SingleChangedIdSubscribers.ContainsKey(id))
            {
                var actions = typedCallbacks.SingleChangedIdSubscribers[id];
                if (actions.Contains(itemIdChangedAction))
                    actions.Remove(itemIdChangedAction);
            }
        }


        /// <summary>
        /// Returns null for an unseen type unless createIfNotExists is true. Triggers and
        /// unsubscribes pass false, so they never allocate.
        /// </summary>
        private TypedCallbacks<T> GetTypedCallbacks<T>(bool createIfNotExists=false)
		{
		    var type = typeof(T);

		    if (!_typedSubscribers.ContainsKey(type))
		    {
		        if (createIfNotExists)   
                   _typedSubscribers.Add(type, new TypedCallbacks<T>());
		        else
		            return null;
		    }

		    return (TypedCallbacks<T>) _typedSubscribers[type];
		}
        
		private UntypedCallbacks GetCallbacks(string eventName, bool createIfNotExists = false)
		{
		    if (!_untypedSubscribers.ContainsKey(eventName))
		    {
		        if (createIfNotExists)
		            _untypedSubscribers.Add(eventName,new UntypedCallbacks());
		        else
		            return null;
		    }

		    return _untypedSubscribers[eventName];
		}

	    /// <summary>
	    /// Drops every typed and named subscription, so subscribers must subscribe again to receive
	    /// events.
	    /// </summary>
	    public void ClearAllSubscriptions()
	    {
	        _typedSubscribers.Clear();
	        _untypedSubscribers.Clear();
	    }
    }

    /// <summary>
    /// The empty nongeneric base lets one dictionary hold TypedCallbacks&lt;T&gt; instances for
    /// different T.
    /// </summary>
    class TypedCallbacks {}
    class TypedCallbacks<T> : TypedCallbacks
    {
        public List<Action<ChangedItems<T>>> MultiChangedItemsSubscribers;
        public List<Action<Dictionary<Guid, T>>> MultiChangedIdsSubscribers;
        public Dictionary<Guid, List<Action<ChangeAction,T>>> SingleChangedItemSubscribers;
        public Dictionary<Guid, List<Action<T>>> SingleChangedIdSubscribers;

        public TypedCallbacks()
        {
            this.MultiChangedIdsSubscribers = new List<Action<Dictionary<Guid, T>>>();
            this.MultiChangedItemsSubscribers = new List<Action<ChangedItems<T>>>();
            this.SingleChangedItemSubscribers = new Dictionary<Guid, List<Action<ChangeAction,T>>>();
            this.SingleChangedIdSubscribers = new Dictionary<Guid, List<Action<T>>>();
            
        }
    }

    class UntypedCallbacks
    {
        public List<Action> Subscribers;

        public UntypedCallbacks()
        {
            this.Subscribers = new List<Action>();
        }
    }
    
    /// <summary>
    /// A change batch for type T, and the unit that TriggerChanges dispatches.
    /// </summary>
    public class ChangedItems<T>
    {
        public object Sender;
        
        public List<T> AddedItems;
        public List<T> UpdatedItems;
        public List<T> DeletedItems;
        /// <summary>
        /// IdChanges maps one Guid to another. It counts toward Any, but it reaches only batch
        /// subscribers.
        /// </summary>
        public Dictionary<Guid,Guid> IdChanges;

        public ChangedItems()
        {
            this.AddedItems = new List<T>();
            this.UpdatedItems = new List<T>();
            this.DeletedItems = new List<T>();
            this.IdChanges = new Dictionary<Guid, Guid>();
        }

        public bool Any()
        {
            return this.AddedItems.Any() ||
                this.UpdatedItems.Any() ||
                this.DeletedItems.Any() ||
                this.IdChanges.Any();
        }

        /// <summary>
        /// For example, a batch of 2 added, 1 updated and 0 deleted items where the filter keeps
        /// one added item yields 1, 0 and 0. Sender and IdChanges are not copied, so the result has
        /// a null Sender and an empty IdChanges.
        /// </summary>
        public ChangedItems<T> FilterItems(Func<T,bool> filterFunc)
        {
            var ret = new ChangedItems<T>();
            // The fallback to a new list keeps every list non-null, which Any relies on.
            ret.AddedItems = this.AddedItems?.Where(filterFunc).ToList() ?? new List<T>();
            ret.UpdatedItems = this.UpdatedItems?.Where(filterFunc).ToList() ?? new List<T>();
            ret.DeletedItems = this.DeletedItems?.Where(filterFunc).ToList() ?? new List<T>();
            return ret;
        }

    }
}
