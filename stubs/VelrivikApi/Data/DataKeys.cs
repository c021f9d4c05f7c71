// Stand-in for the sync keys of the server API client library (namespace VelrivikApi.Data.DataKeys; the library is
// not in the repo and no registry serves it). A key names one client row: its entity class, identity and version.
using System;
using VelrivikApi.Data.Enums;

namespace VelrivikApi.Data.DataKeys
{
    public class VelrivikKey
    {
        public VelrivikEntityClass EntityClass { get; set; }
        public DateTime TimeStampUtc { get; set; }
        public long Revision { get; set; }
    }

    public class ObjectWithIdKey : VelrivikKey
    {
        public Guid Id { get; set; }
    }

    public class DataBindingKey : VelrivikKey
    {
        public Guid DataId { get; set; }
        public Guid ParentDataId { get; set; }
    }

    public class DataRightKey : VelrivikKey
    {
        public Guid DataId { get; set; }
        public Guid LegitimateId { get; set; }
    }

    public class CredentialCheckKey : VelrivikKey
    {
        public Guid ContainerId { get; set; }
    }
}
