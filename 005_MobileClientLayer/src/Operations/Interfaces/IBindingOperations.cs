/*
 * Reads data bindings from either side, by data id or by parent id, each optionally narrowed to
 * one object type. It also moves a data item under a new parent organisation unit, reporting the
 * outcome as a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlleRo;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace MobileClientLayer.Operations.Interfaces
{
    public interface IBindingOperations
    {
        Task<IEnumerable<MtoDataBinding>> GetDataBindingsByData(Guid dataId,
            MtoEntityObjectType? parentType = null);

        Task<IEnumerable<MtoDataBinding>> GetDataBindingsByParent(Guid parentId,
            MtoEntityObjectType? childType = null);

        Task<bool> MoveDataBinding(Guid dataId, MtoEntityObjectType dataType, Guid newParentOrganisationUnitId,
            MtoEntityObjectType newParentOrganisationUnitType);
    }
}
