using System;
using System.Threading.Tasks;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Filter;
using System.Collections.Generic;
using OfflineAccessDataLayer.Sync;

namespace MobileClientLayer.Operations.Interfaces
{
    /// <summary>
    /// Container listing, editing and decryption.
    /// </summary>
    public interface IContainerOperations
    {
        Task<Dictionary<Guid, SyncErrorRootContainer>> GetContainerSyncErrors(ContainerListFilter filter);
        Task<IList<JalrotorContainer>> GetContainerList(JalrotorContainerType containerType, ContainerListFilter filter);
        Task<int> GetContainerCount(JalrotorContainerType containerType, ContainerListFilter filter);
        Task<JalrotorContainer> GetContainer(Guid id);
        /// <summary>
        /// An empty reason is the default; password protection is checked unless it is turned off.
        /// </summary>
        string DecryptContainerItem(JalrotorContainerItem containerItem, string reason = "", bool checkPasswordProtection = true);
        int CheckPasswordStrength(string password);
        /// <summary>
        /// A null parent id is allowed by the signature.
        /// </summary>
        Task<JalrotorContainer> AddContainer(JalrotorContainer container, Guid? parentOrganisationUnitId);
        Task<JalrotorContainer> UpdateContainer(JalrotorContainer container);
	    Task<JalrotorContainer> InitializePasswordContainerWithBaseContainer(JalrotorContainer selectedForm);
        Task DeleteContainer(JalrotorContainer container);
	    Task ForceContainerResync(Guid containerId);
    }
}
