/*
 * Settable Guid Id, required by the cache's id-based Get and Remove.
 */
using System;

namespace AlleRo
{
    public interface IObjectWithId
    {
        Guid Id { get; set; }
    }
}
