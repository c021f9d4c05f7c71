/*
 * Carries out the jobs BackgroundQueues enqueues, each against the shared DataAccess. A full sync
 * checks whether sync may run, announces the start, logs in and re-encrypts the offline user key.
 * It then rotates migrated keys, uploads local changes, downloads server changes using the upload
 * result, and announces the finish. Single-direction sync and logout are shorter sequences built
 * from the same pieces.
 */
using System;
using System.Threading.Tasks;
using MobileClientLayer.Synchronisation;
using MobileClientLayer.Session;
using OfflineAccessDataLayer;
using VelrivikApi;

namespace MobileClientLayer.BackgroundJob
{
    public class BackgroundTaskOperations
    {
        private readonly DataAccess _dataAccess;

        public BackgroundTaskOperations(DataAccess dataAccess)
        {
            _dataAccess = dataAccess;
        }

        public async Task SyncFromServerTask(SyncFromServerArgs args)
        {
            SyncFromServer syncFromServer = new SyncFromServer(_dataAccess);

            await syncFromServer.DoSyncFromServer(args);

            // Runs only after the download has completed; an exception from either step propagates
            // to the queued task.
            await _dataAccess.ReencryptOfflineUserKeyWithOnlinePassword();
        }
        public async Task SyncToServerTask()
        {
            // Any exception from the upload is caught and not rethrown, so this queued task always
            // completes normally.
            try
            {
                var syncToServer = new SyncToServer(_dataAccess);

                await syncToServer.DoSyncToServer();
            }
            catch (Exception ex)
            {
                //ignored
            }
        }

        public async Task FullSyncTask(FullSyncArgs args)
        {
            // Cleared only when sync is disabled and not overridden; otherwise the finally block
            // calls SyncFinished, even when an exception occurs before SyncStarted has run.
            var triggerSyncFinished = true;

            try
            {
                if (!_dataAccess.DataAccessCallback.ShouldExecuteSync(args.IsManualSync))
                {
                    // A disabled sync still runs when the optional override function exists and
                    // returns true.
                    if (args.ContinueIfSyncDisabledFunc != null && await args.ContinueIfSyncDisabledFunc())
                    {
                        //continue and trigger sync finished method
                    }
                    else
                    {
                        triggerSyncFinished = false;
                        return;
                    }
                }

                await _dataAccess.DataAccessCallback.SyncStarted();

                // Read before EnsureLoggedIn and later passed to the download as
                // PasswordForOfflineDb.
                string onlinePw = _dataAccess.DataAccessCallback.GetLastValidOnlinePassword();

                //login for sync
                await _dataAccess.OnlineOperations.AuthOperations.EnsureLoggedIn();

                await _dataAccess.ReencryptOfflineUserKeyWithOnlinePassword();


                //mig fix proc
                try
                {
                    var fixMigratedKeys = new FixMigratedKeys(_dataAccess);

                    await fixMigratedKeys.RotateKeys();
                }
                catch (VelrivikApiException ex) when (ex.ExceptionCode == VelrivikApiExceptionCode.JalrotorApi_BlockedEntity)
                {
                    _dataAccess.HandleException(ex);
                }



                //sync to server
                var syncToServer = new SyncToServer(_dataAccess);

                // The upload result feeds the download below, so the two steps must stay in this
                // order; after ConfigureAwait(false), the remaining steps, SyncFinished included,
                // may run off the original context.
                var syncToServerResult = await syncToServer
                    .DoSyncToServer()
                        .ConfigureAwait(false);

                //sync from server
                var syncFromServer = new SyncFromServer(_dataAccess);

                await syncFromServer.DoSyncFromServer(new SyncFromServerArgs()
                {
                    DistributeChanges = true,
                    PasswordForOfflineDb = onlinePw,
                    SyncToServerResult = syncToServerResult,
                    SyncAllChanges = args.SyncAllChanges
                }).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                _dataAccess.HandleException(ex);

                if (args.ThrowExceptions)
                    throw;
            }
            finally
            {
                if (triggerSyncFinished)
                    await _dataAccess.DataAccessCallback.SyncFinished();
            }
        }

        public async Task LogoutTask()
        {
            _dataAccess.Distributor.ClearAllSubscriptions();

            await _dataAccess.Logout();
        } 
    }
}
