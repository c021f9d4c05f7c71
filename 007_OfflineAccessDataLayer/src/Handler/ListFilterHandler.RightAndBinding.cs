using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Manager;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {
        /// <summary>
        /// Right groups: a record matches a right filter when a right valid now grants the filter's legitimate (or,
        /// with SearchMembers, one of the legitimate's roles) all of the filter's rights, with a right key when
        /// CheckRightKey is set and as owner right when OwnerRight is true. Tri-state as the other groups: true
        /// includes, null excludes, false is ignored. Right template groups are not data filters and are skipped.
        /// </summary>
        public static void FillGroupRightExpression<T>(ListFilter filter, UserContext.UserContext userContext, Repository repository, ref Expression<Func<T, bool>> expression) where T : MtoData
        {
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0) return;

            foreach (var group in filter.FilterGroups.OfType<ListFilterGroupRight>().Where(g => !(g is ListFilterGroupRightTemplate)))
            {
                var predicateGroup = FillPredicateGroupFromList<T, ListFilterGroupRight, ListFilterObjectRight>(group,
                    group.RightFilters.Where(x => x.FilterActive == true).ToList(),
                    group.RightFilters.Where(x => x.FilterActive == null).ToList(),
                    rightFilter =>
                    {
                        var legitimateIds = new List<Guid> { rightFilter.LegitimateId };
                        if (rightFilter.SearchMembers)
                            legitimateIds.AddRange(new RoleManager(repository, userContext).GetUserRoles(rightFilter.LegitimateId).Select(r => r.Id));
                        return d => d.DataRights.Any(r => legitimateIds.Contains(r.LegitimateId) &&
                                                          (r.Rights & rightFilter.Right) == rightFilter.Right &&
                                                          (!rightFilter.CheckRightKey || r.RightKey != null) &&
                                                          (rightFilter.OwnerRight != true || r.OwnerRight) &&
                                                          (r.ValidFromUtc == null || r.ValidFromUtc <= DateTime.UtcNow) &&
                                                          (r.ValidToUtc == null || r.ValidToUtc >= DateTime.UtcNow));
                    });
                expression = expression.And(predicateGroup.Expand());
            }
        }

        /// <summary>
        /// Binding groups: a record matches a binding filter when it has a parent binding (ParentBinding) or a child
        /// binding (ChildBinding) to the filter's object and object type (either left open when null).
        /// </summary>
        public static void FillBindingExpression<T>(ListFilter filter, ref Expression<Func<T, bool>> expression) where T : MtoData
        {
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0) return;

            foreach (var group in filter.FilterGroups.OfType<ListFilterGroupDataBinding>())
            {
                var predicateGroup = FillPredicateGroupFromList<T, ListFilterGroupDataBinding, ListFilterObjectDataBinding>(group,
                    group.BindingFilters.Where(x => x.FilterActive == true).ToList(),
                    group.BindingFilters.Where(x => x.FilterActive == null).ToList(),
                    b =>
                    {
                        if (b.BindingsType == ListFilterObjectBindingType.ParentBinding)
                            return d => d.ParentDataBindings.Any(x => (b.ObjectId == null || x.ParentDataId == b.ObjectId) && (b.ObjektType == null || x.ParentDataType == b.ObjektType));
                        return d => d.ChildDataBindings.Any(x => (b.ObjectId == null || x.DataId == b.ObjectId) && (b.ObjektType == null || x.DataType == b.ObjektType));
                    });
                expression = expression.And(predicateGroup.Expand());
            }
        }
    }
}
