/*
 * Adds an Active Directory domain and optional object and profile Guids to named data.
 */
using System;

namespace AlleRo
{

    public interface IActiveDirectoryMtoData : INamedMtoDataObject
    {
        string ActiveDirectoryDomain { get; }
        Guid? ActiveDirectoryObjektId { get; }
        Guid? ActiveDirectoryProfileId { get; }
    }

}
