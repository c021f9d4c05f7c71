/*
 * Links one data item (DataId) to a target data item (TargetId) inside a template group, and
 * carries a tag list, an optional object type and the usual sync bookkeeping flags. The nullable
 * DataType is stored through the int column DataTypeInDb, and every TimeStampUtc assignment is
 * passed through CorrectDateTimeKind before it is kept. TagIds is not mapped, while
 * SerializedTagIds is a stored string left out of data-contract serialization; nothing in this
 * class converts between the two.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LinqKit;
using AppUtils;
using System.Linq.Expressions;
using AlleRo;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    public class JalrotorDataTagTemplate : ISynchronizeableMtoEntity
    {
        [Index]
        public Guid DataId { get; set; }

        [ForeignKey("DataId")]
        public virtual MtoData Data { get; set; }

        [NotMapped]
        public List<Guid> TagIds { get; set; }
        [IgnoreDataMember]
        public string SerializedTagIds { get; set; }

        [Index]
        public Guid TargetId { get; set; }

        [ForeignKey("TargetId")]
        public virtual MtoData Target { get; set; }

        [NotMapped]
        public MtoEntityObjectType? DataType { get; set; }

        [IgnoreDataMember]
        [Column("DataType")]
        [Index]
        public int DataTypeInDb
        {
            get
            {
                // A null DataType is written as 0, so any enum member whose value is 0 reads back
                // from the database as null.
                if (DataType.HasValue == false) return (int) 0;
                return (int) DataType;
            }
            set
            {
                // Inverse of the getter: 0 becomes null and any other int is cast without a range
                // check, so 5 becomes (MtoEntityObjectType)5 even if no member has that value.
                DataType = value == 0 ? (MtoEntityObjectType?) null : (MtoEntityObjectType?) value;
            }
        }

        [Index]
        public Guid TemplateGroupId { get; set; }
        [ForeignKey("TemplateGroupId")]
        public virtual MtoTemplateGroup TemplateGroup { get; set; }

        [NotMapped]
        public SyncOperation SyncOperation { get; set; }

        [NotMapped]
        public MtoEntityState EntityState { get; set; }

        [NotMapped]
        public Guid TransactionId { get; set; }

        private DateTime _timeStampUtc;

        [Index]
        public DateTime TimeStampUtc
        {
            get { return _timeStampUtc; }
            set
            {
                // The backing field only ever holds whatever CorrectDateTimeKind returned, so
                // readers never see the raw assigned value.
                _timeStampUtc = value.CorrectDateTimeKind();
            }
        }

        public bool ExistsOnServer { get; set; }
        public bool HasLocalChanges { get; set; }
        public bool RequireResync { get; set; }
        /// <summary>
        /// Revision is NotMapped, so it is not persisted with the row.
        /// </summary>
        [NotMapped]
        public long Revision { get; set; }
        public bool IsDeleted { get; set; }
        public bool HadErrorWhileSyncToServer { get; set; }
        public string LastSyncToServerError { get; set; }

    }

}
