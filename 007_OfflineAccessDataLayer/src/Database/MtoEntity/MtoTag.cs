using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Tag &amp; Filter
    /// </summary>
    public class MtoTag : MtoData
    {
        /// <summary>
        /// The standard system tag which signal that the tag is assigned as "favorite" automatically once it is used.
        /// </summary>
        public const string SysTagFavorite = "SysTagFavorite";

        /// <summary>
        /// The tag's name
        /// </summary>
        [Index]
        [MaxLength(255)]
        public string Name { get; set; }

        /// <summary>
        /// Optional tag description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A color can optionally be assigned
        /// </summary>
        public int Color { get; set; }

        /// <summary>
        /// True if the tag is a system tag and cannot be deleted by the user
        /// </summary>
        public bool SystemTag { get; set; }

        /// <summary>
        /// Used to track the usage count when the tag is used as "Filter Enabler". NOTE: Is NOT mapped to database!
        /// </summary>
        [NotMapped]
        public int FilterUsageCount { get; set; }

        /// <summary>
        /// The last tag usage related to filters. NOTE: Is NOT mapped to database!
        /// </summary>
        [NotMapped]
        public DateTime LastFilterUsageUtc { get { return _lastFilterUsageUtc; } set { _lastFilterUsageUtc = value.CorrectDateTimeKind(); } }
        /// <summary>
        /// Backing field for a value that is not persisted; it starts as DateTime.MinValue until it
        /// is set.
        /// </summary>
        private DateTime _lastFilterUsageUtc;

        /// <summary>
        /// True if the tag has been updated locally and need yo be saved.
        /// </summary>
        [NotMapped]
        public bool HasChanged { get; set; }

        /// <inheritdoc />
        protected override bool Compare2(MtoData otherData)
        {
            // Only Name, Description and Color count for equality. SystemTag and the usage fields
            // that are not mapped are ignored.
            if (this.Name != ((MtoTag)otherData).Name) return false;
            if (this.Description != ((MtoTag)otherData).Description) return false;
            if (this.Color != ((MtoTag)otherData).Color) return false;
            return true;
        }

        /// <inheritdoc />
        public override MtoEntityObjectType DataType()
        {
            return MtoEntityObjectType.Tag;
        }
        public override string DataName()
        {
            return Name;
        }

        /// <inheritdoc />
        public System.Linq.Expressions.Expression<Func<T, bool>> ContentSearchExpression<T>(string search, bool exactSearch)
        {
            // Only Name is searched. In non-exact mode a null Name would throw if the expression
            // were run in memory rather than translated.
            if (exactSearch)
            {
                return (data) => (((MtoTag)(object)data).Name == search);
            }
            else
            {
                return (data) => (((MtoTag)(object)data).Name.Contains(search));
            }
        }
    }
}
