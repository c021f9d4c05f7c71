/*
 * Widens a caller's predicate over MtoData entities so that it also accepts the organisational
 * unit subtypes whose flags are set in the filter object. Each set flag adds one runtime type test
 * through LinqKit's Or, on the predicate passed by reference.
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
        /// <summary>
        /// Each flag adds a subtype test with Or. An entry matches if it is any one of the selected
        /// organisational unit kinds.
        /// </summary>
        private static void OrganisationUnitTypesAdd<T>(ref Expression<Func<T, bool>> predicateType,
            ListFilterObjectOrganisationUnitType filterObj)
            where T : MtoData
        {
            // With no flag set, the predicate comes back unchanged, so it matches exactly what it
            // matched before the call.
            if (filterObj.LogicalOrganisationUnits)
                predicateType = predicateType.Or(c => c is JalrotorOuLogical);

            if (filterObj.DifferentOrganisationUnits)
                predicateType = predicateType.Or(c => c is JalrotorOuDifferent);

            if (filterObj.DomainOrganisationUnits)
                predicateType = predicateType.Or(c => c is JalrotorOuDomain);

            if (filterObj.TenantOrganisationUnits)
                predicateType = predicateType.Or(c => c is JalrotorOuTenant);

            // The tests are joined with Or, so their order does not change the result. Adding a
            // further unit kind needs only one more flag check like these.
            if (filterObj.WindowsLocalOrganisationUnits)
                predicateType = predicateType.Or(c => c is JalrotorOuWindowsLocal);
        }

    }
}
