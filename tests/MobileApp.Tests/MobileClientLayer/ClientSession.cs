using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using AppUtils.Extensions;
using MobileClientLayer.Callbacks;
using MobileClientLayer.Data;
using MobileClientLayer.Enums;
using MobileClientLayer.Operations.OfflineOperations;
using MobileClientLayer.Session;
using MobileClientLayer.TaskScheduling;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using VelrivikApi.Data;

namespace MobileApp.Tests.MobileClientLayer
{
    /// <summary>Answers the client layer's callbacks as the app's session would, and records what it was asked.</summary>
    public class TestCallback : IDataAccessCallback
    {
        /// <summary>
        /// CertificateAnswer is what GetActionForInvalidCertificate returns. The counters record
        /// how often each callback was asked.
        /// </summary>
        public InvalidCertificateAction CertificateAnswer;
        public int CertificateQuestions, ProfileChanges, SyncQuestions;
        public readonly List<string> Events = new List<string>();

        public string UsedPassword { get; set; }
        public ITaskManagerCallback TaskManagerCallback => null;
        public void SetIgnoreDbProfileChangedEvent(bool newValue) { }
        public void DbProfileChanged() => ProfileChanges++;
        public Task<IReadOnlyCollection<VelrivikMultiFactorAuthenticationField>> OnRequestMfa(VelrivikMultiFactorAuthenticationRequest request) => throw new NotSupportedException();
        /// <summary>
        /// Throws so that a test reaching online login fails at once instead of waiting.
        /// </summary>
        public Task<bool> RequestOnlineLogin() => throw new NotSupportedException("offline test");
        public Task<bool> ShouldReconnectAfterSessionExpired() => Task.FromResult(false);
        public Task<bool> ShouldReconnectAfterCredentialsBecameInvalid() => Task.FromResult(false);
        public Task<ChangeUserPasswordResult> RequestNewUserPassword(VelrivikPolicy policy, bool userHasToChangePasswordOnNextLogin, DateTime userLastPasswordChange) => Task.FromResult<ChangeUserPasswordResult>(null);
        public string GetLastValidOnlinePassword() => UsedPassword;
        public InvalidCertificateAction GetActionForInvalidCertificate() { CertificateQuestions++; return CertificateAnswer; }
        public HttpMessageHandler CreateHttpHandler(Func<X509Certificate2, bool> funcShouldAcceptInvalidCertificate) => new HttpClientHandler();
        public void OfflinePwChanged(string offlinePw) { }
        public Task<string> RequestOfflineDatabasePassword(int counter) => Task.FromResult<string>(null);
        public void HandleException(Exception ex, string context) => Events.Add("exception " + ex.Message);
        /// <summary>
        /// Always declines, so no sync ever runs during these tests. The question is still logged
        /// and counted.
        /// </summary>
        public bool ShouldExecuteSync(bool isManualSync) { lock (Events) Events.Add("sync asked"); SyncQuestions++; return false; }
        public Task SyncStarted() => Task.CompletedTask;
        public Task SyncFinished() => Task.CompletedTask;
        public Task ShowMessage(string resourceName) => Task.CompletedTask;
        public Task<bool> ShowYesNoMessage(string resourceName) => Task.FromResult(false);
        public void Info(string message) { }
        public void Error(Exception exception, string whatHappened) { }
        public void Warning(string warning) { }
        public void Fatal(string message) { }
    }

    /// <summary>
    /// A DataAccess as the app's session builds it, over a fresh offline database in a folder of its own, holding
    /// one user (whose private key the offline password opens) and one group the user may add to.
    /// </summary>
    public sealed class ClientSession : IDisposable
    {
        public const string Password = "offline pw 1";
        /// <summary>
        /// There is one temporary parent per test run. Each session's own Guid folder below it
        /// keeps the databases of parallel sessions apart.
        /// </summary>
        public static readonly string SharedFolder = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid());

        public readonly string Folder = Path.Combine(SharedFolder, Guid.NewGuid().ToString());
        public readonly TestCallback Callback = new TestCallback { UsedPassword = Password };
        public readonly UserProfile Profile;
        public readonly DataAccess DataAccess;
        public readonly MtoOrganisationUnitUser User;
        public readonly JalrotorOrganisationUnitGroup Group;

        /// <summary>
        /// The factory is static, so it is initialised once, before any session opens a database.
        /// </summary>
        static ClientSession()
        {
            Directory.CreateDirectory(SharedFolder);
            MobileDbContextFactory.Initialize(new DbContextConfig { DeviceType = DeviceType.Android, ContextType = ContextType.Production });
        }

        public ClientSession(bool login = true)
        {
            Directory.CreateDirectory(Folder);
            Profile = new UserProfile { ProfileId = Guid.NewGuid(), DatabasePath = Path.Combine(Folder, "offline.db"), ServerAddress = "127.0.0.1:9", DatabaseName = "db", UserName = "anna" };
            DataAccess = new DataAccess(Profile, Callback, new DataAccessConfiguration { ImagePath = Path.Combine(Folder, "icons") });
            // The schema must exist before the seeded rows below are added.
            DataAccess.Operations.DatabaseOperations.CreateOrMigrateDatabase();

            // The public key goes on the user. The private key is stored in the user's own right,
            // encrypted with the offline password, which is what Login opens.
            var keys = Offline.EncryptionOperations.GenerateKeyPair();
            User = new MtoOrganisationUnitUser { Id = Guid.NewGuid(), UserName = "anna", FirstName = "Anna", PublicKey = keys.EncryptionKey, DataStates = DataStates.StateActive, EntityState = MtoEntityState.Added };
            Group = new JalrotorOrganisationUnitGroup { Id = Guid.NewGuid(), GroupName = "Team", DataStates = DataStates.StateActive, EntityState = MtoEntityState.Added };
            using (var repo = Offline.NewRepository)
            {
                repo.Add(User);
                repo.Add(Group);
                repo.Add(new MtoTag { Id = Guid.NewGuid(), Name = MtoTag.SysTagFavorite, SystemTag = true, EntityState = MtoEntityState.Added });
                // The group right adds RightAppend to RightAll and carries no key. The rights
                // tests check that flag.
                repo.Add(Right(User.Id, Rights.RightAll, Offline.EncryptionOperations.EncryptWithPassword(Password.GetBytes(), keys.DecryptionKey)),
                         Right(Group.Id, Rights.RightAll | Rights.RightAppend, null));
            }
            // Set after the user row exists and before Login, so the profile names the seeded
            // user.
            Profile.UserId = User.Id;
            // With login false, a test can run the offline login itself.
            if (login)
                Offline.AuthOperations.Login(Password);
        }

        /// <summary>
        /// Throws InvalidCastException if DataAccess.Operations is not an OfflineOperations.
        /// </summary>
        public OfflineOperations Offline => (OfflineOperations)DataAccess.Operations;

        /// <summary>
        /// Every seeded right belongs to the seeded user and is an owner right.
        /// </summary>
        private MtoDataRight Right(Guid dataId, Rights rights, byte[] rightKey) =>
            new MtoDataRight { DataId = dataId, LegitimateId = User.Id, Rights = rights, RightKey = rightKey, OwnerRight = true, EntityState = MtoEntityState.Added };

        public void Dispose()
        {
            DataAccess.Dispose();
        }
    }
}
