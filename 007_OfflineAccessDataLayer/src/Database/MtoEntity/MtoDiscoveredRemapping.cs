using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AlleRo;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Maps a discovered item name of a discovery source type to a container field type. The key is
    /// (DiscoveredItemName, DiscoveredType), set in MobileDbContext.
    /// </summary>
    public class MtoDiscoveredRemapping : IMtoEntity
    {
        private DateTime _timeStampUtc;

        [MaxLength(448)]
        public string DiscoveredItemName { get; set; }
        public JalrotorDiscoveredAccountSourceType DiscoveredType { get; set; }
        public MtoContainerItemType ContainerItemType { get; set; }
        public bool IsUserField { get; set; }

        [NotMapped]
        public MtoEntityState EntityState { get; set; }

        public DateTime TimeStampUtc
        {
            get => _timeStampUtc;
            set => _timeStampUtc = value.CorrectDateTimeKind();
        }

        public bool ExistsOnServer { get; set; }
        public bool HasLocalChanges { get; set; }
        public bool IsDeleted { get; set; }
    }
}
