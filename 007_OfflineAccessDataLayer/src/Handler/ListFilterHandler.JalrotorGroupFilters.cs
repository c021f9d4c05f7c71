/*
 * Builds query predicates over MtoContainer and MtoData records from the filter objects held in a
 * JalrotorGroup. Each Filter method scans the group's Filter list for one kind of filter object
 * and turns the active entries into expressions. It chains them in list order with LinqKit's And
 * and Or extensions, and returns a predicate that matches every record when nothing applies.
 * GetFilterGroup builds the flattened JalrotorGroup these methods read. The methods are static and
 * keep no state between calls.
 */
using Microsoft.EntityFrameworkCore;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Filter;
using System;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using ObjectLibrary;
using ObjectLibrary.Controller;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {
        #region "Expression Builders"
        #region "Object Type 2 Standard Access"

        #region "Container"

        /// <summary>
        /// Filter all containerRecords with Access
        /// </summary>
        public static Expression<Func<T, bool>> IsContainerAccess<T>(ListFilterObjectCredentialCheckResult filterObj) where T : MtoContainer
        {
            // A record with no CredentialCheck matches only when the requested result, cast to
            // int, is 2. Otherwise the int values of the two results must be equal. For example, a
            // requested value of 2 matches records without a check and records whose check result
            // is 2.
            return x => (x.CredentialCheck == null && (int)filterObj.Result == 2) ||
                         (x.CredentialCheck != null && (int)x.CredentialCheck.Result == (int)filterObj.Result);
        }

        #endregion

        #endregion
        #region "Object Type 3 Group Object"

        #region "Data"

        /// <summary>
        /// Logbook filter
        /// </summary>
        public static Expression<Func<T, bool>> FilterDataWithGroupLogbook<T>(JalrotorGroup filterGroup) where T : MtoData
        {
            // Stays null until the first active logbook filter seeds it, so the end of the method
            // can tell that nothing applied.
            Expression<Func<T, bool>> finalExpression = null;

            // A null group or an empty Filter list leaves the expression null, which is returned
            // as match-all.
            if (filterGroup != null && filterGroup.Filter.Any())
            {
                // Only groups that hold at least one logbook entry whose FilterActive is not false
                // are visited. A null FilterActive counts as active.
                foreach (ListFilterGroupLogbook logbookGroup in filterGroup.Filter.OfType<ListFilterGroupLogbook>().Where(g => g.LogbookList.Any(l => l.FilterActive != false)))
                {
                    // Since C# 5 each foreach iteration has its own i, so every lambda below keeps
                    // the logbook of its own entry.
                    foreach (ListFilterObjectLogbook i in logbookGroup.LogbookList.Where(l => l.FilterActive != false))
                    {
                        switch (i.LogbookOption)
                        {
                            case LogbookRelationOption.LogbookRelationDefault:
                                // Default and Not only seed the expression when it is still empty
                                // and are ignored otherwise. For options [Or A, Default B] the
                                // result is "has A" alone, while [Default A, Or B] gives "has A or
                                // has B".
                                finalExpression = finalExpression == null ? (t => (t.DataRelationData.Any() && t.DataRelationData.Where(dr => dr.DataRelation.DataRelationLogbook.Any(l => l.LogbookId == i.Logbook.RecordId)).Any())) : finalExpression;
                                break;

                            case LogbookRelationOption.LogbookRelationNot:
                                // Matches data with no relations at all, or whose relations carry
                                // no link to this logbook.
                                finalExpression = finalExpression == null ? (t => (!t.DataRelationData.Any() || (t.DataRelationData.Any() && !t.DataRelationData.Where(dr => dr.DataRelation.DataRelationLogbook.Any(l => l.LogbookId == i.Logbook.RecordId)).Any()))) : finalExpression;
                                break;

                            case LogbookRelationOption.LogbookRelationOr:
                                // Or entries seed an empty expression or are OR-ed onto it, so [Or
                                // A, Or B, OrNot C] yields A or B or not C.
                                finalExpression = finalExpression == null ? (t => (t.DataRelationData.Any() && t.DataRelationData.Where(dr => dr.DataRelation.DataRelationLogbook.Any(l => l.LogbookId == i.Logbook.RecordId)).Any())) :
                                                                   finalExpression.Or(t => (t.DataRelationData.Any() && t.DataRelationData.Where(dr => dr.DataRelation.DataRelationLogbook.Any(l => l.LogbookId == i.Logbook.RecordId)).Any()));

                                break;

                            case LogbookRelationOption.LogbookRelationOrNot:
                                finalExpression = finalExpression == null ? (t => (!t.DataRelationData.Any() || (t.DataRelationData.Any() && !t.DataRelationData.Where(dr => dr.DataRelation.DataRelationLogbook.Any(l => l.LogbookId == i.Logbook.RecordId)).Any()))) :
                                                                   finalExpression.Or(t => (!t.DataRelationData.Any() || (t.DataRelationData.Any() && !t.DataRelationData.Where(dr => dr.DataRelation.DataRelationLogbook.Any(l => l.LogbookId == i.Logbook.RecordId)).Any())));

                                break;

                            default:
                                // Unknown options behave like Default.
                                finalExpression = finalExpression == null ? (t => (t.DataRelationData.Any() && t.DataRelationData.Where(dr => dr.DataRelation.DataRelationLogbook.Any(l => l.LogbookId == i.Logbook.RecordId)).Any())) : finalExpression;
                                break;
                        }
                    }
                }
            }

            return finalExpression == null ? (t => true) : finalExpression;
        }

        /// <summary>
        /// OU Filter
        /// </summary>
        public static Expression<Func<T, bool>> FilterDataWithGroupOrganisationUnit<T>(JalrotorGroup filterGroup) where T : MtoData
        {
            // Null until a filter applies, so an empty result means match-all at the end.
            Expression<Func<T, bool>> finalExpression = null;

            if (filterGroup != null && filterGroup.Filter.Any())
            {
                // The null-conditional gives null for a group without a filter object, and null is
                // not false, so such groups pass this test and are skipped just below.
                foreach (ListFilterGroupOrganisationUnit organisationUnitGroup in filterGroup.Filter.OfType<ListFilterGroupOrganisationUnit>().Where(g => g.OrganisationUnitFilter?.FilterActive != false))
                {
                    ListFilterObjectOrganisationUnit i = organisationUnitGroup.OrganisationUnitFilter;

                    if (i == null) continue;

                    switch (i.OrganisationUnitOption)
                    {
                        case OrganisationUnitOption.OrganisationUnitDefault:
                            // The Active check reads the filter's own unit, not the owner's, so an
                            // inactive filter unit makes this case match nothing. Like the logbook
                            // Default, it only seeds an empty expression.
                            finalExpression = finalExpression == null ? (t => (t.DataOwner.Any() && t.DataOwner.Any(o => o.OrganisationUnit.Code == i.OrganisationUnit.Code) && i.OrganisationUnit.Active == true)) : finalExpression;
                            break;

                        case OrganisationUnitOption.OrganisationUnitChildren:
                            // Matches owners that are the unit itself or one of its direct
                            // children, and is OR-ed with earlier unit filters.
                            finalExpression = finalExpression == null ? (t => t.DataOwner.Any() && t.DataOwner.Any(o => o.OrganisationUnit.Code == i.OrganisationUnit.Code || o.OrganisationUnit.ParentOrganisationUnit.Code == i.OrganisationUnit.Code))
                                                                      : finalExpression.Or(t => t.DataOwner.Any() && t.DataOwner.Any(o => o.OrganisationUnit.Code == i.OrganisationUnit.Code || o.OrganisationUnit.ParentOrganisationUnit.Code == i.OrganisationUnit.Code));
                            break;

                        case OrganisationUnitOption.OrganisationUnitChildrenRecursive:
                            // Compares the filter code against the owner's unit id and its parent,
                            // grandparent, great-grandparent and great-great-grandparent codes.
                            // Deeper descendants do not match.
                            finalExpression = finalExpression == null ? (t => t.DataOwner.Any() && t.DataOwner.Any(o => o.OrganisationUnitId == i.OrganisationUnit.Code || o.OrganisationUnit.ParentOrganisationUnit.Code == i.OrganisationUnit.Code || o.OrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.Code == i.OrganisationUnit.Code || o.OrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.Code == i.OrganisationUnit.Code || o.OrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.Code == i.OrganisationUnit.Code))
                                                                      : finalExpression.Or(t => (t.DataOwner.Any() && t.DataOwner.Any(o => o.OrganisationUnitId == i.OrganisationUnit.Code || o.OrganisationUnit.ParentOrganisationUnit.Code == i.OrganisationUnit.Code || o.OrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.Code == i.OrganisationUnit.Code || o.OrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.Code == i.OrganisationUnit.Code || o.OrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.ParentOrganisationUnit.Code == i.OrganisationUnit.Code)));
                            break;

                        default:
                            // Other options add nothing, so they leave the result unchanged.
                            break;
                    }
                }
            }

            return finalExpression == null ? (t => true) : finalExpression;
        }

        /// <summary>
        /// Right filter with Role and OU
        /// </summary>
        /// <param name="filterGroup"></param>
        /// <param name="legitimateId"></param>
        public static Expression<Func<T, bool>> FilterDataWithGroupRight<T>(JalrotorGroup filterGroup, Guid? legitimateId) where T : MtoData
        {
            // Base condition on each right row: it must belong to the given legitimate id. Without
            // an id the base is false, so an active right filter then excludes every record.
            Expression<Func<MtoDataRight, bool>> rightExpression = null;

            if (legitimateId != null)
                rightExpression = r => r.LegitimateId == legitimateId;
            else
                rightExpression = r => false;

            // Without a group or filters, execution falls through to the match-all return at the
            // end.
            if (filterGroup != null && filterGroup.Filter.Any())
            {
                // Only the first group holding an active right filter is used; any later right
                // groups are ignored.
                ListFilterGroupRight rightGroup = filterGroup.Filter.OfType<ListFilterGroupRight>().FirstOrDefault(g => g.RightFilters.Any(r => r.FilterActive != false));

                if (rightGroup != null)
                {
                    // Guaranteed to exist because the group was chosen for having an active entry.
                    // Only this first active entry is read.
                    ListFilterObjectRight rightFilter = rightGroup.RightFilters.First(f => f.FilterActive != false);

                    Nullable<Guid> roleId = rightFilter.Role?.Id;

                    Nullable<Guid> orgUnitId = rightFilter.OrganisationUnit?.Id;

                    // The role condition is added whenever the active right filter names a role.
                    // The unit is not compared here.
                    rightExpression = roleId != null ? rightExpression.And(r => r.RoleId == roleId) : rightExpression;

                    // LinqKit's Invoke inside an expression tree is only rewritten into
                    // translatable form when the expression is expanded, for example through
                    // AsExpandable on the query.
                    return t => t.DataRights.Any() && t.DataRights.Any(r => rightExpression.Invoke(r));
                }
            }

            return t => true;
        }

        /// <summary>
        /// Tag Filter with AND - OR structure
        /// </summary>
        public static Expression<Func<T, bool>> FilterDataWithGroupTag<T>(JalrotorGroup filterGroup) where T : MtoData
        {
            // The predicate starts unset with a default of true, so the first And or Or seeds it and
            // a group without tag filters still matches all.
            ExpressionStarter<T> predicateTag = PredicateBuilder.New<T>(true);

            // Each action reassigns the captured predicateTag, so filters combine strictly left to
            // right with no precedence. For example, [Equal X, EqualOr Y] gives X or Y, while
            // [EqualOr Y, Equal X] gives Y and X.
            Action<ListFilterObjectTag> addTagEqual = i => predicateTag = predicateTag.And(d => d.DataTags.Any(t => t.TagId == i.Tag.Id));
            // All is true for data with no tags, so untagged records pass a NotEqual filter.
            Action<ListFilterObjectTag> addTagNotEqual = i => predicateTag = predicateTag.And(d => d.DataTags.All(t => t.TagId != i.Tag.Id));
            Action<ListFilterObjectTag> addTagEqualOr = i => predicateTag = predicateTag.Or(d => d.DataTags.Any(t => t.TagId == i.Tag.Id));
            Action<ListFilterObjectTag> addTagNotEqualOr = i => predicateTag = predicateTag.Or(d => d.DataTags.All(t => t.TagId != i.Tag.Id));

            // Tag filters are read only when the group is a ListFilterRelatedDataGroup; other
            // group types keep the match-all starter.
            if (filterGroup != null && filterGroup is ListFilterRelatedDataGroup)
            {
                // Tag objects are taken directly from the Filter list, and no FilterActive check
                // is made here.
                foreach (ListFilterObjectTag tagFilter in filterGroup.Filter.OfType<ListFilterObjectTag>())
                {
                    switch (tagFilter.TagOption)
                    {
                        case TagOption.TagOptionEqual:
                            addTagEqual(tagFilter);
                            break;

                        case TagOption.TagOptionNotEqual:
                            addTagNotEqual(tagFilter);
                            break;

                        case TagOption.TagOptionEqualOr:
                            addTagEqualOr(tagFilter);
                            break;

                        case TagOption.TagOptionNotEqualOr:
                            addTagNotEqualOr(tagFilter);
                            break;
                        default:
                            break;
                    }
                }
            }

            // The ExpressionStarter converts implicitly to an expression. It yields true when no
            // filter was added.
            return predicateTag;
        }
        #endregion

        #endregion
        #region "Object Type 2 Partial Filter"
        /// <summary>
        /// 'HasTag' filter
        /// </summary>
        public static Expression<Func<T, bool>> FilterHasTag<T>(JalrotorGroup filterGroup) where T : MtoData
        {
            // Starts as match-all, and each HasTag object adds one more AND term.
            Expression<Func<T, bool>> predicateHasTag = t => true;

            if (filterGroup != null && filterGroup is ListFilterRelatedDataGroup)
            {
                // Every HasTag object adds the same condition: at least one tag is either unset or
                // not named "SysTagFavorite". Several such objects therefore give the same result
                // as one.
                filterGroup.Filter.OfType<ListFilterObjectHasTag>().ToList().ForEach(i => predicateHasTag = predicateHasTag.And(d => d.DataTags.Any(t => t.Tag == null || t.Tag.Name != "SysTagFavorite")));
            }

            return predicateHasTag;
        }
        #endregion

        #region "Help Methods"

        /// <summary>
        /// Retrieve the filters of a filter group and of its direct sub groups
        /// </summary>
        public static JalrotorGroup GetFilterGroup(FilterGroup filter) => filter == null ? null : new JalrotorGroup(filter.Filters.Where(f => f != null).Concat(filter.Filters.Where(f => f != null).OfType<FilterGroup>().SelectMany(f => f.Filters)).ToList());
        #endregion
        #endregion
    }
}
