/*
 * Looks up template groups for an organisation unit. By default it walks the unit's organisation
 * path and uses the first unit that has any groups. With ignoreOrganisationUnitPath it checks only
 * the given unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.UserContext;

namespace OfflineAccessDataLayer.Manager
{
    /// <summary>
    /// Provides methods to manage template groups.
    /// </summary>
    public class TemplateManager : BaseManager
    {
        public TemplateManager(Repository repository, UserContext.UserContext userContext)
            : base(repository, userContext)
        { }

        public List<MtoTemplateGroup> GetTemplateGroupList(Guid? organisationUnitId, bool ignoreOrganisationUnitPath = false)
        {
            // With no unit, the path mode returns every template group and the single-unit mode
            // returns an empty list.
            if (!organisationUnitId.HasValue)
            {
                return ignoreOrganisationUnitPath
                    ? new List<MtoTemplateGroup>()
                    : DataRepository.Get<MtoTemplateGroup>();
            }

            var templateGroupList = new List<MtoTemplateGroup>();

            if (!ignoreOrganisationUnitPath)
            {
                // Check ParentPath
                foreach (var ou in OrganisationManager.GetOrganisationPath(organisationUnitId.GetValueOrDefault()))
                {
                    // The list is replaced on each step, so it always holds only the current
                    // unit's groups.
                    templateGroupList = DataRepository.GetList<MtoTemplateGroup>(
                        r =>
                            r.OrganisationUnitId == ou.Id).ToList();

                    if (templateGroupList.Count > 0)
                    {
                        break;
                    }

                    // The walk stops at a user unit even when that unit has no groups, and then
                    // returns an empty list.
                    if (ou is MtoOrganisationUnitUser)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Single check
                templateGroupList = DataRepository.GetList<MtoTemplateGroup>(
                    x =>
                        x.OrganisationUnitId == organisationUnitId.Value).ToList();
            }

            // An empty path or no matching unit also gives an empty list.
            return templateGroupList;
        }
    }
}
