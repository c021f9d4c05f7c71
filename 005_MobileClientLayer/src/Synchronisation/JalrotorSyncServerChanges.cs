using MobileClientLayer.Helper.Mapper;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using VelrivikApi.Data.DataKeys;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileClientLayer.Synchronisation
{
    /// <summary>
    /// Local-entity form of one batch of server changes. Every add and update list is non-null once
    /// constructed, so callers can iterate them without null checks. DataToDelete is the exception.
    /// </summary>
    public class JalrotorSyncServerChanges
    {
        /// <summary>
        /// Copied unchanged from the server batch, so it can be matched back to that batch.
        /// </summary>
        public Guid ChangesId;
        /// <summary>
        /// Copied unchanged. When true, the server holds further changes beyond this batch.
        /// </summary>
        public bool HasMoreResults;
        public List<VelrivikKey> DataToDelete;

        public List<JalrotorContainer> ContainersToAdd;
        public List<JalrotorContainer> ContainersToUpdate;
        public List<JalrotorContainerItem> ContainerItemsToAdd;
        public List<JalrotorContainerItem> ContainerItemsToUpdate;
        public List<JalrotorTag> TagsToAdd;
        public List<JalrotorTag> TagsToUpdate;
        public List<JalrotorOrganisationUnitUser> UsersToAdd;
        public List<JalrotorOrganisationUnitUser> UsersToUpdate;
        public List<JalrotorOrganisationUnitGroup> GroupsToAdd;
        public List<JalrotorOrganisationUnitGroup> GroupsToUpdate;
        public List<JalrotorDataTag> DataTagsToAdd;
        public List<JalrotorDataTag> DataTagsToUpdate;
        public List<JalrotorDataRight> DataRightsToAdd;
        public List<JalrotorDataRight> DataRightsToUpdate;
        public List<JalrotorDataBinding> DataBindingsToAdd;
        public List<JalrotorDataBinding> DataBindingsToUpdate;
        public List<JalrotorPolicy> PoliciesToAdd;
        public List<JalrotorPolicy> PoliciesToUpdate;
        public List<JalrotorCredentialCheck> CredentialChecksToAdd;
        public List<JalrotorCredentialCheck> CredentialChecksToUpdate;
        public List<JalrotorOption> OptionsToAdd;
        public List<JalrotorOption> OptionsToUpdate;
        public List<JalrotorRole> RolesToAdd;
        public List<JalrotorRole> RolesToUpdate;
        public List<JalrotorDataImage> DataImagesToAdd;
        public List<JalrotorDataImage> DataImagesToUpdate;
        public List<JalrotorApplication> ApplicationsToAdd;
        public List<JalrotorApplication> ApplicationsToUpdate;
        public List<JalrotorTemplateGroup> TemplateGroupsToAdd;
        public List<JalrotorTemplateGroup> TemplateGroupsToUpdate;

        /// <summary>
        /// A null velrivikSyncServerChanges throws NullReferenceException at the first field read. A
        /// partly built object is never returned.
        /// </summary>
        public JalrotorSyncServerChanges(VelrivikApi.Synchronization.VelrivikSyncServerChanges velrivikSyncServerChanges)
        {
            this.ChangesId = velrivikSyncServerChanges.ChangesId;
            this.HasMoreResults = velrivikSyncServerChanges.HasMoreResults;
            // This is the same list instance as the source, not a copy, and it stays null when the
            // source is null. Changes made through either object show in the other.
            this.DataToDelete = velrivikSyncServerChanges.DataToDelete;
            // This pattern repeats for every list below. When the source list is null, ?.
            // short-circuits and ?? supplies an empty list. ToList maps every element now, so an
            // exception from a mapper surfaces here in the constructor rather than at later
            // enumeration. The result is a new list, so later edits do not touch the server
            // object's lists. For example, a source with 3 containers gives 3 mapped entities, and
            // a null source gives 0.
            this.ContainersToAdd = velrivikSyncServerChanges.ContainersToAdd?.Select(VelrivikApiToEntityMapper.MapContainer)?.ToList() ?? new List<JalrotorContainer>();
            this.ContainersToUpdate = velrivikSyncServerChanges.ContainersToUpdate?.Select(VelrivikApiToEntityMapper.MapContainer)?.ToList() ?? new List<JalrotorContainer>();
            // MapContainerItem takes a second argument, and null is passed for it on both the add
            // and update paths. Keep the two paths consistent if that argument changes.
            this.ContainerItemsToAdd = velrivikSyncServerChanges.ContainerItemsToAdd?.Select(x => VelrivikApiToEntityMapper.MapContainerItem(x, null))?.ToList() ?? new List<JalrotorContainerItem>();
            this.ContainerItemsToUpdate = velrivikSyncServerChanges.ContainerItemsToUpdate?.Select(x => VelrivikApiToEntityMapper.MapContainerItem(x, null))?.ToList() ?? new List<JalrotorContainerItem>();
            this.TagsToAdd = velrivikSyncServerChanges.TagsToAdd?.Select(VelrivikApiToEntityMapper.MapTag)?.ToList() ?? new List<JalrotorTag>();
            this.TagsToUpdate = velrivikSyncServerChanges.TagsToUpdate?.Select(VelrivikApiToEntityMapper.MapTag)?.ToList() ?? new List<JalrotorTag>();
            this.UsersToAdd = velrivikSyncServerChanges.UsersToAdd?.Select(VelrivikApiToEntityMapper.MapOrganisationUnitUser)?.ToList() ?? new List<JalrotorOrganisationUnitUser>();
            this.UsersToUpdate = velrivikSyncServerChanges.UsersToUpdate?.Select(VelrivikApiToEntityMapper.MapOrganisationUnitUser)?.ToList() ?? new List<JalrotorOrganisationUnitUser>();
            this.GroupsToAdd = velrivikSyncServerChanges.GroupsToAdd?.Select(VelrivikApiToEntityMapper.MapOrganisationUnitGroup)?.ToList() ?? new List<JalrotorOrganisationUnitGroup>();
            this.GroupsToUpdate = velrivikSyncServerChanges.GroupsToUpdate?.Select(VelrivikApiToEntityMapper.MapOrganisationUnitGroup)?.ToList() ?? new List<JalrotorOrganisationUnitGroup>();
            this.DataTagsToAdd = velrivikSyncServerChanges.DataTagsToAdd?.Select(VelrivikApiToEntityMapper.MapDataTag)?.ToList() ?? new List<JalrotorDataTag>();
            this.DataTagsToUpdate = velrivikSyncServerChanges.DataTagsToUpdate?.Select(VelrivikApiToEntityMapper.MapDataTag)?.ToList() ?? new List<JalrotorDataTag>();
            this.DataRightsToAdd = velrivikSyncServerChanges.DataRightsToAdd?.Select(VelrivikApiToEntityMapper.MapDataRight)?.ToList() ?? new List<JalrotorDataRight>();
            this.DataRightsToUpdate = velrivikSyncServerChanges.DataRightsToUpdate?.Select(VelrivikApiToEntityMapper.MapDataRight)?.ToList() ?? new List<JalrotorDataRight>();
            this.DataBindingsToAdd = velrivikSyncServerChanges.DataBindingsToAdd?.Select(VelrivikApiToEntityMapper.MapDataBinding)?.ToList() ?? new List<JalrotorDataBinding>();
            this.DataBindingsToUpdate = velrivikSyncServerChanges.DataBindingsToUpdate?.Select(VelrivikApiToEntityMapper.MapDataBinding)?.ToList() ?? new List<JalrotorDataBinding>();
            this.PoliciesToAdd = velrivikSyncServerChanges.PoliciesToAdd?.Select(VelrivikApiToEntityMapper.MapPolicy)?.ToList() ?? new List<JalrotorPolicy>();
            this.PoliciesToUpdate = velrivikSyncServerChanges.PoliciesToUpdate?.Select(VelrivikApiToEntityMapper.MapPolicy)?.ToList() ?? new List<JalrotorPolicy>();
            this.CredentialChecksToAdd = velrivikSyncServerChanges.CredentialChecksToAdd?.Select(VelrivikApiToEntityMapper.MapCredentialCheck)?.ToList() ?? new List<JalrotorCredentialCheck>();
            this.CredentialChecksToUpdate = velrivikSyncServerChanges.CredentialChecksToUpdate?.Select(VelrivikApiToEntityMapper.MapCredentialCheck)?.ToList() ?? new List<JalrotorCredentialCheck>();
            // Options use MapJalrotorOption. The other types use a Map method named after the type
            // without the prefix.
            this.OptionsToAdd = velrivikSyncServerChanges.OptionsToAdd?.Select(VelrivikApiToEntityMapper.MapJalrotorOption)?.ToList() ?? new List<JalrotorOption>();
            this.OptionsToUpdate = velrivikSyncServerChanges.OptionsToUpdate?.Select(VelrivikApiToEntityMapper.MapJalrotorOption)?.ToList() ?? new List<JalrotorOption>();
            this.RolesToAdd = velrivikSyncServerChanges.RolesToAdd?.Select(VelrivikApiToEntityMapper.MapRole)?.ToList() ?? new List<JalrotorRole>();
            this.RolesToUpdate = velrivikSyncServerChanges.RolesToUpdate?.Select(VelrivikApiToEntityMapper.MapRole)?.ToList() ?? new List<JalrotorRole>();
            this.DataImagesToAdd = velrivikSyncServerChanges.DataImagesToAdd?.Select(VelrivikApiToEntityMapper.MapDataImage)?.ToList() ?? new List<JalrotorDataImage>();
            this.DataImagesToUpdate = velrivikSyncServerChanges.DataImagesToUpdate?.Select(VelrivikApiToEntityMapper.MapDataImage)?.ToList() ?? new List<JalrotorDataImage>();
            this.ApplicationsToAdd = velrivikSyncServerChanges.ApplicationsToAdd?.Select(VelrivikApiToEntityMapper.MapApplication)?.ToList() ?? new List<JalrotorApplication>();
            this.ApplicationsToUpdate = velrivikSyncServerChanges.ApplicationsToUpdate?.Select(VelrivikApiToEntityMapper.MapApplication)?.ToList() ?? new List<JalrotorApplication>();
            this.TemplateGroupsToAdd = velrivikSyncServerChanges.TemplateGroupsToAdd?.Select(VelrivikApiToEntityMapper.MapTemplateGroup)?.ToList() ?? new List<JalrotorTemplateGroup>();
            this.TemplateGroupsToUpdate = velrivikSyncServerChanges.TemplateGroupsToUpdate?.Select(VelrivikApiToEntityMapper.MapTemplateGroup)?.ToList() ?? new List<JalrotorTemplateGroup>();
        }
    }
}
