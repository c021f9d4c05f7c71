/*
 * Reads MtoPolicy records through DataRepository, one by Guid or all at once, and passes both
 * constructor arguments straight to the base constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.UserContext;

namespace OfflineAccessDataLayer.Manager
{
    public class PolicyManager : BaseManager
    {
        public PolicyManager(Repository repository, UserContext.UserContext userContext) : base(repository, userContext)
        {
        }

        public MtoPolicy GetPolicy(Guid id)
        {
            // An unknown id is not checked here, so the caller gets whatever GetSingleOrDefault
            // returns when nothing matches.
            return DataRepository.GetSingleOrDefault<MtoPolicy>(x => x.Id == id);
        }

        public List<MtoPolicy> GetAllPolicies()
        {
            return DataRepository.Get<MtoPolicy>();
        }
    }
}
