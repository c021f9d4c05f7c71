using System;
using System.Collections.Generic;
using System.Linq;
using AppUtils.Exceptions;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.KeyStore;
using OfflineAccessDataLayer.UserContext;
using Z.EntityFramework.Plus;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Manager
{
    /// <summary>
    /// RightManager class is used to manage the rights in the system.
    /// </summary>
    public class RightManager : BaseManager
    {
        public RightManager(Repository repository, UserContext.UserContext userContext) : base(repository, userContext)
        {
        }

        /// <summary>
        ///  Adds the right to the database to the currently logged in user.
        ///  
        /// </summary>
        /// <param name="data"></param>
        /// <param name="privateKey">the private key of the data (will be encrypted with the public key of the user)</param>
        internal void AddInternalCurrentConnectionDataRight(MtoData data, byte[] privateKey = null)
        {
            // This grant must come first, because UpdateInternalLegitimateDataRightKey silently
            // does nothing when no right row exists, and the key would then be dropped.
            AddInternalLegitimateDataRight(data.Id, UserContext.UserId, Rights.RightAll);
            // save the encrypted data key

            if (privateKey == null)
                return;
            // The data key is stored encrypted with the current user's public key, so only the
            // matching private key can recover it.
            var pk = EncryptionManager.EncryptWithPublicKey(UserContext.User.PublicKey, privateKey);
            UpdateInternalLegitimateDataRightKey(data.Id, UserContext.UserId, pk);
        }

        /// <summary>
        /// Inserts a new DataRight into the database
        /// </summary>
        /// <param name="dataId">The id the data the right grants access to</param>
        /// <param name="legitimateId">The organizational unit user the rights are associated with</param>
        /// <param name="rights">The actual rights (combination you can find in JalrotorEntities.Rights)</param>
        /// <param name="ownerRight"> true means this is the original right created of the data object that can not be removed,
        ///  if the data object should be deleted securely newly expired rights are created with ownerRight=true
        ///  </param>
        internal void AddInternalLegitimateDataRight(Guid dataId, Guid legitimateId, Rights rights, bool ownerRight = false)
        {

            // The row is looked up regardless of validity dates, so an expired row is reused and
            // merged into. Its dates are left as they are.
            var r = GetLegitimateDataRightWithoutValidityDateCheck(dataId, legitimateId);

            // you always have read rights if you have any other rights on the data
            // (at least when dealing with files, when deleting files you need to be able to read/change them to delete)

            rights |= Rights.RightRead;

            if (r == null)
            {
                // One row per data and legitimate pair. Read is always included because of the OR
                // above.
                r = new MtoDataRight
                {
                    DataId = dataId,
                    LegitimateId = legitimateId,
                    Rights = rights,
                    OwnerRight = ownerRight,
                    EntityState = MtoEntityState.Added
                };
                r.HashCode = r.GetHashCode();
                DataRepository.Add(r);
                return;
            }

            // The OR only adds bits and never removes any. On an existing row the ownerRight
            // argument is ignored and OwnerRight keeps its stored value.
            r.Rights = r.Rights | rights; // combines rights
            r.EntityState = MtoEntityState.Modified;
            r.HashCode = r.GetHashCode();
            DataRepository.Update(r);
        }


        /// <summary>
        /// Updates the key for a LegitimateDataRight, requires that the current User has a public/private key pair
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="legitimateId"></param>
        /// <param name="rightKey"></param>
        public void UpdateLegitimateDataRightKey(Guid dataId, Guid legitimateId, byte[] rightKey)
        {
            // The caller needs RightRight on the data. This can come from its own right, a public
            // right or a role right.
            VerifyObjectRight(dataId, Rights.RightRight);
            // Guid.Empty is the public legitimate, so a key for it would reach every user. A null
            // key, which clears the stored key, is still allowed.
            if (legitimateId == Guid.Empty && (rightKey != null))
                throw new ArgumentException("UpdateLegitimateDataRightKey: RightKey for all Users not allowed");
            UpdateInternalLegitimateDataRightKey(dataId, legitimateId, rightKey);
        }

        /// <summary>
        /// Updates the key for a LegitimateDataRight, requires that the current User has a public/private key pair
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="legitimateId"></param>
        /// <param name="rightKey"></param>
        internal void UpdateInternalLegitimateDataRightKey(Guid dataId, Guid legitimateId, byte[] rightKey)
        {
            var r = GetLegitimateDataRightWithoutValidityDateCheck(dataId, legitimateId);
            // A missing right row is a silent no-op, not an error.
            if (r == null)
                return;
            r.EntityState = MtoEntityState.Modified;
            r.RightKey = rightKey;
            r.HashCode = r.GetHashCode();
            DataRepository.Update(r);
        }

        /// <summary>
        /// Gets the data right of the legitimate for the data regardless of its validity dates
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="legitimateId"></param>
        /// <returns>null if no right exists</returns>
        internal MtoDataRight GetLegitimateDataRightWithoutValidityDateCheck(Guid dataId, Guid legitimateId)
        {
            return DataRepository.GetSingleOrDefault<MtoDataRight>(r => r.DataId == dataId && r.LegitimateId == legitimateId);
        }

        /// <summary>
        /// gets a data right for a legitimate AND verifies its integrity  and also removes the right key if the legitimate
        /// has no read right
        /// </summary>
        /// <param name="right">The right to check</param>
        /// <param name="addLegitimateKeys"> specifies whether the legitimate keys should also be added (only needed when right is to be sent to server)</param>
        /// <param name="removeRightKeyWhenNoRightToLegitimate">when the legitimate has no read right the key will be removed - can be suppressed</param>
        /// <exception cref="ManipulatedRightException">Right Manipulation</exception>
        private void CheckDataRight(MtoDataRight right, bool addLegitimateKeys = true, bool removeRightKeyWhenNoRightToLegitimate = true)
        {
            if (right == null)
                return;
            // Every write path recomputes HashCode after its last field change (new row, rights
            // merge, key update). A change that skips this makes the row fail here with
            // ManipulatedRightException.
            if (right.HashCode != right.GetHashCode())
                throw new ManipulatedRightException("Right Manipulation");
            // HasRightKey is taken before the key may be cleared below, so callers still see that
            // a key was stored.
            right.HasRightKey = (right.RightKey != null);

            if (removeRightKeyWhenNoRightToLegitimate)
            {
                // The key is cleared unless the current user holds read on the legitimate's id.
                // Seals are honoured here because ignoreSeal is false.
                if (!HasObjectRight(right.LegitimateId, Rights.RightRead, false))
                    right.RightKey = null;
            }
            if (addLegitimateKeys)
                AddLegitimatePublicKey(right);
        }

        /// <summary>
        /// Sources are tried in order: an already loaded Legitimate, then an active organisation
        /// unit user, an active role, and an active server key. The first non-null public key wins.
        /// If none is found, LegitimatePublicKey is left unchanged.
        /// </summary>
        private void AddLegitimatePublicKey(MtoDataRight right)
        {
            if (right.Legitimate?.PublicKey != null)
            {
                right.LegitimatePublicKey = right.Legitimate.PublicKey;
                return;
            }
            var lId = right.LegitimateId;
            var unit = DataRepository.GetSingleOrDefault<MtoOrganisationUnitUser>(u => u.Id == lId && u.DataStates == DataStates.StateActive);
            if (unit?.PublicKey != null)
            {
                right.LegitimatePublicKey = unit.PublicKey;
                return;
            }

            var role = DataRepository.GetSingleOrDefault<MtoRole>(r => r.Id == lId && r.DataStates == DataStates.StateActive);
            if (role?.PublicKey != null)
            {
                right.LegitimatePublicKey = role.PublicKey;
                return;
            }

            var sk = DataRepository.GetSingleOrDefault<MtoServerKey>(s => s.Id == lId && s.DataStates == DataStates.StateActive);
            if (sk?.PublicKey != null)
            {
                right.LegitimatePublicKey = sk.PublicKey;
                return;
            }
        }

        /// <summary>
        /// Gets all Rights that have the id as DataId or LegitimateId
        /// </summary>
        /// <param name="id">the checked id</param>
        /// <returns>all data sets with the id as either LegitimateId or DataId</returns>
        internal List<MtoDataRight> GetAllRightsWithDataId(Guid id)
        {
            // Matches either column, so this returns both the rights on the object and the rights
            // the object itself holds as a legitimate.
            return DataRepository.Get<MtoDataRight>(r => r.DataId == id || r.LegitimateId == id);
        }

        /// <summary>
        /// Verifies if the connected user has the right specified on objectId. If not a InsufficientRights exception is thrown
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="rights"></param>
        /// <exception cref="InsufficientRightsException">No Rights</exception>
        public void VerifyObjectRight(Guid objectId, Rights rights)
        {
            if (!HasObjectRight(objectId, rights))
                throw new InsufficientRightsException("VerifyObjectRight: Insufficient right");
        }

        /// <summary>
        /// Checks if the connected user has the specified rights on the provided object.
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="rights"></param>
        /// <returns></returns>
        public bool HasObjectRight(Guid objectId, Rights rights, bool ignoreSeal = false)
        {
            // first check Users own rights
            var matchingRight = GetInternalLegitimateDataRightNoCheckDataRight(objectId, UserContext.UserId, rights, ignoreSeal);
            // An own or public right that fits ends the check, and roles are not queried.
            if (matchingRight != null)
                return true;
            // then check rights for roles the user might have
            var userRoleRights = DataRepository.QueryWhere<MtoDataRight>(dr => (dr.LegitimateId == UserContext.UserId)
                && (dr.RightKey != null)
                && (((int)dr.Rights & (int)Rights.RightRead) == (int)Rights.RightRead)
                && ((dr.ValidFromUtc == null) || (dr.ValidFromUtc <= DateTime.UtcNow))
                && ((dr.ValidToUtc == null) || (dr.ValidToUtc >= DateTime.UtcNow)));
            // Only memberships whose role is active count.
            var activeRoles = DataRepository.GetQueryableForJoin<MtoRole, MtoDataRight>(userRoleRights, dr => dr.DataId, r => r.Id)
                    .Where(r => (r.DataStates == DataStates.StateActive));
            // Every requested bit must be present on the role's right for objectId.
            var roleRights = DataRepository.GetQueryableForJoin<MtoDataRight, MtoRole>(activeRoles, r => r.Id, dr => dr.LegitimateId)
                    .Where(dr => dr.DataId == objectId && (dr.Rights & rights) == rights // it has the proper right
                        && ((dr.ValidFromUtc == null) || (dr.ValidFromUtc <= DateTime.UtcNow))
                        && ((dr.ValidToUtc == null) || (dr.ValidToUtc >= DateTime.UtcNow)));
            if (ignoreSeal) // just take the first one found
                matchingRight = roleRights.FirstOrDefault();
            else
            {
                if (roleRights.Any(r => r.SealId == null)) // check if some are not sealed
                    matchingRight = roleRights.FirstOrDefault(r => r.SealId == null); // take first that is not sealed, the rest is undefined.
                else
                    roleRights.Where(r => r.SealId != null);
            }

            return matchingRight != null;
        }

        internal MtoDataRight GetInternalLegitimateDataRightNoCheckDataRight(Guid dataId, Guid legitimateId, Rights rights, bool ignoreSeal = false)
        {
            // All requested bits must be set on the row. For RightRead|RightRight, a row holding
            // only RightRead does not match.
            var right = DataRepository.GetFirstOrDefault<MtoDataRight>(r =>
                r.DataId == dataId &&
                (
                    (r.LegitimateId == legitimateId)
                    ||
                    (r.LegitimateId == Guid.Empty) // for public rights
                )
                && ((r.Rights & rights) == rights)
                && (
                    (r.ValidFromUtc == null) ||
                    (r.ValidFromUtc <= DateTime.UtcNow)
                )
                && (
                    (r.ValidToUtc == null) ||
                    (r.ValidToUtc >= DateTime.UtcNow)
                ));
            // A sealed row counts as no right unless ignoreSeal is set.
            if (((right == null) || (right.SealId == null)) || (ignoreSeal))
                return right;
            return null;
        }



        /// <summary>
        /// Gets the legitimate data right with the legitimateId for the requested rights
        /// </summary>
        /// <param name="dataId">specifies the data the right shall lead to</param>
        /// <param name="legitimateId">specifies the id of the legitimate with the right</param>
        /// <param name="rights">specifies the rights to check</param>
        /// <returns> null if no rights are found</returns>
        public MtoDataRight GetLegitimateDataRight(Guid dataId, Guid legitimateId, Rights rights)
        {

            var right = DataRepository.GetFirstOrDefault<MtoDataRight>(r =>

                    r.DataId == dataId &&
                    r.LegitimateId == legitimateId &&
                    (r.Rights & rights) == rights &&
                    (
                        r.ValidFromUtc == null ||
                        r.ValidFromUtc <= DateTime.UtcNow
                    ) &&
                    (
                        r.ValidToUtc == null ||
                        r.ValidToUtc >= DateTime.UtcNow
                    ));
            // The public fallback (Guid.Empty) applies only when exactly RightRead is requested.
            // Any other combination ignores public rows.
            if ((right == null) && (rights == Rights.RightRead))
                right = DataRepository.GetFirstOrDefault<MtoDataRight>(r =>
                    r.DataId == dataId &&
                    r.LegitimateId == Guid.Empty &&
                    (r.Rights & rights) == rights &&
                    (
                        r.ValidFromUtc == null ||
                        r.ValidFromUtc <= DateTime.UtcNow
                    ) &&
                    (
                        r.ValidToUtc == null ||
                        r.ValidToUtc >= DateTime.UtcNow
                    ));
            return right;
        }

        /// <summary>
        /// Gets all MtoDataRight objects for the object with id = dataId
        /// and lets filter out expired or inactive links and the associated data right
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="checkRights">specifies if the returned links and rights should be the prefiltered links and rights</param>
        /// <returns></returns>
        public IEnumerable<MtoDataRight> GetLegitimateDataRights(
            Guid dataId, bool checkRights = false, bool showDeletedNames = false)
        {
            // Both bounds are the current time, so only rights valid now are returned.
            return GetLegitimateDataRights(dataId, DateTime.UtcNow, DateTime.UtcNow, checkRights, showDeletedNames);
        }

        /// <summary>
        /// Gets all MtoDataRight objects for the object with id = dataId
        /// </summary>
        /// <param name="dataId">id of the data object the rights should be retrieved for</param>
        /// <param name="validFrom">specifies the rights should be valid at which time, MinValue specifies all datarights</param>
        /// <param name="checkRights">specifies if the returned links and rights should be the prefiltered links and rights</param>
        /// <param name="showDeletedNames">specifies whether to show the user names of deleted links</param>
        /// <returns></returns>
        public IEnumerable<MtoDataRight> GetLegitimateDataRights(
            Guid dataId, DateTime validFrom, DateTime validTo, bool checkRights = false, bool showDeletedNames = false)
        {
            return GetLegitimateDataRights(
                new List<Guid> { dataId }, validFrom, validTo, checkRights, showDeletedNames);
        }

        public IEnumerable<MtoDataRight> GetLegitimateDataRights(
            List<Guid> dataIds, DateTime validFrom, DateTime validTo, bool checkRights = false, bool showDeletedNames = false)
        {
            // A row is kept when its validity interval overlaps validFrom to validTo, and a null
            // bound is open-ended. Example: a row valid until 10:00 is kept for a query from 09:00
            // to 11:00.
            var list = DataRepository.Get<MtoDataRight>(r =>
                dataIds.Contains(r.DataId) &&
                (
                    r.ValidFromUtc == null ||
                    r.ValidFromUtc <= validTo
                ) &&
                (
                    r.ValidToUtc == null ||
                    r.ValidToUtc >= validFrom
                ));

            //lets add the public keys from the users, if available (might not be available if this has never logged in
            foreach (var dataRight in list)
            {
                // check if legitimate is a organizational unit user
                var user = DataRepository.GetSingleOrDefault<MtoOrganisationUnitUser>(u => u.Id == dataRight.LegitimateId);
                // No DataStates filter is applied here, so inactive users and roles are attached
                // as well. Rights held by neither, such as public ones, keep Legitimate unset.
                if (user != null)
                {
                    // Setting Legitimate lets AddLegitimatePublicKey take its first branch later
                    // without another lookup.
                    dataRight.Legitimate = user;
                    dataRight.LegitimatePublicKey = user.PublicKey;
                    continue;
                }
                // else check if it is a role
                var role = DataRepository.GetSingleOrDefault<MtoRole>(u => u.Id == dataRight.LegitimateId);
                if (role != null)
                {
                    dataRight.Legitimate = role;
                    dataRight.LegitimatePublicKey = role.PublicKey;
                    continue;
                }
            }
            if (checkRights)
                foreach (var dataRight in list)
                    CheckDataRight(dataRight);
            return list;
        }
        public byte[] GetDecryptedRightKey(Guid dataId, UserKey userKey)
        {
            // Every holder's rights on the data that are valid now are passed on, not only those
            // of the current user.
            var rights = GetLegitimateDataRights(dataId).ToList();

            return userKey.DecryptDataRight(rights);
        }
    }
}
