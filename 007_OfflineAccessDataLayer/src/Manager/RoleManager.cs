/*
 * Answers role questions for the current or a given user: which active roles they hold through
 * currently valid data rights, what those rights are, and which organisation unit users hold read
 * rights on a role. The two query methods join roles to data rights with the same filter and
 * differ only in what they select. Both wrap any failure in an MtoException. GetUsersInRole works
 * through the base class's right manager instead of querying the repository itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppUtils.Exceptions;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.UserContext;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Manager
{
    public class RoleManager : BaseManager
    {
        public RoleManager(Repository repository, UserContext.UserContext userContext)
            : base(repository, userContext)
        {
        }

        public IList<MtoRole> GetCurrentUserRoles()
        {
            // With no user id in the context, an empty list comes back and no query runs.
            if (UserContext.UserId == Guid.Empty)
                return new List<MtoRole>();
            return GetUserRoles(UserContext.UserId);
        }

        public List<MtoDataRight> GetRoleDataRightsForUserWithId(Guid userId)
        {
            try
            {
                // Uses the same filter as GetUserRoles but selects the data right, so a role with
                // two qualifying rights gives two entries here.
                return (from r in DataRepository.Query<MtoRole>()
                        join dr in DataRepository.Query<MtoDataRight>() on r.Id equals dr.DataId
                        where r.DataStates == DataStates.StateActive
                            && dr.LegitimateId == userId
                            && dr.RightKey != null
                            && ((Rights)dr.Rights & Rights.RightGet) == Rights.RightGet
                            && (dr.ValidFromUtc == null || dr.ValidFromUtc <= DateTime.UtcNow)
                            && (dr.ValidToUtc == null || dr.ValidToUtc >= DateTime.UtcNow)
                        select dr).ToList();
            }
            catch (Exception ex)
            {
                // The caught exception is kept as the inner exception, so the cause stays
                // available to callers.
                throw new MtoException("GetRoleDataRightsForUserWithId: Exception", ex);
            }
        }

        public IList<MtoRole> GetUserRoles(Guid userId)
        {
            try
            {
                // The join gives one row per matching right, so a role appears once for each
                // qualifying right the user holds. A role counts only if its data state is active.
                // The right needs a RightKey and the RightGet bit, and the current UTC time
                // must fall inside its validity window. Bounds are inclusive, and a null bound
                // leaves that side open.
                return (from r in DataRepository.Query<MtoRole>()
                        join dr in DataRepository.Query<MtoDataRight>() on r.Id equals dr.DataId
                        where r.DataStates == DataStates.StateActive
                            && dr.LegitimateId == userId
                            && dr.RightKey != null
                            && ((Rights)dr.Rights & Rights.RightGet) == Rights.RightGet
                            && (dr.ValidFromUtc == null || dr.ValidFromUtc <= DateTime.UtcNow)
                            && (dr.ValidToUtc == null || dr.ValidToUtc >= DateTime.UtcNow)
                        select r).ToList();
            }
            catch (Exception ex)
            {
                throw new MtoException("GetUserRoles: Exception", ex);
            }
        }

        public IList<MtoOrganisationUnitUser> GetUsersInRole(Guid roleId)
        {
            // The manager taken from the property is disposed when this block ends, on both return
            // paths.
            using (var rightManager = RightManager)
            {
                try
                {
                    // Any exception from the read check, not only a refusal, is treated as no
                    // access and gives an empty list.
                    rightManager.VerifyObjectRight(roleId, Rights.RightRead);
                }
                catch (Exception)
                {
                    return new List<MtoOrganisationUnitUser>();
                }
                // Keeps only rights with the Read bit and a RightKey whose holder is an
                // organisation unit user, so the Cast cannot fail.
                return rightManager.GetLegitimateDataRights(roleId, false, false)
                    .Where(r => (r.Rights & Rights.RightRead) == Rights.RightRead && r.RightKey != null && r.Legitimate is MtoOrganisationUnitUser)
                    .Select(r => r.Legitimate).Cast<MtoOrganisationUnitUser>().ToList();
            }
        }
    }
}
