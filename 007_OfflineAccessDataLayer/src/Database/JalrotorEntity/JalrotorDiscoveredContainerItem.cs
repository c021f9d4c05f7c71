using System;
using System.Globalization;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    /// <summary>One named value of a discovered container (not held in the offline store).</summary>
    public class JalrotorDiscoveredContainerItem
    {
        public Guid DiscoveredContainerId { get; set; }
        public JalrotorDiscoveredContainer DiscoveredContainer { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
        public MtoEntity.ValueType ValueType { get; set; }

        /// <summary>
        /// Invariant culture gives the same text on every device, e.g. 1.5 becomes "1.5", never
        /// "1,5"; a null Value gives an empty string.
        /// </summary>
        public string SerializedValue => Convert.ToString(Value, CultureInfo.InvariantCulture);

        /// <summary>Sets ValueType from the type of Value; anything not listed counts as a string.</summary>
        public void UpdateValueType()
        {
            // Not run when Value is assigned; call it after changing Value. Null, decimal and any
            // other unlisted type become TypeString.
            ValueType = Value switch
            {
                bool _ => MtoEntity.ValueType.TypeBool,
                sbyte _ => MtoEntity.ValueType.TypeSByte,
                short _ => MtoEntity.ValueType.TypeShort,
                int _ => MtoEntity.ValueType.TypeInt,
                long _ => MtoEntity.ValueType.TypeLong,
                byte _ => MtoEntity.ValueType.TypeByte,
                ushort _ => MtoEntity.ValueType.TypeUShort,
                uint _ => MtoEntity.ValueType.TypeUInt,
                ulong _ => MtoEntity.ValueType.TypeULong,
                float _ => MtoEntity.ValueType.TypeFloat,
                double _ => MtoEntity.ValueType.TypeDouble,
                char _ => MtoEntity.ValueType.TypeChar,
                DateTime _ => MtoEntity.ValueType.TypeDateTime,
                _ => MtoEntity.ValueType.TypeString
            };
        }
    }
}
