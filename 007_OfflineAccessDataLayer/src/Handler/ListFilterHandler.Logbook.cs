/*
 * Narrows a filter expression over MtoData records by conditions on their logbook entries. Only
 * logbook groups with at least one entry whose FilterActive is not false are used. For each such
 * group, every such entry becomes a condition on the record's LogbookEntries. The conditions are
 * joined by AND or OR depending on the group's AndLinkedGroup flag, and entries whose FilterActive
 * is null are negated. Each finished group is expanded and ANDed onto the caller's expression
 * through the ref parameter.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {
        public static void FillGroupLogbookExpression<T>(ListFilter filter, ref Expression<Func<T, bool>> expression) where T : MtoData
        {
            // With no groups, the caller's expression is left exactly as passed in.
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }

            foreach (var group in filter.FilterGroups.OfType<ListFilterGroupLogbook>().Where(g => g.LogbookList.Any( l => l.FilterActive != false)))                     //activfilter
            {
                // LinqKit seeds the predicate with true for an AND group and false for an OR
                // group, so the seed never changes the result of the chain built on it.
                var tmpExpression = PredicateBuilder.New<T>(group.AndLinkedGroup).DefaultExpression;

                foreach (var log in group.LogbookList.Where(l => l.FilterActive != false))                     //activfilter
                {
                    // Period values not handled below leave both bounds null, which removes any
                    // time restriction.
                    DateTime? timeStampUtcFrom = null, timeStampUtcTo = null;

                    switch (log.DatePeriod)
                    {
                        case ListFilterObjectLogbookDatePeriod.LogbookDatePeriodToday:
                            timeStampUtcFrom = DateTime.UtcNow.Date;
                            timeStampUtcTo = DateTime.UtcNow;
                            break;
                        case ListFilterObjectLogbookDatePeriod.LogbookDatePeriodCurrentWeek:
                            timeStampUtcFrom = DatePeriodHandler.GetFirstDayOfWeek(DateTime.UtcNow);
                            timeStampUtcTo = DateTime.UtcNow;
                            break;
                        case ListFilterObjectLogbookDatePeriod.LogbookDatePeriodCurrentMonth:
                            timeStampUtcFrom = DatePeriodHandler.GetFirstDayOfMonth(DateTime.UtcNow);
                            timeStampUtcTo = DateTime.UtcNow;
                            break;
                        case ListFilterObjectLogbookDatePeriod.LogbookDatePeriodCurrentYear:
                            timeStampUtcFrom = DatePeriodHandler.GetFirstDayOfYear(DateTime.UtcNow);
                            timeStampUtcTo = DateTime.UtcNow;
                            break;
                        case ListFilterObjectLogbookDatePeriod.LogbookDatePeriodNone:
                            timeStampUtcFrom = log.TimeStampUtcFrom;
                            // The end date is pushed forward one day so the inclusive <= check
                            // takes in the whole final day; an end of day N at midnight becomes
                            // day N+1 at midnight.
                            timeStampUtcTo = log.TimeStampUtcTo != null ? log.TimeStampUtcTo.Value.AddDays(1) : (DateTime?)null;
                            break;
                    }

                    // Each criterion left null or off passes automatically, while the event type
                    // must always match, compared as int.
                    Expression<Func<MtoLogbook, bool>> logFilterExpression = l =>
                        (log.OrganisationUnitId == null || l.OrganisationUnitId == log.OrganisationUnitId) &&
                        (timeStampUtcFrom == null || l.TimeStampUtc >= timeStampUtcFrom) &&
                        (timeStampUtcTo == null || l.TimeStampUtc <= timeStampUtcTo) &&
                        (!log.OnlyWithInfo || (l.Info != null && l.Info != "")) &&
                        ((int)l.LogbookEvent == (int)log.LogbookEvent);

                    Expression<Func<T, bool>> tmp;
                    // With LastLogbookEntry set and a nonzero event, only the record's newest
                    // entry of that event is tested, so an older matching entry does not qualify
                    // the record.
                    if (log.LastLogbookEntry && (int)log.LogbookEvent != 0)
                    {
                        tmp = t => t.LogbookEntries.Where(l =>
                                           (int)l.LogbookEvent == (int)log.LogbookEvent)
                                       .OrderByDescending(d => d.TimeStampUtc)
                                       .Take(1)
                                       .Any(logFilterExpression.Compile());
                    }
                    else
                    {
                        tmp = t => t.LogbookEntries.Any(logFilterExpression.Compile());
                    }

                    // FilterActive can only be true or null here, since false entries were skipped
                    // above.
                    switch (log.FilterActive)
                    {
                        case true:
                            tmpExpression = group.AndLinkedGroup ? tmpExpression.And(tmp) : tmpExpression.Or(tmp);
                            break;
                        // Reached when FilterActive is null. The negation wraps just this
                        // filter, not everything combined so far.
                        default:
                            tmpExpression = group.AndLinkedGroup ? tmpExpression.And(NegationExpressionHelper.Invert(tmp)) : tmpExpression.Or(NegationExpressionHelper.Invert(tmp));
                            break;
                    }
                }
                // Expand inlines the Compile() calls on logFilterExpression so the combined tree
                // stays a plain expression.
                expression = expression.And(tmpExpression.Expand());
            }
        }

    }

}
