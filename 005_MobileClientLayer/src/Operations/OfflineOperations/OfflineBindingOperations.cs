using MobileClientLayer.Operations.Interfaces;
using AlleRo;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineBindingOperations : OfflineBaseOperations, IBindingOperations
    {
        public OfflineBindingOperations(OfflineOperations operations) : base(operations)
        {
        }

        /// <summary>
        /// Each Task.Run opens and disposes its own data access, so the returned sequence should be
        /// materialised before disposal.
        /// </summary>
        public Task<IEnumerable<JalrotorDataBinding>> GetDataBindingsByData(Guid dataId, JalrotorEntityObjectType? parentType = null)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.BindingManager.GetDataBindingByData(dataId, parentType);
                }
            });
        }

        public Task<IEnumerable<JalrotorDataBinding>> GetDataBindingsByParent(Guid parentId, JalrotorEntityObjectType? childType = null)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.BindingManager.GetDataBindingByParent(parentId, childType);
                }
            });
        }

        public Task<bool> MoveDataBinding(Guid dataId, JalrotorEntityObjectType dataType, Guid newParentOrganisationUnitId, JalrotorEntityObjectType newParentOrganisationUnitType)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    // No change is made if the item is already bound to the target parent.
                    if (!userDataAccess.BindingManager.GetDataBindingByData(dataId, newParentOrganisationUnitType).Any(b => b.ParentDataId == newParentOrganisationUnitId))
                    {
                        // Removes the user-to-organisation-unit binding whatever dataType is, then
                        // adds the new one; the result is always true.
                        userDataAccess.BindingManager.RemoveDataBinding(dataId, JalrotorEntityObjectType.User, JalrotorEntityObjectType.OrganisationUnit);
                        userDataAccess.BindingManager.AddDataBinding(dataId, dataType, newParentOrganisationUnitId, newParentOrganisationUnitType);
                    }
                }


                return true;
            });
        }
    }
}
