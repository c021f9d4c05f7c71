/*
 * Named data object with a settable Guid id and entity type.
 */
using System;

namespace AlleRo
{
    public interface INamedMtoDataObject : INamedObject
    {
        Guid Id { get; set; }
        MtoEntityObjectType DataType();
    }
}
