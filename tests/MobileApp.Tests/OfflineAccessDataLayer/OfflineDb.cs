using System;
using System.IO;
using System.Text;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.KeyStore;
using OfflineAccessDataLayer.Manager;
using OfflineAccessDataLayer.UserContext;

namespace MobileApp.Tests.OfflineAccessDataLayer
{
    /// <summary>
    /// A fresh offline database in a temp folder, opened the way the app opens it, holding what a sync from the
    /// server leaves: a group "Company" with a sub group "Sales" and the user "alice" in Sales, whose private key is
    /// stored in her right on herself, encrypted with her password; the favourite system tag and alice's option to add
    /// tags. The managers work for alice.
    /// </summary>
    public sealed class OfflineDb : IDisposable
    {
        public const string Password = "alice-pw";

        public OfflineDb()
        {
            Folder = Path.Combine(Path.GetTempPath(), "offline-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // The context factory must be set before Repository is built, because Create goes
            // through MobileDbContextFactory.Instance.
            MobileDbContextFactory.Initialize(new DbContextConfig { ContextType = ContextType.Sqlite, DeviceType = DeviceType.Android });
            DatabasePath = Path.Combine(Folder, "user.db");
            Repository = new Repository(MobileDbContextFactory.Instance.Create(DatabasePath), 0);

            Company = Add(new JalrotorOrganisationUnitGroup { Id = Guid.NewGuid(), GroupName = "Company" });
            Sales = Add(new JalrotorOrganisationUnitGroup { Id = Guid.NewGuid(), GroupName = "Sales" });
            // Binding Sales under Company makes Sales the sub group; alice is bound to Sales only,
            // not to Company.
            Bind(Sales, Company);

            // No user exists yet, so the key pair is made with an empty UserContext; only the
            // public half goes on the user record.
            var keyPair = new EncryptionManager(Repository, new UserContext()).GenerateKeyPair();
            User = Add(new MtoOrganisationUnitUser { Id = Guid.NewGuid(), UserName = "alice", FirstName = "Alice", LastName = "Smith", PublicKey = keyPair.EncryptionKey });
            Bind(User, Sales);
            UserContext = new UserContext { User = User, UserId = User.Id };
            // alice's right on herself carries her private key encrypted with Password; Login
            // reads it back with the same constant, so both sides must stay on Password.
            AddRight(User.Id, User.Id, Rights.RightRead,
                     new EncryptionManager(Repository, UserContext).EncryptWithPassword(Encoding.UTF8.GetBytes(Password), keyPair.DecryptionKey));
            foreach (var group in new[] { Company, Sales })
            {
                // Read and append on both groups, the parent as well as the sub group.
                AddRight(group.Id, User.Id, Rights.RightRead | Rights.RightAppend);
            }
            Add(new MtoTag { Id = Guid.NewGuid(), Name = MtoTag.SysTagFavorite, SystemTag = true });
            // Stored through Repository.Add directly rather than Add, so only the timestamp is set
            // here.
            Repository.Add(new JalrotorOptionBoolean { Id = Guid.NewGuid(), Name = "UserRightOptionCanAddTag", ValueBoolean = true, TimeStampUtc = DateTime.UtcNow });
        }

        public string Folder { get; }
        public string DatabasePath { get; }
        public Repository Repository { get; }
        public UserContext UserContext { get; }
        public MtoOrganisationUnitUser User { get; }
        public JalrotorOrganisationUnitGroup Company { get; }
        public JalrotorOrganisationUnitGroup Sales { get; }

        /// <summary>
        /// Every access builds a new manager on the same repository and user, so nothing is kept
        /// between calls.
        /// </summary>
        public ContainerManager Containers => new ContainerManager(Repository, UserContext);
        public OrganisationManager Organisation => new OrganisationManager(Repository, UserContext);
        public TagManager Tags => new TagManager(Repository, UserContext);
        public BindingManager Bindings => new BindingManager(Repository, UserContext);
        public RightManager RightManager => new RightManager(Repository, UserContext);

        /// <summary>alice's key ring after an offline login: her private key, opened with her password.</summary>
        public UserKey Login()
        {
            return new UserKey(User, Organisation.GetUserRightKey(User.Id, Password));
        }

        public T Add<T>(T data) where T : MtoData
        {
            data.TimeStampUtc = DateTime.UtcNow;
            data.DataStates = DataStates.StateActive;
            // Marks each row as already on the server, as a sync would leave it.
            data.ExistsOnServer = true;
            Repository.Add(data);
            return data;
        }

        public void Bind(MtoData data, MtoData parent)
        {
            Repository.Add(new MtoDataBinding { DataId = data.Id, DataType = data.DataType(), ParentDataId = parent.Id, ParentDataType = parent.DataType(), TimeStampUtc = DateTime.UtcNow });
        }

        public void AddRight(Guid dataId, Guid legitimateId, Rights rights, byte[] rightKey = null)
        {
            var right = new MtoDataRight { DataId = dataId, LegitimateId = legitimateId, Rights = rights, RightKey = rightKey, TimeStampUtc = DateTime.UtcNow };
            // Computed only after every other field is set, so it covers the finished right.
            right.HashCode = right.GetHashCode();
            Repository.Add(right);
        }

        public void Dispose()
        {
            // The repository is disposed first so the database file is released before the folder
            // is deleted.
            Repository.Dispose();
            try
            {
                // An IOException from a file still held open is ignored, so cleanup never fails a
                // test.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
