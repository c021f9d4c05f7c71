/*
 * Gathers container, tag and logbook entities plus a Guid-to-Guid map for one upload, and converts
 * them into the server argument type by mapping each list element by element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using MobileClientLayer.Helper.Mapper;

namespace MobileClientLayer.Synchronisation
{
    /// <summary>
    /// Carries offline changes for one push to the server; ToVelrivik converts it into the server
    /// interface's argument type.
    /// </summary>
    public class JalrotorSyncToServerArgs
    {
        /// <summary>
        /// Containers and Tags start unassigned, so callers must set them before calling
        /// ToVelrivik.
        /// </summary>
        public List<MtoContainer> Containers;
        public List<MtoTag> Tags;
        public List<MtoLogbook> LogbookEntries
        {
            get;set;
        }

        public Dictionary<Guid, Guid> TemplateGroupsForNewData { get; set; }

        public JalrotorSyncToServerArgs()
        {
        }

        /// <summary>
        /// All three lists must be non-null, since Select throws on a null source; element order is
        /// kept, and the same dictionary instance is passed on, not copied.
        /// </summary>
        public VelrivikApi.Synchronization.VelrivikSyncToServerArgs ToVelrivik()
        {
            return new VelrivikApi.Synchronization.VelrivikSyncToServerArgs()
            {
                Containers = new List<VelrivikApi.Data.VelrivikContainer>(this.Containers.Select(EntityToVelrivikApiMapper.MapContainer)),
                Tags = new List<VelrivikApi.Data.VelrivikTag>(this.Tags.Select(EntityToVelrivikApiMapper.MapTag)),
                LogbookEntries = new List<VelrivikApi.Data.VelrivikLogbook>(this.LogbookEntries.Select(EntityToVelrivikApiMapper.MapLogbookEntry)),
                TemplateGroupsForNewData = this.TemplateGroupsForNewData
            };
        }
    }
}
