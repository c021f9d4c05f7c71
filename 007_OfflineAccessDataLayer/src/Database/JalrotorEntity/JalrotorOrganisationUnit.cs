using MtoEncryptionLibV2.Keys;
using AlleRo;
using Newtonsoft.Json;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    /// <summary>
    /// IsReference is on for data contract serialization and off for Json.NET, so object references
    /// are kept in one format but not the other.
    /// </summary>
    [DataContract(IsReference = true)]
    [JsonObject(IsReference = false)]
    [KnownType(typeof(JalrotorOrganisationUnitGroup))]
    [KnownType(typeof(MtoOrganisationUnitUser))]
    public abstract class JalrotorOrganisationUnit : MtoData, IDataWithKey
    {
        private string _organisationUnitPath;
        #region Properties
        /// <summary>
        /// The image is left out of JSON output.
        /// </summary>
        [JsonIgnore]
        public byte[] Image { get; set; } // 64x64 Pic (Maybe larger pics can be necessary, because of the AD)


        /// <summary>
        /// The Color column stays in the schema but is no longer used, because dropping a column
        /// under SQLite means rebuilding the table; Compare2 in the group class still compares it.
        /// </summary>
        [DataMember]
        [Obsolete("No longer used. Can't remove, because SQLite with EFCore doesn't support DropColumns - a completely rebuild of the table would be necessary: https://blog.example/ef-core/fix-sqlite-migration/")]
        public int Color { get; set; } // To visualize sub units different


        // Active Directory Object GUID or Active Directory SID
        [DataMember]
        [Index]
        public Guid? ActiveDirectoryObjektId { get; set; }

        // Foreign key to AD profile
        [DataMember]
        [Index]
        public Guid? ActiveDirectoryProfileId { get; set; }

        // Navigational property
        [ForeignKey("ActiveDirectoryProfileId")]
        [DataMember]
        public virtual MtoActiveDirectoryProfile ActiveDirectoryProfile { get; set; }


        // True, if group or person should be synchronized to Active Directory
        // False if group or person should not be synchronized to Active Directory
        [DataMember]
        public bool ActiveDirectorySync { get; set; }

        #endregion

        #region Properties
        /// <summary>
        /// A null key type means none is recorded for this unit.
        /// </summary>
        public MtoKeyType? EncryptionKeyType { get; set; }

        /// <summary>
        /// Only a display value that is never stored or serialized; the setter raises change
        /// notification under the name "OrganisationUnitPath", which must match the property name.
        /// </summary>
        [IgnoreDataMember]
        [NotMapped]
        [NotMappedInDatabase]
        public string OrganisationUnitPath
        {
            get { return _organisationUnitPath; }
            set
            {
                _organisationUnitPath = value;
                OnPropertyChanged("OrganisationUnitPath");
            }
        }
        #endregion
    }
}
