/*
 * Looks up organisation units: the current user, a single group by id, filtered lists, root lists
 * and a unit's path. Each call builds a new UserDataAccess and disposes it when done. The list and
 * path methods do this inside Task.Run on the thread pool, while the current-user and group
 * lookups run synchronously on the caller's thread. The generic list methods let the caller choose
 * which JalrotorOrganisationUnit subtype to receive.
 */
using MobileClientLayer.Operations.Interfaces;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineOrganisationUnitOperations : OfflineBaseOperations, IOrganisationUnitOperations
    {
        public OfflineOrganisationUnitOperations(OfflineOperations operations) : base(operations)
        {
        }

        public MtoOrganisationUnitUser GetCurrentUser()
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.OrganisationManager.GetCurrentUser();
            }
        }

        public JalrotorOrganisationUnitGroup GetOrganisationUnitGroup(Guid id)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                // The as cast yields null when the unit returned for the id is not a
                // JalrotorOrganisationUnitGroup, so other unit kinds give null rather than an
                // exception.
                return (userDataAccess.OrganisationManager.GetOrganisationUnitById(id) as JalrotorOrganisationUnitGroup);
            }
        }

        public Task<IEnumerable<TOrganisationUnit>> GetOrganisationUnitList<TOrganisationUnit>(ListFilter listFilter) where TOrganisationUnit : JalrotorOrganisationUnit
        {
            Task<IEnumerable<TOrganisationUnit>> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    // The type argument is forwarded to the manager, and the constraint limits it
                    // to JalrotorOrganisationUnit or its subtypes.
                    return userDataAccess.OrganisationManager.GetOrganisationUnitList<TOrganisationUnit>(listFilter);
                }
            });

            return result;
        }

        public Task<IEnumerable<T>> GetOrganisationUnitRootList<T>(ListFilter filter) where T : JalrotorOrganisationUnit
        {
            Task<IEnumerable<T>> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    return userDataAccess.OrganisationManager.GetOrganisationUnitRootList<T>(filter);
                }
            });

            return result;
        }


        public Task<string> GetOrganisationUnitPath(Guid ouId)
        {
            Task<string> result = Task.Run(() =>
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    // The path string is produced entirely by the manager; this method only moves
                    // the call off the caller's thread.
                    return userDataAccess.OrganisationManager.GetOrganisationUnitPath(ouId);
                }
            });

            return result;
        }
    }
}
