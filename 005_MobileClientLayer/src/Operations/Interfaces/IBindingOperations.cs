using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlleRo;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace MobileClientLayer.Operations.Interfaces
{
    /// <summary>
    /// Reads and moves links between data and organisation units; a null type filter means any
    /// type.
    /// </summary>
    public interface IBindingOperations
    {
        Task<IEnumerable<JalrotorDataBinding>> GetDataBindingsByData(Guid dataId,
            JalrotorEntityObjectType? parentType = null);

        Task<IEnumerable<JalrotorDataBinding>> GetDataBindingsByParent(Guid parentId,
            JalrotorEntityObjectType? childType = null);

        Task<bool> MoveDataBinding(Guid dataId, JalrotorEntityObjectType dataType, Guid newParentOrganisationUnitId,
            JalrotorEntityObjectType newParentOrganisationUnitType);
    }
}
