/*
 * Assigns each entity to be synced a new transaction id and a sync operation, and indexes the
 * entity by that id so GetItemWithTransactionId can find it again. PrepareForSync chooses the
 * operation from the entity's local state, then delegates to PrepareWithOperation. That method
 * stamps the operation, registers the entity, and for qualifying data items records their template
 * group by data id. State accumulates across calls on one instance, so preparing the same entity
 * twice registers it under two ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace MobileClientLayer.Synchronisation
{
    public class SyncPreperation
    {
        /// <summary>
        /// Holds every prepared entity under its transaction id; each id is a new Guid, so Add does
        /// not collide.
        /// </summary>
        private readonly Dictionary<Guid, ISynchronizeableMtoEntity> _transactionToDataDict;

        /// <summary>
        /// Maps a data id to its RightTemplateGroupId, but only for MtoData that is neither a
        /// container item nor a tag, and only when it is prepared as Add, ForceUpdate or TagAdd.
        /// </summary>
        public Dictionary<Guid, Guid> TemplateGroupsForNewData;

        public SyncPreperation()
        {
            _transactionToDataDict = new Dictionary<Guid, ISynchronizeableMtoEntity>();
            TemplateGroupsForNewData = new Dictionary<Guid, Guid>();
        }

        public void PrepareWithOperation<T>(T item, SyncOperation operation) where T : class, ISynchronizeableMtoEntity
        {
            // This generates a new id on every call, replacing any id the item already had,
            // including the one PrepareForSync sets just before.
            item.TransactionId = Guid.NewGuid();
            item.SyncOperation = operation;

            _transactionToDataDict.Add(item.TransactionId, item);

            var data = item as MtoData;
            if (data != null)
            {
                if (data.RightTemplateGroupId.HasValue && !(item is MtoContainerItem) && !(item is MtoTag))
                {
                    if (item.SyncOperation == SyncOperation.Add
                        || item.SyncOperation == SyncOperation.ForceUpdate
                        || item.SyncOperation == SyncOperation.TagAdd)
                    {
                        // When a data id is prepared more than once, the first recorded template
                        // group is kept.
                        if (!TemplateGroupsForNewData.ContainsKey(data.Id))
                        {
                            TemplateGroupsForNewData.Add(data.Id, data.RightTemplateGroupId.Value);
                        }
                    }
                }
            }
        }

        public void PrepareWithOperation<T>(List<T> items, SyncOperation operation) where T : class, ISynchronizeableMtoEntity
        {
            foreach (var item in items)
                PrepareWithOperation(item, operation);
        }

        /// <summary>
        /// When removeUnchangedItems is true, the caller's list is mutated in place. A null list
        /// returns without doing anything.
        /// </summary>
        public void PrepareForSync<T>(List<T> items, bool removeUnchangedItems = true) where T : class, ISynchronizeableMtoEntity
        {
            if (items == null)
                return;

            if (removeUnchangedItems)
            {
                // ToList takes a snapshot first, because removing items while enumerating the live
                // Where query would throw InvalidOperationException.
                foreach (var x in items.Where(x => !x.HasLocalChanges).ToList())
                    items.Remove(x);
            }

            foreach (var x in items)
            {
                x.TransactionId = Guid.NewGuid();

                // This path is reachable only when unchanged items were kept; they are still
                // registered, but with SyncOperation.None.
                if (removeUnchangedItems == false && x.HasLocalChanges == false)
                {
                    PrepareWithOperation(x, SyncOperation.None);
                    continue;
                }

                // Decision table: an item not on the server becomes TagAdd if it is a tag (even
                // when deleted), None if it is deleted, and Add otherwise. An item on the server
                // becomes DeleteThenCheckConflict if it is deleted, and UpdateThenCheckConflict
                // otherwise.
                if (x.ExistsOnServer == false)
                {
                    if (x is MtoTag)
                        PrepareWithOperation(x, SyncOperation.TagAdd);
                    else if (x.IsDeleted)
                        PrepareWithOperation(x, SyncOperation.None); // Ignore deleted items that don't exist on the server
                    else
                        PrepareWithOperation(x, SyncOperation.Add);
                }
                else
                {
                    if (x.IsDeleted)
                        PrepareWithOperation(x, SyncOperation.DeleteThenCheckConflict);
                    else
                        PrepareWithOperation(x, SyncOperation.UpdateThenCheckConflict);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown id. An entity prepared twice is still found under its older
        /// id.
        /// </summary>
        public ISynchronizeableMtoEntity GetItemWithTransactionId(Guid transactionId)
        {
            if (_transactionToDataDict.ContainsKey(transactionId))
                return _transactionToDataDict[transactionId];

            return null;
        }
    }
}
