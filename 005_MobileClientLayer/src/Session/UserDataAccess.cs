/*
 * Bundles a Repository, a UserContext and an image path, and hands out manager objects built on
 * them. Each manager property creates a new instance on every read, so two reads give separate
 * objects that share the same repository and context. Only DataImageManager also receives
 * ImagePath. Disposing this object disposes the repository alone; the UserContext is not disposed
 * here.
 */
using System;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Manager;
using OfflineAccessDataLayer.UserContext;

namespace MobileClientLayer.Session
{
    public class UserDataAccess : IDisposable
    {
        public Repository Repository;
        public UserContext UserContext;
        public string ImagePath;

        public UserDataAccess(Repository repo, UserContext userContext, string imagePath)
        {
            Repository = repo;
            UserContext = userContext;
            ImagePath = imagePath;
        }

        /// <summary>
        /// Not cached: each access constructs a new manager around the current Repository and
        /// UserContext fields.
        /// </summary>
        public BindingManager BindingManager => new BindingManager(Repository, UserContext);
        public ContainerManager ContainerManager => new ContainerManager(Repository, UserContext);
        public DataManager DataManager => new DataManager(Repository, UserContext);
        public OrganisationManager OrganisationManager => new OrganisationManager(Repository, UserContext);
        public PolicyManager PolicyManager => new PolicyManager(Repository, UserContext);
        public RightManager RightManager => new RightManager(Repository, UserContext);
        public RoleManager RoleManager => new RoleManager(Repository, UserContext);
        public TagManager TagManager => new TagManager(Repository, UserContext);
        public OptionManager OptionManager => new OptionManager(Repository, UserContext);
        public DataImageManager DataImageManager => new DataImageManager(Repository, UserContext, ImagePath);
        public LogbookManager LogbookManager => new LogbookManager(Repository, UserContext);
        public TemplateManager TemplateManager => new TemplateManager(Repository, UserContext);
        public EncryptionManager EncryptionManager => new EncryptionManager(Repository, UserContext);

        public void Dispose()
        {
            // A null repository is skipped; managers handed out earlier still hold the repository
            // that is disposed here.
            Repository?.Dispose();
        }
    }
}
