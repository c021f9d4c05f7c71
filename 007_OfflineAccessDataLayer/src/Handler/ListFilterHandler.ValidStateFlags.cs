/*
 * ORs validity-date conditions onto a predicate: a missing or future ValidTo counts as relevant, a
 * past ValidTo as expired, and a ValidTo between now and expireSoonDate as expiring soon.
 */
using LinqKit;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Filter;
using System;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {
        private static void ValidStatesAdd<T>(ref Expression<Func<T, bool>> predicateType,
            ListFilterObjectValidState filterObj,
            DateTime? expireSoonDate)
            where T : MtoData
        {
            // A ValidTo exactly equal to the current UTC time satisfies both Relevant and Expire.
            if (filterObj.Relevant)
                predicateType = predicateType.Or(v => v.ValidTo == null || v.ValidTo >= DateTime.UtcNow);
            if (filterObj.Expire)
                predicateType = predicateType.Or(v => v.ValidTo != null && v.ValidTo <= DateTime.UtcNow);
            // If expireSoonDate is null, the lifted comparison is false and ExpireSoon matches
            // nothing.
            if (filterObj.ExpireSoon)
                predicateType = predicateType.Or(v => v.ValidTo != null && v.ValidTo <= expireSoonDate && v.ValidTo >= DateTime.UtcNow);
        }
    }
}
