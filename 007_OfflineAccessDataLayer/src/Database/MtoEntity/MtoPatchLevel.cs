/*
 * Stores one patch-level record as a persisted entity keyed by a Guid the caller assigns.
 * VersioningFieldV059 is its only data value, alongside the usual sync and deletion flags.
 */
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public class MtoPatchLevel : IMtoEntity
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }
        public Int32 VersioningFieldV059 { get; set; }

        /// <summary>
        /// NotMapped properties such as SyncOperation, EntityState and TransactionId exist only in
        /// memory and are never written to the database.
        /// </summary>
        [NotMapped]
        public SyncOperation SyncOperation { get; set; }

        #region Database
        [NotMapped]
        public MtoEntityState EntityState { get; set; }
        [NotMapped]
        public Guid TransactionId { get; set; }
        /// <summary>
        /// Holds the default DateTime until something is assigned, because only values that pass
        /// through the setter go through CorrectDateTimeKind.
        /// </summary>
        private DateTime _timeStampUtc;
        public DateTime TimeStampUtc
        {
            get
            {
                return _timeStampUtc;
            }
            set
            {
                _timeStampUtc = value.CorrectDateTimeKind();
            }
        }
        public Boolean ExistsOnServer { get; set; }
        public Boolean HasLocalChanges { get; set; }
        public Boolean IsDeleted { get; set; }
        #endregion
    }
}
