/*
 * Reads policies, either one by id or the full list, each on a thread-pool task with its own
 * UserDataAccess that is disposed once the PolicyManager call returns.
 */
using MobileClientLayer.Operations.Interfaces;
using System;
using System.Collections.Generic;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.OfflineOperations
{
	public class OfflinePolicyOperations : OfflineBaseOperations, IPolicyOperations
	{
		public OfflinePolicyOperations(OfflineOperations operations) : base(operations)
		{
		}

        public Task<MtoPolicy> GetPolicy(Guid id)
        {
            Task<MtoPolicy> result = Task.Run(() =>
            {
                using (Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    // Whatever GetPolicy returns for the id is passed on; no null check or
                    // exception is added here.
                    return userDataAccess.PolicyManager.GetPolicy(id);
                }
            });

            return result;
        }

        public Task<List<MtoPolicy>> GetAllPolicies()
        {
            Task<List<MtoPolicy>> result = Task.Run(() =>
            {
                using (Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    // The list comes straight from the manager; filtering, if any, happens there.
                    return userDataAccess.PolicyManager.GetAllPolicies();
                }
            });

            return result;
        }
    }
}
