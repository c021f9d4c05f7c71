using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>Icon and logo of a web site or application, found by SearchValue.</summary>
    public class MtoDataImage : MtoData
    {
        [Index]
        [MaxLength(255)]
        public string Name { get; set; }
        [Index]
        [MaxLength(450)]
        public string SearchValue { get; set; }
        public byte[] Icon { get; set; }
        public long IconSize { get; set; }
        public byte[] Logo { get; set; }
        public long LogoSize { get; set; }

        /// <summary>Where the server holds the picture files and whether they are to be removed (not stored).</summary>
        [NotMapped]
        public string IconFileHandle { get; set; }
        [NotMapped]
        public string LogoFileHandle { get; set; }
        [NotMapped]
        public bool DeleteIcon { get; set; }
        [NotMapped]
        public bool DeleteLogo { get; set; }
        /// <summary>Where the icon file was stored on this device (not stored).</summary>
        [NotMapped]
        public string IconPath { get; set; }

        public override MtoEntityObjectType DataType()
        {
            return MtoEntityObjectType.Data;
        }

        public override string DataName()
        {
            return Name;
        }

        protected override bool Compare2(MtoData otherData)
        {
            var other = (MtoDataImage)otherData;
            return Name == other.Name && SearchValue == other.SearchValue && IconSize == other.IconSize &&
                   LogoSize == other.LogoSize;
        }
    }
}
