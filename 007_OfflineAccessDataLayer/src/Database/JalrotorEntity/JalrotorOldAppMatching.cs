using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    /// <summary>
    /// Record that links a data object to legacy VelrivikId and AppUuid values; it is synced like the
    /// other entities.
    /// </summary>
    public class JalrotorOldAppMatching : ISynchronizeableMtoEntity
    {
        private DateTime _timeStampUtc;

        /// <summary>
        /// Ids are assigned by the caller, never by the database.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        [Index]
        public Guid DataId { get; set; }
        public MtoEntityObjectType DataType { get; set; }
        public int VelrivikId { get; set; }
        /// <summary>
        /// AppUuid is nullable, so a matching may carry only the VelrivikId.
        /// </summary>
        public Guid? AppUuid { get; set; }
        public string AdditionalData { get; set; }


        /// <summary>
        /// Not mapped: these three members hold sync state during processing and are never read
        /// back from the table.
        /// </summary>
        [NotMapped]
        public SyncOperation SyncOperation { get; set; }

        [NotMapped]
        public MtoEntityState EntityState { get; set; }

        [NotMapped]
        public Guid TransactionId { get; set; }

        public DateTime TimeStampUtc
        {
            get { return _timeStampUtc; }
            set { _timeStampUtc = value.CorrectDateTimeKind(); }
        }

        public bool ExistsOnServer { get; set; }
        public bool HasLocalChanges { get; set; }
        public bool RequireResync { get; set; }
        [NotMapped]
        public long Revision { get; set; }
        public bool IsDeleted { get; set; }
        public bool HadErrorWhileSyncToServer { get; set; }
        public string LastSyncToServerError { get; set; }
    }
}
