/*
 * Organisation unit queries: the current user and a group by id synchronously, and asynchronously
 * filtered lists or root lists and a unit's path as a string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;

namespace MobileClientLayer.Operations.Interfaces
{
    public interface IOrganisationUnitOperations
    {
        MtoOrganisationUnitUser GetCurrentUser();

        JalrotorOrganisationUnitGroup GetOrganisationUnitGroup(Guid id);

        /// <summary>
        /// The type argument picks the element type of the result and must derive from
        /// JalrotorOrganisationUnit.
        /// </summary>
        Task<IEnumerable<TOrganisationUnit>> GetOrganisationUnitList<TOrganisationUnit>(ListFilter listFilter) where TOrganisationUnit : JalrotorOrganisationUnit;

        Task<IEnumerable<T>> GetOrganisationUnitRootList<T>(ListFilter filter) where T : JalrotorOrganisationUnit;

        Task<string> GetOrganisationUnitPath(Guid ouId);
    }
}
