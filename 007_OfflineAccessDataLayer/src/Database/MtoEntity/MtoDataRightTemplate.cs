using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// A right that a template group grants on new data of a type below a target. The key spans all five id
    /// columns (set in MobileDbContext).
    /// </summary>
    public class MtoDataRightTemplate : ISynchronizeableMtoEntity
    {
        private DateTime _timeStampUtc;

        public Guid DataId { get; set; }
        [ForeignKey("DataId")]
        public virtual MtoData Data { get; set; }

        [Index]
        public Guid LegitimateId { get; set; }
        [ForeignKey("LegitimateId")]
        public virtual MtoData Legitimate { get; set; }

        [Index]
        public Guid TargetId { get; set; }
        [ForeignKey("TargetId")]
        public virtual MtoData Target { get; set; }

        [Index]
        public Guid TemplateGroupId { get; set; }
        [ForeignKey("TemplateGroupId")]
        public virtual MtoTemplateGroup TemplateGroup { get; set; }

        /// <summary>
        /// Not a column itself; it is stored through DataTypeInDb.
        /// </summary>
        [NotMapped]
        public MtoEntityObjectType? DataType { get; set; }

        /// <summary>DataType as stored in the DataType column; a null DataType is stored as 0.</summary>
        [IgnoreDataMember]
        [Column("DataType")]
        public int DataTypeInDb
        {
            // Kept out of serialisation; only DataType travels. Example: null is written as 0, and
            // any other value as its number.
            get => DataType.HasValue ? (int)DataType : 0;
            // A stored 0 always reads back as null, so an enum member equal to 0 cannot
            // round-trip; other numbers are cast unchecked.
            set => DataType = value == 0 ? (MtoEntityObjectType?)null : (MtoEntityObjectType)value;
        }

        public Rights Rights { get; set; }
        public bool OwnerRight { get; set; }

        [NotMapped]
        public SyncOperation SyncOperation { get; set; }

        [NotMapped]
        public MtoEntityState EntityState { get; set; }

        [NotMapped]
        public Guid TransactionId { get; set; }

        public DateTime TimeStampUtc
        {
            get => _timeStampUtc;
            // Every assignment is normalised by CorrectDateTimeKind, as in MtoDataBinding.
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
