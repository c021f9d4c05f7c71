/*
 * Defines the stored configuration of a notification trigger. It ties a trigger reason to an
 * organisation unit and can narrow it by data object, trigger unit, object type and a list of
 * filter objects. It also carries the bookkeeping fields used to synchronise the record with a
 * server. NotifyTriggerConfigFilterObject is the element type of that filter list.
 */
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    /// <summary>
    /// Element of ConfigFilterObjects. It names one object by its type and id, with an Include flag
    /// beside it.
    /// </summary>
    public class NotifyTriggerConfigFilterObject
    {
        public MtoEntityObjectType ObjectType { get; set; }
        public Guid ObjectId { get; set; }
        public bool Include { get; set; }
    }

    public class JalrotorNotifyTriggerConfig : ISynchronizeableMtoEntity
    {
        private DateTime _timeStampUtc;

        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        [Index]
        public NotifyTriggerReasons NotifyTriggerReason { get; set; }
        /// <summary>
        /// The NotifyTriggerReason value itself serves as the foreign key, so the linked trigger
        /// row is found by the reason.
        /// </summary>
        [ForeignKey("NotifyTriggerReason")]
        public virtual JalrotorNotifyTrigger NotifyTrigger { get; set; }

        [Index]
        public Guid OrganisationUnitId { get; set; }
        [ForeignKey("OrganisationUnitId")]
        public virtual JalrotorOrganisationUnit OrganisationUnit { get; set; }

        /// <summary>
        /// TriggerDataId and TriggerOrganisationUnitId are nullable, so a config may leave either
        /// unset, while OrganisationUnitId is always required.
        /// </summary>
        [Index]
        public Guid? TriggerDataId { get; set; }
        [ForeignKey("TriggerDataId")]
        public virtual MtoData TriggerData { get; set; }

        [Index]
        public Guid? TriggerOrganisationUnitId { get; set; }
        [ForeignKey("TriggerOrganisationUnitId")]
        public virtual JalrotorOrganisationUnit TriggerOrganisationUnit { get; set; }

        [Index]
        public MtoEntityObjectType? TriggerObjectType { get; set; }

        [Index]
        public MtoNotifyTriggerType TriggerType { get; set; }

        public bool CheckRights { get; set; }

        /// <summary>
        /// The list is NotMapped and has no column. ConfigFilterObjectsData is mapped but carries
        /// IgnoreDataMember, so data contract serialization carries the list while the database
        /// holds the string.
        /// </summary>
        [NotMapped]
        public List<NotifyTriggerConfigFilterObject> ConfigFilterObjects { get; set; }

        [IgnoreDataMember]
        public string ConfigFilterObjectsData { get; set; }

        /// <summary>
        /// SyncOperation, EntityState, TransactionId and Revision are NotMapped. They live only on
        /// the object; the other sync flags are stored.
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
            // Every assigned timestamp passes through CorrectDateTimeKind before it is kept, so
            // the getter returns the adjusted value.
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
