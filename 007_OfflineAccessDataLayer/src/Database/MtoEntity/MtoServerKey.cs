using System.ComponentModel.DataAnnotations;
using AlleRo;
using MtoEncryptionLibV2.Keys;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>A key held by a server (rights granted to it let the server decrypt the data).</summary>
    public class MtoServerKey : MtoData, IDataWithKey
    {
        [Index]
        [MaxLength(250)]
        public string Name { get; set; }
        public ServerKeyType KeyType { get; set; }
        public MtoKeyType? EncryptionKeyType { get; set; }

        public override MtoEntityObjectType DataType()
        {
            return MtoEntityObjectType.Data;
        }

        public override string DataName()
        {
            return Name;
        }

        /// <summary>
        /// The cast throws if otherData is not an MtoServerKey. EncryptionKeyType is not compared,
        /// so a change in only that does not count as a difference.
        /// </summary>
        protected override bool Compare2(MtoData otherData)
        {
            var other = (MtoServerKey)otherData;
            return Name == other.Name && KeyType == other.KeyType;
        }
    }
}
