/*
 * Defines the entity for a named group of templates owned by an organisation unit, which may sit
 * under a parent group of the same type. Beside its own columns it carries the client/server
 * synchronization fields. The timestamp is normalized with CorrectDateTimeKind whenever it is
 * assigned.
 */
using System;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Group of templates
    /// </summary>
    public class MtoTemplateGroup : ISynchronizeableMtoEntity, IObjectWithId
    {
        /// <summary>
        /// The id of the group
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        /// <summary>
        /// The group name
        /// </summary>
        [MaxLength(length: 255)]
        public string Name { get; set; }

        /// <summary>
        /// The OU which owns the group
        /// </summary>
        [Index]
        public Guid OrganisationUnitId { get; set; }

        /// <summary>
        /// The org unit of the profile owner
        /// </summary>
        [ForeignKey("OrganisationUnitId")]
        public virtual JalrotorOrganisationUnit OrganisationUnit { get; set; }

        /// <summary>
        /// Nullable, so a group can have no parent; the Index attribute marks this column for an
        /// index.
        /// </summary>
        [Index]
        public Guid? ParentGroupId { get; set; }

        /// <summary>
        /// Self-reference: this navigation resolves through ParentGroupId to another
        /// MtoTemplateGroup, so groups can form a tree.
        /// </summary>
        [ForeignKey("ParentGroupId")]
        public virtual MtoTemplateGroup ParentGroup { get; set; }

        #region Fields required for synchronization between local client and server
        /// <inheritdoc />
        [NotMapped]
        public SyncOperation SyncOperation { get; set; }
        /// <inheritdoc />
        [NotMapped]
        public MtoEntityState EntityState { get; set; }
        /// <inheritdoc />
        [NotMapped]
        public Guid TransactionId { get; set; }

        /// <inheritdoc />
        public DateTime TimeStampUtc
        {
            get { return _timeStampUtc; }
            // Each assigned value passes through CorrectDateTimeKind before it is stored, so reads
            // return the corrected value, not the raw input.
            set { _timeStampUtc = value.CorrectDateTimeKind(); }
        }
        /// <summary>
        /// Written only by the TimeStampUtc setter above.
        /// </summary>
        private DateTime _timeStampUtc;

        /// <inheritdoc />
        public bool ExistsOnServer { get; set; }
        /// <inheritdoc />
        public bool HasLocalChanges { get; set; }
        /// <inheritdoc />
        public bool RequireResync { get; set; }
        /// <summary>
        /// NotMapped, like SyncOperation, EntityState and TransactionId, so Revision gets no
        /// database column and lives only on the object.
        /// </summary>
        [NotMapped]
        public long Revision { get; set; }
        /// <inheritdoc />
        public bool IsDeleted { get; set; }

        /// <inheritdoc />
        public bool HadErrorWhileSyncToServer { get; set; }
        /// <inheritdoc />
        public string LastSyncToServerError { get; set; }
        #endregion
    }
}
