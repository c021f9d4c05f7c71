/*
 * Lists template groups for an organisation unit on a thread-pool task with its own
 * UserDataAccess.
 */
using MobileClientLayer.Operations.Interfaces;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineTemplateOperations :  OfflineBaseOperations, ITemplateOperations
    {
        public OfflineTemplateOperations(OfflineOperations operations) : base(operations)
        {
        }

        public Task<List<MtoTemplateGroup>> GetTemplateGroupList(Guid? organisationUnitId, bool ignoreOrganisationUnitPath = false)
        {

            Task<List<MtoTemplateGroup>> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    // organisationUnitId may be null and is passed as is, along with
                    // ignoreOrganisationUnitPath, which defaults to false. TemplateManager decides
                    // how both affect the result.
                    return userDataAccess.TemplateManager.GetTemplateGroupList(organisationUnitId, ignoreOrganisationUnitPath);
                }
            });

            return result;
        }
    }
}
