/*
 * Base for the offline operation groups. It holds the shared OfflineOperations and creates data
 * access objects from its repository, user context and image path.
 */
using System.Security;
using MobileClientLayer.Data;
using MobileClientLayer.Enums;
using MobileClientLayer.Session;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Manager;
using OfflineAccessDataLayer.UserContext;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public abstract class OfflineBaseOperations
    {
        public readonly OfflineOperations Operations;

        protected OfflineBaseOperations(OfflineOperations operations)
        {
            this.Operations = operations;
        }

        /// <summary>
        /// Every read creates a new UserDataAccess, so callers wrap it in using and dispose it
        /// themselves.
        /// </summary>
        protected UserDataAccess UserDataAccess => new UserDataAccess(Operations.NewRepository, Operations.UserContext, Operations.DataAccessConfiguration.ImagePath);
    }
}
