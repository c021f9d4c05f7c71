using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AlleRo;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Connection settings of a directory service that users, groups and roles are synchronised with. Description
    /// and ActiveDirectoryProfileId keep the plain column names in the shared table (as in the model snapshot).
    /// </summary>
    public class MtoActiveDirectoryProfile : MtoData
    {
        /// <summary>
        /// Name, UserDomain and UserName are limited to 50 characters in the store.
        /// </summary>
        [MaxLength(50)]
        public string Name { get; set; }
        [Column("Description")]
        public string Description { get; set; }
        [Column("ActiveDirectoryProfileId")]
        public Guid? ActiveDirectoryProfileId { get; set; }
        [MaxLength(50)]
        public string UserDomain { get; set; }
        public string AdditionalUserDomains { get; set; }
        [MaxLength(50)]
        public string UserName { get; set; }
        public byte[] UserPassword { get; set; }
        public bool UseSsl { get; set; }
        public bool DirectSearch { get; set; }
        public string CnFilter { get; set; }
        public string LastConfig { get; set; }
        public DateTime? LastRunUtc { get; set; }
        public bool MasterKeyModus { get; set; }
        public string ValueMasterKeyAdditionalLegitimates { get; set; }

        public Guid? MasterKeyUserId { get; set; }
        [ForeignKey("MasterKeyUserId")]
        public virtual MtoOrganisationUnitUser MasterKeyUser { get; set; }

        public Guid? ServerKeyId { get; set; }
        [ForeignKey("ServerKeyId")]
        public virtual MtoServerKey ServerKey { get; set; }

        public override MtoEntityObjectType DataType()
        {
            // Reported as the generic data type.
            return MtoEntityObjectType.Data;
        }

        public override string DataName()
        {
            // The display name is Name, which may be null.
            return Name;
        }

        protected override bool Compare2(MtoData otherData)
        {
            // The cast assumes the other record has this type; any other type throws
            // InvalidCastException.
            var other = (MtoActiveDirectoryProfile)otherData;
            // ActiveDirectoryProfileId, UserPassword, LastConfig, LastRunUtc and
            // ValueMasterKeyAdditionalLegitimates are not compared, so a change to only those does
            // not count as a difference.
            return Name == other.Name && Description == other.Description && UserDomain == other.UserDomain &&
                   AdditionalUserDomains == other.AdditionalUserDomains && UserName == other.UserName &&
                   UseSsl == other.UseSsl && DirectSearch == other.DirectSearch && CnFilter == other.CnFilter &&
                   MasterKeyModus == other.MasterKeyModus && MasterKeyUserId == other.MasterKeyUserId &&
                   ServerKeyId == other.ServerKeyId;
        }
    }
}
