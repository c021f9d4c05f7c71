/*
 * Holds a password policy as a persisted entity that can be synchronised. It covers length and
 * character-class requirements, lists of disallowed characters and passwords, and a minimum
 * quality score, plus the flags that track local changes, deletion and sync errors against the
 * server. The indexed Name serves as both display name and extended name, and DataType always
 * reports the MtoPolicy entity type.
 */
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public class MtoPolicy : IMtoPolicy, ISynchronizeableMtoEntity, IObjectWithId
    {
        /// <summary>
        /// The database does not generate this key, so the Guid must be set before the entity is
        /// inserted.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }
        [Index]
        [MaxLength(100)]
        public String Name { get; set; }
        public String Description { get; set; }

        //Requirements
        public Int32 PasswordLenght { get; set; }
        public Boolean UpperCase { get; set; }
        public Boolean LowerCase { get; set; }
        public Boolean Numbers { get; set; }
        public Boolean SpecialChars { get; set; }
        public Int32 RequiredCategories { get; set; }
        public Boolean Space { get; set; }
        public Boolean SimilarChars { get; set; }
        public String NotAllowedChars { get; set; }
        public String SpecialCharList { get; set; }
        public String NotAllowedPasswords { get; set; }
        public Int32 NotAllowedPasswordCount { get; set; }
        public Boolean NotAllowedPasswordUsername { get; set; }

        //Quality
        public Int32 MinimumPasswordQuality { get; set; }

        #region MtoData
        [NotMapped]
        public SyncOperation SyncOperation { get; set; }
        #endregion

        #region DataBase

        #region Data
        /// <summary>
        /// DataName and ExtendedDataName both return Name unchanged, so a null Name gives null from
        /// both.
        /// </summary>
        public string DataName()
        {
            return Name;
        }

        public string ExtendedDataName()
        {
            return Name;
        }

        /// <summary>
        /// Returns the enum member name as text, the same value DataType returns in typed form.
        /// </summary>
        public string DataTypeName()
        {
            return MtoEntityObjectType.MtoPolicy.ToString();
        }

        public MtoEntityObjectType DataType()
        {
            return MtoEntityObjectType.MtoPolicy;
        }
        #endregion

        [NotMapped]
        public MtoEntityState EntityState { get; set; }
        [NotMapped]
        public Guid TransactionId { get; set; }
        /// <summary>
        /// Values assigned through the setter pass through CorrectDateTimeKind. Until then the
        /// field keeps the default DateTime.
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
        public Boolean RequireResync { get; set; }
        /// <summary>
        /// Revision is not mapped, so it does not survive a reload from the database.
        /// HadErrorWhileSyncToServer and LastSyncToServerError, by contrast, are stored columns.
        /// </summary>
        [NotMapped]
        public long Revision { get; set; }
        public Boolean IsDeleted { get; set; }
        public Boolean HadErrorWhileSyncToServer { get; set; }
        public String LastSyncToServerError { get; set; }
        #endregion
    }
}
