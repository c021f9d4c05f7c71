using System.ComponentModel.DataAnnotations;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public class MtoApplication : MtoData
    {
        /// <summary>
        /// Name is indexed and limited to 255 characters.
        /// </summary>
        [Index]
        [MaxLength(255)]
        public string Name { get; set; }
        public string Description { get; set; }
        public MtoApplicationType ApplicationType { get; set; }
        public string ApplicationSettings { get; set; }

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
            // The cast assumes an MtoApplication; all four own fields take part in the comparison.
            var other = (MtoApplication)otherData;
            return Name == other.Name && Description == other.Description &&
                   ApplicationType == other.ApplicationType && ApplicationSettings == other.ApplicationSettings;
        }
    }
}
