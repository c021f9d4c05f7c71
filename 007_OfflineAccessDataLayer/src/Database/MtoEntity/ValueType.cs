/*
 * Value type codes 0 to 13. Inside this namespace the bare name ValueType means this enum, not
 * System.ValueType.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum ValueType
    {
        TypeBool = 0,
        TypeSByte,
        TypeShort,
        TypeInt,
        TypeLong,
        TypeByte,
        TypeUShort,
        TypeUInt,
        TypeULong,
        TypeFloat,
        TypeDouble,
        TypeChar,
        TypeString,
        TypeDateTime
    }
}
