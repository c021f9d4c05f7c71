using System;
using System.Collections.Generic;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>The info view of a container as the server sends it (not stored).</summary>
    public class MtoContainerInfo
    {
        public string ContainerName { get; set; }
        public string BaseContainerName { get; set; }
        public string ContainerInfo { get; set; }
        public List<MtoContainerInfoField> ContainerInfoFields { get; set; }
    }

    /// <summary>One line of a container's info view (not stored).</summary>
    public class MtoContainerInfoField
    {
        public Guid ContainerId { get; set; }
        public MtoContainerInfoFieldType FieldType { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }
        public DateTime? ValueDateUtc { get; set; }
    }
}
