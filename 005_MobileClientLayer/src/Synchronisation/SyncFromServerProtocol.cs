/*
 * Records items by type and by action (added, updated, deleted) and returns them by type,
 * including items recorded under a subclass of the requested type. Mark builds the nested
 * dictionaries on demand, and Get flattens every matching list into a new typed list. Enabled only
 * gates recording: when it is false, marks are dropped, but reads still return what was recorded
 * earlier. Nothing here ever clears recorded entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileClientLayer.Events;

namespace MobileClientLayer.Synchronisation
{
    public class SyncFromServerProtocol
    {
        /// <summary>
        /// Keyed first by the T of the Mark call, then by action; each inner value is a
        /// List&lt;T&gt; of that same T.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<ProtocolAction, System.Collections.IList>> _protocol;

        public bool Enabled = true;

        public SyncFromServerProtocol()
        {
            _protocol = new Dictionary<Type, Dictionary<ProtocolAction, System.Collections.IList>>();
        }

        public void MarkAsAdded<T>(params T[] items)
        {
            Mark(ProtocolAction.Added, items);
        }

        public void MarkAsUpdated<T>(T[] items)
        {
            Mark(ProtocolAction.Updated, items);
        }

        public void MarkAsDeleted<T>(T[] items)
        {
            Mark(ProtocolAction.Deleted, items);
        }

        private void Mark<T>(ProtocolAction action, params T[] items)
        {
            if (!Enabled)
                return;

            // The key is the static type argument, not each item's runtime type, so items marked
            // through a base type are filed under the base type.
            Type t = typeof(T);
            if (!_protocol.ContainsKey(t))
                _protocol.Add(t, new Dictionary<ProtocolAction, System.Collections.IList>());

            var actionsDict = _protocol[t];

            if (!actionsDict.ContainsKey(action))
                actionsDict.Add(action, new List<T>());

            var list = actionsDict[action];

            // Items are appended without any duplicate check, so marking an item twice stores it
            // twice.
            foreach (T item in items)
                list.Add(item);
        }

        private List<T> Get<T>(ProtocolAction action)
        {
            Type t = typeof(T);
            // This matches T itself and any recorded subclass of T. For example, items marked as
            // Derived appear in Get<Base>, but items marked as Base never appear in Get<Derived>.
            // IsSubclassOf ignores interfaces, so Get of an interface type only finds lists that
            // were marked under that exact interface type.
            var lists = _protocol.Where(x => x.Key == t || x.Key.IsSubclassOf(t)).Select(x => x.Value).Where(x => x.ContainsKey(action)).Select(x => x[action]).ToList();
            var returnList = new List<T>();
            foreach (var list in lists)
            {
                foreach (var x in list)
                {
                    // The cast holds because every matched key is T or a subclass of T.
                    returnList.Add((T)x);
                }
            }
            return returnList;
        }

        public List<T> GetAdded<T>()
        {
            return Get<T>(ProtocolAction.Added);
        }

        public List<T> GetUpdated<T>()
        {
            return Get<T>(ProtocolAction.Updated);
        }

        public List<T> GetDeleted<T>()
        {
            return Get<T>(ProtocolAction.Deleted);
        }

        public List<T> GetChangedAsList<T>()
        {
            var mtoAdded = GetAdded<T>();
            var mtoUpdated = GetUpdated<T>();
            var mtoDeleted = GetDeleted<T>();


            // The result lists added items, then updated items, then deleted items; an item marked
            // under several actions appears once for each.
            return mtoAdded.Concat(mtoUpdated).Concat(mtoDeleted).ToList();
        }

        public ChangedItems<T> GetChangedItems<T>()
        {
            return new ChangedItems<T>()
                {
                    AddedItems = GetAdded<T>(),
                    UpdatedItems = GetUpdated<T>(),
                    DeletedItems = GetDeleted<T>(),
                };
        }
    }
}
