/*
 * Synchronous rights checks: whether an object holds the given Rights, and the legitimate data
 * rights for a data id.
 */
using System;
using System.Collections.Generic;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace MobileClientLayer.Operations.Interfaces
{
    public interface IRightOperations
    {
        bool HasObjectRight(Guid id, Rights rights);

        IEnumerable<MtoDataRight> GetLegitimateDataRights(Guid dataId);
    }
}
