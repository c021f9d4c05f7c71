using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Filter;

namespace MobileClientLayer.Operations.Interfaces
{
    /// <summary>
    /// Tag lookup and saving.
    /// </summary>
    public interface ITagOperations
    {
        Task<IList<JalrotorTag>> GetTags(ListFilter filter);
        Task<JalrotorTag> GetTag(Guid id);
        Task<JalrotorTag> AddOrUpdateTag(JalrotorTag newTag);
    }
}
