/*
 * Reads and moves data bindings in the local offline store. Each method runs its manager call on
 * the thread pool with its own UserDataAccess, which is disposed inside the task when the call
 * returns.
 */
using MobileClientLayer.Operations.Interfaces;
using AlleRo;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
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
        /// Returns the bindings of one data item, optionally limited to one parent type. A null
        /// parentType is passed on to the manager as it is.
        /// </summary>
        public Task<IEnumerable<MtoDataBinding>> GetDataBindingsByData(Guid dataId, MtoEntityObjectType? parentType = null)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.BindingManager.GetDataBindingByData(dataId, parentType);
                }
            });
        }

        public Task<IEnumerable<MtoDataBinding>> GetDataBindingsByParent(Guid parentId, MtoEntityObjectType? childType = null)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.BindingManager.GetDataBindingByParent(parentId, childType);
                }
            });
        }

        public Task<bool> MoveDataBinding(Guid dataId, MtoEntityObjectType dataType, Guid newParentOrganisationUnitId, MtoEntityObjectType newParentOrganisationUnitType)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    // Looks for a binding of the new parent type that already points to
                    // newParentOrganisationUnitId. If one exists, nothing is changed.
                    if (!userDataAccess.BindingManager.GetDataBindingByData(dataId, newParentOrganisationUnitType).Any(b => b.ParentDataId == newParentOrganisationUnitId))
                    {
                        // The removal always uses the User and OrganisationUnit types, whatever
                        // dataType is. It runs before the new binding is added.
                        userDataAccess.BindingManager.RemoveDataBinding(dataId, MtoEntityObjectType.User, MtoEntityObjectType.OrganisationUnit);
                        userDataAccess.BindingManager.AddDataBinding(dataId, dataType, newParentOrganisationUnitId, newParentOrganisationUnitType);
                    }
                }


                // Returns true in every case that completes, including when the binding already
                // existed. Exceptions surface as a faulted task.
                return true;
            });
        }
    }
}
