/*
 * Bit flags selecting caches that can be OR-ed together, for example Tag with DataImage gives 3;
 * All combines all three.
 */
using System;

namespace MobileClientLayer.Enums
{
    [Flags]
    public enum CacheType
    {
        CacheTypeTag = 1,
        CacheTypeDataImage = 2,
        CacheTypeOrganisationUnitPath = 4,
        All = CacheTypeTag | CacheTypeDataImage | CacheTypeOrganisationUnitPath,
    }
}
