/*
 * Extension methods that narrow an IQueryable of stored records using list filter objects. Each
 * method builds a LinqKit predicate, applies it with Where and returns the query wrapped by
 * AsExpandable. The overloads for each record kind (logbook, data, data item, container, container
 * item) are chained from the shared deactivated and tag filters. All of them run the deactivated
 * filter before the tag filter, and container items get only the deactivated one. Chains joined
 * with And start from True, so empty filter lists keep every record; the touched filter joins with
 * Or and so starts from False.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using AlleRo;
using RemoteConsoleClient.Handler;
using RemoteConsoleClient;
using AppUtils;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {

        #region Logbooks

        /// <summary>
        /// Logbooks are filtered by data type first, then by the deactivated filter using the
        /// default that counts a null timestamp as valid, then by tags.
        /// </summary>
        public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> myQuery,ListFilterLogbook filter) where T:MtoLogbook
        {

            //create record predicate
            var predicateType = PredicateBuilder.True<T>();
            // The Types and ExcludeTypes folds are joined with And; the IncludeTypes are joined with
            // Or into one condition that is joined with And. Empty lists leave the predicate unchanged.
            predicateType = filter.Types.Aggregate(predicateType, (current, i) => current.And(t => (int?) t.DataType == (int?) i));
            predicateType = filter.ExcludeTypes.Aggregate(predicateType, (current, i) => current.And(t => (int?) t.DataType != (int?) i));
            // An ExpressionStarter with no Or terms stays true; with terms, the first Or replaces
            // the starter. For example, IncludeTypes {3, 5} keeps only records whose DataType is 3
            // or 5.
            predicateType = predicateType.And(filter.IncludeTypes.Aggregate(PredicateBuilder.New<T>(true), (current, i) => current.Or(t => (int?) t.DataType == (int?) i)));
            predicateType = filter.ExcludeTypes.Aggregate(predicateType, (current, i) => current.And(t => (int?) t.DataType != (int?) i));
            myQuery = myQuery.Where(predicateType);

            //apply deactivated filter
            myQuery = ApplyFilterDeactivated(myQuery, filter);

            //create tag predicate filter
            myQuery = ApplyFilterHasTag(myQuery, filter);

            // AsExpandable lets the query provider expand any predicate calls built into the
            // expression before it is translated.
            return myQuery.AsExpandable();
        }
        #endregion

        #region MtoData

        /// <summary>
        /// Passing false makes records with a null ValidTimeStampUtc fail the deactivated
        /// predicate, unlike the logbook overload.
        /// </summary>
        public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> myQuery, ListFilterData filter) where T : MtoData
        {
            //apply deactivated filter
            myQuery = ApplyFilterDeactivated(myQuery, filter, false);

            //create tag predicate filter
            myQuery = ApplyFilterHasTag(myQuery, filter) ;

            return myQuery.AsExpandable();
        }

        #endregion

        #region MtoCenodevice

        #endregion

        #region MtoDataItem

        public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> myQuery, ListFilterDataItem filter) where T : MtoDataItem
        {
            //apply deactivated filter
            myQuery = ApplyFilterDeactivated(myQuery, filter, false);

            //create tag predicate filter
            myQuery = ApplyFilterHasTag(myQuery, filter);

            return myQuery.AsExpandable();
        }

        #endregion

        #region Container
        public static IQueryable<MtoContainer> ApplyFilter(this IQueryable<MtoContainer> myQuery, ListFilterContainer filter)
        {
            //apply deactivated filter
            myQuery = ApplyFilterDeactivated(myQuery, filter, false);

            //create tag predicate filter
            myQuery = ApplyFilterHasTag(myQuery, filter);

            return myQuery.AsExpandable();
        }
        #endregion

        #region ContainerItem

        /// <summary>
        /// Container items are only filtered by the deactivated predicate, not by tags.
        /// </summary>
        public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> myQuery, ListFilterContainerItem filter) where T : MtoContainerItem
        {
            //apply deactivated filter
            myQuery = ApplyFilterDeactivated(myQuery, filter, false);

            return myQuery.AsExpandable();
        }

        #endregion

        #region HasLock Container

        /// <summary>
        /// Without Not, a record is kept when at least one of its items has at least one right with
        /// SecuredData true. With Not, every right on every item must be unsecured, so a container
        /// with no items passes.
        /// </summary>
        public static IQueryable<T> ApplyFilterHasContainerLock<T>(this IQueryable<T> myQuery, ListFilterObjectHasLock filter) where T : MtoData
        {
            //create tag predicate

            var predicateHasLock = PredicateBuilder.True<T>();

            if (!filter.Not)
            {
                predicateHasLock = predicateHasLock.And(d => (d as MtoContainer).Items.Any(item => item.DataRights.Any(r => r.SecuredData == true)));
            }
            else
            {
                predicateHasLock = predicateHasLock.And(d => (d as MtoContainer).Items.All(item => item.DataRights.All(r => !r.SecuredData)));
            }

            myQuery = myQuery.Where(predicateHasLock);

            return myQuery.AsExpandable();
        }
        #endregion

        #region MtoData, MtoContainer and MtoDataItem

        /// <summary>
        /// The predicate is applied to DataTags by tag name, so a record must carry each name in
        /// IncludeTags and none of the names in ExcludeTags.
        /// </summary>
        public static IQueryable<T> ApplyFilterHasTag<T>(this IQueryable<T> myQuery, ListFilterObjectHasTag filter) where T : MtoData
        {
            //create tag predicate

            var predicateHasTag = PredicateBuilder.True<T>();
	    // Each included tag name must be on the record and no excluded one may be.
	    predicateHasTag = filter.IncludeTags.Aggregate(predicateHasTag, (current, i) => current.And(d => d.DataTags.Any(t => t.Tag.Name == i)));
            predicateHasTag = filter.ExcludeTags.Aggregate(predicateHasTag, (current, i) => current.And(d => !d.DataTags.Any(t => t.Tag.Name == i)));
            predicateHasTag = filter.IncludeTags.Aggregate(predicateHasTag, (current, i) => current.And(d => d.DataTags.Any(t => t.Tag.Name == i)));
            predicateHasTag = filter.ExcludeTags.Aggregate(predicateHasTag, (current, i) => current.And(d => !d.DataTags.Any(t => t.Tag.Name == i)));
	    
   	    myQuery = myQuery.Where(predicateHasTag);
            
            return myQuery.AsExpandable();
        }
        #endregion

        #region ContainerRelation

        /// <summary>
        /// With IdMtoContainer set, for example 7, only items whose ContainerIds include
        /// MtoContainerId 7 are kept. With it null, any item related to at least one container is
        /// kept.
        /// </summary>
        public static IQueryable<T> ApplyFilterHasRelationToContainer<T>(this IQueryable<T> myQuery, ListFilterObjectHasContainerRelation filter) where T : MtoData
        {
            var predicateHasLock = PredicateBuilder.True<T>();
            if(filter.IdMtoContainer != null)
                predicateHasLock = predicateHasLock.And(t => (t as MtoContainerItem).ContainerIds.Select(c=>c.MtoContainerId).Contains(filter.IdMtoContainer.Value));
            else
                predicateHasLock = predicateHasLock.And(t => (t as MtoContainerItem).ContainerIds.Any());



            myQuery = myQuery.Where(predicateHasLock);

            return myQuery.AsExpandable();
        }


        #endregion

        #region HasDataTracking

        public static IQueryable<T> ApplyFilterHasTouched<T>(this IQueryable<T> myQuery, ListFilterObjectHasTouched filter) where T : MtoData
        {
            // Starting from False means each enabled flag widens the result, and with no flag in
            // effect the Where keeps no records.
            var predicate = PredicateBuilder.False<T>();

            if (filter.byMe) { 
                predicate = predicate.Or(d => d.LastTouchedUserId == filter.UserId);
            }

            // The byBK flag only counts when Config.UseMWS is set, and then it matches records
            // with either an MWS transfer destination or source.
            if (filter.byBK && Config.UseMWS) {
                predicate = predicate.Or(d => d.MwsTransferDestinationId != null).Or(d => d.MwsTransferSourceId != null);
	    }

            // For example, with bySS true but UseSyncServices false, this branch adds nothing.
            if (filter.bySS && Config.UseSyncServices) { 
                predicate = predicate.Or(d => d.OnlineDataProviderReferenceId != null);
	    }
     
	    myQuery = myQuery.Where(predicate);
            return myQuery.AsExpandable();
        }


        #endregion

        #region Deactivated

        /// <summary>
        /// A record passes when ValidTimeStampUtc is at or before the current UTC time, or is null
        /// and deactivatedIsNullValid is true. Not inverts the whole condition.
        /// </summary>
        public static IQueryable<T> ApplyFilterDeactivated<T>(this IQueryable<T> myQuery, ListFilterObjectDeactivated filter, bool deactivatedIsNullValid = true) where T : MtoData
        {
            //create deactivated predicate
            var predicateDeactivated = PredicateBuilder.True<T>();
            // deactivatedIsNullValid is captured as a value, so the null branch takes effect only
            // for calls that pass or default it to true.
            predicateDeactivated = predicateDeactivated.And(d => d.ValidTimeStampUtc <= DateTime.UtcNow || (deactivatedIsNullValid && d.ValidTimeStampUtc == null));

            if (filter.Not)
            {
                predicateDeactivated = predicateDeactivated.Not();
            }
            return myQuery.Where(predicateDeactivated).AsExpandable();

        }

        #endregion
    }
}
