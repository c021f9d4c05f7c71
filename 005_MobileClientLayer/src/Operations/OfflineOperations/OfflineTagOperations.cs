/*
 * Reads and writes tags; each method runs its TagManager call inside Task.Run with a new
 * UserDataAccess that is disposed when the call returns.
 */
using MobileClientLayer.Operations.Interfaces;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineTagOperations : OfflineBaseOperations, ITagOperations
    {
        public OfflineTagOperations(OfflineOperations operations) : base(operations)
        {
        }

        public Task<MtoTag> GetTag(Guid id)
        {
            Task<MtoTag> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    return userDataAccess.TagManager.GetTag(id);
                }
            });

            return result;
        }

        public Task<IList<MtoTag>> GetTags(ListFilter filter)
        {
            Task<IList<MtoTag>> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    // The interface's GetTags maps onto the manager's GetTagList with the same
                    // filter.
                    return userDataAccess.TagManager.GetTagList(filter);
                }
            });

            return result;
        }

        public Task<MtoTag> AddOrUpdateTag(MtoTag newTag)
        {
            Task<MtoTag> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    // Only Name, Description, SystemTag and Color are taken from newTag, together
                    // with a fixed true. Any other property of newTag, such as an id, is not
                    // passed. The caller receives the tag the manager returns rather than the
                    // object it sent in.
                    return userDataAccess.TagManager.AddOrUpdateTag(newTag.Name, newTag.Description, newTag.SystemTag, newTag.Color, true);
                }
            });

            return result;
        }
    }
}
