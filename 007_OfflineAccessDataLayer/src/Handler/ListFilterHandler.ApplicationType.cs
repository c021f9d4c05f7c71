/*
 * Narrows a filter predicate over MtoData entities by the filter's ApplicationType groups, and
 * only when T is MtoApplication. Each group builds its own sub-predicate and then joins the
 * caller's expression through the ref parameter. Within a group, active entries require an equal
 * ApplicationType and null entries require an unequal one. The group's AndLinkedGroup flag decides
 * whether these conditions join with AND or OR.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;

namespace OfflineAccessDataLayer.Handler
{
    /// <summary>
    /// Extends a where clause
    /// </summary>
    public static partial class ListFilterHandler
    {
        #region FillApplicationTypeExpression --->
        /// <summary>
        /// Appends an ApplicationType filter to <paramref name="expression"/>
        /// </summary>
        /// <typeparam name="T">Expression target</typeparam>
        /// <param name="filter">Filter to extend</param>
        /// <param name="expression">Expression to append</param>
        public static void FillApplicationTypeExpression<T>(ListFilter filter,
            ref Expression<Func<T, bool>> expression)
            where T : MtoData
        {
            // A null filter, or one with no groups, leaves the expression unchanged.
            if (filter?.FilterGroups == null ||
                filter.FilterGroups.Count == 0)
            {
                return;
            }

            // Other entity types return untouched.
            if (typeof(T) != typeof(MtoApplication))
            {
                return;
            }

            // A group runs only if at least one entry has FilterActive true or null; groups whose
            // entries are all false are skipped.
            foreach (var grp in filter.FilterGroups.OfType<ListFilterGroupApplicationType>()
                .Where(g => g.ApplicationTypeFilters.Any(f => f.FilterActive != false)))
            {
                // The seed is true for AND-linked groups and false for OR-linked ones, so it never
                // changes the chained result.
                Expression<Func<T, bool>> typeExpression = PredicateBuilder.New<T>(grp.AndLinkedGroup).DefaultExpression;

                // True marks a type that must match.
                var appTypes = grp.ApplicationTypeFilters.Where(t => t.FilterActive == true)
                    .Select(t => t.ApplicationType)
                    .ToList();

                // Null marks an inverted entry: a type that must not match.
                var invertedAppTypes = grp.ApplicationTypeFilters.Where(t => t.FilterActive == null)
                    .Select(t => t.ApplicationType)
                    .ToList();
                
                if (grp.AndLinkedGroup)
                {
                    // Going through object lets the generic T be cast to MtoApplication.
                    appTypes.ForEach(t => typeExpression = typeExpression.And(g =>
                        ((MtoApplication) (object) g).ApplicationType == t));
                    
                    invertedAppTypes.ForEach(t => typeExpression = typeExpression.And(g =>
                        ((MtoApplication) (object) g).ApplicationType != t));
                }
                else
                {
                    // Example: active A and inverted B give false || type == A || type != B.
                    appTypes.ForEach(t => typeExpression = typeExpression.Or(g =>
                        ((MtoApplication) (object) g).ApplicationType == t));
                    
                    invertedAppTypes.ForEach(t => typeExpression = typeExpression.Or(g =>
                        ((MtoApplication) (object) g).ApplicationType != t));
                }
                
                // Expand inlines the nested predicates into one tree, and each group is joined to
                // the result with AND.
                expression = expression.And(typeExpression.Expand());
            }
        }
        #endregion FillApplicationTypeExpression <---
    }
}
