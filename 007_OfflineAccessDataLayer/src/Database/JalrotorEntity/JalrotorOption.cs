/*
 * Stores named configuration options as one entity hierarchy. JalrotorOption holds the id, owning
 * data object, name, category, group and synchronisation state, and each subclass adds one typed
 * value. Several subclasses map their values onto the same column names (ValueString, ValueInt),
 * so different option kinds reuse one column. The KnownType list lets data contract serialization
 * carry any subclass where the base type is declared.
 */
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    /// <summary>
    /// Each subtype must be listed as a known type so data contract serialization accepts it where
    /// a JalrotorOption is declared.
    /// </summary>
    [KnownType(typeof(JalrotorOptionBoolean))]
    [KnownType(typeof(JalrotorOptionDateTime))]
    [KnownType(typeof(JalrotorOptionDouble))]
    [KnownType(typeof(JalrotorOptionFile))]
    [KnownType(typeof(JalrotorOptionFolder))]
    [KnownType(typeof(JalrotorOptionInteger))]
    [KnownType(typeof(JalrotorOptionList))]
    [KnownType(typeof(JalrotorOptionPassword))]
    [KnownType(typeof(JalrotorOptionString))]
    [KnownType(typeof(JalrotorOptionTime))]
    [KnownType(typeof(JalrotorOptionIntegerExt))]
    [KnownType(typeof(JalrotorOptionDoubleExt))]
    [KnownType(typeof(JalrotorOptionGlobalEncrypted))]
    [KnownType(typeof(JalrotorOptionSigned))]
    public class JalrotorOption : IObjectWithId, ISynchronizeableMtoEntity
    {
        private DateTime _timeStampUtc;

        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        public virtual MtoData Data { get; set; }

        [NotMapped]
        // If dataId and zudatanId are empty, they should be set to parent option dataid
        // So, when copying options, there is no need to fill up dataIds
        public Guid? ParentDataId { get; set; }

        /// <summary>
        /// DataId and Name are the two members marked PartOfKey here. DataId may be null.
        /// </summary>
        [PartOfKey]
        [Index]
        public Guid? DataId { get; set; }

        [MaxLength(450)]
        [PartOfKey]
        [Index]
        public string Name { get; set; }

        [MaxLength(500)]
        public string Category { get; set; }
        
        [Index]
        public MtoOptionGroup Group { get; set; }

        [NotMapped]
        public SyncOperation SyncOperation { get; set; }

        [NotMapped]
        public MtoEntityState EntityState { get; set; }

        [NotMapped]
        public Guid TransactionId { get; set; }

        public DateTime TimeStampUtc
        {
            get { return _timeStampUtc; }
            // Each assigned value goes through CorrectDateTimeKind before it is stored.
            set { _timeStampUtc = value.CorrectDateTimeKind(); }
        }

        public bool ExistsOnServer { get; set; }
        public bool HasLocalChanges { get; set; }
        public bool RequireResync { get; set; }
        /// <summary>
        /// Unlike the flags around it, Revision is NotMapped and is not persisted.
        /// </summary>
        [NotMapped]
        public long Revision { get; set; }
        public bool IsDeleted { get; set; }
        public bool HadErrorWhileSyncToServer { get; set; }
        public string LastSyncToServerError { get; set; }
    }

    #region Normal Options
    public class JalrotorOptionString : JalrotorOption
    {
        /// <summary>
        /// The ValueString column is shared by the String, Password, List (selected item), File and
        /// Folder options, and by Signed through inheritance. Renaming the column in one class
        /// splits it from the others.
        /// </summary>
        [Column("ValueString")]
        public string ValueString { get; set; }
    }

    public class JalrotorOptionPassword : JalrotorOption
    {
        [Column("ValueString")]
        public string EncryptedPassword { get; set; }
    }

    public class JalrotorOptionInteger : JalrotorOption
    {
        /// <summary>
        /// ValueInt is shared with JalrotorOptionTime.ValueTime, and JalrotorOptionIntegerExt
        /// inherits it.
        /// </summary>
        [Column("ValueInt")]
        public int ValueInteger { get; set; }
    }

    public class JalrotorOptionDouble : JalrotorOption
    {
        /// <summary>
        /// With no Column attribute, the column takes the property name. JalrotorOptionDoubleExt
        /// inherits it.
        /// </summary>
        public double ValueDouble { get; set; }
    }

    public class JalrotorOptionDateTime : JalrotorOption
    {
        private DateTime _valueDateTimeUtc;

        public DateTime ValueDateTimeUtc
        {
            get { return _valueDateTimeUtc; }
            // As with TimeStampUtc, the setter stores the value only after CorrectDateTimeKind.
            set { _valueDateTimeUtc = value.CorrectDateTimeKind(); }
        }
    }

    public class JalrotorOptionBoolean : JalrotorOption
    {
        public bool ValueBoolean { get; set; }
    }

    public class JalrotorOptionList : JalrotorOption
    {
        [Column("ValueString")]
        public string ValueSelectedItem { get; set; }

        /// <summary>
        /// ValueItems is mapped but skipped by data contract serialization, while Items is
        /// NotMapped. Each one covers what the other leaves out.
        /// </summary>
        [IgnoreDataMember]
        public string ValueItems { get; set; }

        [NotMapped]
        public List<string> Items { get; set; }
    }

    public class JalrotorOptionFile : JalrotorOption
    {
        [Column("ValueString")]
        public string ValueFilePath { get; set; }
    }

    public class JalrotorOptionFolder : JalrotorOption
    {
        [Column("ValueString")]
        public string ValueFolderPath { get; set; }
    }

    public class JalrotorOptionTime : JalrotorOption
    {
        [Column("ValueInt")]
        public int ValueTime { get; set; }
    }
    #endregion

    /// <summary>
    /// This adds minimum and maximum columns. Nothing in this class checks that ValueInteger lies
    /// between them.
    /// </summary>
    public class JalrotorOptionIntegerExt : JalrotorOptionInteger
    {
        [Column("ValueIntMin")]
        public int ValueMinInteger { get; set; }

        [Column("ValueIntMax")]
        public int ValueMaxInteger { get; set; }
    }

    /// <summary>
    /// This adds minimum and maximum columns. As with IntegerExt, nothing here checks that
    /// ValueDouble lies between them.
    /// </summary>
    public class JalrotorOptionDoubleExt : JalrotorOptionDouble
    {
        [Column("ValueDoubleMin")]
        public double ValueDoubleMin { get; set; }

        [Column("ValueDoubleMax")]
        public double ValueDoubleMax { get; set; }
    }

    public class JalrotorOptionGlobalEncrypted : JalrotorOption
    {
        /// <summary>
        /// The value is held as raw bytes in its own ValueEncrypted column rather than in
        /// ValueString.
        /// </summary>
        [Column("ValueEncrypted")]
        public byte[] ValueEncrypted { get; set; }
    }
    /// <summary>
    /// This keeps the inherited ValueString and adds a Signature byte array in its own column.
    /// </summary>
    public class JalrotorOptionSigned : JalrotorOptionString
    {
        [Column("Signature")]
        public byte[] Signature { get; set; }
    }
}
