/*
 * Combines a predicate with lock conditions built from whether DataRights entries have SecuredData
 * set, either on the entity itself or on a container's items. Clauses are appended in a fixed
 * order: container Or terms first, then one And on the entity's own rights, then the Any and None
 * Or terms.
 */
using LinqKit;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Filter;
using System;
using System.Linq;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {

        private static void ObjectHasLockAdd<T>(ref Expression<Func<T, bool>> predicateHasLock,
            ListFilterObjectHasLock filterObj)
            where T : MtoData
        {
            if (filterObj.ObjectHasLockGlobal && !filterObj.ObjectHasLockPersonal)
            {
                // The cast to MtoContainer means this clause is only meaningful when T holds
                // containers. For other entity types the cast fails when the query is evaluated.
                predicateHasLock = predicateHasLock.Or(d => ((MtoContainer)d).Items.Any(
                    item => item.DataRights.Any(r => r.SecuredData)));
            }
            if (!filterObj.ObjectHasLockGlobal && filterObj.ObjectHasLockPersonal)
            {
                predicateHasLock = predicateHasLock.Or(d => ((MtoContainer)d).Items.All(
                    item => item.DataRights.All(r => !r.SecuredData)));
            }
            // Exactly one of this block and the next runs, so every call appends an And on the
            // entity's own rights; with only ObjectHasLockGlobal set the result is (p || some item
            // secured) && no own right secured.
            if (filterObj.ObjectHasLockPersonal)
            {
                predicateHasLock = predicateHasLock.And(d => d.DataRights.Any(r => r.SecuredData == true));
            }
            if (!filterObj.ObjectHasLockPersonal)
            {
                predicateHasLock = predicateHasLock.And(d => d.DataRights.All(r => !r.SecuredData));
            }
            // Because they are appended last, these Or terms bypass the earlier And.
            if (filterObj.ObjectHasLockAny)
            {
                predicateHasLock = predicateHasLock.Or(d => d.DataRights.Any(r => r.SecuredData == true));
            }
            if (filterObj.ObjectHasLockNone)
            {
                predicateHasLock = predicateHasLock.Or(d => d.DataRights.All(r => !r.SecuredData));
            }
        }
    }
}
