/*
 * Tag access: a filtered list, a single tag by id, and add-or-update returning an MtoTag, all
 * asynchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;

namespace MobileClientLayer.Operations.Interfaces
{
    public interface ITagOperations
    {
        Task<IList<MtoTag>> GetTags(ListFilter filter);
        Task<MtoTag> GetTag(Guid id);
        Task<MtoTag> AddOrUpdateTag(MtoTag newTag);
    }
}
