using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace OfflineAccessDataLayer.Database.GlobalDb
{
    /// <summary>
    /// Native Messaging Encryption key store meta data.
    /// </summary>
    public class KeyStoreMetadata : IMtoEntity
    {
        /// <summary>
        /// The unique id
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        /// <summary>
        /// ID of related user profile
        /// </summary>
        public Guid UserProfileId { get; set; }

        /// <summary>
        /// ID of related container
        /// </summary>
        public Guid ContainerId { get; set; }

        /// <summary>
        /// Login Username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        [NotMapped]
        public MtoEntityState EntityState { get; set; }
    }
}
