using System;
using OfflineAccessDataLayer.Database.DataAccess;

namespace OfflineAccessDataLayer.Manager
{
    /// <summary>
    /// Base of the managers: the repository and user context the manager works with, and the other managers on the
    /// same repository and user (a new instance on each access). The repository belongs to the caller, so disposing a
    /// manager leaves it open.
    /// </summary>
    public abstract class BaseManager : IDisposable
    {
        /// <summary>The server's encryption version, which decides how new keys are made.</summary>
        public static int EncryptionVersion { get; set; }

        protected BaseManager(Repository repository, UserContext.UserContext userContext)
        {
            Repository = repository;
            UserContext = userContext;
            DataRepository = new DataRepository(repository);
        }

        public Repository Repository { get; }

        public DataRepository DataRepository { get; }

        public UserContext.UserContext UserContext { get; }

        protected BindingManager BindingManager => new BindingManager(Repository, UserContext);
        protected DataManager DataManager => new DataManager(Repository, UserContext);
        protected EncryptionManager EncryptionManager => new EncryptionManager(Repository, UserContext);
        protected OptionManager OptionManager => new OptionManager(Repository, UserContext);
        protected OrganisationManager OrganisationManager => new OrganisationManager(Repository, UserContext);
        protected RightManager RightManager => new RightManager(Repository, UserContext);
        protected RoleManager RoleManager => new RoleManager(Repository, UserContext);
        protected TagManager TagManager => new TagManager(Repository, UserContext);

        public void Dispose()
        {
        }
    }
}
