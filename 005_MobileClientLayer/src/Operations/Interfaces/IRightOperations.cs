using System;
using System.Collections.Generic;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace MobileClientLayer.Operations.Interfaces
{
    /// <summary>
    /// Checks rights on an object id.
    /// </summary>
    public interface IRightOperations
    {
        bool HasObjectRight(Guid id, Rights rights);

        IEnumerable<JalrotorDataRight> GetLegitimateDataRights(Guid dataId);
    }
}
