/*
 * Narrows a query predicate over MtoData items by organisation-unit filter groups. For each such
 * group it builds a list of unit ids, then ANDs a condition onto the caller's expression, which is
 * passed by ref and so accumulates across groups. The id list is the selected unit alone, or the
 * list OrganisationManager.GetOrganisationUnitStructureGuid returns, optionally cut down by the
 * caller's roles.
 */
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Manager;
using LinqKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using OfflineAccessDataLayer.UserContext;

// ReSharper disable UnusedVariable

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {
        public static void FillGroupOrganisationUnitExpression<T>(ListFilter filter, List<Guid> roles, UserContext.UserContext userContext, Repository repository, ref Expression<Func<T, bool>> expression) where T : MtoData
        {
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                // With no filter groups, the expression is left unchanged.
                return;
            }

            IEnumerable<ListFilterGroupOrganisationUnit> filterGroupOus = filter.FilterGroups.OfType<ListFilterGroupOrganisationUnit>();
            OrganisationManager orgManager = new OrganisationManager(repository, userContext);

            foreach (ListFilterGroupOrganisationUnit ousFilter in filterGroupOus)
            {
                // A missing selection becomes Guid.Empty through GetValueOrDefault.
                List<Guid> parents = new List<Guid> {ousFilter.OrganisationUnitFilter.SelectedOrganisationUnitId.GetValueOrDefault()};

                if (ousFilter.OrganisationUnitFilter.IncludeSubOrganisationUnit)
                {
                    parents = orgManager.GetOrganisationUnitStructureGuid(ousFilter.OrganisationUnitFilter.SelectedOrganisationUnitId.GetValueOrDefault());
                    if (ousFilter.CheckRights)
                    {
                        // Rights are checked only when sub-units are included; a lone selected
                        // unit is never filtered by roles.
                        parents = orgManager.FilterLegitimateOrganisationUnits(parents, roles);
                    }
                }

                // An empty list adds no condition, so that group does not restrict the results.
                if (parents.Any())
                {
                    // FilterActive false matches neither case and adds nothing.
                    switch (ousFilter.OrganisationUnitFilter.FilterActive)
                    {
                        case true:
                        {
                            expression = expression.And(c => c.ParentDataBindings.Any(b => !b.IsDeleted && parents.Contains(b.ParentDataId)));
                            break;
                        }
                        case null:
                        {
                            // The null case inverts the test, keeping only items with no live
                            // binding to any listed unit.
                            expression = expression.And(c => !c.ParentDataBindings.Any(b => !b.IsDeleted && parents.Contains(b.ParentDataId)));
                            break;
                        }
                    }
                }
            }
        }
    }
}
