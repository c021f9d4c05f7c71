/*
 * Kinds of value an option holds, numbered by position from MtoOptionString at 0 to MtoOption at
 * 14, so new kinds go at the end.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum MtoOptionTypes
    {
        MtoOptionString = 0,
        MtoOptionDateTime,
        MtoOptionBoolean,
        MtoOptionList,
        MtoOptionFile,
        MtoOptionFolder,
        MtoOptionTime,
        MtoOptionInteger,
        MtoOptionDouble,
        MtoOptionPassword,
        MtoOptionIntegerExt,
        MtoOptionDoubleExt,
        MtoOptionGlobalEncrypted,
        MtoOptionSigned,
        MtoOption
    }
}
