using System;
using System.ComponentModel.DataAnnotations.Schema;
using AlleRo;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>The content of a document container, kept in its own table.</summary>
    public class MtoDocumentData : ISynchronizeableMtoEntity
    {
        private DateTime _timeStampUtc;

        /// <summary>
        /// Keys are assigned by the caller, never generated by the database.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        public byte[] DocumentData { get; set; }

        /// <summary>
        /// SyncOperation, EntityState, TransactionId and Revision are not mapped, so they live only
        /// in memory and are lost when the row is loaded again.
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
            // Every value passes through CorrectDateTimeKind before it is kept, also one set while
            // loading from the database.
            set => _timeStampUtc = value.CorrectDateTimeKind();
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
