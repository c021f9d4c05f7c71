/*
 * Combines a predicate with application-type id conditions, casting each entity to MtoApplication
 * so it only suits application queries. All And clauses are appended before any Or clause.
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

        private static void ApplicationTypesAddFilter<T>(ref Expression<Func<T, bool>> predicateType,
            ListFilterObjectIds filterObj)
            where T : MtoData
        {
            foreach (var i in filterObj.IdTrueList)
            {
                // Each foreach iteration captures its own i, so two ids give two distinct clauses.
                predicateType = predicateType.And(c => ((Database.JalrotorEntity.MtoApplicationType)((MtoApplication)c).ApplicationType) == i);
            }

            foreach (var i in filterObj.IdFalseList)
            {
                predicateType = predicateType.And(c => ((Database.JalrotorEntity.MtoApplicationType)((MtoApplication)c).ApplicationType) != i);
            }

            // Or terms come after the And terms, so with IdTrueList [3] and IdOrTrueList [5] the
            // result is (p && type == 3) || type == 5, and type 5 passes regardless of the And
            // conditions.
            foreach (var i in filterObj.IdOrTrueList)
            {
                predicateType = predicateType.Or(c => ((Database.JalrotorEntity.MtoApplicationType)((MtoApplication)c).ApplicationType) == i);
            }

            foreach (var i in filterObj.IdOrFalseList)
            {
                predicateType = predicateType.Or(c => ((Database.JalrotorEntity.MtoApplicationType)((MtoApplication)c).ApplicationType) != i);
            }
        }


    }
}
