using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Handler
{
    /// <summary>
    /// handles search and filter to generate lambda expression for list call
    /// </summary>
    // ReSharper disable CompareOfFloatsByEqualityOperator
    // ReSharper disable RedundantDefaultMemberInitializer
    public static partial class ListFilterHandler
    {
        #region public helper

        /// <summary>
        /// get all given document extension
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static List<string> GetFilterDocumentExtension(ListFilter filter)
        {
            // nothing to search content for
            if (filter?.FilterGroups == null)
            {
                // Null means "no extension filter". It differs from an empty list, which is
                // returned when a group exists but none of its entries are active.
                return null;
            }

            // search for target group
            var filterGroup =
                filter.FilterGroups.FirstOrDefault(f => f is ListFilterGroupDocumentExtension);
            // skip when no content to search is given
            if (!(filterGroup is ListFilterGroupDocumentExtension docExtGroup) ||
                docExtGroup.SearchList == null)
            {
                // Only the first document extension group is read; any later group of the same
                // type is ignored.
                return null;
            }

            // Only entries with FilterActive exactly true and a non-null Search are kept. A null
            // FilterActive does not count as active. Values are lower-cased so callers can compare
            // extensions case-insensitively, e.g. "PDF" becomes "pdf".
            return docExtGroup.SearchList
                .Where(f => f.FilterActive == true && f.Search != null)
                .Select(c => c.Search.ToLower())
                .ToList();
        }

        /// <summary>
        /// get complete logbook content
        /// </summary>
        /// <param name="andLinked"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static List<ListFilterObjectLogbook> GetFilterLogbook(ref bool andLinked, ListFilter filter)
        {
            // nothing to search with?
            if (filter?.FilterGroups == null)
            {
                return null;
            }

            // Null is returned both when there are no groups and when the logbook group has no
            // list. Callers cannot tell these cases apart.
            if (!(filter.FilterGroups.FirstOrDefault(f => f is ListFilterGroupLogbook) is
                    ListFilterGroupLogbook filterGroup) ||
                filterGroup.LogbookList == null)
            {
                // A logbook group with a null list counts as no logbook filter at all.
                return null;
            }

            // andLinked is written only when a logbook group is found. On every null return the
            // caller's value stays as it was, so the caller must set a default before the call.
            andLinked = filterGroup.AndLinkedGroup;
            // Only the first logbook group is used. Entries whose FilterActive is false or null
            // are dropped, so the result can be empty while still not null.
            return filterGroup.LogbookList.Where(u => u.FilterActive == true).ToList();
        }

        #endregion public helper


        #region filter functions

        /// <summary>
        /// add filter expression for discovered account sources
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        public static void FillGroupAccountSourceTransferedToContainer<T>(ListFilter filter,
            ref Expression<System.Func<T, bool>> expression)
            where T : MtoData
        {
            // nothing to check for?
            if (filter.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                // With no groups the ref expression is left exactly as passed in. The caller's
                // seed predicate therefore decides the result when nothing is filtered.
                return;
            }

            // abort when no account source query
            if (typeof(JalrotorDiscoveredAccountSource).IsAssignableFrom(typeof(T)) == false)
            {
                // This filter applies only when T is or derives from
                // JalrotorDiscoveredAccountSource. For any other list type the expression is
                // returned unchanged, so the same filter object can be passed for every list view.
                return;
            }

            // cycle through groups to search for
            foreach (var filterGroup in filter.FilterGroups
                .OfType<ListFilterGroupDiscoveredAccountSourceTransferedToContainer>())
            {
                // Entries are split three ways. FilterActive true goes into the first list and
                // null into the second; false appears in neither, so a disabled entry has no
                // effect.
                var filterExpression = FillPredicateGroupFromList<T,
                    ListFilterGroupDiscoveredAccountSourceTransferedToContainer,
                    ListFilterObjectDiscoveredAccountSourceTransferedToContainer>(
                    filterGroup, filterGroup.TransferedToContainerFilters
                        .Where(x => x.FilterActive.GetValueOrDefault()).ToList(),
                    filterGroup.TransferedToContainerFilters
                        .Where(x => x.FilterActive == null).ToList(),
                    filterObject => { return FilterContainer<T>(filterObject); });


                // Expand inlines the LinqKit invocations in the group predicate so Entity
                // Framework Core can translate the combined tree. Every matching group is ANDed
                // in, so each extra group of this type can only narrow the result.
                expression = PredicateBuilder.And(expression, filterExpression.Expand());
            }
        }

        /// <summary>
        /// add filter expression for discovered account sources
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        public static void FillGroupAccountSourceTransferedToPasswordReset<T>(ListFilter filter,
            ref Expression<System.Func<T, bool>> expression)
            where T : MtoData
        {
            // nothing to check for?
            if (filter.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }

            // abort when no account source query
            if (typeof(JalrotorDiscoveredAccountSource).IsAssignableFrom(typeof(T)) == false)
            {
                return;
            }

            // cycle through groups to search for
            foreach (var filterGroup in filter.FilterGroups
                .OfType<ListFilterGroupDiscoveredAccountSourceTransferedToPasswordReset>())
            {
                // The same three-way split is used here: FilterActive true goes to the first list,
                // null to the second, and false is dropped.
                var filterExpression = FillPredicateGroupFromList<T,
                    ListFilterGroupDiscoveredAccountSourceTransferedToPasswordReset,
                    ListFilterObjectDiscoveredAccountSourceTransferedToPasswordReset>(
                    filterGroup, filterGroup.TransferedToPasswordResetFilters
                        .Where(x => x.FilterActive.GetValueOrDefault()).ToList(),
                    filterGroup.TransferedToPasswordResetFilters
                        .Where(x => x.FilterActive == null).ToList(),
                    filterObject => { return FilterContainer<T>(filterObject); });


                // Expanded before combining so the query provider gets a plain expression tree;
                // each group of this type narrows further.
                expression = PredicateBuilder.And(expression, filterExpression.Expand());
            }
        }

        /// <summary>
        /// add filter expression for discovered account sources
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        public static void FillGroupAccountSourceResetable<T>(ListFilter filter,
            ref Expression<System.Func<T, bool>> expression)
            where T : MtoData
        {
            // nothing to check for?
            if (filter.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }

            // abort when no account source query
            if (typeof(JalrotorDiscoveredAccountSource).IsAssignableFrom(typeof(T)) == false)
            {
                return;
            }

            // cycle through groups to search for
            foreach (var filterGroup in filter.FilterGroups
                .OfType<ListFilterGroupDiscoveredAccountSourceResetable>())
            {
                // Entries with FilterActive false are passed in neither list.
                var filterExpression =
                    FillPredicateGroupFromList<T, ListFilterGroupDiscoveredAccountSourceResetable,
                        ListFilterObjectDiscoveredAccountSourceResetable>(
                        filterGroup, filterGroup.ResetableFilters.Where(x => x.FilterActive.GetValueOrDefault())
                            .ToList(),
                        filterGroup.ResetableFilters.Where(x => x.FilterActive == null).ToList(),
                        filterObject => { return FilterContainer<T>(filterObject); });


                // Expanded so Entity Framework Core can translate the tree, then ANDed with the
                // current expression.
                expression = PredicateBuilder.And(expression, filterExpression.Expand());
            }
        }

        /// <summary>
        /// add filter expression for discovered account sources
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        public static void FillGroupAccountSourceTask<T>(ListFilter filter,
            ref Expression<System.Func<T, bool>> expression)
            where T : MtoData
        {
            // nothing to check for?
            if (filter.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }

            // abort when no account source query
            if (typeof(JalrotorDiscoveredAccountSource).IsAssignableFrom(typeof(T)) == false)
            {
                return;
            }

            // cycle through groups to search for
            foreach (var filterGroup in filter.FilterGroups.OfType<ListFilterGroupDiscoveredAccountSourceTask>())
            {
                var filterExpression =
                    FillPredicateGroupFromList<T, ListFilterGroupDiscoveredAccountSourceTask,
                        ListFilterObjectDiscoveredAccountSourceTask>(
                        filterGroup, filterGroup.TaskFilter.Where(x => x.FilterActive.GetValueOrDefault()).ToList(),
                        filterGroup.TaskFilter.Where(x => x.FilterActive == null).ToList(),
                        filterObject => { return FilterContainer<T>(filterObject); });


                // Each task group is ANDed in, so several task groups must all match.
                expression = PredicateBuilder.And(expression, filterExpression.Expand());
            }
        }

        /// <summary>
        /// add filter expression for filter group
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        public static void FillOrganisationUnitType<T>(ListFilter filter, ref Expression<System.Func<T, bool>> expression)
            where T : MtoData
        {
            // nothing to check for?
            if (filter.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }

            // abort when no organisation unit query
            if (typeof(MtoOrganisationUnitUser).IsAssignableFrom(typeof(T)) == false)
            {
                // Only types assignable to MtoOrganisationUnitUser get this predicate; other
                // list types pass through untouched.
                return;
            }

            // cycle through groups to search for
            foreach (var filterGroup in filter.FilterGroups.OfType<ListFilterGroupOrganisationUnitType>())
            {
                var filterExpression =
                    FillPredicateGroupFromList<T, ListFilterGroupOrganisationUnitType,
                        ListFilterObjectOrganisationUnitType>(
                        filterGroup,
                        filterGroup.TypeFilters.Where(x => x.FilterActive.GetValueOrDefault()).ToList(),
                        filterGroup.TypeFilters.Where(x => x.FilterActive == null).ToList(),
                        filterObject =>
                        {
                            return FilterContainer<T>(filterObject);
                        });


                // Expanded before combining so the whole tree stays translatable.
                expression = PredicateBuilder.And(expression, filterExpression.Expand());
            }
        }

        /// <summary>
        /// add filter expression for discovered containers
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        public static void FillGroupAccountSourceResetImportance<T>(ListFilter filter,
            ref Expression<System.Func<T, bool>> expression)
            where T : MtoData
        {
            // nothing to check for?
            if (filter.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }

            // abort when no container query
            if (typeof(JalrotorDiscoveredContainer).IsAssignableFrom(typeof(T)) == false)
            {
                // This guard checks JalrotorDiscoveredContainer, not the account source type, so
                // only container lists receive this filter.
                return;
            }

            // cycle through groups to search for
            foreach (var filterGroup in filter.FilterGroups.OfType<ListFilterGroupDiscoveredAccountSourceResetImportance>())
            {
                var filterExpression =
                    FillPredicateGroupFromList<T, ListFilterGroupDiscoveredAccountSourceResetImportance,
                        ListFilterObjectDiscoveredAccountSourceResetImportance>(
                        filterGroup,
                        filterGroup.ResetImportanceFilters.Where(x => x.FilterActive.GetValueOrDefault()).ToList(),
                        filterGroup.ResetImportanceFilters.Where(x => x.FilterActive == null).ToList(),
                        filterObject => { return FilterContainer<T>(filterObject); });


                // Each reset importance group narrows the container query further.
                expression = PredicateBuilder.And(expression, filterExpression.Expand());
            }
        }

        /// <summary>
        /// add filter expression for discovered account sources
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        public static void FillGroupAccountSourceTypeExpression<T>(ListFilter filter,
            ref Expression<System.Func<T, bool>> expression)
            where T : MtoData
        {
            // nothing to check for?
            if (filter.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }

            // abort when no account source query
            if (typeof(JalrotorDiscoveredAccountSource).IsAssignableFrom(typeof(T)) == false)
            {
                // Other list types are left unfiltered by account source type groups.
                return;
            }

            // cycle through groups to search for
            foreach (var filterGroup in filter.FilterGroups
                .OfType<ListFilterGroupDiscoveredAccountSourceTypes>())
            {
                var filterExpression =
                    FillPredicateGroupFromList<T, ListFilterGroupDiscoveredAccountSourceTypes,
                        ListFilterObjectDiscoveredAccountSourceTypes>(
                        filterGroup, filterGroup.DiscoveredTypeFilters
                            .Where(x => x.FilterActive.GetValueOrDefault()).ToList(),
                        filterGroup.DiscoveredTypeFilters.Where(x => x.FilterActive == null).ToList(),
                        filterObject => { return FilterContainer<T>(filterObject); });


                // Expanded and ANDed; several type groups must all be satisfied.
                expression = PredicateBuilder.And(expression, filterExpression.Expand());
            }
        }

        /// <summary>
        /// add filter expression for ids
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        public static void FillGroupIds<T>(ListFilter filter, ref Expression<System.Func<T, bool>> expression)
            where T : MtoData
        {
            // nothing to check for?
            if (filter.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }

            // abort when no id query
            if (typeof(MtoData).IsAssignableFrom(typeof(T)) == false)
            {
                return;
            }

            // Materialized once so the emptiness check and the loop read the same snapshot.
            var idGroups = filter.FilterGroups.OfType<ListFilterGroupIds>().ToList();
            if (idGroups.Any() == false)
            {
                // Without id groups the expression stays exactly as passed in.
                return;
            }

            // cycle through groups to search for
            foreach (var filterGroup in idGroups)
            {
                // Id groups build their predicate from the Ids overload of FilterContainer, while
                // the other groups here use the overload of their own filter object.
                var filterExpression = FillPredicateGroupFromList<T, ListFilterGroupIds, ListFilterObjectIds>(
                    filterGroup,
                    filterGroup.IdFilters.Where(x => x.FilterActive.GetValueOrDefault() == true).ToList(),
                    filterGroup.IdFilters.Where(x => x.FilterActive == null).ToList(),
                    FilterContainer<T>);

                // Several id groups are ANDed, so a record must satisfy every group to remain in
                // the list.
                expression = PredicateBuilder.And(expression, filterExpression.Expand());
            }
        }

        #endregion filter functions
    }
    // ReSharper restore RedundantDefaultMemberInitializer
    // ReSharper restore CompareOfFloatsByEqualityOperator
}
