using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AlleRo;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>One logbook entry: an event on a data record, by an organisation unit.</summary>
    public class MtoLogbook : ISynchronizeableMtoEntity
    {
        private DateTime _timeStampUtc;

        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        /// <summary>
        /// No foreign key here. DataId may name data of any type, given by DataType.
        /// </summary>
        [Index]
        public Guid DataId { get; set; }
        public MtoEntityObjectType? DataType { get; set; }
        public string DataName { get; set; }
        public Guid? DataActiveDirectoryProfileId { get; set; }

        public MtoLogbookEvent LogbookEvent { get; set; }
        public string Info { get; set; }
        public int HashCode { get; set; }

        [Index]
        public Guid? OrganisationUnitId { get; set; }
        /// <summary>
        /// The navigation follows OrganisationUnitId and is null when the entry has no organisation
        /// unit.
        /// </summary>
        [ForeignKey("OrganisationUnitId")]
        public virtual JalrotorOrganisationUnit OrganisationUnit { get; set; }

        [MaxLength(50)]
        public string ClientComputerName { get; set; }
        /// <summary>
        /// 46 characters hold any IPv4 or IPv6 address in text form, which is at most 45 characters
        /// long.
        /// </summary>
        [MaxLength(46)]
        public string ClientIpAdress { get; set; }
        /// <summary>
        /// 20 characters hold a MAC address written as six hex pairs with separators, which is 17
        /// characters.
        /// </summary>
        [MaxLength(20)]
        public string ClientMacAdress { get; set; }
        [MaxLength(50)]
        public string ClientType { get; set; }
        [MaxLength(50)]
        public string ClientUser { get; set; }

        [NotMapped]
        public SyncOperation SyncOperation { get; set; }

        [NotMapped]
        public MtoEntityState EntityState { get; set; }

        [NotMapped]
        public Guid TransactionId { get; set; }

        public DateTime TimeStampUtc
        {
            get => _timeStampUtc;
            // As in the other entities, the setter always runs CorrectDateTimeKind.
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
