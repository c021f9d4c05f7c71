/*
 * Turns the groups of a list filter into LINQ predicates over seals, tag membership, whether a row
 * has any tag, logbook data type and event, and trigger alert data type. Each Fill method takes
 * the groups of one kind that have at least one item not switched off. It splits their items by
 * the nullable FilterActive flag into include (true) and exclude (null) lists, and items with
 * false are ignored. It folds the items with AND or OR according to AndLinkedGroup, starting from
 * a LinqKit seed. Each group's result is expanded and ANDed onto the caller's expression, so
 * several Fill calls can be chained on one expression and each group can only narrow the result.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Manager;
using OfflineAccessDataLayer.UserContext;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Handler
{
    /// <summary>
    /// Static cless which handles the filtering in a Listviews via filter object
    /// </summary>
    public static partial class ListFilterHandler
    {
        /// <summary>
        /// Fills the group seal date bases expression from list filter.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter">The filter.</param>
        /// <param name="expression">The expression.</param>
        public static void FillGroupSealExpression<T>(ListFilter filter, ref Expression<Func<T, bool>> expression) where T : MtoData
        {
            // A missing filter, missing group list or empty group list leaves the caller's
            // expression untouched.
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0) return;

            // create expression for each group if seal filter
            foreach (var filterGroup in filter.FilterGroups.OfType<ListFilterGroupSeal>()
                .Where(g => g.SealFilters.Any(t => t.FilterActive != false)))
            {
                // The seed is the neutral element of the group's operator: a constant true for an
                // AND group and a constant false for an OR group. Folding items onto it then gives
                // just the items' own combination.
                Expression<Func<T, bool>> predicateSeal =
                    PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                // FilterActive is a three-state flag: true means the row must match, null means
                // the row must not match, and false drops the item from this group.
                var includeFilterList = filterGroup.SealFilters.Where(c => c.FilterActive != null && (bool)c.FilterActive).ToList();
                var excludeFilterList = filterGroup.SealFilters.Where(c => c.FilterActive == null).ToList();
                // For an AND group with include seal A and exclude seal B, the result is true AND
                // includeA AND excludeB, so a row must satisfy every item.
                if (filterGroup.AndLinkedGroup)
                {
                    foreach (var sealFilter in includeFilterList)
                    {
                        // The include predicate for the item's seal type and LegitimateId is built
                        // in the helper and then folded into the group.
                        var sealIncludePredicate = ListFilterHandler.GetSealIncludeExpression<T>(sealFilter.FilterType,sealFilter.LegitimateId);
                        predicateSeal = predicateSeal.And(sealIncludePredicate);
                    }

                    foreach (var sealFilter in excludeFilterList)
                    {
                        // The exclude predicate comes from its own helper rather than from
                        // negating the include one.
                        var sealExcludePredicate = ListFilterHandler.GetSealExcludeExpression<T>(sealFilter.FilterType,sealFilter.LegitimateId);
                        predicateSeal = predicateSeal.And(sealExcludePredicate);
                    }
                }
                else
                {
                    // For an OR group, false OR includeA OR excludeB keeps a row that satisfies
                    // any single item, exclude items included.
                    foreach (var sealFilter in includeFilterList)
                    {
                        var sealIncludePredicate = ListFilterHandler.GetSealIncludeExpression<T>(sealFilter.FilterType,sealFilter.LegitimateId);
                        predicateSeal = predicateSeal.Or(sealIncludePredicate);
                    }

                    foreach (var tagFilter in excludeFilterList)
                    {
                        var sealExcludePredicate = ListFilterHandler.GetSealExcludeExpression<T>(tagFilter.FilterType, tagFilter.LegitimateId);
                        predicateSeal = predicateSeal.Or(sealExcludePredicate);
                    }
                }

                // Expand rewrites LinqKit's Invoke calls into plain expression nodes so a LINQ
                // provider can translate the combined predicate. ANDing makes separate groups
                // restrict each other.
                expression = expression.And(predicateSeal.Expand());
            }
        }

        /// <summary>
        /// Builds one predicate per tag group from the DataTags link rows of each entity and ANDs
        /// it onto the caller's expression. The repository and user context are only passed to the
        /// TagManager created around the loop.
        /// </summary>
        public static void FillGroupTagExpression<T>(ListFilter filter, UserContext.UserContext userContext, Repository repository, ref Expression<Func<T, bool>> expression ) where T : MtoData
        {
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0) return;

            // OfType also drops groups of other filter kinds, so a filter with no tag groups
            // leaves the expression unchanged.
            var filterGr = (filter.FilterGroups.OfType<ListFilterGroupTag>());
                // The TagManager is disposed when the using block ends, after all groups have been
                // processed.
                using (new TagManager(repository, userContext))
                {
                    // create expression for each group of tag filter
                    foreach (var filterGroup in filterGr.Where(g => g.TagList.Any(t => t.FilterActive != false)))
                    {
                        // Seeds the fold with true for an AND group and false for an OR group.
                        Expression<Func<T, bool>> predicateTag =
                            PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                        // Items whose Tag is null are dropped from both lists. The group test
                        // above does not check Tag, so an OR group whose active items all lack a
                        // Tag contributes only the constant false.
                        var includeFilters = filterGroup.TagList.Where(c => c.FilterActive != null && (bool)c.FilterActive && c.Tag!=null).ToList();
                        var excludeFilters = filterGroup.TagList.Where(c => c.FilterActive == null && c.Tag != null).ToList();
                        if (filterGroup.AndLinkedGroup)
                        {
                            // A ForEach lambda reassigns the captured predicateTag, so each item's
                            // predicate is chained onto the result of the previous one.
                            includeFilters.ForEach(i =>
                            {
                                // The expression keeps a reference to the loop item i, so i.Tag.Id
                                // is read when the predicate is evaluated or translated, not when
                                // it is built.
                                Expression<Func<T, bool>> predicateIncludeTag = t => t.DataTags.Any(d => d.TagId == i.Tag.Id);
                                predicateTag = predicateTag.And(predicateIncludeTag);
                            });
                            excludeFilters.ForEach(i =>
                            {
                                // An exclude tag keeps a row only if none of its DataTags carries
                                // that tag id.
                                Expression<Func<T, bool>> predicateExcludeTag = t => !t.DataTags.Any(d => d.TagId == i.Tag.Id);
                                predicateTag = predicateTag.And(predicateExcludeTag);
                            });
                        }
                        else
                        {
                            // In an OR group one matching include tag, or one absent exclude tag,
                            // is enough to keep a row.
                            includeFilters.ForEach(i =>
                            {
                                Expression<Func<T, bool>> predicateIncludeTag = t => t.DataTags.Any(d => d.TagId == i.Tag.Id);
                                predicateTag = predicateTag.Or(predicateIncludeTag);
                            });
                            excludeFilters.ForEach(i =>
                            {
                                Expression<Func<T, bool>> predicateExcludeTag = t => !t.DataTags.Any(d => d.TagId == i.Tag.Id);
                                predicateTag = predicateTag.Or(predicateExcludeTag);
                            });
                        }

                        expression = expression.And(predicateTag.Expand());
                    }
                }
        }

        /// <summary>
        /// Filters rows by whether they carry any tag at all, one predicate per has-tag group,
        /// ANDed onto the caller's expression.
        /// </summary>
        public static void FillGroupHasTagExpression<T>(ListFilter filter, ref Expression<Func<T, bool>> expression) where T : MtoData
        {
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0) return;

            // create expression for each group if hastag filter
            foreach (var filterGroup in filter.FilterGroups.OfType<ListFilterGroupHasTag>()
                .Where(g => g.HasTagItems.Any(t => t.FilterActive != false)))
            {
                Expression<Func<T, bool>> predicateHasTag =
                    PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                // Each item compares "has any tag" with its HasTag value.
                var includeFilters = filterGroup.HasTagItems.Where(c => c.FilterActive != null && (bool)c.FilterActive).ToList();
                // Exclude items use the same comparison with != instead of ==.
                var excludeFilters = filterGroup.HasTagItems.Where(c => c.FilterActive == null).ToList();
                if (filterGroup.AndLinkedGroup)
                {
                    includeFilters.ForEach(i =>
                    {
                        // With HasTag true, an include item keeps rows that have at least one
                        // DataTags entry. With HasTag false, it keeps rows that have none.
                        Expression<Func<T, bool>> predicateIncludeHasTag = t => t.DataTags.Any() == i.HasTag;
                        predicateHasTag = predicateHasTag.And(predicateIncludeHasTag);
                    });
                    excludeFilters.ForEach(i =>
                    {
                        // With HasTag true, an exclude item keeps untagged rows. It is the inverse
                        // of an include item with the same HasTag value.
                        Expression<Func<T, bool>> predicateExcludeHasTag = t => t.DataTags.Any() != i.HasTag;
                        predicateHasTag = predicateHasTag.And(predicateExcludeHasTag);
                    });
                }
                else
                {
                    includeFilters.ForEach(i =>
                    {
                        Expression<Func<T, bool>> predicateIncludeHasTag = t => t.DataTags.Any() == i.HasTag;
                        predicateHasTag = predicateHasTag.Or(predicateIncludeHasTag);
                    });
                    // In an OR group an include item and an exclude item with the same HasTag
                    // value together cover every row, because one of the two comparisons always
                    // holds.
                    excludeFilters.ForEach(i =>
                    {
                        Expression<Func<T, bool>> predicateExcludeHasTag = t => t.DataTags.Any() != i.HasTag;
                        predicateHasTag = predicateHasTag.Or(predicateExcludeHasTag);
                    });
                }

                // Expanded before the AND so the result holds no Invoke calls.
                expression = expression.And(predicateHasTag.Expand());
            }
        }

        /// <summary>
        /// Fills the group logbook data type expression from list filter.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter">The filter.</param>
        /// <param name="expression">The expression.</param>
        public static void FillLogbookDataTypeExpression<T>(ListFilter filter, ref Expression<Func<T, bool>> expression) where T : MtoLogbook
        {
            // Groups are matched by their runtime type, ListFilterGroupDataObject, which this
            // method and the trigger alert method both read.
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0) return;

            // create expression for each group if data type filter
            foreach (var filterGroup in filter.FilterGroups.OfType<ListFilterGroupDataObject>()
                .Where(g => g.DataObjectFilters.Any(f => f.FilterActive != false)))
            {
                // True seed for AND groups and false seed for OR groups, as in the other Fill
                // methods.
                Expression<Func<T, bool>> predicateType =
                    PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                // Only the DataObject values are kept, and each one is compared directly with the
                // entity's DataType.
                var includeFilters = filterGroup.DataObjectFilters.Where(f => f.FilterActive != null && (bool)f.FilterActive).Select(t => t.DataObject).ToList();
                var excludeFilters = filterGroup.DataObjectFilters.Where(f => f.FilterActive == null).Select(t => t.DataObject).ToList();
                if (filterGroup.AndLinkedGroup)
                {
                    includeFilters.ForEach(i =>
                    {
                        // In an AND group two different include types can never both match, so
                        // that group filters out every row.
                        Expression<Func<T, bool>> predicateIncludeType = t => t.DataType == i;
                        predicateType = predicateType.And(predicateIncludeType);
                    });
                    excludeFilters.ForEach(i =>
                    {
                        Expression<Func<T, bool>> predicateExcludeType = t => t.DataType != i;
                        // Exclude types ANDed together keep rows whose DataType is none of the
                        // listed values.
                        predicateType = predicateType.And(predicateExcludeType);
                    });
                }
                else
                {
                    includeFilters.ForEach(i =>
                    {
                        Expression<Func<T, bool>> predicateIncludeType = t => t.DataType == i;
                        predicateType = predicateType.Or(predicateIncludeType);
                    });
                    excludeFilters.ForEach(i =>
                    {
                        Expression<Func<T, bool>> predicateExcludeType = t => t.DataType != i;
                        predicateType = predicateType.Or(predicateExcludeType);
                    });
                }

                // ANDed onto the caller's expression after expansion, like the other group kinds.
                expression = expression.And(predicateType.Expand());
            }
        }

        /// <summary>
        /// Fills the group logbook event expression from list filter.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter">The filter.</param>
        /// <param name="expression">The expression.</param>
        public static void FillLogbookEventExpression<T>(ListFilter filter, ref Expression<Func<T, bool>> expression) where T : MtoLogbook
        {
            // Returns without changing the expression when the filter has no groups.
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0) return;

            // create expression for each group if data event filter
            foreach (var filterGroup in filter.FilterGroups.OfType<ListFilterGroupLogbookEvent>()
                .Where(g => g.EventFilters.Any(f => f.FilterActive != false)))
            {
                Expression<Func<T, bool>> predicateEvent =
                    PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                // Each item contributes its LogbookEvent value, which is compared directly with
                // the entity's LogbookEvent.
                var includeFilters = filterGroup.EventFilters.Where(f => f.FilterActive != null && (bool)f.FilterActive).Select(t => t.LogbookEvent).ToList();
                var excludeFilters = filterGroup.EventFilters.Where(f => f.FilterActive == null).Select(t => t.LogbookEvent).ToList();
                if (filterGroup.AndLinkedGroup)
                {
                    includeFilters.ForEach(i =>
                    {
                        // An include event keeps rows whose LogbookEvent equals the selected
                        // value. In an OR group any one of the selected values is enough.
                        Expression<Func<T, bool>> predicateIncludeEvent = t => t.LogbookEvent == i;
                        predicateEvent = predicateEvent.And(predicateIncludeEvent);
                    });
                    excludeFilters.ForEach(i =>
                    {
                        Expression<Func<T, bool>> predicateExcludeEvent = t => t.LogbookEvent != i;
                        predicateEvent = predicateEvent.And(predicateExcludeEvent);
                    });
                }
                else
                {
                    // For example, an OR group including events E1 and E2 gives false OR event ==
                    // E1 OR event == E2.
                    includeFilters.ForEach(i =>
                    {
                        Expression<Func<T, bool>> predicateIncludeEvent = t => t.LogbookEvent == i;
                        predicateEvent = predicateEvent.Or(predicateIncludeEvent);
                    });
                    excludeFilters.ForEach(i =>
                    {
                        Expression<Func<T, bool>> predicateExcludeEvent = t => t.LogbookEvent != i;
                        predicateEvent = predicateEvent.Or(predicateExcludeEvent);
                    });
                }

                // Each logbook event group further narrows the caller's expression.
                expression = expression.And(predicateEvent.Expand());
            }
        }

        /// <summary>
        /// Fills the group trigger data type expression from list filter.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter">The filter.</param>
        /// <param name="expression">The expression.</param>
        public static void FillTriggerDataTypeExpression<T>(ListFilter filter, ref Expression<Func<T, bool>> expression) where T : MtoNotifyTriggerAlert
        {
            // Uses the same data-object groups and the same DataType comparison as the logbook
            // method, but applies them to trigger alert entities.
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0) return;

            // create expression for each group if data type filter
            foreach (var filterGroup in filter.FilterGroups.OfType<ListFilterGroupDataObject>()
                .Where(g => g.DataObjectFilters.Any(f => f.FilterActive != false)))
            {
                // Seeded with the neutral element of the group's operator.
                Expression<Func<T, bool>> predicateType =
                    PredicateBuilder.New<T>(filterGroup.AndLinkedGroup).DefaultExpression;
                // Items switched off with false are in neither list, so they have no effect on the
                // group.
                var includeFilters = filterGroup.DataObjectFilters.Where(f => f.FilterActive != null && (bool) f.FilterActive).Select(t => t.DataObject).ToList();
                var excludeFilters = filterGroup.DataObjectFilters.Where(f => f.FilterActive == null).Select(t => t.DataObject).ToList();
                if (filterGroup.AndLinkedGroup)
                {
                    includeFilters.ForEach(i =>
                    {
                        // Rows pass when their DataType equals the selected data object.
                        Expression<Func<T, bool>> predicateIncludeType = t => t.DataType == i;
                        predicateType = predicateType.And(predicateIncludeType);
                    });
                    excludeFilters.ForEach(i =>
                    {
                        Expression<Func<T, bool>> predicateExcludeType = t => t.DataType != i;
                        predicateType = predicateType.And(predicateExcludeType);
                    });
                }
                else
                {
                    includeFilters.ForEach(i =>
                    {
                        Expression<Func<T, bool>> predicateIncludeType = t => t.DataType == i;
                        predicateType = predicateType.Or(predicateIncludeType);
                    });
                    excludeFilters.ForEach(i =>
                    {
                        // In an OR group each exclude type adds a branch that keeps every row of
                        // any other type.
                        Expression<Func<T, bool>> predicateExcludeType = t => t.DataType != i;
                        predicateType = predicateType.Or(predicateExcludeType);
                    });
                }

                // The expanded group predicate is ANDed onto the expression the caller passed by
                // reference.
                expression = expression.And(predicateType.Expand());
            }
        }
    }
}
