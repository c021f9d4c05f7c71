using System;
using System.ComponentModel.DataAnnotations.Schema;
using AlleRo;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// For each user, we need to keep track of how many times a tag has been used in a filter and when it was last used.
    /// </summary>
    public class MtoTagFilterUsageCount : IMtoEntity
    {
        /// <summary>
        /// ID of the tag
        /// </summary>
        public Guid TagId { get; set; }

        /// <summary>
        /// The tag. Name etc.
        /// </summary>
        [ForeignKey("TagId")]
        public virtual MtoTag Tag { get; set; }

        /// <summary>
        /// ID of the organisation unit (user)
        /// </summary>
        public Guid OrganisationUnitId { get; set; }

        /// <summary>
        /// The organisation unit (user)
        /// </summary>
        [ForeignKey("OrganisationUnitId")]
        public virtual JalrotorOrganisationUnit OrganisationUnit { get; set; }

        /// <summary>
        /// How many times has this tag been used
        /// </summary>
        public int UsagesCount { get; set; }

        /// <summary>
        /// When it last ttag was last used
        /// </summary>
        public DateTime LastUsageUtc { get { return _lastUsageUtc; } set { _lastUsageUtc = value.CorrectDateTimeKind(); } }
        /// <summary>
        /// The setter normalises the kind so the last-usage time is always treated as UTC.
        /// </summary>
        private DateTime _lastUsageUtc;

        #region Used for synchronisation between local client and data server

        /// <summary>
        /// Signal to client that entity can be deleted. 
        /// </summary>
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
            // Normalised to UTC on every assignment so sync timestamps from the client and the
            // server compare consistently.
            get { return _timeStampUtc; }
            set { _timeStampUtc = value.CorrectDateTimeKind(); }
        }
        private DateTime _timeStampUtc;
        /// <inheritdoc />
        public bool ExistsOnServer { get; set; }
        /// <inheritdoc />
        public bool HasLocalChanges { get; set; }
        /// <inheritdoc />
        public bool IsDeleted { get; set; }
        #endregion
    }
}
