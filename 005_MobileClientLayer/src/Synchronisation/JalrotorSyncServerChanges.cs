/*
 * Converts one page of server-side synchronisation changes into local entity objects for the
 * offline database. The constructor copies the paging data (ChangesId, HasMoreResults) and the
 * delete keys as they are. It maps each add and update list item by item through the static
 * methods of VelrivikApiToEntityMapper. After construction each add and update list is non-null: a
 * missing source list becomes an empty list, so callers can iterate without null checks.
 */
using MobileClientLayer.Helper.Mapper;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using VelrivikApi.Data.DataKeys;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileClientLayer.Synchronisation
{
    /// <summary>
    /// Holds one batch of server changes already in entity form, with one add list and one update
    /// list for each entity kind. The lists are public fields that callers can read or replace
    /// after construction.
    /// </summary>
    public class JalrotorSyncServerChanges
    {
        /// <summary>
        /// Copied unchanged from the source batch, together with HasMoreResults. A caller that
        /// needs to name this batch, or ask for the next one, can read both values here.
        /// </summary>
        public Guid ChangesId;
        /// <summary>
        /// True when the server reported further changes beyond this batch.
        /// </summary>
        public bool HasMoreResults;
        /// <summary>
        /// Assigned by reference, so this field and the source object share one list. Unlike the
        /// add and update lists below, it gets no empty-list fallback and stays null when the
        /// source's list is null.
        /// </summary>
        public List<VelrivikKey> DataToDelete;

        /// <summary>
        /// Add and update lists for the same entity kind hold the same entity type. The constructor
        /// fills each pair with the same mapper method, so an added item and an updated item become
        /// identical entity shapes.
        /// </summary>
        public List<MtoContainer> ContainersToAdd;
        public List<MtoContainer> ContainersToUpdate;
        public List<MtoContainerItem> ContainerItemsToAdd;
        public List<MtoContainerItem> ContainerItemsToUpdate;
        public List<MtoTag> TagsToAdd;
        public List<MtoTag> TagsToUpdate;
        public List<MtoOrganisationUnitUser> UsersToAdd;
        public List<MtoOrganisationUnitUser> UsersToUpdate;
        public List<JalrotorOrganisationUnitGroup> GroupsToAdd;
        public List<JalrotorOrganisationUnitGroup> GroupsToUpdate;
        public List<JalrotorDataTag> DataTagsToAdd;
        public List<JalrotorDataTag> DataTagsToUpdate;
        public List<MtoDataRight> DataRightsToAdd;
        public List<MtoDataRight> DataRightsToUpdate;
        public List<MtoDataBinding> DataBindingsToAdd;
        public List<MtoDataBinding> DataBindingsToUpdate;
        public List<MtoPolicy> PoliciesToAdd;
        public List<MtoPolicy> PoliciesToUpdate;
        public List<MtoCredentialCheck> CredentialChecksToAdd;
        public List<MtoCredentialCheck> CredentialChecksToUpdate;
        public List<JalrotorOption> OptionsToAdd;
        public List<JalrotorOption> OptionsToUpdate;
        public List<MtoRole> RolesToAdd;
        public List<MtoRole> RolesToUpdate;
        public List<MtoDataImage> DataImagesToAdd;
        public List<MtoDataImage> DataImagesToUpdate;
        public List<MtoApplication> ApplicationsToAdd;
        public List<MtoApplication> ApplicationsToUpdate;
        public List<MtoTemplateGroup> TemplateGroupsToAdd;
        public List<MtoTemplateGroup> TemplateGroupsToUpdate;

        /// <summary>
        /// A null velrivikSyncServerChanges throws NullReferenceException at the first field read. A
        /// partly built object is never returned.
        /// </summary>
        public JalrotorSyncServerChanges(VelrivikApi.Synchronization.VelrivikSyncServerChanges velrivikSyncServerChanges)
        {
            this.ChangesId = velrivikSyncServerChanges.ChangesId;
            this.HasMoreResults = velrivikSyncServerChanges.HasMoreResults;
            this.DataToDelete = velrivikSyncServerChanges.DataToDelete;
            // ToList runs the mapper eagerly, so an exception from MapContainer surfaces here in
            // the constructor rather than on later enumeration. The result is a new list in source
            // order: three source containers give a three-element list, and a null source list
            // gives an empty one.
            this.ContainersToAdd = velrivikSyncServerChanges.ContainersToAdd?.Select(VelrivikApiToEntityMapper.MapContainer)?.ToList() ?? new List<MtoContainer>();
            this.ContainersToUpdate = velrivikSyncServerChanges.ContainersToUpdate?.Select(VelrivikApiToEntityMapper.MapContainer)?.ToList() ?? new List<MtoContainer>();
            // Container items take a second argument, passed here as null for both the add and the
            // update list. They use a lambda because of this extra argument. The other kinds pass
            // a method group.
            this.ContainerItemsToAdd = velrivikSyncServerChanges.ContainerItemsToAdd?.Select(x => VelrivikApiToEntityMapper.MapContainerItem(x, null))?.ToList() ?? new List<MtoContainerItem>();
            this.ContainerItemsToUpdate = velrivikSyncServerChanges.ContainerItemsToUpdate?.Select(x => VelrivikApiToEntityMapper.MapContainerItem(x, null))?.ToList() ?? new List<MtoContainerItem>();
            // The same null-to-empty rule holds here: a null TagsToAdd from the server yields an
            // empty list of zero tags, and an empty source list yields a new empty list as well.
            this.TagsToAdd = velrivikSyncServerChanges.TagsToAdd?.Select(VelrivikApiToEntityMapper.MapTag)?.ToList() ?? new List<MtoTag>();
            this.TagsToUpdate = velrivikSyncServerChanges.TagsToUpdate?.Select(VelrivikApiToEntityMapper.MapTag)?.ToList() ?? new List<MtoTag>();
            this.UsersToAdd = velrivikSyncServerChanges.UsersToAdd?.Select(VelrivikApiToEntityMapper.MapOrganisationUnitUser)?.ToList() ?? new List<MtoOrganisationUnitUser>();
            this.UsersToUpdate = velrivikSyncServerChanges.UsersToUpdate?.Select(VelrivikApiToEntityMapper.MapOrganisationUnitUser)?.ToList() ?? new List<MtoOrganisationUnitUser>();
            this.GroupsToAdd = velrivikSyncServerChanges.GroupsToAdd?.Select(VelrivikApiToEntityMapper.MapOrganisationUnitGroup)?.ToList() ?? new List<JalrotorOrganisationUnitGroup>();
            this.GroupsToUpdate = velrivikSyncServerChanges.GroupsToUpdate?.Select(VelrivikApiToEntityMapper.MapOrganisationUnitGroup)?.ToList() ?? new List<JalrotorOrganisationUnitGroup>();
            this.DataTagsToAdd = velrivikSyncServerChanges.DataTagsToAdd?.Select(VelrivikApiToEntityMapper.MapDataTag)?.ToList() ?? new List<JalrotorDataTag>();
            this.DataTagsToUpdate = velrivikSyncServerChanges.DataTagsToUpdate?.Select(VelrivikApiToEntityMapper.MapDataTag)?.ToList() ?? new List<JalrotorDataTag>();
            this.DataRightsToAdd = velrivikSyncServerChanges.DataRightsToAdd?.Select(VelrivikApiToEntityMapper.MapDataRight)?.ToList() ?? new List<MtoDataRight>();
            this.DataRightsToUpdate = velrivikSyncServerChanges.DataRightsToUpdate?.Select(VelrivikApiToEntityMapper.MapDataRight)?.ToList() ?? new List<MtoDataRight>();
            this.DataBindingsToAdd = velrivikSyncServerChanges.DataBindingsToAdd?.Select(VelrivikApiToEntityMapper.MapDataBinding)?.ToList() ?? new List<MtoDataBinding>();
            this.DataBindingsToUpdate = velrivikSyncServerChanges.DataBindingsToUpdate?.Select(VelrivikApiToEntityMapper.MapDataBinding)?.ToList() ?? new List<MtoDataBinding>();
            this.PoliciesToAdd = velrivikSyncServerChanges.PoliciesToAdd?.Select(VelrivikApiToEntityMapper.MapPolicy)?.ToList() ?? new List<MtoPolicy>();
            this.PoliciesToUpdate = velrivikSyncServerChanges.PoliciesToUpdate?.Select(VelrivikApiToEntityMapper.MapPolicy)?.ToList() ?? new List<MtoPolicy>();
            this.CredentialChecksToAdd = velrivikSyncServerChanges.CredentialChecksToAdd?.Select(VelrivikApiToEntityMapper.MapCredentialCheck)?.ToList() ?? new List<MtoCredentialCheck>();
            this.CredentialChecksToUpdate = velrivikSyncServerChanges.CredentialChecksToUpdate?.Select(VelrivikApiToEntityMapper.MapCredentialCheck)?.ToList() ?? new List<MtoCredentialCheck>();
            // Options use MapJalrotorOption. The other types use a Map method named after the type
            // without the prefix.
            this.OptionsToAdd = velrivikSyncServerChanges.OptionsToAdd?.Select(VelrivikApiToEntityMapper.MapJalrotorOption)?.ToList() ?? new List<JalrotorOption>();
            // The update list is mapped by the same method as the add list just above, so options
            // read from either list have the same shape.
            this.OptionsToUpdate = velrivikSyncServerChanges.OptionsToUpdate?.Select(VelrivikApiToEntityMapper.MapJalrotorOption)?.ToList() ?? new List<JalrotorOption>();
            this.RolesToAdd = velrivikSyncServerChanges.RolesToAdd?.Select(VelrivikApiToEntityMapper.MapRole)?.ToList() ?? new List<MtoRole>();
            this.RolesToUpdate = velrivikSyncServerChanges.RolesToUpdate?.Select(VelrivikApiToEntityMapper.MapRole)?.ToList() ?? new List<MtoRole>();
            this.DataImagesToAdd = velrivikSyncServerChanges.DataImagesToAdd?.Select(VelrivikApiToEntityMapper.MapDataImage)?.ToList() ?? new List<MtoDataImage>();
            this.DataImagesToUpdate = velrivikSyncServerChanges.DataImagesToUpdate?.Select(VelrivikApiToEntityMapper.MapDataImage)?.ToList() ?? new List<MtoDataImage>();
            this.ApplicationsToAdd = velrivikSyncServerChanges.ApplicationsToAdd?.Select(VelrivikApiToEntityMapper.MapApplication)?.ToList() ?? new List<MtoApplication>();
            this.ApplicationsToUpdate = velrivikSyncServerChanges.ApplicationsToUpdate?.Select(VelrivikApiToEntityMapper.MapApplication)?.ToList() ?? new List<MtoApplication>();
            this.TemplateGroupsToAdd = velrivikSyncServerChanges.TemplateGroupsToAdd?.Select(VelrivikApiToEntityMapper.MapTemplateGroup)?.ToList() ?? new List<MtoTemplateGroup>();
            // This is the last list assigned. Every add and update field has been set from its
            // source list or given an empty list by the time the constructor returns.
            this.TemplateGroupsToUpdate = velrivikSyncServerChanges.TemplateGroupsToUpdate?.Select(VelrivikApiToEntityMapper.MapTemplateGroup)?.ToList() ?? new List<MtoTemplateGroup>();
        }
    }
}
