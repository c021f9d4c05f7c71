/*
 * Reads organisation units, which are users and groups, from the local repository and arranges
 * them as trees. It also recovers a user's private key from a password. Structures are built by
 * indexing units by Id and then linking each unit under the parents named in its
 * ParentDataBindings. Descendant ids are collected recursively from that structure, and ancestor
 * paths are found by walking each unit's first parent binding upward. All methods read through the
 * DataRepository, DataManager, RightManager and UserContext members inherited from BaseManager,
 * and the managers are disposed by the using block that obtains them.
 */
using OfflineAccessDataLayer.Database.MtoEntity;
using AppUtils.Extensions;
using MtoEncryptionLibV2.KeyDetection;
using AlleRo;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Handler;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OfflineAccessDataLayer.Manager
{
    using RemoteConsoleClient;
    using UserContext;

    public class OrganisationManager : BaseManager
    {
        public OrganisationManager(Repository repository, UserContext userContext) : base(repository, userContext)
        { }

        /// <summary>
        /// Treats the first stored user record as the current user. Any exception is logged to the
        /// remote console, with the inner exception's message and stack trace when present, and
        /// null is returned instead of rethrowing.
        /// </summary>
        public MtoOrganisationUnitUser GetCurrentUser()
        {
            try
            {
                return DataRepository.GetFirstOrDefault<MtoOrganisationUnitUser>();
            }
            catch (Exception ex)
            {
               RemoteConsole.Log(ex.Message);
               RemoteConsole.Log(ex.StackTrace);
                if (ex.InnerException != null)
                {
                    RemoteConsole.Log(ex.InnerException.Message);
                    RemoteConsole.Log(ex.InnerException.StackTrace);
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up the read right the user holds on its own record (userId is passed as both
        /// arguments) and decrypts that right's RightKey with the password bytes. The result is
        /// returned only if it forms a usable key pair with the stored public key. The method
        /// throws when no right exists and returns null on a rejected key or a mismatched pair.
        /// </summary>
        public byte[]? GetUserRightKey(Guid userId, string password)
        {
            using (var rightManager = this.RightManager)
            {
                var userRight = rightManager.GetLegitimateDataRight(userId, userId, Rights.RightRead);

                if (userRight == null)
                    throw new Exception("OfflineAuthOperations.Login: No Right to User found");

                // The public key comes from GetCurrentUser, the first stored user record, not from
                // a lookup by userId.
                var pubKey = GetCurrentUser().PublicKey;

                try
                {
                    var privKey = this.EncryptionManager.Decrypt(password.GetBytes(), userRight.RightKey);

                    // A decryption that does not throw is still checked, so bytes that do not pair
                    // with the public key give null rather than a wrong key.
                    if (!MtoKeyDetection.IsUseableAsymmetricKeyPair(privKey, pubKey))
                    {
                        return null;
                    }

                    return privKey;
                }
                catch (MtoEncryptionLibV2.Exceptions.DecryptionInvalidKeyException)
                {
                    return null;
                }
            }
        }


        #region OrganisationUnit

        /// <summary>
        /// Gives one node per unit id, each holding its direct children. For example, if unit A has
        /// a binding to parent B, then B's ChildrenOrganisationUnits holds A. A unit with two bound
        /// parents appears under both. Bindings to parents outside the list are ignored.
        /// </summary>
        public IEnumerable<OrganisationUnitStructure> GetOrganisationUnitStructure()
        {
            var listForStructure = GetOrganisationUnitList<JalrotorOrganisationUnit>();

            var structureList = listForStructure.Select(orga => new OrganisationUnitStructure()
            {
                OrganisationUnit = orga,
                ChildrenOrganisationUnits = new List<JalrotorOrganisationUnit>()
            }).ToDictionarySkipDuplicates(s => s.OrganisationUnit.Id);

            foreach (var val in structureList.Values)
            {
                var parentIds = val.OrganisationUnit.ParentDataBindings;

                foreach (var parent in parentIds)
                {
                    // TryGetValue leaves parentOrganisationUnit null for an unknown parent id, and
                    // the null-conditional call then skips the add.
                    structureList.TryGetValue(parent.ParentDataId, out OrganisationUnitStructure parentOrganisationUnit);
                    parentOrganisationUnit?.ChildrenOrganisationUnits.Add(val.OrganisationUnit);
                }
            }

            return structureList.Values;
        }

        /// <summary>
        /// Builds the same structure as the parameterless overload, but over units returned by the
        /// filtered query.
        /// </summary>
        public IEnumerable<OrganisationUnitStructure> GetOrganisationUnitStructure(ListFilter listFilter)
        {
            var listForStructure = GetOrganisationUnitList<JalrotorOrganisationUnit>(listFilter);

            var structureList = listForStructure.Select(orga => new OrganisationUnitStructure()
            {
                OrganisationUnit = orga,
                ChildrenOrganisationUnits = new List<JalrotorOrganisationUnit>()
            }).ToDictionarySkipDuplicates(s => s.OrganisationUnit.Id);

            foreach (var val in structureList.Values)
            {
                var parentIds = val.OrganisationUnit.ParentDataBindings;

                foreach (var parent in parentIds)
                {
                    structureList.TryGetValue(parent.ParentDataId, out OrganisationUnitStructure parentOrganisationUnit);
                    parentOrganisationUnit?.ChildrenOrganisationUnits.Add(val.OrganisationUnit);
                }
            }

            return structureList.Values;
        }

        /// <summary>
        /// Users are queried when TOrganisationUnit is assignable from the user type, and groups
        /// when it is assignable from the group type. With T set to JalrotorOrganisationUnit both
        /// branches run, so users come first, then groups. With T set to the group type, only
        /// groups are read.
        /// </summary>
        public IEnumerable<TOrganisationUnit> GetOrganisationUnitList<TOrganisationUnit>(ListFilter? listFilter) where TOrganisationUnit : JalrotorOrganisationUnit
        {
            using(var dataManager = this.DataManager)
            {
                // handle list filter
                List<FilterOrganisationUnitType>? filterTypes = ListFilterHandler.GetFilterOrganistionTypes(listFilter);

                var listResult = new List<TOrganisationUnit>();
                if (typeof(TOrganisationUnit).IsAssignableFrom(typeof(MtoOrganisationUnitUser)))
                {
                    // Users are read only when no type filter is given, or when it holds All or
                    // LightUser.
                    if (filterTypes == null || !filterTypes.Any() || filterTypes.Any( t => t == FilterOrganisationUnitType.FilterOrganisationUnitTypeAll ||
                    t == FilterOrganisationUnitType.FilterOrganisationUnitTypeLightUser))
                    {
                        // The extra expression is derived from the filter and the current user's
                        // id. The last lambda names ParentDataBindings, which the structure
                        // builders read from every returned unit.
                        var users = dataManager.GetDataList<MtoOrganisationUnitUser>(listFilter, FilterOptionName.OrganisationUnitFilter,
                        ListFilterHandler.GetAdditionalExpressionForUser(listFilter, this.UserContext.UserId),
                        u => u.ParentDataBindings).Cast<TOrganisationUnit>();
                        listResult.AddRange(users);
                    }
                }
                if (typeof(TOrganisationUnit).IsAssignableFrom(typeof(JalrotorOrganisationUnitGroup)))
                {
                    // Groups are read only when no type filter is given, or when it holds All or
                    // Group.
                    if (filterTypes == null || !filterTypes.Any() || filterTypes.Any(t => t == FilterOrganisationUnitType.FilterOrganisationUnitTypeAll ||
                    t == FilterOrganisationUnitType.FilterOrganisationUnitTypeGroup))
                    {
                        var groups = dataManager.GetDataList<JalrotorOrganisationUnitGroup>(listFilter, FilterOptionName.OrganisationUnitFilter,
                        ListFilterHandler.GetAdditionalExpressionForGroup(listFilter, this.UserContext.UserId),
                        u => u.ParentDataBindings).Cast<TOrganisationUnit>();
                        listResult.AddRange(groups);
                    }
                }

                return listResult;
            }
        }

        /// <summary>
        /// Keeps those ids whose user or group has at least one data right that grants read, is
        /// valid now, and is held by the current user, by Guid.Empty, or by one of the given roles.
        /// For example, a right with Read and Write passes the mask test, while one whose
        /// ValidToUtc is yesterday fails. A null bound counts as open. User ids precede group ids
        /// in the result.
        /// </summary>
        public List<Guid> FilterLegitimateOrganisationUnits(List<Guid> ids, List<Guid> roles)
        {
            var usersWithLegitimateRights = DataRepository.Get<MtoOrganisationUnitUser>(
                u => u.DataRights.Any(r =>  (r.Rights & Rights.RightRead) == Rights.RightRead &&
                (r.ValidFromUtc == null || r.ValidFromUtc <= DateTime.UtcNow) &&
                (r.ValidToUtc == null || r.ValidToUtc >= DateTime.UtcNow) &&
                (r.LegitimateId == UserContext.UserId || r.LegitimateId == Guid.Empty || roles.Contains(r.LegitimateId))
                ) && ids.Contains(u.Id)
            );

            var groupsWithLegitimateRights = DataRepository.Get<JalrotorOrganisationUnitGroup>(
                u => u.DataRights.Any(r => (r.Rights & Rights.RightRead) == Rights.RightRead &&
                (r.ValidFromUtc == null || r.ValidFromUtc <= DateTime.UtcNow) &&
                (r.ValidToUtc == null || r.ValidToUtc >= DateTime.UtcNow) &&
                (r.LegitimateId == UserContext.UserId || r.LegitimateId == Guid.Empty || roles.Contains(r.LegitimateId))
                ) && ids.Contains(u.Id)
            );

            return usersWithLegitimateRights.Select(ou => ou.Id).ToList().Concat(
                groupsWithLegitimateRights.Select(ou => ou.Id).ToList()
            ).ToList();
        }

        /// <summary>
        /// Returns parentGuid followed by all its descendants in depth-first order, using a
        /// structure built with an empty ListFilter. If parentGuid is not in that structure, the
        /// list stays empty.
        /// </summary>
        public List<Guid> GetOrganisationUnitStructureGuid(Guid parentGuid)
        {
            var tempList = new List<Guid>();
            var listFilter = new ListFilter();
            var structure = GetOrganisationUnitStructure(listFilter);
            GetStructureGuidRecursive(ref tempList, structure.ToList(), parentGuid);

            return tempList;
        }

        /// <summary>
        /// Unlike the filtered overload, this reads every user and then every group with a null
        /// predicate, and asks for their ParentDataBindings.
        /// </summary>
        public IEnumerable<TOrganisationUnit> GetOrganisationUnitList<TOrganisationUnit>() where TOrganisationUnit : JalrotorOrganisationUnit
        {
            var tempList = new List<TOrganisationUnit>();

            var ous = DataRepository.Get<MtoOrganisationUnitUser>(null, NavigationProperties<MtoOrganisationUnitUser>.With(ouu => ouu.ParentDataBindings)).Cast<TOrganisationUnit>();
            tempList.AddRange(ous);

            var oug = DataRepository.Get<JalrotorOrganisationUnitGroup>(null, NavigationProperties<JalrotorOrganisationUnitGroup>.With(oug => oug.ParentDataBindings)).Cast<TOrganisationUnit>();
            tempList.AddRange(oug);

            return tempList;
        }

        /// <summary>
        /// Queries the base unit type by id and returns the repository's default result when
        /// nothing matches.
        /// </summary>
        public JalrotorOrganisationUnit GetOrganisationUnitById(Guid guid)
        {
            return DataRepository.GetSingleOrDefault<JalrotorOrganisationUnit>(ou => ou.Id == guid);
        }

        /// <summary>
        /// Picks the query by exact type comparison, not assignability. For the base type, groups
        /// are fetched first, but users are added to the result before them.
        /// </summary>
        public IEnumerable<T> GetOrganisationUnitRootList<T>(ListFilter filter) where T : JalrotorOrganisationUnit
        {
            using (var dataManager = this.DataManager)
            {
                var type = typeof(T);

                if (type == typeof(JalrotorOrganisationUnit))
                {
                    var data = new List<JalrotorOrganisationUnit>();

                    var groups = dataManager.GetRootData<JalrotorOrganisationUnitGroup>(filter, ListFilterHandler.GetAdditionalExpressionForGroup(filter, this.UserContext.UserId));
                    var users = dataManager.GetRootData<MtoOrganisationUnitUser>(filter, ListFilterHandler.GetAdditionalExpressionForUser(filter, this.UserContext.UserId));

                    data.AddRange(users);
                    data.AddRange(groups);

                    return data.Cast<T>().ToList();
                }
                else if (type == typeof(MtoOrganisationUnitUser))
                {
                    return dataManager.GetRootData<MtoOrganisationUnitUser>(filter, ListFilterHandler.GetAdditionalExpressionForUser(filter, this.UserContext.UserId)).Cast<T>().ToList();
                }
                else if (type == typeof(JalrotorOrganisationUnitGroup))
                {
                    return dataManager.GetRootData<JalrotorOrganisationUnitGroup>(filter, ListFilterHandler.GetAdditionalExpressionForGroup(filter, this.UserContext.UserId)).Cast<T>().ToList();
                }

                // Any other subtype of JalrotorOrganisationUnit gets an empty list.
                return new List<T>();
            }
        }

        /// <summary>
        /// Follows only the first parent binding of each active group. The walk stops at a missing
        /// or inactive unit, a unit without parents, or an id already visited, which guards against
        /// cycles. For a Root › Dept › Team chain started at Team, it collects [Team, Dept, Root],
        /// reverses that to [Root, Dept, Team] and returns "Root › Dept". A starting id that is a
        /// user, not a group, yields "".
        /// </summary>
        public string GetOrganisationUnitPath(Guid ouId)
        {
            var organisationUnits = new List<JalrotorOrganisationUnit>();
            var id = ouId;

            while (true)
            {
                var organisationUnit = DataRepository.GetSingleOrDefault<JalrotorOrganisationUnitGroup>(ou => ou.Id == id && ou.DataStates == DataStates.StateActive, NavigationProperties<JalrotorOrganisationUnitGroup>.With(o => o.ParentDataBindings));

                if(organisationUnit == null || organisationUnits.Any(o => o.Id == organisationUnit.Id))
                {
                    break;
                }

                organisationUnits.Add(organisationUnit);

                if (organisationUnit.ParentDataBindings != null && organisationUnit.ParentDataBindings.Count > 0)
                {
                    id = organisationUnit.ParentDataBindings[0].ParentDataId;
                } else
                {
                    break;
                }
            }

            organisationUnits.Reverse();
            // Taking Count - 1 items drops the starting unit, so only its ancestors are named. For
            // an empty list the count is -1, Take yields nothing, and the join returns "".
            var strings = organisationUnits.Take(organisationUnits.Count - 1).Select(ou => ou.DataName());

            return string.Join(" › ", strings);
        }

        /// <summary>
        /// Works like GetOrganisationUnitPath, but each id is tried as a user and then as a group.
        /// The starting unit is kept, and the order is not reversed: the start comes first and the
        /// topmost ancestor last.
        /// </summary>
        public List<JalrotorOrganisationUnit> GetOrganisationPath(Guid id)
        {
            var path = new List<JalrotorOrganisationUnit>();

            while (true)
            {
                JalrotorOrganisationUnit? ou = DataRepository.GetFirstOrDefault<MtoOrganisationUnitUser>(o => o.Id == id && o.DataStates == DataStates.StateActive, NavigationProperties<MtoOrganisationUnitUser>.With(x => x.ParentDataBindings));
                if (ou == null)
                {
                    ou = DataRepository.GetFirstOrDefault<JalrotorOrganisationUnitGroup>(o => o.Id == id && o.DataStates == DataStates.StateActive, NavigationProperties<JalrotorOrganisationUnitGroup>.With(x => x.ParentDataBindings));
                }

                if (ou == null || path.Any(o => o.Id == ou.Id))
                {
                    break;
                }

                path.Add(ou);

                if (ou.ParentDataBindings != null && ou.ParentDataBindings.Count > 0)
                {
                    id = ou.ParentDataBindings[0].ParentDataId;
                }
                else
                {
                    break;
                }
            }

            return path;
        }

        /// <summary>
        /// The Contains check stops revisiting a unit that is reachable through several parents or
        /// through a cycle. Each call searches ous linearly for the id, and an id not found there
        /// ends that branch.
        /// </summary>
        private void GetStructureGuidRecursive(ref List<Guid> list, List<OrganisationUnitStructure> ous, Guid id)
        {
            if (list.Contains(id))
            {
                return;
            }
            var ou = ous.FirstOrDefault(o => o.OrganisationUnit.Id == id);

            if (ou == null)
            {
                return;
            }

            list.Add(ou.OrganisationUnit.Id);

            foreach (var val in ou.ChildrenOrganisationUnits)
            {
                GetStructureGuidRecursive(ref list, ous, val.Id);
            }
        }

        #endregion OrganisationUnit
    }
}
