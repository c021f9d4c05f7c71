using OfflineAccessDataLayer.Database.JalrotorEntity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.Interfaces
{
    /// <summary>
    /// Policy lookups.
    /// </summary>
    public interface IPolicyOperations
    {
        Task<JalrotorPolicy> GetPolicy(Guid id);
        Task<List<JalrotorPolicy>> GetAllPolicies();
    }
}
