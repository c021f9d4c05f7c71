/*
 * A discovered container: a named bag of JalrotorDiscoveredContainerItem values plus a SourceId
 * string. The indexer reads and writes items by exact name, creating the list and items lazily.
 * DataName chooses which item supplies a display name, first by DiscoveredType, then by name
 * heuristics, and falls back to SourceId. Equality uses Id only, and Compare2 throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using LinqKit;
using AppUtils;
using VelrivikApi;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System.Linq.Expressions;
using AlleRo;
using Newtonsoft.Json;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    public class JalrotorDiscoveredContainer : JalrotorDiscoveredAccountSourceOnComputer
    {
        [DataMember]
        public List<JalrotorDiscoveredContainerItem> DiscoveredItems { get; set; }

        [DataMember]
        [Index]
        [MaxLength(450)]
        public string SourceId { get; set; }

        public override MtoEntityObjectType DataType()
        {
            return MtoEntityObjectType.DiscoveredContainer;
        }


        public object this[string name]
        {
            get
            {
                // Returns null when the list is null or no name matches; the comparison is
                // case-sensitive, and with duplicate names the first match wins.
                return DiscoveredItems?.FirstOrDefault(x => x.Name == name)?.Value;
            }
            set
            {
                // An existing item is updated in place; otherwise a new one is appended.
                var item = DiscoveredItems?.FirstOrDefault(x => x.Name == name);

                if (item == null)
                {
                    // The new item copies Id as it is now, so an Id assigned later is not
                    // reflected in DiscoveredContainerId.
                    var newContainerItem = new JalrotorDiscoveredContainerItem()
                    {
                        DiscoveredContainer = this,
                        DiscoveredContainerId = this.Id,
                        Name = name,
                        Value = value
                    };

                    // UpdateValueType runs after Value is set on both paths, so the stored type
                    // follows the latest value.
                    newContainerItem.UpdateValueType();

                    if (DiscoveredItems == null)
                    {
                        DiscoveredItems = new List<JalrotorDiscoveredContainerItem>();
                    }

                    DiscoveredItems.Add(newContainerItem);
                    return;
                }

                item.Value = value;
                item.UpdateValueType();
            }


        }

        public override string DataName()
        {
            // With no item list, null is returned and SourceId is not used.
            if (DiscoveredItems == null) return null;
            string propName = null;

            // Azure uses lowercase "name", and the lookup at the end is case-sensitive, so an
            // Azure item named "Name" is not found there; any other type leaves propName null.
            switch (DiscoveredType)
            {
                case JalrotorDiscoveredAccountSourceType.ActiveDirectory:
                    propName = "DisplayName";
                    break;
                case JalrotorDiscoveredAccountSourceType.Azure:
                    propName = "name";
                    break;
                case JalrotorDiscoveredAccountSourceType.Website:
                    propName = "Name";
                    break;
            }

            if (propName == null)
            {
                // Try to find common naming of Display names
                propName = DiscoveredItems.FirstOrDefault(x => x.Name.ToUpper() == "NAME")?.Name;
                if (propName == null)
                {
                    propName = DiscoveredItems.FirstOrDefault(x => x.Name.ToUpper() == "CAPTION")?.Name;
                    if (propName == null)
                    {
                        propName = DiscoveredItems.FirstOrDefault(x => x.Name.ToUpper().Contains("NAME"))?.Name;
                    }
                }
            }

            // When a type-specific name has no matching item, or its SerializedValue is null, the
            // result is "" rather than SourceId; for example, ActiveDirectory without a
            // DisplayName item returns "".
            if (propName != null)
            {
                return DiscoveredItems.FirstOrDefault(x => x.Name == propName)?.SerializedValue ?? "";
            }

            // SourceId is reached only when no item name qualified.
            return SourceId;

        }

        /// <summary>
        /// Hash and equality use only Id, matching JalrotorDiscoveredComputer.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {

            var other = obj as JalrotorDiscoveredContainer;
            if (other == null)
                return false;

                return this.Id == other.Id;
        }

        protected override bool Compare2(MtoData otherData)
        {
            // Compare2 is not supported for discovered containers.
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            // ToString shows only Id, unlike DataName.
            return Id.ToString();
        }
    }
}
