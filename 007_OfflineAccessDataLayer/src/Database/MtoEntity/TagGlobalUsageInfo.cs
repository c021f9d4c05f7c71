using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Get the global  usage statistics of tags.
    /// </summary>
    [DataContract]
    public class TagGlobalUsageInfo
    {
        /// <summary>
        /// Tag ID
        /// </summary>
        [DataMember]
        public Guid TagId { get; set; }

        /// <summary>
        /// Tag name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The total usage count among all users
        /// </summary>
        [DataMember]
        public int Count { get; set; }

        /// <summary>
        /// The last (global) tag usage 
        /// </summary>
        [DataMember]
        public DateTime LastUsageUtc { get { return _lastUsageUtc; } set { _lastUsageUtc = value.CorrectDateTimeKind(); } }
        private DateTime _lastUsageUtc;

        /// <summary>
        /// CTOR
        /// </summary>
        public TagGlobalUsageInfo()
        {

        }
        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="tag">Tag</param>
        /// <param name="count">Global usage count</param>
        /// <param name="lastUsageUtc">Global Last usage</param>
        public TagGlobalUsageInfo(MtoTag tag, int count, DateTime lastUsageUtc)
        {
            // Only the tag's id and name are copied, so later changes to the tag are not reflected
            // here.
            this.TagId = tag.Id;
            this.Name = tag.Name;
            this.Count = count;
            // Goes through the property setter, so the DateTime kind is normalised just as in
            // deserialisation.
            this.LastUsageUtc = lastUsageUtc;
        }

    }
}
