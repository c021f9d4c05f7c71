// Stand-in for the option classes of the server API client library (namespace VelrivikApi.Data; the library is not
// in the repo and no registry serves it). One subclass per kind of option value.
using System;
using System.Collections.Generic;
using VelrivikApi.Data.Enums;

namespace VelrivikApi.Data
{
    public class VelrivikOption
    {
        public Guid Id { get; set; }
        public string Category { get; set; }
        public Guid? DataId { get; set; }
        public Guid? ParentDataId { get; set; }
        public VelrivikOptionGroup Group { get; set; }
        public string Name { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
        public DateTime TimeStampUtc { get; set; }
    }

    public class VelrivikOptionString : VelrivikOption { public string ValueString { get; set; } }
    public class VelrivikOptionSigned : VelrivikOptionString { public byte[] Signature { get; set; } }
    public class VelrivikOptionPassword : VelrivikOption { public string EncryptedPassword { get; set; } }
    public class VelrivikOptionInteger : VelrivikOption { public int ValueInteger { get; set; } }

    public class VelrivikOptionIntegerExt : VelrivikOptionInteger
    {
        public int ValueMinInteger { get; set; }
        public int ValueMaxInteger { get; set; }
    }

    public class VelrivikOptionDouble : VelrivikOption { public double ValueDouble { get; set; } }

    public class VelrivikOptionDoubleExt : VelrivikOptionDouble
    {
        public double ValueDoubleMin { get; set; }
        public double ValueDoubleMax { get; set; }
    }

    public class VelrivikOptionDateTime : VelrivikOption { public DateTime ValueDateTimeUtc { get; set; } }

    public class VelrivikOptionList : VelrivikOption
    {
        public List<string> Items { get; set; }
        public string ValueSelectedItem { get; set; }
    }

    public class VelrivikOptionFile : VelrivikOption { public string ValueFilePath { get; set; } }
    public class VelrivikOptionFolder : VelrivikOption { public string ValueFolderPath { get; set; } }
    public class VelrivikOptionTime : VelrivikOption { public int ValueTime { get; set; } }
    public class VelrivikOptionGlobalEncrypted : VelrivikOption { public byte[] ValueEncrypted { get; set; } }
    public class VelrivikOptionBoolean : VelrivikOption { public bool ValueBoolean { get; set; } }
}
