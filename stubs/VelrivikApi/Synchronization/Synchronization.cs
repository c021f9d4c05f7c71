// Stand-in for the sync payloads of the server API client library (namespace VelrivikApi.Synchronization; the library
// is not in the repo and no registry serves it): changes from the server, changes to the server and its answer,
// and migrated keys.
using System;
using System.Collections.Generic;
using VelrivikApi.Data;
using VelrivikApi.Data.DataKeys;
using VelrivikApi.Data.Enums;

namespace VelrivikApi.Synchronization
{
    /// <summary>One page of server changes; the next page is fetched with ChangesId while HasMoreResults.</summary>
    public class VelrivikSyncServerChanges
    {
        public Guid ChangesId { get; set; }
        public bool HasMoreResults { get; set; }
        public List<VelrivikKey> DataToDelete { get; set; }
        public List<VelrivikContainer> ContainersToAdd { get; set; }
        public List<VelrivikContainer> ContainersToUpdate { get; set; }
        public List<VelrivikContainerItem> ContainerItemsToAdd { get; set; }
        public List<VelrivikContainerItem> ContainerItemsToUpdate { get; set; }
        public List<VelrivikTag> TagsToAdd { get; set; }
        public List<VelrivikTag> TagsToUpdate { get; set; }
        public List<VelrivikOrganisationUnitUser> UsersToAdd { get; set; }
        public List<VelrivikOrganisationUnitUser> UsersToUpdate { get; set; }
        public List<VelrivikOrganisationUnitGroup> GroupsToAdd { get; set; }
        public List<VelrivikOrganisationUnitGroup> GroupsToUpdate { get; set; }
        public List<VelrivikDataTag> DataTagsToAdd { get; set; }
        public List<VelrivikDataTag> DataTagsToUpdate { get; set; }
        public List<VelrivikDataRight> DataRightsToAdd { get; set; }
        public List<VelrivikDataRight> DataRightsToUpdate { get; set; }
        public List<VelrivikDataBinding> DataBindingsToAdd { get; set; }
        public List<VelrivikDataBinding> DataBindingsToUpdate { get; set; }
        public List<VelrivikPolicy> PoliciesToAdd { get; set; }
        public List<VelrivikPolicy> PoliciesToUpdate { get; set; }
        public List<VelrivikCredentialCheck> CredentialChecksToAdd { get; set; }
        public List<VelrivikCredentialCheck> CredentialChecksToUpdate { get; set; }
        public List<VelrivikOption> OptionsToAdd { get; set; }
        public List<VelrivikOption> OptionsToUpdate { get; set; }
        public List<VelrivikRole> RolesToAdd { get; set; }
        public List<VelrivikRole> RolesToUpdate { get; set; }
        public List<VelrivikDataImage> DataImagesToAdd { get; set; }
        public List<VelrivikDataImage> DataImagesToUpdate { get; set; }
        public List<VelrivikApplication> ApplicationsToAdd { get; set; }
        public List<VelrivikApplication> ApplicationsToUpdate { get; set; }
        public List<VelrivikTemplateGroup> TemplateGroupsToAdd { get; set; }
        public List<VelrivikTemplateGroup> TemplateGroupsToUpdate { get; set; }
    }

    public class VelrivikSyncToServerArgs
    {
        public List<VelrivikContainer> Containers { get; set; }
        public List<VelrivikTag> Tags { get; set; }
        public List<VelrivikLogbook> LogbookEntries { get; set; }
        /// <summary>Template group to apply to each new data id.</summary>
        public Dictionary<Guid, Guid> TemplateGroupsForNewData { get; set; }
    }

    public class VelrivikSyncToServerResult
    {
        public VelrivikIdMap IdMap { get; set; }
        public VelrivikSyncProtocol Protocol { get; set; }
    }

    /// <summary>Client id → server id of the rows the server stored under a new id, per entity class.</summary>
    public class VelrivikIdMap
    {
        public Dictionary<VelrivikEntityClass, Dictionary<Guid, Guid>> IdMap { get; set; } = new Dictionary<VelrivikEntityClass, Dictionary<Guid, Guid>>();
    }

    /// <summary>The server's result per transaction id of the rows sent.</summary>
    public class VelrivikSyncProtocol
    {
        public Dictionary<Guid, VelrivikTransactionResult> Protocol { get; set; } = new Dictionary<Guid, VelrivikTransactionResult>();
    }

    public class VelrivikTransactionResult
    {
        public VelrivikSyncOperation ExecutedSyncOperation { get; set; }
    }

    public class VelrivikTransactionResultSuccess : VelrivikTransactionResult
    {
    }

    /// <summary>Stored, but the client must fetch the row again.</summary>
    public class VelrivikTransactionResultSuccessRequireResync : VelrivikTransactionResultSuccess
    {
    }

    /// <summary>Not stored; the client keeps this (as JSON) as the row's sync error.</summary>
    public class VelrivikTransactionResultError : VelrivikTransactionResult
    {
        public VelrivikApiExceptionCode ExceptionCode { get; set; }
        public string Message { get; set; }
    }

    public class VelrivikGetMigratedKeysArgs
    {
        public List<Guid> UserIdsWithOldKey { get; set; }
        public List<Guid> RoleIdsWithOldKey { get; set; }
        public List<Guid> GroupIdsWithOldKey { get; set; }
        public List<Guid> ContainerItemIdsWithOldKey { get; set; }
    }

    /// <summary>One page of migrated keys; the next page is fetched with MigratedKeysId while HasMoreResults.</summary>
    public class VelrivikGetMigratedKeysResult
    {
        public bool HasMoreResults { get; set; }
        public Guid MigratedKeysId { get; set; }
        public List<VelrivikGetMigratedDataKeyInstruction> UserKeyInstructions { get; set; }
        public List<VelrivikGetMigratedDataKeyInstruction> RoleKeyInstructions { get; set; }
        public List<VelrivikGetMigratedDataKeyInstruction> GroupKeyInstructions { get; set; }
        public List<VelrivikGetMigratedDataKeyInstruction> ContainerItemKeyInstructions { get; set; }
    }

    /// <summary>
    /// The new key of one data row: DecryptionInstruction holds it encrypted for the user or one of the user's roles
    /// (the user key manager decrypts it); PublicKey is set for an asymmetric key and null for a symmetric one.
    /// </summary>
    public class VelrivikGetMigratedDataKeyInstruction
    {
        public Guid DataId { get; set; }
        public byte[] PublicKey { get; set; }
        public VelrivikDecryptionInstruction DecryptionInstruction { get; set; }
    }
}
