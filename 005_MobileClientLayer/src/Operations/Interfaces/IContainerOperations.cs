/*
 * Container operations for lists, counts and single lookups filtered by type and
 * ContainerListFilter, plus add, update, delete and forced resync, all asynchronous. Sync errors
 * come back keyed by Guid. Item decryption and password-strength scoring are the only synchronous
 * members.
 */
using System;
using System.Threading.Tasks;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using System.Collections.Generic;
using OfflineAccessDataLayer.Sync;

namespace MobileClientLayer.Operations.Interfaces
{
    public interface IContainerOperations
    {
        Task<Dictionary<Guid, SyncErrorRootContainer>> GetContainerSyncErrors(ContainerListFilter filter);
        Task<IList<MtoContainer>> GetContainerList(MtoContainerType containerType, ContainerListFilter filter);
        Task<int> GetContainerCount(MtoContainerType containerType, ContainerListFilter filter);
        Task<MtoContainer> GetContainer(Guid id);
        /// <summary>
        /// Reason defaults to empty, and checkPasswordProtection is true unless the caller passes
        /// false.
        /// </summary>
        string DecryptContainerItem(MtoContainerItem containerItem, string reason = "", bool checkPasswordProtection = true);
        int CheckPasswordStrength(string password);
        Task<MtoContainer> AddContainer(MtoContainer container, Guid? parentOrganisationUnitId);
        Task<MtoContainer> UpdateContainer(MtoContainer container);
	    Task<MtoContainer> InitializePasswordContainerWithBaseContainer(MtoContainer selectedForm);
        Task DeleteContainer(MtoContainer container);
	    Task ForceContainerResync(Guid containerId);
    }
}
