/*
 * Pulls server-side changes into the local offline repository and then tells the rest of the
 * client what changed. DoSyncFromServer builds two key lists from the local data: one with every
 * queried entity and one filtered to entities flagged RequireResync. Each key carries an id,
 * timestamp and revision. It sends both lists to the server and applies the returned result page
 * by page through ProcessSyncChange, which deletes, adds and updates entities and records each
 * change in one shared SyncFromServerProtocol. Afterwards the protocol feeds the Windows-only
 * global credential store and, when distribution is requested, the ChangedItems broadcast for
 * tags, containers and organisation units. The last offline sync time is then stored, and a
 * "ContainerOrItemsChanged" trigger is fired even when the pass throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MobileClientLayer.Events;
using AlleRo;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.Context.GlobalDatabase;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Manager;
using VelrivikApi.Data.DataKeys;
using VelrivikApi.Data.Enums;
using VelrivikApi.Synchronization;

namespace MobileClientLayer.Synchronisation
{
    /// <summary>
    /// Runs download passes; the only instance state is the session data access, so the repository
    /// and protocol exist only for the duration of one DoSyncFromServer call.
    /// </summary>
    public class SyncFromServer
    {
        /// <summary>
        /// Session gateway used for the online sync calls, the offline repository, image files, the
        /// user profile, exception handling and the change distributor.
        /// </summary>
        private readonly MobileClientLayer.Session.DataAccess _dataAccess;

        public SyncFromServer(MobileClientLayer.Session.DataAccess dataAccess)
        {
            _dataAccess = dataAccess;
        }

        private void DoGarbageCollection()
        {
            GC.Collect();
        }

        /// <summary>
        /// Requests the page that follows currentChangesToProcess by its ChangesId and applies it
        /// to the same repository and protocol, so the protocol accumulates changes across pages. A
        /// null response returns null, which ends the caller's loop; otherwise the new wrapper is
        /// returned and its HasMoreResults decides whether another page is fetched.
        /// </summary>
        private async Task<JalrotorSyncServerChanges> GetAndProcessNextChanges(Repository repo, JalrotorSyncServerChanges currentChangesToProcess, SyncFromServerProtocol protocol)
        {
            DoGarbageCollection(); // free space from previous result set
            // out of memory exception while loading data workaround fix
            var nextChanges = await _dataAccess.OnlineOperations.SyncOperations.GetNextChanges(currentChangesToProcess.ChangesId);

            if (nextChanges == null)
                return null;

            // Reassigning the parameter is local only; the caller gets the new page through the
            // return value.
            currentChangesToProcess = new JalrotorSyncServerChanges(nextChanges);

            await ProcessSyncChange(repo, currentChangesToProcess, protocol);
            return currentChangesToProcess;
        }

        public async Task DoSyncFromServer(SyncFromServerArgs args)
        {
            try
            {

                // The user access is disposed when this block ends, and both repo and the
                // ContainerManager used inside the loader below come from it, so distribution has
                // to stay inside the block.
                using (var userAccess = _dataAccess.OfflineOperations.UserDataAccess)
                {
                    var repo = userAccess.Repository;

                    // First key set: each query passes no filter (false turns into a null
                    // predicate), and every key carries id, timestamp and revision so the server
                    // can compare its data with the client's copy.
                    var containerKeys = GetIds<MtoContainer>(repo, VelrivikEntityClass.JalrotorContainer, false);
                    var containerItemKeys = GetIds<MtoContainerItem>(repo, VelrivikEntityClass.JalrotorContainerItem, false);
                    var groupKeys = GetIds<JalrotorOrganisationUnitGroup>(repo, VelrivikEntityClass.JalrotorOrganisationUnitGroup, false);
                    var userKeys = GetIds<MtoOrganisationUnitUser>(repo, VelrivikEntityClass.JalrotorOrganisationUnitUser, false);
                    var tagKeys = GetIds<MtoTag>(repo, VelrivikEntityClass.JalrotorTag, false);
                    var policyKeys = GetIds<MtoPolicy>(repo, VelrivikEntityClass.JalrotorPolicy, false);
                    var optionKeys = GetIds<JalrotorOption>(repo, VelrivikEntityClass.JalrotorOption, false);
                    var roleKeys = GetIds<MtoRole>(repo, VelrivikEntityClass.JalrotorRole, false);
                    var dataTagKeys = GetIds<JalrotorDataTag>(repo, VelrivikEntityClass.JalrotorDataTag, false);
                    var dataImageKeys = GetIds<MtoDataImage>(repo, VelrivikEntityClass.JalrotorDataImage, false);
                    var appKeys = GetIds<MtoApplication>(repo, VelrivikEntityClass.JalrotorApplication, false);
                    var dataBindingKeys = GetDataBindingIds(repo, false);
                    var dataRightKeys = GetDataRightIds(repo, false);
                    var credentialCheckKeys = GetCredentialCheckIds(repo, false);
                    var templateGroupKeys = GetIds<MtoTemplateGroup>(repo, VelrivikEntityClass.JalrotorTemplateGroup, false);

                    // Combined description of the local state, sent as the first argument to the
                    // server.
                    var keys = new List<VelrivikKey>();
                    keys.AddRange(containerKeys);
                    keys.AddRange(containerItemKeys);
                    keys.AddRange(groupKeys);
                    keys.AddRange(userKeys);
                    keys.AddRange(tagKeys);
                    keys.AddRange(policyKeys);
                    keys.AddRange(optionKeys);
                    keys.AddRange(roleKeys);
                    keys.AddRange(dataBindingKeys);
                    keys.AddRange(dataRightKeys);
                    keys.AddRange(dataTagKeys);
                    keys.AddRange(credentialCheckKeys);
                    keys.AddRange(dataImageKeys);
                    keys.AddRange(appKeys);
                    keys.AddRange(templateGroupKeys);

                    // Second key set: the same entity classes, but limited to rows whose
                    // RequireResync flag is set.
                    var containerKeys_ = GetIds<MtoContainer>(repo, VelrivikEntityClass.JalrotorContainer, true);
                    var containerItemKeys_ = GetIds<MtoContainerItem>(repo, VelrivikEntityClass.JalrotorContainerItem, true);
                    var groupKeys_ = GetIds<JalrotorOrganisationUnitGroup>(repo, VelrivikEntityClass.JalrotorOrganisationUnitGroup, true);
                    var userKeys_ = GetIds<MtoOrganisationUnitUser>(repo, VelrivikEntityClass.JalrotorOrganisationUnitUser, true);
                    var tagKeys_ = GetIds<MtoTag>(repo, VelrivikEntityClass.JalrotorTag, true);
                    var policyKeys_ = GetIds<MtoPolicy>(repo, VelrivikEntityClass.JalrotorPolicy, true);
                    var optionKeys_ = GetIds<JalrotorOption>(repo, VelrivikEntityClass.JalrotorOption, true);
                    var roleKeys_ = GetIds<MtoRole>(repo, VelrivikEntityClass.JalrotorRole, true);
                    var dataTagKeys_ = GetIds<JalrotorDataTag>(repo, VelrivikEntityClass.JalrotorDataTag, true);
                    var dataImageKeys_ = GetIds<MtoDataImage>(repo, VelrivikEntityClass.JalrotorDataImage, true);
                    var appKeys_ = GetIds<MtoApplication>(repo, VelrivikEntityClass.JalrotorApplication, true);
                    var dataBindingKeys_ = GetDataBindingIds(repo, true);
                    var dataRightKeys_ = GetDataRightIds(repo, true);
                    var credentialCheckKeys_ = GetCredentialCheckIds(repo, true);
                    var templateGroupKeys_ = GetIds<MtoTemplateGroup>(repo, VelrivikEntityClass.JalrotorTemplateGroup, true);

                    var backKeys = new List<VelrivikKey>();
                    backKeys.AddRange(containerKeys_);
                    backKeys.AddRange(containerItemKeys_);
                    backKeys.AddRange(groupKeys_);
                    backKeys.AddRange(userKeys_);
                    backKeys.AddRange(tagKeys_);
                    backKeys.AddRange(policyKeys_);
                    backKeys.AddRange(optionKeys_);
                    backKeys.AddRange(roleKeys_);
                    backKeys.AddRange(dataBindingKeys_);
                    backKeys.AddRange(dataRightKeys_);
                    backKeys.AddRange(dataTagKeys_);
                    backKeys.AddRange(credentialCheckKeys_);
                    backKeys.AddRange(dataImageKeys_);
                    backKeys.AddRange(appKeys_);              
                    backKeys.AddRange(templateGroupKeys_);

                    // One protocol for the whole pass, shared by every page. Enabled mirrors
                    // DistributeChanges, and UpdateGlobalCredentialStore uses it to choose between
                    // an incremental update and a full rebuild.
                    var protocol = new SyncFromServerProtocol();
                    protocol.Enabled = args.DistributeChanges;


                    // Taken before the first server call, so LastOfflineSyncUtc records when the
                    // download started, not when it finished.
                    var startTime = DateTime.UtcNow;

                    // ConfigureAwait(false) lets the rest of this method resume on a thread-pool
                    // thread. Nothing that follows may depend on the calling context.
                    // A sync of all changes asks the server to send every stored record again.
                    var changes = await _dataAccess.OnlineOperations.SyncOperations.GetChangesFromServer(keys, args.SyncAllChanges ? keys : backKeys).ConfigureAwait(false);

                    // The first page is applied here; any further pages are applied by the loop
                    // below.
                    var currentChangesToProcess = new JalrotorSyncServerChanges(changes);
                    await ProcessSyncChange(repo, currentChangesToProcess, protocol);

                    // Continues while the server reports more results; a null page from
                    // GetAndProcessNextChanges also ends the loop.
                    while (currentChangesToProcess != null && currentChangesToProcess.HasMoreResults)
                        currentChangesToProcess = await GetAndProcessNextChanges(repo, currentChangesToProcess, protocol);

                    // Runs only on Windows devices. A failure is passed to HandleException and
                    // does not abort the pass, so the profile timestamp is still written.
                    if (GlobalDbContextFactory.Instance.DeviceIdentifier==DeviceType.Windows)
                    {
                        try
                        {
                            UpdateGlobalCredentialStore(protocol, repo);
                        }
                        catch (Exception e)
                        {
                            _dataAccess.HandleException(e,"UpdateGlobalCredentialStore");
                        }
                    }

                    // Inform all applications about changes
                    if (args.DistributeChanges)
                    {
                        // Comes from the preceding upload step; when DistributeChanges is true,
                        // args.SyncToServerResult is dereferenced, so it must not be null.
                        var idMap = args.SyncToServerResult.IdMap; 
                        // Bindings whose data or parent side has one of these object types are
                        // treated as a change to the container with that id.
                        var containerTypes = new List<MtoEntityObjectType> {MtoEntityObjectType.Container, MtoEntityObjectType.ContainerItem, MtoEntityObjectType.Normal};
                        var deletedContainers = protocol.GetDeleted<MtoContainer>().ToList();
                        var containersAdded = protocol.GetAdded<MtoContainer>().Select(x => x.Id).ToList();
                        var containersUpdated = protocol.GetUpdated<MtoContainer>().Select(x => x.Id).ToList();
                        // A changed container item marks its parent container as changed, even
                        // when the container row itself was not touched.
                        var containersChanged = protocol.GetChangedAsList<MtoContainerItem>().Select(x => x.ContainerId).ToList();
                        var dataBindingsChanged = protocol.GetChangedAsList<MtoDataBinding>().Where(x => containerTypes.Contains(x.DataType)).Select(x => x.DataId).ToList();
                        var parentDataBindingsChanged = protocol.GetChangedAsList<MtoDataBinding>().Where(x => containerTypes.Contains(x.ParentDataType)).Select(x => x.ParentDataId).ToList();
                        var tagsChanged = protocol.GetChangedAsList<JalrotorDataTag>().Select(x => x.DataId).ToList(); 

                        // Merges every touched id, then removes added and deleted ids, so each
                        // container is reported in only one category. Example: container A is
                        // updated, and container B is added together with a new item.
                        // containersChanged then holds B, and Except(containersAdded) removes it,
                        // so A is reported as updated and B only as added.
                        var allContainerIds = containersUpdated.Concat(containersChanged)
                            .Concat(dataBindingsChanged).Concat(parentDataBindingsChanged).Concat(tagsChanged).Distinct().ToList();
                        allContainerIds = allContainerIds.Except(containersAdded).ToList();
                        allContainerIds = allContainerIds.Except(deletedContainers.Select(x => x.Id).ToList()).ToList();

                        // Tag changes are passed on straight from the protocol, without reloading
                        // them from the repository.
                        var tagInfo = protocol.GetChangedItems<MtoTag>();
                        // Reloads added and updated containers through the ContainerManager after
                        // all pages have been applied, so listeners receive the stored state
                        // rather than the raw server payload; deleted containers come from the
                        // protocol because they are already gone locally.
                        var containerInfo = this.LoadChanges(guids =>
                        {
                            using (var containerManager = userAccess.ContainerManager)
                            {
                                return containerManager.GetContainerList(repo.Query<MtoContainer>().Where(x => guids.Contains(x.Id)), true);
                            }
                        }, containersAdded, allContainerIds, deletedContainers);
                        // For organisation units, only the data side of a binding counts; unit
                        // updates and binding changes are merged, then added and deleted ids are
                        // removed as for containers.
                        var organisationUnitTypes = new List<MtoEntityObjectType> {MtoEntityObjectType.OrganisationUnit, MtoEntityObjectType.OrganisationUnitUser };
                        var ou_added = protocol.GetAdded<JalrotorOrganisationUnit>().ToList();
                        var ou_deleted= protocol.GetDeleted<JalrotorOrganisationUnit>().ToList();
                        var ou_updated= protocol.GetUpdated<JalrotorOrganisationUnit>().ToList();
                        var ou_bindingsChanged = protocol.GetChangedAsList<MtoDataBinding>().Where(x =>organisationUnitTypes.Contains(x.DataType ) ).Select(x => x.DataId).ToList();

                        var ou_added_ids= ou_added.Select(x => x.Id).ToList();                 
                        var all_ou_Ids = ou_updated.Select(x => x.Id).Concat(ou_bindingsChanged).Distinct().ToList();
                        all_ou_Ids = all_ou_Ids.Except(ou_added_ids).ToList();
                        all_ou_Ids = all_ou_Ids.Except(ou_deleted.Select(x => x.Id).ToList()).ToList();

                        // Users and groups are queried separately and merged into one
                        // JalrotorOrganisationUnit list; an id that matches neither is simply
                        // missing from the result.
                        var organisationUnitInfo = this.LoadChanges(guids =>
                        {
                            var list = new List<JalrotorOrganisationUnit>();

                            var users = repo.Get<MtoOrganisationUnitUser>(x => guids.Contains(x.Id));
                            var groups = repo.Get<JalrotorOrganisationUnitGroup>(x => guids.Contains(x.Id));
                            list.AddRange(users);
                            list.AddRange(groups);
                            return list;

                        }, ou_added_ids, all_ou_Ids, ou_deleted);
                
                        // When the upload step remapped ids, listeners receive those mappings
                        // together with the changes for tags, containers and organisation units.
                        if (idMap != null)
                        {
                            tagInfo.IdChanges = idMap.GetAllMappingsOfType<MtoTag>();
                            containerInfo.IdChanges = idMap.GetAllMappingsOfType<MtoContainer>();                             
                            organisationUnitInfo.IdChanges = idMap.GetAllMappingsOfType<JalrotorOrganisationUnit>();
                        }
 
                   
                        // Broadcast order is tags, then containers, then organisation units.
                        _dataAccess.Distributor.TriggerChanges(tagInfo);
                        _dataAccess.Distributor.TriggerChanges(containerInfo);
                        _dataAccess.Distributor.TriggerChanges(organisationUnitInfo);
                    }     
                    // Reached only when the whole pass succeeded; an exception earlier skips it,
                    // so the previous sync time stays in the profile.
                    _dataAccess.UserProfile.LastOfflineSyncUtc = startTime;
                    _dataAccess.DataAccessCallback.DbProfileChanged();


                    //for newly created UOs, there is no way to collection JalrotorOrganisationUnit data changed,so just update them.
                    _dataAccess.UpdateUserInformation();
                }

            }
            finally
            {
                try
                {
                    // Fired in the finally block so listeners refresh after failed or partial
                    // passes too; any exception from the trigger itself is caught so it does not
                    // replace the exception already in flight.
                    _dataAccess.Distributor.Trigger("ContainerOrItemsChanged");
                }
                catch (Exception e)
                {
                    // ignore
                }
            }
        }


        /// <summary>
        /// Applies one page. DataToDelete is split by EntityClass and cast to the key type for that
        /// class; a key whose class and runtime type disagree makes Cast throw
        /// InvalidCastException. Deletions come first, in a fixed order that puts template groups,
        /// bindings, rights, credential checks and data tags ahead of the entities their fields
        /// point at. Adds and updates follow class by class.
        /// </summary>
        private async Task ProcessSyncChange(Repository repo, JalrotorSyncServerChanges changes, SyncFromServerProtocol protocol)
        {
            var delete = changes.DataToDelete;

            var deleteContainerKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorContainer).Cast<ObjectWithIdKey>().ToList();
            var deleteContainerItemKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorContainerItem).Cast<ObjectWithIdKey>().ToList();
            var deleteGroupKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorOrganisationUnitGroup).Cast<ObjectWithIdKey>().ToList();
            var deleteUserKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorOrganisationUnitUser).Cast<ObjectWithIdKey>().ToList();
            var deleteTagKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorTag).Cast<ObjectWithIdKey>().ToList();
            var deletePolicyKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorPolicy).Cast<ObjectWithIdKey>().ToList();
            var deleteOptionKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorOption).Cast<ObjectWithIdKey>().ToList();
            var deleteRoleKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorRole).Cast<ObjectWithIdKey>().ToList();
            var deleteDataTagKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorDataTag).Cast<ObjectWithIdKey>().ToList();
            var deleteDataImageKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorDataImage).Cast<ObjectWithIdKey>().ToList();
            var deleteAppKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorApplication).Cast<ObjectWithIdKey>().ToList();
            var deleteDataBindingKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorDataBinding).Cast<DataBindingKey>().ToList();
            var deleteDataRightKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorDataRight).Cast<DataRightKey>().ToList();
            var deleteCredentialCheckKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorCredentialCheck).Cast<CredentialCheckKey>().ToList();
            var deleteTemplateGroupKeys = delete.Where(x => x.EntityClass == VelrivikEntityClass.JalrotorTemplateGroup).Cast<ObjectWithIdKey>().ToList();


            // Delete

            Delete<MtoTemplateGroup>(repo, deleteTemplateGroupKeys, protocol);
            DeleteDataBindings(repo, deleteDataBindingKeys, protocol);
            DeleteDataRights(repo, deleteDataRightKeys, protocol);
            DeleteCredentialChecks(repo, deleteCredentialCheckKeys, protocol);

            Delete<JalrotorDataTag>(repo, deleteDataTagKeys, protocol);
            Delete<JalrotorOption>(repo, deleteOptionKeys, protocol);
            Delete<MtoTag>(repo, deleteTagKeys, protocol);
            Delete<MtoOrganisationUnitUser>(repo, deleteUserKeys, protocol);
            Delete<JalrotorOrganisationUnitGroup>(repo, deleteGroupKeys, protocol);
            Delete<MtoContainerItem>(repo, deleteContainerItemKeys, protocol);
            Delete<MtoContainer>(repo, deleteContainerKeys, protocol);
            Delete<MtoPolicy>(repo, deletePolicyKeys, protocol);
            Delete<MtoRole>(repo, deleteRoleKeys, protocol);
            Delete<MtoDataImage>(repo, deleteDataImageKeys, protocol);
            Delete<MtoApplication>(repo, deleteAppKeys, protocol);


            // Once the rows are deleted, the cached icon and logo files of each deleted data image
            // are removed, awaited one after another.
            foreach (var dataImageId in deleteDataImageKeys.Select(x => x.Id))
            {
                await _dataAccess.OfflineOperations.ImageOperations.DeleteIcon(dataImageId); // delete unused files
                await _dataAccess.OfflineOperations.ImageOperations.DeleteLogo(dataImageId); // delete unused files
            }


            // Add

            Add(repo, changes.ApplicationsToAdd, protocol);
            Update(repo, changes.ApplicationsToUpdate, protocol);

            Add(repo, changes.DataImagesToAdd, protocol);
            Update(repo, changes.DataImagesToUpdate, protocol);

            // Updated images also lose their cached icon and logo files, so those files no longer
            // diverge from the new record.
            foreach (var changedDataImage in changes.DataImagesToUpdate)
            {
                await _dataAccess.OfflineOperations.ImageOperations.DeleteIcon(changedDataImage.Id); // delete unused files
                await _dataAccess.OfflineOperations.ImageOperations.DeleteLogo(changedDataImage.Id); // delete unused files
            }

            Add(repo, changes.RolesToAdd, protocol);
            Update(repo, changes.RolesToUpdate, protocol);

            Add(repo, changes.PoliciesToAdd, protocol);
            Update(repo, changes.PoliciesToUpdate, protocol);

            Add(repo, changes.ContainersToAdd, protocol);
            Update(repo, changes.ContainersToUpdate, protocol);

            Add(repo, changes.ContainerItemsToAdd, protocol);
            Update(repo, changes.ContainerItemsToUpdate, protocol);

            Add(repo, changes.GroupsToAdd, protocol);
            Update(repo, changes.GroupsToUpdate, protocol);

            Add(repo, changes.UsersToAdd, protocol);
            Update(repo, changes.UsersToUpdate, protocol);

            Add(repo, changes.TagsToAdd, protocol);
            Update(repo, changes.TagsToUpdate, protocol);

            Add(repo, changes.OptionsToAdd, protocol);
            Update(repo, changes.OptionsToUpdate, protocol);

            Add(repo, changes.CredentialChecksToAdd, protocol);
            Update(repo, changes.CredentialChecksToUpdate, protocol);

            Add(repo, changes.DataTagsToAdd, protocol);
            Update(repo, changes.DataTagsToUpdate, protocol);

            Add(repo, changes.DataRightsToAdd, protocol);
            // Data rights are the only class written through the bulk path (useBulk true); the
            // inline comment in Update gives the reason.
            Update(repo, changes.DataRightsToUpdate, protocol, true);

            Add(repo, changes.DataBindingsToAdd, protocol);
            Update(repo, changes.DataBindingsToUpdate, protocol);


            Add(repo, changes.TemplateGroupsToAdd, protocol);
            Update(repo, changes.TemplateGroupsToUpdate, protocol);
        }

        /// <summary>
        /// Builds a ChangedItems&lt;T&gt; for the distributor. Added and updated ids are merged,
        /// deduplicated and passed to loadDataFunc through BuildListPartially with a size of 1000.
        /// The loaded entities are then split back into added and updated by id membership. Deleted
        /// items are passed through as given, since they can no longer be loaded. When both id
        /// lists are empty, the loader is never called and the added and updated lists keep their
        /// ChangedItems defaults.
        /// </summary>
        private ChangedItems<T> LoadChanges<T>(Func<List<Guid>, IList<T>> loadDataFunc, List<Guid> addedItemIds, List<Guid> updatedItemIds, List<T> deletedItems) where T : class, IMtoEntity, IObjectWithId
        {
            var changedItems = new ChangedItems<T>();
            var anyContainers = addedItemIds.Any() || updatedItemIds.Any();

            if (anyContainers)
            {
                var containerIds = addedItemIds.Concat(updatedItemIds).Distinct().ToList();
                var items = containerIds.BuildListPartially(loadDataFunc, 1000);
                // An id present in both lists would appear in both results; the callers remove
                // added ids from the updated list beforehand.
                changedItems.AddedItems = items.Where(x => addedItemIds.Contains(x.Id)).ToList();
                changedItems.UpdatedItems = items.Where(x => updatedItemIds.Contains(x.Id)).ToList();
            }

            changedItems.DeletedItems = deletedItems;
            return changedItems;
        }


        /// <summary>
        /// Credential checks are keyed by container only, so each key deletes the first check found
        /// for that ContainerId.
        /// </summary>
        private List<MtoCredentialCheck> DeleteCredentialChecks(Repository repo, List<CredentialCheckKey> itemKeys, SyncFromServerProtocol protocol)
        {
            return Delete<MtoCredentialCheck, CredentialCheckKey>(repo, itemKeys, key => (x => x.ContainerId == key.ContainerId), protocol);
        }

        private List<MtoDataRight> DeleteDataRights(Repository repo, List<DataRightKey> itemKeys, SyncFromServerProtocol protocol)
        {
            // Data rights use a composite key: a row matches only when both DataId and
            // LegitimateId are equal.
            return Delete<MtoDataRight, DataRightKey>(repo, itemKeys, key => (x => x.DataId == key.DataId && x.LegitimateId == key.LegitimateId), protocol);
        }

        private List<MtoDataBinding> DeleteDataBindings(Repository repo, List<DataBindingKey> itemKeys, SyncFromServerProtocol protocol)
        {
            // Data bindings are matched on the pair DataId and ParentDataId, the same pair
            // GetDataBindingIds sends to the server.
            return Delete<MtoDataBinding, DataBindingKey>(repo, itemKeys, key => (x => x.DataId == key.DataId && x.ParentDataId == key.ParentDataId), protocol);
        }


        /// <summary>
        /// Entities with a single Guid identity are matched on Id alone.
        /// </summary>
        private List<T> Delete<T>(Repository repo, List<ObjectWithIdKey> itemKeys, SyncFromServerProtocol protocol) where T : class, IObjectWithId, ISynchronizeableMtoEntity
        {
            return Delete<T, ObjectWithIdKey>(repo, itemKeys, key => (x => x.Id == key.Id), protocol);
        }

        /// <summary>
        /// Shared delete path. For each key, idFunc builds the predicate and the first local match
        /// is loaded. Only matches flagged ExistsOnServer are marked Deleted, so rows created
        /// locally and never uploaded survive a server delete, and keys with no match are skipped
        /// silently. The collected entities are persisted with UpdateByEntityState and then
        /// recorded in the protocol. An empty key list returns early without touching the
        /// repository or the protocol.
        /// </summary>
        private List<T> Delete<T, TKey>(Repository repo, List<TKey> keys, Func<TKey, Expression<Func<T, bool>>> idFunc, SyncFromServerProtocol protocol) where T : class, ISynchronizeableMtoEntity where TKey : VelrivikKey
        {
            if (!keys.Any())
                return new List<T>();

            var entities = new List<T>();

            foreach (var key in keys)
            {
                var whereId = idFunc(key);
                var id = repo.GetFirstOrDefault(whereId);
                if (id != null && id.ExistsOnServer)
                { 
                    id.EntityState =MtoEntityState.Deleted;
                    entities.Add(id);
                }
            }

            repo.UpdateByEntityState(entities.ToArray());
            protocol.MarkAsDeleted(entities.ToArray());

            return entities.ToList();
        }

        /// <summary>
        /// Only entities that implement IDataWithKey and have no EncryptionKeyType yet get the type
        /// autodetected; a new EncryptionManager with a fresh UserContext is created for each such
        /// entity.
        /// </summary>
        private void CorrectEncryptionKeyTypeIfRequired(Repository repo, IMtoEntity entity)
        {
            var keyEntity = entity as IDataWithKey;

            if (keyEntity == null || keyEntity.EncryptionKeyType.HasValue)
                return;

            var encryptionManager = new EncryptionManager(repo, new OfflineAccessDataLayer.UserContext.UserContext());
            encryptionManager.AutodetectAndSetEncryptionKeyType(keyEntity);
        }

        /// <summary>
        /// Inserts server entities as the authoritative copy. Each item's sync flags are reset (no
        /// local changes, exists on server, no resync, no error) after any encryption key type
        /// fix-up. All items are then bulk-inserted in one call and recorded as added. An empty
        /// list returns early, so the protocol never receives empty batches.
        /// </summary>
        private void Add<T>(Repository repo, List<T> items, SyncFromServerProtocol protocol) where T : class, IMtoEntity, ISynchronizable
        {
            if (!items.Any())
                return;

            foreach (var item in items)
            {
                CorrectEncryptionKeyTypeIfRequired(repo, item);
                item.HasLocalChanges = false;
                item.ExistsOnServer = true;
                item.RequireResync = false;
                item.HadErrorWhileSyncToServer = false;
                item.LastSyncToServerError = null;
                
            }
            repo.BulkInsert(items);

            protocol.MarkAsAdded(items.ToArray());
        }

        /// <summary>
        /// Same flag reset as Add, but the rows are written as updates. With useBulk false they go
        /// through Update on an array; with true through BulkUpdate. The items are then recorded as
        /// updated in the protocol. An empty list returns early.
        /// </summary>
        private void Update<T>(Repository repo, List<T> items, SyncFromServerProtocol protocol, bool useBulk = false) where T : class, IMtoEntity, ISynchronizable
        {
            if (!items.Any())
                return;

            foreach (var item in items)
            {
                CorrectEncryptionKeyTypeIfRequired(repo, item);
                item.HasLocalChanges = false;
                item.ExistsOnServer = true;
                item.RequireResync = false;
                item.HadErrorWhileSyncToServer = false;
                item.LastSyncToServerError = null;
                
            }


            // EntityState is set to Updated on every item before the write.
            foreach (var t in items)
            {
                t.EntityState =MtoEntityState.Updated;
            }

            // too long sql exception
            if (useBulk)
                repo.BulkUpdate(items);
            else
                repo.Update(items.ToArray());

            protocol.MarkAsUpdated(items.ToArray());
        }

        /// <summary>
        /// Returns the first entity matching the predicate, or whatever GetFirstOrDefault gives
        /// when nothing matches.
        /// </summary>
        private T GetSingle<T>(Repository repo, Expression<Func<T, bool>> where) where T : class, IMtoEntity
        {
            return repo.GetFirstOrDefault(where);
        }

        /// <summary>
        /// Reads the profile's last offline sync time, the value DoSyncFromServer writes at the end
        /// of a successful pass.
        /// </summary>
        private DateTime? GetLastOfflineSyncTime(Repository repo)
        {
              return _dataAccess.UserProfile.LastOfflineSyncUtc;
        }

        /// <summary>
        /// Projects one entity class into ObjectWithIdKey entries tagged with tClass. The cast on
        /// the lambda is needed so the conditional operator has a type that both the lambda and
        /// null convert to. With withRequireResync false, QueryWhere gets a null predicate.
        /// </summary>
        private List<ObjectWithIdKey> GetIds<T>(Repository repo, VelrivikEntityClass tClass, bool withRequireResync) where T : class, IObjectWithId, ISynchronizeableMtoEntity
        {
            var entities = repo.QueryWhere<T>(withRequireResync ? (Expression<Func<T, bool>>)(x => x.RequireResync) : null);

            return entities.Select(x => new ObjectWithIdKey
            {
                Id = x.Id,
                EntityClass = tClass,
                TimeStampUtc = x.TimeStampUtc,
                Revision = x.Revision
            }).ToList();
        }

        /// <summary>
        /// Bindings have no single Id; their key is the DataId and ParentDataId pair plus timestamp
        /// and revision.
        /// </summary>
        private List<DataBindingKey> GetDataBindingIds(Repository repo, bool withRequireResync)
        {
            var items = repo.QueryWhere<MtoDataBinding>(withRequireResync ? (Expression<Func<MtoDataBinding, bool>>)(x => x.RequireResync) : null);

            return items.Select(x => new DataBindingKey
            {
                DataId = x.DataId,
                ParentDataId = x.ParentDataId,
                EntityClass = VelrivikEntityClass.JalrotorDataBinding,
                TimeStampUtc = x.TimeStampUtc,
                Revision = x.Revision
            }).ToList();
        }

        /// <summary>
        /// Data rights are keyed by DataId and LegitimateId, matching the predicate in
        /// DeleteDataRights.
        /// </summary>
        private List<DataRightKey> GetDataRightIds(Repository repo, bool withRequireResync)
        {
            var items = repo.QueryWhere<MtoDataRight>(withRequireResync ? (Expression<Func<MtoDataRight, bool>>)(x => x.RequireResync) : null);

            return items.Select(x => new DataRightKey
            {
                DataId = x.DataId,
                LegitimateId = x.LegitimateId,
                EntityClass = VelrivikEntityClass.JalrotorDataRight,
                TimeStampUtc = x.TimeStampUtc,
                Revision = x.Revision
            }).ToList();
        }

        /// <summary>
        /// Credential checks are keyed by ContainerId alone, matching the predicate in
        /// DeleteCredentialChecks.
        /// </summary>
        private List<CredentialCheckKey> GetCredentialCheckIds(Repository repo, bool withRequireResync)
        {
            var items = repo.QueryWhere<MtoCredentialCheck>(withRequireResync ? (Expression<Func<MtoCredentialCheck, bool>>)(x => x.RequireResync) : null);

            return items.Select(x => new CredentialCheckKey
            {
                ContainerId = x.ContainerId,
                EntityClass = VelrivikEntityClass.JalrotorCredentialCheck,
                TimeStampUtc = x.TimeStampUtc,
                Revision = x.Revision
            }).ToList();
        }

        #region GlobalStore Credentials
        /// <summary>
        /// Keeps the global key store in step with the containers whose ContainerType is Container.
        /// When the protocol is enabled, it applies only this pass's changes: items are loaded from
        /// the repository onto each added or updated container before it is handed over, and
        /// deletions are passed as container ids. Otherwise it removes all entries for the current
        /// profile and rebuilds them from the full repository.
        /// </summary>
        private void UpdateGlobalCredentialStore(SyncFromServerProtocol protocol, Repository repo)
        {
            var userProfile = _dataAccess.UserProfile.ProfileId;


            if (protocol.Enabled)
            {
                var addedContainers= protocol.GetAdded<MtoContainer>().Where(x => x.ContainerType == MtoContainerType.Container).ToList();//newly added ones

                if (addedContainers.Count > 0)
                {
                    addedContainers.ForEach(c => c.Items = repo.Get<MtoContainerItem>(item => item.ContainerId == c.Id));
                    GlobalOperations.GlobalOfflineOperations.GlobalOfflineStoreOperations.Instance.AddKeyStoreMetadata(addedContainers, userProfile);
                }

                var updatedContainers = protocol.GetUpdated<MtoContainer>().Where(x => x.ContainerType == MtoContainerType.Container).ToList();
                if (updatedContainers.Count > 0)
                {
                    updatedContainers.ForEach(c => c.Items = repo.Get<MtoContainerItem>(item => item.ContainerId == c.Id));
                    updatedContainers.ForEach(c =>
                    {
                        GlobalOperations.GlobalOfflineOperations.GlobalOfflineStoreOperations.Instance.UpdateKeyStoreValue(c);
                    });
                }
                //Delete
                var deletedContainers = protocol.GetDeleted<MtoContainer>().Where(x => x.ContainerType == MtoContainerType.Container).ToList();
                if (deletedContainers.Count > 0)
                {
                    var containerIds = deletedContainers.Select(c => c.Id).ToList();
                    GlobalOperations.GlobalOfflineOperations.GlobalOfflineStoreOperations.Instance.DeleteKeyStoreMetaDataByContainerId(containerIds);
                }
            }
            else
            {
                GlobalOperations.GlobalOfflineOperations.GlobalOfflineStoreOperations.Instance.DeleteKeyStoreMetaDataByProfileId(userProfile);
                var from = 0;
                // Adds pages of 1000 until a page comes back short. Example: with 2345 containers,
                // offsets 0 and 1000 return 1000 each (true), and offset 2000 returns 345 (false),
                // so the loop stops. With exactly 2000 containers, a third call reads an empty
                // page and ends the loop.
                while (AddToGlobalCredentialStore(from, repo, userProfile))
                    from += 1000;
            }
        }

        /// <summary>
        /// Reads one page of 1000 containers with their Items included, hands it to the global
        /// store, and returns true only when the page was full, which tells the caller another page
        /// may exist.
        /// </summary>
        private bool AddToGlobalCredentialStore(int from, Repository repo, Guid userProfile)
        {
            var containers = repo.QueryWhere<MtoContainer>(x => x.ContainerType == MtoContainerType.Container, NavigationProperties<MtoContainer>.With(x => x.Items)).Skip(from).Take(1000).ToList();
            GlobalOperations.GlobalOfflineOperations.GlobalOfflineStoreOperations.Instance.AddKeyStoreMetadata(containers, userProfile);
            return containers.Count == 1000;
        }
        #endregion
    }
}
