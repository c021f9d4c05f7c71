/*
 * Answers permission questions by forwarding to the RightManager of a new UserDataAccess,
 * synchronously on the caller's thread.
 */
using MobileClientLayer.Operations.Interfaces;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.Collections.Generic;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineRightOperations : OfflineBaseOperations, IRightOperations
    {
        public bool HasObjectRight(Guid id, Rights rights)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                // A fixed false is passed as the third argument, so callers cannot change it
                // through this method.
                return userDataAccess.RightManager.HasObjectRight(id, rights, false);
            }
        }


        public IEnumerable<MtoDataRight> GetLegitimateDataRights(Guid dataId)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                // Both extra arguments are fixed to false; only the data id comes from the caller.
                return userDataAccess.RightManager.GetLegitimateDataRights(dataId, false, false);
            }
        }
        public OfflineRightOperations(OfflineOperations operations) : base(operations)
        {
        }
    }
}
