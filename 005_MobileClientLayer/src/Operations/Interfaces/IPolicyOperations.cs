/*
 * Loads one policy by id, or all policies, both asynchronously; the full set comes back as a List.
 */
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.Interfaces
{
    public interface IPolicyOperations
    {
        Task<MtoPolicy> GetPolicy(Guid id);
        Task<List<MtoPolicy>> GetAllPolicies();
    }
}
