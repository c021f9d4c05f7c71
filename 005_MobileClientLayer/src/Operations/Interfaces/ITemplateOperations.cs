/*
 * Loads template groups for an optional organisation unit id; ignoreOrganisationUnitPath defaults
 * to false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace MobileClientLayer.Operations.Interfaces
{
    public interface ITemplateOperations
    {
        Task<List<MtoTemplateGroup>> GetTemplateGroupList(Guid? organisationUnitId, bool ignoreOrganisationUnitPath = false);
    }
}
