using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AlleRo;
using MtoEncryptionLibV2.Keys;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// A role: users hold a right on the role (with the role's private key), and the role holds rights on data.
    /// </summary>
    public class MtoRole : MtoData, IDataWithKey
    {
        [MaxLength(50)]
        public string RoleName { get; set; }
        public string RoleDescription { get; set; }

        [MaxLength(100)]
        public string ActiveDirectoryDomain { get; set; }
        public Guid? ActiveDirectoryObjektId { get; set; }
        public Guid? ActiveDirectoryProfileId { get; set; }
        [ForeignKey("ActiveDirectoryProfileId")]
        public virtual MtoActiveDirectoryProfile ActiveDirectoryProfile { get; set; }
        public bool ActiveDirectorySync { get; set; }

        public MtoKeyType? EncryptionKeyType { get; set; }

        /// <summary>
        /// Reported as plain Data, the same as MtoServerKey, not as a type of its own.
        /// </summary>
        public override MtoEntityObjectType DataType()
        {
            return MtoEntityObjectType.Data;
        }

        public override string DataName()
        {
            return RoleName;
        }

        /// <summary>
        /// The cast throws if otherData is not an MtoRole. EncryptionKeyType and the
        /// ActiveDirectoryProfile navigation are not compared, so a change in only those does not
        /// count as a difference.
        /// </summary>
        protected override bool Compare2(MtoData otherData)
        {
            var other = (MtoRole)otherData;
            return RoleName == other.RoleName && RoleDescription == other.RoleDescription &&
                   ActiveDirectoryDomain == other.ActiveDirectoryDomain &&
                   ActiveDirectoryObjektId == other.ActiveDirectoryObjektId &&
                   ActiveDirectoryProfileId == other.ActiveDirectoryProfileId &&
                   ActiveDirectorySync == other.ActiveDirectorySync;
        }
    }
}
