namespace OfflineAccessDataLayer.Database.MtoEntity
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Bit flags that combine per object, so a check has to test bits rather than compare for
    /// equality.
    /// </summary>
    [Flags]
    [DataContract]
    public enum Rights
    {
        [EnumMember]
        RightRead = 1,
        [EnumMember]
        RightWrite = 2,
        [EnumMember]
        RightDelete = 4,
        [EnumMember]
        RightRight = 8,
        [EnumMember]
        RightMove = 16,
        [EnumMember]
        RightExport = 32,
        [EnumMember]
        RightPrint = 64,
        [EnumMember]
        RightAppend = 128,
        /// <summary>
        /// RightAll is 127, the OR of the bits from 1 through 64.
        /// </summary>
        RightAll = RightRead | RightWrite | RightDelete | RightRight | RightMove | RightExport | RightPrint,

        // Names the managers use for combinations of the rights above.
        RightGet = RightRead,
        RightReadWrite = RightRead | RightWrite,
        RightOwner = RightAll
    }
}
