/*
 * Reads data-image lists and manages the logo and icon attached to a data image, forwarding each
 * call to the DataImageManager of a new UserDataAccess. List, add-or-update and delete methods
 * return Tasks that do the work on the thread pool through Task.Run. Existence checks and path
 * lookups run synchronously on the caller's thread. In every method the access object is created
 * and disposed within the same unit of work, so nothing is shared between calls.
 */
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineImageOperations : OfflineBaseOperations
    {
        public OfflineImageOperations(OfflineOperations operations) : base(operations)
        {
        }

        public Task<IList<MtoDataImage>> GetDataImageList(ListFilter filter)
        {
            // The using sits inside the lambda, so the access object is built and disposed on the
            // pool thread after the list is returned.
            Task<IList<MtoDataImage>> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    return userDataAccess.DataImageManager.GetDataImageList(filter);
                }
            });

            return result;
        }

        public Task AddOrUpdateLogo(Guid dataIamgeId, byte[] logoBytes)
        {
            // With an async lambda Task.Run unwraps the inner task, so the returned Task completes
            // only when the manager's AddOrUpdateLogo finishes, and the await inside using keeps
            // the access object alive until then; exceptions surface on the returned task.
            Task result = Task.Run(async () =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    await userDataAccess.DataImageManager.AddOrUpdateLogo(dataIamgeId, logoBytes);
                }
            });

            return result;
        }

        public Task DeleteLogo(Guid dataImageId)
        {
            // Same pattern as AddOrUpdateLogo: disposal waits for the delete to complete.
            Task result = Task.Run(async () =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    await userDataAccess.DataImageManager.DeleteLogo(dataImageId);
                }
            });

            return result;
        }

        /// <summary>
        /// Runs synchronously and blocks the caller until the manager answers.
        /// </summary>
        public bool DoesLogoForImageExist(Guid dataImageId)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.DataImageManager.DoesLogoForImageExist(dataImageId);
            }
        }

        /// <summary>
        /// Mirrors AddOrUpdateLogo for the icon, including disposal only after the awaited call
        /// completes.
        /// </summary>
        public Task AddOrUpdateIcon(Guid dataIamgeId, byte[] iconBytes)
        {
            Task result = Task.Run(async () =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    await userDataAccess.DataImageManager.AddOrUpdateIcon(dataIamgeId, iconBytes);
                }
            });

            return result;
        }

        public Task DeleteIcon(Guid dataImageId)
        {
            Task result = Task.Run(async () =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    await userDataAccess.DataImageManager.DeleteIcon(dataImageId);
                }
            });

            return result;
        }

        public bool DoesIconForImageExist(Guid dataImageId)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.DataImageManager.DoesIconForImageExist(dataImageId);
            }
        }

        /// <summary>
        /// Each access object is constructed with DataAccessConfiguration.ImagePath from
        /// OfflineOperations; the returned path comes from a manager built with that configuration.
        /// </summary>
        public string GetLogoPath(Guid dataImageId)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.DataImageManager.GetLogoPath(dataImageId);
            }
        }

        public string GetIconPath(Guid dataImageId)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.DataImageManager.GetIconPath(dataImageId);
            }
        }
    }
}
