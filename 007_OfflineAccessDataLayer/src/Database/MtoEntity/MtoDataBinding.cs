using System;
using System.ComponentModel.DataAnnotations.Schema;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Binds a data record (DataId) to a parent record (ParentDataId), e.g. a container to its organisation unit.
    /// The key is the pair (set in MobileDbContext).
    /// </summary>
    public class MtoDataBinding : ISynchronizeableMtoEntity
    {
        private DateTime _timeStampUtc;

        /// <summary>
        /// Both ends of the binding are indexed, so lookups work by child and by parent.
        /// </summary>
        [Index]
        public Guid DataId { get; set; }
        public MtoEntityObjectType DataType { get; set; }
        [ForeignKey("DataId")]
        public virtual MtoData Data { get; set; }

        [Index]
        public Guid ParentDataId { get; set; }
        public MtoEntityObjectType ParentDataType { get; set; }
        [ForeignKey("ParentDataId")]
        public virtual MtoData ParentData { get; set; }

        /// <summary>
        /// NotMapped members exist only in memory and are never stored with the row.
        /// </summary>
        [NotMapped]
        public SyncOperation SyncOperation { get; set; }

        [NotMapped]
        public MtoEntityState EntityState { get; set; }

        [NotMapped]
        public Guid TransactionId { get; set; }

        public DateTime TimeStampUtc
        {
            get => _timeStampUtc;
            // Every assignment, including one from the database, is normalised by
            // CorrectDateTimeKind.
            set => _timeStampUtc = value.CorrectDateTimeKind();
        }

        public bool ExistsOnServer { get; set; }
        public bool HasLocalChanges { get; set; }
        public bool RequireResync { get; set; }
        /// <summary>
        /// Unlike the other sync flags, the revision is not stored.
        /// </summary>
        [NotMapped]
        public long Revision { get; set; }
        public bool IsDeleted { get; set; }
        public bool HadErrorWhileSyncToServer { get; set; }
        public string LastSyncToServerError { get; set; }
    }
}
