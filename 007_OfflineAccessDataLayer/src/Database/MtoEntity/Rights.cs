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
        RightOwner = RightAll,

        // Names the client layer uses for a user's right on its own record.
        Read = RightRead, Write = RightWrite, Delete = RightDelete, Permission = RightRight,
        Explicit = 256, Granted = 512, Group = 1024,
        ReadPolicy = RightRead, WorkOnPolicy = RightWrite, AssignPolicy = RightRight, RealKey = 2048
    }
}
