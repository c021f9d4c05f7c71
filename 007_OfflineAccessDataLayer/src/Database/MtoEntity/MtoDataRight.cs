using System;
using System.ComponentModel.DataAnnotations.Schema;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// The rights a legitimate (user, role, server key; Guid.Empty for everyone) holds on a data record, with the
    /// record's key encrypted for that legitimate. The key is (DataId, LegitimateId). HashCode stores GetHashCode()
    /// of the right's content, so a row changed outside the right manager is detected.
    /// </summary>
    public class MtoDataRight : ISynchronizeableMtoEntity
    {
        private DateTime _timeStampUtc;
        private DateTime? _validFromUtc;
        private DateTime? _validToUtc;

        [Index]
        public Guid DataId { get; set; }
        [ForeignKey("DataId")]
        public virtual MtoData Data { get; set; }

        [Index]
        public Guid LegitimateId { get; set; }
        [ForeignKey("LegitimateId")]
        public virtual MtoData Legitimate { get; set; }

        [Index]
        public Rights Rights { get; set; }
        public byte[] RightKey { get; set; }
        public bool OwnerRight { get; set; }
        public bool SecuredData { get; set; }

        [Index]
        public Guid? SealId { get; set; }
        public virtual MtoSeal Seal { get; set; }

        [Index]
        public DateTime? ValidFromUtc
        {
            get => _validFromUtc;
            set => _validFromUtc = value.CorrectDateTimeKind();
        }

        [Index]
        public DateTime? ValidToUtc
        {
            get => _validToUtc;
            set => _validToUtc = value.CorrectDateTimeKind();
        }

        [Index]
        public int HashCode { get; set; }

        /// <summary>The legitimate's public key, filled in when rights are read (not stored).</summary>
        [NotMapped]
        public byte[] LegitimatePublicKey { get; set; }

        /// <summary>Whether a right key was stored, kept when the key itself is withheld (not stored).</summary>
        [NotMapped]
        public bool HasRightKey { get; set; }

        [NotMapped]
        public SyncOperation SyncOperation { get; set; }

        [NotMapped]
        public MtoEntityState EntityState { get; set; }

        [NotMapped]
        public Guid TransactionId { get; set; }

        public DateTime TimeStampUtc
        {
            get => _timeStampUtc;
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

        /// <summary>
        /// Hash of the right's content (not of HashCode, the sync columns or the navigations), the same in every
        /// process, so it can be stored and checked later.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 31 + DataId.GetHashCode();
                hash = hash * 31 + LegitimateId.GetHashCode();
                hash = hash * 31 + (int)Rights;
                hash = hash * 31 + (OwnerRight ? 1 : 0);
                hash = hash * 31 + (SecuredData ? 1 : 0);
                hash = hash * 31 + (SealId?.GetHashCode() ?? 0);
                hash = hash * 31 + (ValidFromUtc?.Ticks.GetHashCode() ?? 0);
                hash = hash * 31 + (ValidToUtc?.Ticks.GetHashCode() ?? 0);
                if (RightKey != null)
                    foreach (var b in RightKey)
                        hash = hash * 31 + b;
                return hash;
            }
        }
    }
}
