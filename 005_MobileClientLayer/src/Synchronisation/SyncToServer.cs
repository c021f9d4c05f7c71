/*
 * Pushes local offline changes to the server and then applies the server's reply to the local
 * database. DoSyncToServer gathers changed containers with their items, rights, tags and bindings,
 * plus changed tags and all logbook entries, and registers each with one SyncPreperation that
 * tracks them by transaction id. After the server call, the protocol's per-transaction results are
 * matched back through that same SyncPreperation to mark entities as synced or failed. The
 * returned id map then rewrites local ids to server ids, and pending data-right tasks are resolved
 * for each mapped container. All local work shares one repository opened for the whole sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileClientLayer.Session;
using OfflineAccessDataLayer.Database.DataAccess;
using VelrivikApi.Data.Enums;
using Newtonsoft.Json;
using MobileClientLayer.GlobalOperations;
using MobileClientLayer.Operations;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.Context.GlobalDatabase;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using VelrivikApi.Synchronization;
using Task = System.Threading.Tasks.Task;

namespace MobileClientLayer.Synchronisation
{
  public class SyncToServer
  {
    /// <summary>
    /// Supplies offline repositories, online sync and pending-right operations, and the user
    /// profile used when rekeying files.
    /// </summary>
    private readonly DataAccess _dataAccess;

    public SyncToServer(DataAccess dataAccess)
    {
      this._dataAccess = dataAccess;
    }

    /// <summary>
    /// Protocol results are written while rows still carry their local ids, because the id map is
    /// applied only afterwards. Inheritance runs last so it sees the server ids.
    /// </summary>
    public async Task<InternalSyncToServerResult> DoSyncToServer()
    {
      using (var repo = _dataAccess.OfflineOperations.NewRepository)
      {
        // A container is selected if it, or any of its items, tags or parent bindings, has local
        // changes. Its navigation properties are loaded so the loops below can read them.
        var changedContainers = repo.Get<MtoContainer>(
                       x => x.HasLocalChanges ||
                            x.Items.Any(y => y.HasLocalChanges) ||
                            x.DataTags.Any(y => y.HasLocalChanges) ||
                            x.ParentDataBindings.Any(y => y.HasLocalChanges),
                       NavigationProperties<MtoContainer>.With(x => x.Items)
                                                         .And(x => x.DataRights)
                                                         .And(x => x.DataTags)
                                                         .And(x => x.ParentDataBindings));
        var syncPrep = new SyncPreperation();
        // Containers are registered first; the same syncPrep later turns protocol transaction ids
        // back into these objects.
        syncPrep.PrepareForSync(changedContainers, false);

        foreach (var container in changedContainers)
        {          
          if (container.ExistsOnServer)
          {
            // Make sure no data rights are sent if a container is modified if it already exists
            container.DataRights = null;
          }
          else
          {
            // A container not yet on the server sends its data rights with an Update operation.
            syncPrep.PrepareWithOperation(container.DataRights, SyncOperation.Update);
          }

          syncPrep.PrepareForSync(container.Items, false);

          foreach (var containerItem in container.Items)
          {
            // Items of a container already on the server send no rights. Otherwise the item's
            // rights are loaded by DataId and registered as Update.
            if (container.ExistsOnServer || container.ExistsOnServer)
            {
              containerItem.DataRights = null;
            }
            else
            {
              containerItem.DataRights =
                repo.Get<MtoDataRight>(x => x.DataId == containerItem.Id);
              syncPrep.PrepareWithOperation(containerItem.DataRights, SyncOperation.Update);
            }
          }

          syncPrep.PrepareForSync(container.DataTags, true);
          syncPrep.PrepareForSync(container.ParentDataBindings, true);
        }

        // Changed tags are collected independently of any container.
        var tags = repo.Get<MtoTag>(x => x.HasLocalChanges);
        syncPrep.PrepareForSync(tags, true);
        // The filter is null and every logbook entry is sent as an Update.
        var logbookEntries = repo.Get<MtoLogbook>(null);
        syncPrep.PrepareWithOperation(logbookEntries, SyncOperation.Update);

        // TemplateGroupsForNewData is filled by syncPrep while the entities are prepared above.
        var toVelrivik = new JalrotorSyncToServerArgs
        {
          Containers = changedContainers,
          Tags = tags,
          LogbookEntries = logbookEntries,
          TemplateGroupsForNewData = syncPrep.TemplateGroupsForNewData
        }.ToVelrivik();
        // Because of ConfigureAwait(false), the repository work after this await may continue on a
        // different thread from the caller's.
        var velrivikSyncToServerResult = await _dataAccess.OnlineOperations.SyncOperations.SyncToServer(toVelrivik)
          .ConfigureAwait(false);

        var idMap = new IdMap(velrivikSyncToServerResult.IdMap);

        SetChangesFromProtocolInDatabase(repo, velrivikSyncToServerResult.Protocol, syncPrep);
        ProcessIdMap(idMap, repo);
        await StartInheritance(idMap);

        return new InternalSyncToServerResult() {IdMap = idMap};
      }
    }

    /// <summary>
    /// Writes one server transaction result onto its local entity. Created, updated or logged
    /// entities lose their change and error flags. Logbook entries are instead marked Verified. A
    /// server delete is applied only if the local operation was a delete variant. A None result
    /// changes nothing, and any other operation throws. Error results are stored as JSON on the
    /// entity.
    /// </summary>
    private void ProcessSyncedEntity(Repository repo, ISynchronizeableMtoEntity data,
      VelrivikTransactionResult result)
    {
      // This throws when syncPrep has no entity for a protocol transaction id, which stops
      // processing of the remaining entries.
      if (data == null) throw new ArgumentNullException();

      if (result is VelrivikTransactionResultSuccess successResult)
      {
        if (successResult.ExecutedSyncOperation == VelrivikSyncOperation.Create ||
            successResult.ExecutedSyncOperation == VelrivikSyncOperation.Update ||
            result.ExecutedSyncOperation == VelrivikSyncOperation.Logging)
        {
          if (data is MtoLogbook log)
          {
            data.EntityState = MtoEntityState.Verified;
            repo.UpdateByEntityState(data);
            return;
          }

          data.HasLocalChanges = false;
          data.ExistsOnServer = true;
          data.HadErrorWhileSyncToServer = false;
          data.LastSyncToServerError = null;

          // Only these columns are passed to BulkUpdate.
          var propertiesToUpdate = NavigationProperties<ISynchronizeableMtoEntity>.With(x => x.HasLocalChanges)
            .And(x => x.ExistsOnServer)
            .And(x => x.HadErrorWhileSyncToServer)
            .And(x => x.LastSyncToServerError);

          // RequireResync is only ever set here, never cleared.
          if (successResult is VelrivikTransactionResultSuccessRequireResync)
          {
            data.RequireResync = true;
            propertiesToUpdate = propertiesToUpdate.And(x => x.RequireResync);
          }

          repo.BulkUpdate(new List<ISynchronizeableMtoEntity> {data}, propertiesToUpdate);
        }
        else if (successResult.ExecutedSyncOperation == VelrivikSyncOperation.None)
        {
          return;
        }
        else if (successResult.ExecutedSyncOperation == VelrivikSyncOperation.Delete)
        {
          // A server delete against an entity whose local operation was not a delete leaves the
          // entity unchanged.
          if (data.SyncOperation == SyncOperation.Delete || data.SyncOperation == SyncOperation.DeleteThenCheckConflict || data.SyncOperation == SyncOperation.UserDelete)
          {
            data.HasLocalChanges = false;
            data.ExistsOnServer = true;
            data.HadErrorWhileSyncToServer = false;
            data.LastSyncToServerError = null;

            var propertiesToUpdate = NavigationProperties<ISynchronizeableMtoEntity>.With(x => x.HasLocalChanges)
              .And(x => x.ExistsOnServer)
              .And(x => x.HadErrorWhileSyncToServer)
              .And(x => x.LastSyncToServerError);

            if (successResult is VelrivikTransactionResultSuccessRequireResync)
            {
              data.RequireResync = true;
              propertiesToUpdate = propertiesToUpdate.And(x => x.RequireResync);
            }

            repo.BulkUpdate(new List<ISynchronizeableMtoEntity> {data}, propertiesToUpdate);
          }
        }
        else
        {
          throw new ArgumentException("Unexpected SyncOperation");
        }
      }
      else if (result is VelrivikTransactionResultError error)
      {
        // TypeNameHandling.Objects embeds type names, so the specific error subtype can be
        // restored when the JSON is read back.
        var errorJson = JsonConvert.SerializeObject(error, new JsonSerializerSettings
        {
          TypeNameHandling = TypeNameHandling.Objects
        });

        // HasLocalChanges stays set, so containers and tags that fail are picked up again by the
        // next sync's queries.
        data.HadErrorWhileSyncToServer = true;
        data.LastSyncToServerError = errorJson;
        var propertiesToUpdate =
          NavigationProperties<ISynchronizeableMtoEntity>.With(x => x.HadErrorWhileSyncToServer)
            .And(x => x.LastSyncToServerError);

        repo.BulkUpdate(new List<ISynchronizeableMtoEntity> {data}, propertiesToUpdate);
      }
    }

    private void SetChangesFromProtocolInDatabase(Repository repo, VelrivikSyncProtocol protocol,
      SyncPreperation syncPrep)
    {
      // Each key is a transaction id registered during preparation, and each value is the server's
      // result for it.
      foreach (var protocolEntry in protocol.Protocol)
      {
        var transactionId = protocolEntry.Key;
        var mtoEntity = syncPrep.GetItemWithTransactionId(transactionId);
        var result = protocolEntry.Value;
        ProcessSyncedEntity(repo, mtoEntity, result);
      }
    }

    private async Task StartInheritance(IdMap idMap)
    {
      // Container mapping values are server ids. Distinct prevents resolving the same id twice,
      // and the ids are awaited one after another.
      var rootIds = idMap.GetAllMappingsOfType<MtoContainer>().Select(x => x.Value).Distinct().ToList();

      foreach (var rootId in rootIds)
      {
        await _dataAccess.OnlineOperations.PendingRightOperations.ResolvePendingDataRightTasksByDataId(rootId);
      }
    }
    /// <summary>
    /// Walks each entity type, then each old-to-new id pair for that type.
    /// </summary>
    private void ProcessIdMap(IdMap idMap, Repository repository)
    {
      foreach (var typeDictPair in idMap.IdMapping)
      {
        var type = typeDictPair.Key;
        var idDict = typeDictPair.Value;

        foreach (var idPair in idDict)
        {
          ProcessMapping(type, idPair.Key, idPair.Value, repository);
        }
      }
    }

    /// <summary>
    /// Rewrites a mapped primary key and the local columns that reference it. For example, with
    /// container A mapped to B: row A gets Id B, items with ContainerId A and containers with
    /// BaseContainerId A now point to B, and bindings, rights and data tags holding A are updated
    /// below.
    /// </summary>
    private void ProcessMapping(Type type, Guid from, Guid to, Repository repository)
    {
      if (type == typeof(MtoContainer))
      {
        repository.UpdateWhere<MtoContainer>(x => x.Id == from,
          x => new MtoContainer {Id = to}
        );

        repository.UpdateWhere<MtoContainerItem>(x => x.ContainerId == from,
          x => new MtoContainerItem {ContainerId = to}
        );

        repository.UpdateWhere<MtoContainer>(x => x.BaseContainerId == from,
          x => new MtoContainer {BaseContainerId = to}
        );

        // On the phone app, stored file keys for the current profile are also moved from the old
        // container id to the new one.
        if (GlobalDbContextFactory.Instance.DeviceIdentifier == DeviceType.PhoneApp)
        {
          // Update the keys of files
          GlobalOperations.GlobalOfflineOperations.GlobalOfflineStoreOperations.Instance.ChangeKeyStoreContainerId(_dataAccess.UserProfile.ProfileId, from, to);
        }
      }
      else if (type == typeof(MtoContainerItem))
      {
        repository.UpdateWhere<MtoContainerItem>(x => x.Id == from,
          x => new MtoContainerItem {Id = to}
        );

        repository.UpdateWhere<MtoContainerItem>(x => x.BaseContainerItemId == from,
          x => new MtoContainerItem {BaseContainerItemId = to}
        );
      }
      else if (type == typeof(MtoTag))
      {
        repository.UpdateWhere<MtoTag>(x => x.Id == from,
          x => new MtoTag {Id = to}
        );

        repository.UpdateWhere<JalrotorDataTag>(x => x.TagId == from,
          x => new JalrotorDataTag {TagId = to}
        );
      }
      else if (type == typeof(JalrotorDataTag))
      {
        repository.UpdateWhere<JalrotorDataTag>(x => x.Id == from,
          x => new JalrotorDataTag {Id = to}
        );
      }
      else
      {
        // An unmapped type throws, leaving the remaining mappings unapplied.
        throw new NotImplementedException("Cannot process Id Mapping of type: " + type.Name);
      }

      // These generic references apply to mapped types deriving from MtoData. MtoTag is excluded
      // because its references are handled in its own branch.
      if (type.IsSubclassOf(typeof(MtoData)) && type != typeof(MtoTag))
      {
        repository.UpdateWhere<MtoDataBinding>(x => x.DataId == from,
          x => new MtoDataBinding {DataId = to}
        );
        repository.UpdateWhere<MtoDataBinding>(x => x.ParentDataId == from,
          x => new MtoDataBinding {ParentDataId = to}
        );

        repository.UpdateWhere<MtoDataRight>(x => x.DataId == from,
          x => new MtoDataRight {DataId = to}
        );

        repository.UpdateWhere<MtoDataRight>(x => x.LegitimateId == from,
          x => new MtoDataRight {LegitimateId = to}
        );

        repository.UpdateWhere<JalrotorDataTag>(x => x.DataId == from,
          x => new JalrotorDataTag {DataId = to}
        );
      }
    }
  }
}
