/*
 * Builds expression-tree predicates over MtoData rows, one overload per list filter object type,
 * so the compiler picks the predicate from the filter's static type. Each predicate casts the row
 * to a concrete entity, JalrotorDiscoveredAccountSource or MtoOrganisationUnitUser, and compares
 * one field with the filter value, comparing enums through their int values.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using LinqKit;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {

        private static Expression<Func<T, bool>> FilterContainer<T>(ListFilterObjectDiscoveredAccountSourceResetImportance filterObj) where T : MtoData
        {
            // Both enums are cast to int, so they match by numeric value, not by name.
            return x => (int)(x as JalrotorDiscoveredAccountSource).ResetImportance == (int)filterObj.ResetImportance;
        }


        private static Expression<Func<T, bool>> FilterContainer<T>(ListFilterObjectDiscoveredAccountSourceTransferedToContainer filterObj) where T : MtoData
        {
            // Matches rows with a container when TransferedToContainer is true, and rows whose
            // ConnectedContainerId is null when it is false.
            return x => (x as JalrotorDiscoveredAccountSource).ConnectedContainerId != null == filterObj.TransferedToContainer;
        }

        private static Expression<Func<T, bool>> FilterContainer<T>(ListFilterObjectDiscoveredAccountSourceTransferedToPasswordReset filterObj) where T : MtoData
        {
            return x => (x as JalrotorDiscoveredAccountSource).ConnectedPasswordResetScriptId != null == filterObj.TransferedToPasswordReset;
        }

        private static Expression<Func<T, bool>> FilterContainer<T>(ListFilterObjectDiscoveredAccountSourceResetable filterObj) where T : MtoData
        {
            return x => (x as JalrotorDiscoveredAccountSource).IsResetable == filterObj.Resetable;
        }

        private static Expression<Func<T, bool>> FilterContainer<T>(ListFilterObjectDiscoveredAccountSourceTask filterObj) where T : MtoData
        {
            // With a null TaskId every binding satisfies the inner test, so any source with at
            // least one binding matches. A source with no bindings never matches.
            return x => (x as JalrotorDiscoveredAccountSource).ParentDataBindings.Any(y => filterObj.TaskId == null || (((int)y.ParentDataType == 12) && (y.ParentDataId == filterObj.TaskId)));
        }

        private static Expression<Func<T, bool>> FilterContainer<T>(ListFilterObjectDiscoveredAccountSourceTypes filterObj) where T : MtoData
        {
            return x => (int)(x as JalrotorDiscoveredAccountSource).DiscoveredType == (int)filterObj.DiscoveredType;
        }

        private static Expression<Func<T, bool>> FilterContainer<T>(ListFilterObjectIds filterObj) where T : MtoData
        {
            // Matches when the row's Id is in Ids.
            return x => filterObj.Ids.Contains(x.Id);
        }

        private static Expression<Func<T, bool>> FilterContainer<T>(ListFilterObjectOrganisationUnitType filterObj) where T : MtoData
        {
            // The group type matches no row. Light selects light users, and every other type
            // selects full users.
            return x => (int)filterObj.OrganisationUnitType != (int)FilterOrganisationUnitType.FilterOrganisationUnitTypeGroup && (int)(x as MtoOrganisationUnitUser).UserType == ((int)filterObj.OrganisationUnitType == (int)FilterOrganisationUnitType.FilterOrganisationUnitTypeLightUser ? (int)MtoOrganisationUnitUserType.OrganisationUnitUserTypeLight : (int)MtoOrganisationUnitUserType.OrganisationUnitUserTypeFull);
        }
    }
}
