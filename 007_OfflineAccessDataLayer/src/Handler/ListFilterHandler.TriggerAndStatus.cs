/*
 * Turns ListFilter groups into LINQ predicates over notification trigger alerts and data records,
 * with one public method for each kind of filter group. Each method takes the groups of its own
 * kind that have at least one entry whose FilterActive is true (include) or null (exclude), and
 * ignores entries set to false. For each group it seeds a LinqKit predicate with true for
 * AND-linked groups or false for OR-linked ones. It then folds in the include conditions and the
 * negated exclude conditions, expands the result and ANDs it onto the caller's ref expression.
 * Groups are therefore joined with AND, so calling several of these methods in turn narrows one
 * shared query predicate.
 */
using LinqKit;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using System;
using System.Collections.Generic;
using System.Linq;


namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {
        /// <summary>
        /// FillTriggerExpression
        /// </summary>
        public static void FillTriggerExpression<T>(ListFilter filter, ref System.Linq.Expressions.Expression<Func<T, bool>> expression) where T : MtoNotifyTriggerAlert
        {
            // A null filter, or one with no groups, leaves the caller's expression unchanged.
            if (filter == null || filter.FilterGroups == null || !filter.FilterGroups.Any()) return;
            // The Where keeps only groups with at least one true or null entry, so includes or
            // excludes below always has an element and the seed never stands alone.
            foreach (ListFilterGroupTrigger filterGroup in filter.FilterGroups.OfType<ListFilterGroupTrigger>().Where(g => g.TriggerFilters.Any(f => f.FilterActive != false)))
            {
                // DefaultExpression is x => AndLinkedGroup, the neutral starting value: true
                // cannot change an AND chain and false cannot change an OR chain.
                var predicateTrigger = PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                {
                    // FilterActive is a three-state switch: true puts the reason in includes, null
                    // puts it in excludes, and false drops it.
                    List<NotifyTriggerReasons> includes = filterGroup.TriggerFilters.Where(f => f.FilterActive == true).Select(t => t.Trigger).ToList();
                    List<NotifyTriggerReasons> excludes = filterGroup.TriggerFilters.Where(f => f.FilterActive == null).Select(t => t.Trigger).ToList();
                    if (filterGroup.AndLinkedGroup)
                    {
                        // For an AND group with include A and exclude B the result is true &&
                        // reason == A && reason != B.
                        includes.ForEach(i => predicateTrigger = predicateTrigger.And(t => t.TriggerReason == i));
                        excludes.ForEach(i => predicateTrigger = predicateTrigger.And(t => t.TriggerReason != i));
                    }
                    else
                    {
                        // For an OR group with include A and exclude B the result is false ||
                        // reason == A || reason != B.
                        includes.ForEach(i => predicateTrigger = predicateTrigger.Or(t => t.TriggerReason == i));
                        excludes.ForEach(i => predicateTrigger = predicateTrigger.Or(t => t.TriggerReason != i));
                    }
                }

                // Expand inlines the Invoke calls that LinqKit's And and Or insert, so a query
                // provider can translate the tree; the group is then ANDed onto the existing
                // expression.
                expression = expression.And(predicateTrigger.Expand());
            }
        }
        /// <summary>
        /// FillTriggerReadExpression
        /// </summary>
        public static void FillTriggerReadExpression<T>(ListFilter filter, ref System.Linq.Expressions.Expression<Func<T, bool>> expression) where T : MtoNotifyTriggerAlert
        {
            if (filter == null || filter.FilterGroups == null || !filter.FilterGroups.Any()) return;
            // Groups are chosen as in FillTriggerExpression: at least one entry must be true or
            // null.
            foreach (ListFilterGroupTriggerRead filterGroup in filter.FilterGroups.OfType<ListFilterGroupTriggerRead>().Where(g => g.TriggerRead.Any(f => f.FilterActive != false)))
            {
                var predicateRead = PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                {
                    List<ListFilterObjectTriggerReadType> includes = filterGroup.TriggerRead.Where(f => f.FilterActive == true).Select(t => t.ReadType).ToList();
                    List<ListFilterObjectTriggerReadType> excludes = filterGroup.TriggerRead.Where(f => f.FilterActive == null).Select(t => t.ReadType).ToList();
                    if (filterGroup.AndLinkedGroup)
                    {
                        // Each read type becomes a bool: ListFilterObjectTriggerReadTypeRead means
                        // Read must be true, and any other value means Read must be false.
                        includes.ForEach(i => predicateRead = predicateRead.And(a => a.Read == (i == ListFilterObjectTriggerReadType.ListFilterObjectTriggerReadTypeRead)));
                        excludes.ForEach(i => predicateRead = predicateRead.And(a => a.Read != (i == ListFilterObjectTriggerReadType.ListFilterObjectTriggerReadTypeRead)));
                    }
                    else
                    {
                        // For example, an OR group that includes both Read and another read type
                        // yields false || Read == true || Read == false, which matches every
                        // alert.
                        includes.ForEach(i => predicateRead = predicateRead.Or(a => a.Read == (i == ListFilterObjectTriggerReadType.ListFilterObjectTriggerReadTypeRead)));
                        excludes.ForEach(i => predicateRead = predicateRead.Or(a => a.Read != (i == ListFilterObjectTriggerReadType.ListFilterObjectTriggerReadTypeRead)));
                    }
                }

                expression = expression.And(predicateRead.Expand());
            }
        }

        /// <summary>
        /// FillTriggerTypeExpression
        /// </summary>
        public static void FillTriggerTypeExpression<T>(ListFilter filter, ref System.Linq.Expressions.Expression<Func<T, bool>> expression) where T : MtoNotifyTriggerAlert
        {
            if (filter == null || filter.FilterGroups == null || !filter.FilterGroups.Any()) return;
            // Same include and exclude scheme as the trigger-reason filter, applied to the alert's
            // TriggerType.
            foreach (ListFilterGroupTriggerType filterGroup in filter.FilterGroups.OfType<ListFilterGroupTriggerType>().Where(g => g.TriggerTypeFilters.Any(f => f.FilterActive != false)))
            {
                var predicateType = PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                {
                    List<MtoNotifyTriggerType> includes = filterGroup.TriggerTypeFilters.Where(f => f.FilterActive == true).Select(t => t.TriggerType).ToList();
                    List<MtoNotifyTriggerType> excludes = filterGroup.TriggerTypeFilters.Where(f => f.FilterActive == null).Select(t => t.TriggerType).ToList();
                    if (filterGroup.AndLinkedGroup)
                    {
                        // Each include or exclude adds one equality or inequality test on
                        // TriggerType to the group's chain.
                        includes.ForEach(i => predicateType = predicateType.And(t => t.TriggerType == i));
                        excludes.ForEach(i => predicateType = predicateType.And(t => t.TriggerType != i));
                    }
                    else
                    {
                        includes.ForEach(i => predicateType = predicateType.Or(t => t.TriggerType == i));
                        excludes.ForEach(i => predicateType = predicateType.Or(t => t.TriggerType != i));
                    }
                }

                expression = expression.And(predicateType.Expand());
            }
        }
        /// <summary>
        /// FillGroupDeactivatedExpression
        /// </summary>
        public static void FillGroupDeactivatedExpression<T>(ListFilter filter, ref System.Linq.Expressions.Expression<Func<T, bool>> expression) where T : MtoData
        {
            if (filter == null || filter.FilterGroups == null || !filter.FilterGroups.Any()) return;
            // T is constrained to MtoData here, because only ValidTimeStampUtc is read.
            foreach (ListFilterGroupDeactivated filterGroup in filter.FilterGroups.OfType<ListFilterGroupDeactivated>().Where(g => g.DeactivatedList.Any(t => t.FilterActive != false)))
            {
                var predicateDeactivated = PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                {
                    // Only entries flagged IsDeactivated == true count; entries whose flag is
                    // false or null add no condition.
                    List<ListFilterObjectDeactivated> includes = filterGroup.DeactivatedList.Where(c => c.FilterActive == true && c.IsDeactivated == true).ToList();
                    List<ListFilterObjectDeactivated> excludes = filterGroup.DeactivatedList.Where(c => c.FilterActive == null && c.IsDeactivated == true).ToList();
                    // The group can be chosen yet contribute nothing when no entry is flagged, so
                    // it is skipped and the expression is left unchanged.
                    if (!includes.Any() && !excludes.Any()) continue;

                    if (filterGroup.AndLinkedGroup)
                    {
                        // DateTime.UtcNow sits in the expression as a member access, so it is read
                        // when the predicate is evaluated, not when it is built. Repeating the
                        // same condition for several includes does not change the result.
                        includes.ForEach(i => predicateDeactivated = predicateDeactivated.And(t => t.ValidTimeStampUtc < DateTime.UtcNow));
                        // A record is deactivated once its validity has ended; no end of validity
                        // counts as active.
                        excludes.ForEach(i => predicateDeactivated = predicateDeactivated.And(t => !(t.ValidTimeStampUtc < DateTime.UtcNow)));
                    }
                    else
                    {
                        // In an OR group one include plus one exclude gives expired || not
                        // expired, which matches every record.
                        includes.ForEach(i => predicateDeactivated = predicateDeactivated.Or(t => t.ValidTimeStampUtc < DateTime.UtcNow));
                        excludes.ForEach(i => predicateDeactivated = predicateDeactivated.Or(t => !(t.ValidTimeStampUtc < DateTime.UtcNow)));
                    }
                }

                expression = expression.And(predicateDeactivated.Expand());
            }
        }
        /// <summary>
        /// FillGroupHasLockExpression
        /// </summary>
        public static void FillGroupHasLockExpression<T>(ListFilter filter, ref System.Linq.Expressions.Expression<Func<T, bool>> expression) where T : MtoData
        {
            // Same early exit as the other methods, written with a null-conditional and Count
            // instead of Any.
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0) return;
            foreach (ListFilterGroupHasLock filterGroup in filter.FilterGroups.OfType<ListFilterGroupHasLock>().Where(g => g.HasLockList.Any(t => t.FilterActive != false)))
            {
                var predicateHasLock = PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                {
                    // Only entries with HasLock == true count, as with IsDeactivated above.
                    List<ListFilterObjectHasLock> includes = filterGroup.HasLockList.Where(c => c.FilterActive == true && c.HasLock == true).ToList();
                    List<ListFilterObjectHasLock> excludes = filterGroup.HasLockList.Where(c => c.FilterActive == null && c.HasLock == true).ToList();
                    // A chosen group with no HasLock entry is skipped without touching the
                    // expression.
                    if (!includes.Any() && !excludes.Any()) continue;
                    // The lock test depends on the entity type: containers hold a collection of
                    // lock infos, and other records are read as MtoItem with a single lock
                    // reference.
                    if (typeof(T) == typeof(MtoContainer))
                    {
                        if (filterGroup.AndLinkedGroup)
                        {
                            // The cast goes through object so the compiler accepts converting the
                            // type parameter T to MtoContainer. A container counts as locked when
                            // it has at least one lock info.
                            includes.ForEach(i => predicateHasLock = predicateHasLock.And(t => ((MtoContainer)(object)t).ContainerLockInfos.Any() == true));
                            excludes.ForEach(i => predicateHasLock = predicateHasLock.And(t => ((MtoContainer)(object)t).ContainerLockInfos.Any() != true));
                        }
                        else
                        {
                            includes.ForEach(i => predicateHasLock = predicateHasLock.Or(t => ((MtoContainer)(object)t).ContainerLockInfos.Any() == true));
                            excludes.ForEach(i => predicateHasLock = predicateHasLock.Or(t => ((MtoContainer)(object)t).ContainerLockInfos.Any() != true));
                        }
                    }
                    else
                    {
                        // In this branch every T other than MtoContainer is cast to MtoItem inside
                        // the expression.
                        if (filterGroup.AndLinkedGroup)
                        {
                            // An item counts as locked when ItemLockInfo is set, and as unlocked
                            // when it is null.
                            includes.ForEach(i => predicateHasLock = predicateHasLock.And(t => ((MtoItem)(object)t).ItemLockInfo != null));
                            excludes.ForEach(i => predicateHasLock = predicateHasLock.And(t => ((MtoItem)(object)t).ItemLockInfo == null));
                        }
                        else
                        {
                            includes.ForEach(i => predicateHasLock = predicateHasLock.Or(t => ((MtoItem)(object)t).ItemLockInfo != null));
                            excludes.ForEach(i => predicateHasLock = predicateHasLock.Or(t => ((MtoItem)(object)t).ItemLockInfo == null));
                        }
                    }
                }

                expression = expression.And(predicateHasLock.Expand());
            }
        }
        /// <summary>
        /// FillPredicateGroupFromList
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<T, bool>> FillPredicateGroupFromList<T, TFilterGroup, TFilterObject>(TFilterGroup filterGroup, List<TFilterObject> includes, List<TFilterObject> excludes, Func<TFilterObject, System.Linq.Expressions.Expression<Func<T, bool>>> condition) where TFilterGroup : ListFilterGroup where TFilterObject : ListFilterObject
        {
            // Unlike the public methods, which skip an empty group, this helper returns an
            // always-true predicate, which leaves an AND chain unchanged.
            if (!includes.Any() && !excludes.Any()) return x => true;

            // Same seed as the public methods: true for AND-linked groups and false for OR-linked
            // ones.
            var predicate = PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
            if (filterGroup.AndLinkedGroup)
            {
                foreach (TFilterObject i in includes)
                {
                    // The caller supplies condition, which builds the test for one filter object,
                    // so this helper carries the linking logic for any filter kind.
                    predicate = predicate.And(condition(i));
                }

                foreach (TFilterObject i in excludes)
                {
                    // Excludes reuse the include condition in inverted form, so a caller only
                    // needs to describe the positive match.
                    predicate = predicate.And(condition(i).Invert());
                }
            }
            else
            {
                foreach (TFilterObject i in includes)
                {
                    predicate = predicate.Or(condition(i));
                }

                foreach (TFilterObject i in excludes)
                {
                    // In an OR group each inverted exclude widens the match: one include A and one
                    // exclude B give false || A || !B.
                    predicate = predicate.Or(condition(i).Invert());
                }
            }

            // The predicate is returned without Expand; a caller that needs a translatable tree
            // has to expand it, as the public methods do.
            return predicate;
        }

    }
}
