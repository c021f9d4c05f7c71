using AlleRo;

using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.UserContext;

using OfflineAccessDataLayer.Database.DataAccess;

using System;

using System.Collections.Generic;
using System.Linq;
using OfflineAccessDataLayer.Database.MtoEntity;
using JalrotorContext = OfflineAccessDataLayer.UserContext.UserContext;

namespace OfflineAccessDataLayer.Manager
{
    /// <summary>
    /// Contains basic functionality for binding parameters to data.
    /// </summary>
    public partial class BindingManager : BaseManager
    {
        public BindingManager(Repository repository, JalrotorContext userContext) : base(repository, userContext)
        {

        }

        /// <summary>
        /// Creates data binding between a specified data entity (JalrotorDataBase) with a specified Id  and add organisation unit (Group/User with id) to the binding.
        /// </summary>
        /// <param name="dataId">Id of the data to which the organisation unit should be bind. </param>
        /// <param name="dataType">Typename of the data to which the organisation unit should be bind.</param>
        /// <param name="organisationUnitId">Id of the organisation unit to be added.</param>
        public void AddOrganisationUnitDataBinding(Guid dataId, MtoEntityObjectType dataType, Guid organisationUnitId)
        {

            // Groups are searched before users, so an id present in both tables binds as the
            // group. The base type lets either result go through one path.
            JalrotorOrganisationUnit organisationUnit = DataRepository.GetSingleOrDefault<JalrotorOrganisationUnitGroup>(g => g.Id == organisationUnitId);

            if (organisationUnit == null)
            {
                organisationUnit = DataRepository.GetSingleOrDefault<MtoOrganisationUnitUser>(u => u.Id == organisationUnitId);
            }

            // An unknown id returns silently: no binding is created and no exception is thrown, so
            // callers cannot tell a miss from a success.
            if (organisationUnit == null)
            {
                // OrganisationUnit could not be found
                return;
            }

            // The parent type comes from the unit that was found, not from the caller, so callers
            // need not know whether the id names a group or a user.
            AddDataBinding(dataId, dataType, organisationUnit.Id, organisationUnit.DataType());
        }

        /// <summary>
        /// Binds the data to the parent like AddDataBindingNoRightCheck. A parent other than the current user is a
        /// shared unit: as in AddMtoContainer, the current user needs the append right on it
        /// (InsufficientRightsException otherwise).
        /// </summary>
        public void AddDataBinding(Guid dataId, MtoEntityObjectType dataType, Guid parentId, MtoEntityObjectType parentType)
        {
            if (parentId != UserContext.UserId)
            {
                using (var rightManager = RightManager)
                {
                    rightManager.VerifyObjectRight(parentId, Rights.RightAppend);
                }
            }
            AddDataBindingNoRightCheck(dataId, dataType, parentId, parentType);
        }

        /// <summary>
        /// Creates data binding between a specified data entity with specified id and specified data entity with specified id.
        /// </summary>
        /// <param name="dataId">Id of the data to which the data with the given id should be bound.</param>
        /// <param name="dataType">Type of the data entity with Id dataId.</param>
        /// <param name="parentId">Id of the data entity to which the entity with Id dataId should be bind.</param>
        /// <param name="parentType">Type of the data entity with id parentId.</param>
        public void AddDataBindingNoRightCheck(System.Guid dataId, MtoEntityObjectType dataType, System.Guid parentId, MtoEntityObjectType parentType)
        {
            // Nothing here looks for an existing binding, so calling twice with the same pair adds
            // a second one.
            var binding = new MtoDataBinding()
            {
                DataId = dataId,
                DataType = dataType,
                ParentDataId = parentId,
                ParentDataType = parentType,
                EntityState = MtoEntityState.Added
            };
            this.DataRepository.Add(binding);
        }

        /// <summary>
        /// Gets all bindings with specified data id, including their parent data.
        /// </summary>
        /// <param name="dataId">Id to which the method searches for bindings. (Any binding is returned where <paramref name="dataId"/> matches the Data property)</param>
        /// <returns></returns>
        public List<MtoDataBinding> GetParentBindingsByDataId(Guid dataId)
        {
            // Only this getter loads ParentData. Results from the others have that navigation
            // unloaded.
            List<MtoDataBinding> bindings = this.DataRepository.Get<MtoDataBinding>(b => b.DataId == dataId, NavigationProperties<MtoDataBinding>.With(b => b.ParentData));

            return bindings;
        }

        /// <summary>
        /// Gets all JalrotorDataBindings subscribed to the specified data. A filter can be applied.
        /// </summary>
        /// <param name="dataId">Id of the data.</param>
        /// <param name="parentType">Parent type of the data.</param>
        /// <returns></returns>
        public IEnumerable<MtoDataBinding> GetDataBindingByData(Guid dataId, MtoEntityObjectType? parentType = null)
        {
            // A null parentType disables the type filter and returns every binding of the data.
            return this.DataRepository.GetList<MtoDataBinding>(b => b.DataId == dataId && (parentType == null || b.ParentDataType == parentType));
        }

        /// <summary>
        /// Gets all JalrotorDataBindings subscribed to the specified parent. A filter can be applied.
        /// </summary>
        /// <param name="parentId">PArent of the data.</param>
        /// <param name="childType">Type of the data.</param>
        /// <returns></returns>
        public IEnumerable<MtoDataBinding> GetDataBindingByParent(Guid parentId, MtoEntityObjectType? childType = null)
        {
            // A null childType returns all children of the parent, whatever their type.
            return this.DataRepository.GetList<MtoDataBinding>(b => b.ParentDataId == parentId && (childType == null || b.DataType == childType));
        }

        /// <summary>
        /// Removes the data bindings between the data with the id specified with <paramref name="dataId"/> and the entities with the types contained in the <paramref name="parentObjectTypes"/>
        /// array.
        /// </summary>
        /// <param name="dataId">Id of a entity that was bound to another entity.</param>
        /// <param name="parentObjectTypes">Type of the bound entity.</param>
        public void RemoveDataBinding(Guid dataId, params MtoEntityObjectType[] parentObjectTypes)
        {
            // With no parentObjectTypes, Contains never matches, so nothing is removed. An empty
            // params array does not mean "all types".
            var bindingsToDelete = this.DataRepository.Get<MtoDataBinding>(b => b.DataId == dataId && parentObjectTypes.Contains(b.ParentDataType)).ToList();
            // Delete is skipped when nothing matches.
            if (bindingsToDelete.Any())
            {
                this.DataRepository.Delete(bindingsToDelete);
            }
        }
        /// <summary>
        /// Gets the bindings with data id.
        /// </summary>
        /// <param name="id">Either the id of the child or the parent.</param>
        /// <returns></returns>
        internal List<MtoDataBinding> GetAllBindingsWithDataId(Guid id)
        {
            // Matches the id on either side, so a binding is returned once even if the id is both
            // parent and child.
            return this.DataRepository.Get<MtoDataBinding>(b => b.ParentDataId == id || b.DataId == id);
        }
    }
}
