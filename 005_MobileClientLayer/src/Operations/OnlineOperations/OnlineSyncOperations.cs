/*
 * Carries synchronisation traffic to the server. It fetches server changes for the client's keys,
 * sends client changes and fetches further changes by id. Every call goes through
 * AuthenticatedVelrivikApiAction, so an expired session or a locked-user fault leads to a login
 * prompt and a retry of the same call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MobileClientLayer.Data;
using VelrivikApi.Data;
using VelrivikApi.Data.DataKeys;
using VelrivikApi.Synchronization;

namespace MobileClientLayer.Operations.OnlineOperations
{
    public class OnlineSyncOperations : OnlineBaseOperations
    {
        public OnlineSyncOperations(OnlineOperations operations) : base(operations)
        {
        }

        internal async Task<VelrivikSyncServerChanges> GetChangesFromServer(List<VelrivikKey> allClientKeys, List<VelrivikKey> requiredResyncKeys)
        {
            return await AuthenticatedVelrivikApiAction(async () =>
            {
                return await Api.SynchronizationManager.GetChangesFromServer(allClientKeys, requiredResyncKeys);
            });
        }

        internal async Task<VelrivikSyncToServerResult> SyncToServer(VelrivikSyncToServerArgs clientChanges)
        {
            return await AuthenticatedVelrivikApiAction(async () =>
            {
                return await Api.SynchronizationManager.SyncToServer(clientChanges);
            });
        }

        /// <summary>
        /// Public, unlike the other two methods. It fetches the changes for changesId with the same
        /// retry handling.
        /// </summary>
        public async Task<VelrivikSyncServerChanges> GetNextChanges(Guid changesId)
        {
            return await AuthenticatedVelrivikApiAction(async () =>
            {
                return await Api.SynchronizationManager.GetNextChanges(changesId);
            });
        }
    }
}
