using MobileClientLayer.Operations.Interfaces;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Filter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.OfflineOperations
{
    /// <summary>
    /// Tag access, each call running on the thread pool with its own UserDataAccess.
    /// </summary>
    public class OfflineTagOperations : OfflineBaseOperations, ITagOperations
    {
        public OfflineTagOperations(OfflineOperations operations) : base(operations)
        {
        }

        public Task<JalrotorTag> GetTag(Guid id)
        {
            Task<JalrotorTag> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    return userDataAccess.TagManager.GetTag(id);
                }
            });

            return result;
        }

        public Task<IList<JalrotorTag>> GetTags(ListFilter filter)
        {
            Task<IList<JalrotorTag>> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    return userDataAccess.TagManager.GetTagList(filter);
                }
            });

            return result;
        }

        /// <summary>
        /// Only name, description, system flag and colour are passed from newTag, along with a
        /// fixed true flag. Other fields of the argument, including any id, are ignored, and the
        /// tag the manager returns is the result.
        /// </summary>
        public Task<JalrotorTag> AddOrUpdateTag(JalrotorTag newTag)
        {
            Task<JalrotorTag> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    return userDataAccess.TagManager.AddOrUpdateTag(newTag.Name, newTag.Description, newTag.SystemTag, newTag.Color, true);
                }
            });

            return result;
        }
    }
}
