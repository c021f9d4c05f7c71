/*
 * Ties one user profile to its offline database and to the online API, and drives login,
 * background sync and key handling between them. The public constructor builds offline and online
 * operations, the background queues and the user information, and subscribes to realtime server
 * events, each of which schedules a full sync after 15 seconds. Operations starts out pointing at
 * the offline operations. Login takes one of two paths: with no offline database it logs in
 * online, completes the profile, fetches the encryption version and syncs from the server before
 * the offline login. With an existing database it checks the offline password and expiry and may
 * wait for a full sync first.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AppUtils;
using AppUtils.Exceptions;
using AppUtils.Extensions;
using MobileClientLayer.Callbacks;
using MobileClientLayer.BackgroundJob;
using MobileClientLayer.Data;
using MobileClientLayer.Operations;
using MobileClientLayer.Operations.IOperations;
using MobileClientLayer.Operations.OfflineOperations;
using MobileClientLayer.Operations.OnlineOperations;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.UserContext;
using VelrivikApi;
using VelrivikApi.Data;
using VelrivikApi.Data.Enums;
using VelrivikApi.Internals.AuthFlow;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Manager;
using MobileClientLayer.Synchronisation;
using System.Collections.Generic;

namespace MobileClientLayer.Session
{
    public class DataAccess : IDisposable
    {
        internal readonly IDataAccessCallback DataAccessCallback;
        internal readonly DataAccessConfiguration DataAccessConfiguration;
        public readonly UserProfile UserProfile;
        public UserInformation UserInformation { get; set; }
        public BackgroundQueues BackgroundQueues;
        public IOperations Operations;
        internal OfflineOperations OfflineOperations;
        internal OnlineOperations OnlineOperations;
        public BackgroundTaskOperations BackgroundTaskOperations;
        public Events.Distributor Distributor;
        private int _offlineSyncIntervalMs;


        /// <summary>
        /// Null arguments raise ArgumentException. UserInformation must exist before
        /// UpdateUserInformation writes to it, and the event subscriptions come last because they
        /// use OnlineOperations.
        /// </summary>
        public DataAccess(UserProfile dbProfile, IDataAccessCallback callback,
            DataAccessConfiguration dataAccessConfiguration)
        {
            Distributor = new Events.Distributor();
            DataAccessCallback = callback ?? throw new ArgumentException("DataAccess - ctor - callbacks cannot be null");
            UserProfile = dbProfile ?? throw new ArgumentException("DataAccess - ctor - dbProfile cannot be null");
            DataAccessConfiguration = dataAccessConfiguration ?? throw new ArgumentException("DataAccess - ctor - dataAccessConfiguration cannot be null");
            OfflineOperations = new OfflineOperations(dbProfile, DataAccessConfiguration, false);
            OnlineOperations = new OnlineOperations(dbProfile, callback);
            Operations = OfflineOperations;
            BackgroundTaskOperations = new BackgroundTaskOperations(this);
            BackgroundQueues = new BackgroundQueues(this);
            UserInformation = new UserInformation();
            UpdateUserInformation();
            RegisterCallbacks();
        }

        private void RegisterCallbacks()
        {
            // Every realtime change kind is routed to the same handler; UnregisterCallbacks
            // removes exactly these five subscriptions.
            OnlineOperations.Api.RealtimeEventManager.GroupChanged += RealTimeDataChanged;
            OnlineOperations.Api.RealtimeEventManager.ContainerChanged += RealTimeDataChanged;
            OnlineOperations.Api.RealtimeEventManager.DataBindingChanged += RealTimeDataChanged;
            OnlineOperations.Api.RealtimeEventManager.RoleChanged += RealTimeDataChanged;
            OnlineOperations.Api.RealtimeEventManager.UserChanged += RealTimeDataChanged;
        }


        private void UnregisterCallbacks()
        {
            OnlineOperations.Api.RealtimeEventManager.GroupChanged -= RealTimeDataChanged;
            OnlineOperations.Api.RealtimeEventManager.ContainerChanged -= RealTimeDataChanged;
            OnlineOperations.Api.RealtimeEventManager.DataBindingChanged -= RealTimeDataChanged;
            OnlineOperations.Api.RealtimeEventManager.RoleChanged -= RealTimeDataChanged;
            OnlineOperations.Api.RealtimeEventManager.UserChanged -= RealTimeDataChanged;
        }

        private void RealTimeDataChanged(object sender, object e)
        {
            // A full sync is requested 15000 ms later instead of right away.
            BackgroundQueues.TriggerFullSyncInMs(15000);
        }

        /// <summary>
        /// Only UserProfile and OfflineOperations are set here; the callback, online operations and
        /// queues stay null, so this instance is good only for offline database work such as
        /// DeleteOfflineDatabase.
        /// </summary>
        private DataAccess(UserProfile dbProfile)
        {
            UserProfile = dbProfile ?? throw new ArgumentNullException(nameof(dbProfile), nameof(dbProfile) + " must not be null!");
            OfflineOperations = new OfflineOperations(dbProfile, new DataAccessConfiguration(), true);
        }

        public IAuthenticationFlow StartNewAuthentication()
        {
            return OnlineOperations.AuthOperations.StartNewAuthentication();
        }

        public async Task Login(string password)
        {
            bool syncAbortedByUser;
            var offlineDbExists = OfflineOperations.DatabaseOperations.DatabaseExists();
            if (!offlineDbExists)
            {
                // Profile-changed events are muted while UserId, DatabaseId and the encryption version
                // are filled in, and unmuted before the first sync.
                DataAccessCallback.SetIgnoreDbProfileChangedEvent(true);
                await DataAccessCallback.RequestOnlineLogin();
                // From here on the password the user typed for the online login is used, and the
                // offline database is created with it.
                password = DataAccessCallback.UsedPassword;
                if (!OnlineOperations.AuthOperations.IsRealtimeConnected())
                    DataAccessCallback.Warning("No realtime connection established!");
                await CompleteDatabaseProfile();
                // The offline store encrypts the first changes with it, before any full sync has asked for it.
                await UpdateEncryptionVersion();
                DataAccessCallback.SetIgnoreDbProfileChangedEvent(false);
                // Changes from this first sync are not distributed one by one; a single
                // ContainerOrItemsChanged trigger follows after the offline login.
                await BackgroundQueues.QueueSyncFromServer(new SyncFromServerArgs { DistributeChanges = false, PasswordForOfflineDb = password });
                OfflineOperations.AuthOperations.Login(password);
            }

            if (!offlineDbExists)
                Distributor.Trigger("ContainerOrItemsChanged");
            if (offlineDbExists)
            {
                var waitForSync = false;
                // The database is created or migrated before the password and the expiry option
                // are read from it.
                OfflineOperations.DatabaseOperations.CreateOrMigrateDatabase();
                var correctOfflinePw = OfflineOperations.AuthOperations.CheckPassword(password);
                var offlineDbExpired = await IsDbExpired();
                // A wrong offline password or an expired database makes the login wait for the
                // sync and let its exceptions surface.
                if (!correctOfflinePw || offlineDbExpired)
                    waitForSync = true;
                // A wrong offline password ends the login with Canceled unless the user agrees to
                // sync.
                if (!correctOfflinePw && !await DataAccessCallback.ShowYesNoMessage("Login.OfflineDbPasswordIncorrectQuestionPasswordChanged"))
                    throw new MtoException("Login cancelled by user (offline db password wrong and user does not wish to sync)", VelrivikApiExceptionCode.Canceled);

                syncAbortedByUser = false;
                if (offlineDbExpired)
                    await DataAccessCallback.ShowMessage("Login.DatabaseExpiredNeedToSync");
                // The full sync is queued on both branches but awaited only when waitForSync is
                // set; otherwise it runs on in the background. When waiting, the callback asks the
                // user whether to sync anyway if settings disable syncing, and a no sets
                // syncAbortedByUser.
                var syncTask = BackgroundQueues.QueueFullSync(new FullSyncArgs
                {
                    ContinueIfSyncDisabledFunc = waitForSync ? async () =>
                    {
                        var forceSync = await DataAccessCallback.ShowYesNoMessage("Login.SynchronisationQuestionForceSync");
                        syncAbortedByUser = forceSync == false;
                        return forceSync;
                    } : (Func<Task<bool>>)null,
                    ThrowExceptions = waitForSync
                });
                if (waitForSync)
                {
                    await syncTask;
                    if (syncAbortedByUser)
                        throw new MtoException("Login cancelled by user (user settings would deny sync and user does not want to sync)", VelrivikApiExceptionCode.Canceled);
                }
                // Expiry is checked again after the sync; if the database is still expired, login
                // fails with OfflineDatabaseExpired.
                if (offlineDbExpired && await IsDbExpired())
                    throw new MtoException("offline database expired", VelrivikApiExceptionCode.OfflineDatabaseExpired);
                if (correctOfflinePw)
                    OfflineOperations.AuthOperations.Login(password);
                else
                {
                    // When the typed password did not open the offline database, the offline login
                    // uses the last valid online password instead.
                    var onlinePw = DataAccessCallback.GetLastValidOnlinePassword();
                    OfflineOperations.AuthOperations.Login(onlinePw);
                }
            }
        }

        /// <summary>
        /// On any failure both the API manager and the profile fall back to encryption version 0,
        /// and DbProfileChanged is not called.
        /// </summary>
        public async Task UpdateEncryptionVersion()
        {
            try
            {
                var encryptionVersion = await OnlineOperations.AuthOperations.GetEncryptionVersion();
                BaseManager.EncryptionVersion = encryptionVersion;
                UserProfile.EncryptionVersion = encryptionVersion;
                OnlineOperations.Callback.DbProfileChanged();
            }
            catch
            {
                BaseManager.EncryptionVersion = 0;
                UserProfile.EncryptionVersion = 0;
            }
        }

        /// <summary>
        /// Re-encrypts the user's private key with the current online password and stores it in the
        /// user's own data right, the entry whose DataId and LegitimateId are both the user id. If
        /// online and offline public keys match, the key comes from the online key manager.
        /// Otherwise the offline copy is decrypted with the offline password. A missing entry is
        /// created with state New, while an existing one is marked Changed. Finally the callback
        /// learns the new offline password.
        /// </summary>
        public async Task ReencryptOfflineUserKeyWithOnlinePassword()
        {
            var repo = OfflineOperations.NewRepository;
            var onlineUserKey = OnlineOperations.Api.CurrentUser.PublicKey;
            var offlineUserKey = OfflineOperations.OrganisationUnitOperations.GetCurrentUser().PublicKey;
            var currentUserId = OnlineOperations.Api.CurrentUser.Id;
            var currentRightKey = repo.GetFirstOrDefault<MtoDataRight>(x => x.DataId == currentUserId && x.LegitimateId == currentUserId);

            byte[] privateKey;
            if (onlineUserKey.SequenceEqual(offlineUserKey))
                privateKey = OnlineOperations.Api.UserKeyManager.GetUserPrivateKey();
            else
            {
                var offlinePw = DataAccessCallback.UsedPassword;
                var counter = 0;
                while (!OfflineOperations.AuthOperations.CheckPassword(offlinePw))
                {
                    // The callback is given the number of failed prompts so far, starting at 0;
                    // returning null cancels the login.
                    offlinePw = await DataAccessCallback.RequestOfflineDatabasePassword(counter++);
                    if (offlinePw == null)
                        throw new MtoException("Login cancelled by user", VelrivikApiExceptionCode.Canceled);
                }
                OfflineOperations.AuthOperations.Login(offlinePw);
                privateKey = OfflineOperations.EncryptionOperations.Decrypt(offlinePw.GetBytes(), currentRightKey.RightKey);
            }

            var onlinePw = DataAccessCallback.GetLastValidOnlinePassword();
            var encryptedPrivateKey = OfflineOperations.EncryptionOperations.EncryptWithPassword(onlinePw.GetBytes(), privateKey);
            var rightKeyEntity = currentRightKey ?? new MtoDataRight {
                DataId = currentUserId,
                LegitimateId = currentUserId,
                Rights = Rights.ReadPolicy | Rights.WorkOnPolicy | Rights.RealKey | Rights.AssignPolicy,
                EntityState = MtoEntityState.New,
                TimeStampUtc = DateTime.UtcNow
            };
            rightKeyEntity.RightKey = encryptedPrivateKey;
            if (currentRightKey != null)
                rightKeyEntity.EntityState = MtoEntityState.Changed;
            repo.UpdateByEntityState(rightKeyEntity);
            DataAccessCallback.OfflinePwChanged(onlinePw);
        }

        /// <summary>
        /// Does nothing if the offline database or its current user is missing, so
        /// IsRestrictiveUser keeps its previous value.
        /// </summary>
        public void UpdateUserInformation()
        {
            if (OfflineOperations.DatabaseOperations.DatabaseExists())
            {
                var user = OfflineOperations.OrganisationUnitOperations.GetCurrentUser();
                if (user==null)
                {
                    return;
                }
                UserInformation.IsRestrictiveUser = user.RestrictiveUser;
            }
        }

        private async Task CompleteDatabaseProfile()
        {
            // UserId may stay null if the server returns no current user.
            if(UserProfile.UserId==null)
                UserProfile.UserId = (await OnlineOperations.OrganisationUnitOperations.GetCurrentUser())?.Id;
            if (UserProfile.DatabaseId == null)
            {
                UserProfile.DatabaseId = await OnlineOperations.OptionOperations.GetGuidOption("DatabaseId");
                // A DatabaseId that is null or Guid.Empty stops the first login with an exception.
                if (UserProfile.DatabaseId == null || UserProfile.DatabaseId == Guid.Empty)
                    throw new Exception($"{nameof(CompleteDatabaseProfile)} - No DatabaseId");
            }
        }

        /// <summary>
        /// The database is expired only if MobileDatabaseExpirationDays is an integer option above
        /// 0 and a last sync time is known. With 30 days, a last sync 31 days ago is expired and
        /// one 29 days ago is not. A missing option, 0 or no last sync time all mean not expired.
        /// </summary>
        private async Task<bool> IsDbExpired()
        {
            if (await OfflineOperations.OptionOperations.GetOption("MobileDatabaseExpirationDays") is JalrotorOptionInteger option)
            {
                var days = option.ValueInteger;
                if (days == 0)
                    return false;
                if (UserProfile.LastOfflineSyncUtc.HasValue)
                    return UserProfile.LastOfflineSyncUtc.Value.AddDays(days) < DateTime.UtcNow;
            }
            return false;
        }

        public async Task Logout()
        {
            await OnlineOperations.AuthOperations.Logout();
            // The realtime handlers are removed only after the online logout finishes.
            UnregisterCallbacks();
        }

        public static void DeleteOfflineDatabase(UserProfile profile)
        {
            // The using block calls Dispose, which does nothing here, so only the database
            // deletion has an effect.
            using (var access = new DataAccess(profile))
                access.OfflineOperations.DatabaseOperations.DeleteDatabase();
        }

        public void HandleException(Exception ex, string context = null)
        {
            DataAccessCallback.HandleException(ex, context);
        }

        /// <summary>
        /// Builds a separate API client for the given server, unrelated to any session, and pairs
        /// each active database name with that server address, sorted by name. Names b and a on
        /// server S give (a, S) then (b, S).
        /// </summary>
        public static async Task<List<Tuple<string, string>>> GetDatabaseInfoFromServer(string serverAddress, Func<System.Net.Http.HttpMessageHandler> createHandlerFunc)
        {
            var url = AppUtils.Helper.VelrivikConnectionHelper.GetConnectionUrl(serverAddress);
            var velrivikApi = new VelrivikApi.VelrivikApi(url, new VelrivikApiOptions{HttpMessageHandlerFactoryCallback=createHandlerFunc, ClientName = AppData.DeviceTypeString, ClientVersion = AppData.AppVersion });
            var dbNames = await velrivikApi.GetActiveDatabaseNames();

            return dbNames.OrderBy(db => db).Select(db => new Tuple<string,string>(db, serverAddress)).ToList();
        }

        private static bool IgnoreCertificateForGetDatabaseInfoFromServerCallback(object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslpolicyerrors)
        {
            // A certificate is accepted only when SslPolicyErrors is None.
            return sslpolicyerrors == System.Net.Security.SslPolicyErrors.None;
        }

        public void Dispose()
        {
        }

        private void ApiOnServerStatusChanged(object sender, VelrivikServerStatus e)
        {
        }
    }
}
