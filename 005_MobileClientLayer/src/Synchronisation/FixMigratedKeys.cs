/*
 * Re-keys locally stored encrypted records whose key type is still Normal, once the profile's
 * encryption version is non-zero. Container items that never reached the server get a freshly
 * generated data key. Records already on the server send their ids, receive paged key
 * instructions, and are rotated to the key the server supplies. Each rotation reads the old key,
 * re-encrypts the data rights for each recipient's public key and re-encrypts a container item's
 * cached value; for users and roles it also re-wraps the rights they hold and replaces their
 * stored private key. A per-instance public-key cache spans one run, so records handled later see
 * the new public keys of users and roles rotated earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MobileClientLayer.Session;
using AppUtils.Extensions;
using MtoEncryptionLibV2.AsymmetricEncryption;
using MtoEncryptionLibV2.Keys;
using MtoEncryptionLibV2.KeyDetection;
using MtoEncryptionLibV2.MtoEncryption;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using VelrivikApi.Synchronization;

namespace MobileClientLayer.Synchronisation
{
    
    /// <summary>
    /// Holds state between calls, because the public-key cache lives on the instance; a rotation in
    /// one method changes the keys that later rotations in the same run encrypt to.
    /// </summary>
    public class FixMigratedKeys
    {
        public FixMigratedKeys(DataAccess dataAccess)
        {
            _dataAccess = dataAccess;
        }

        public async Task RotateKeys()
        {
            // The version is refreshed before it is read, so the zero check below uses the current
            // value rather than a stale one.
            await _dataAccess.UpdateEncryptionVersion();
            if (_dataAccess.UserProfile.EncryptionVersion == 0)
            {
                return;
            }
            // Local-only container items are re-keyed first without any server call; the server
            // round trip follows in RotateExistingKeys.
            RotateNewKeys();
            await RotateExistingKeys();
        }

        /// <summary>
        /// Matches server instructions to local records by Id. ToDictionary throws if the local
        /// list holds a duplicate Id. Instructions whose DataId has no local record are skipped
        /// silently.
        /// </summary>
        private void ProcessFixKeyInstructions<T>(IList<T> offlineData, List<VelrivikGetMigratedDataKeyInstruction> instructions) where T : MtoData, IDataWithKey
        {
            var dict = offlineData.ToDictionary(x => x.Id);
            foreach (VelrivikGetMigratedDataKeyInstruction instruction in instructions)
            {
                T data = null;
                if (dict.ContainsKey(instruction.DataId))
                {
                    data = dict[instruction.DataId];
                }
                if (data != null)
                {
                    RotateKeyToServerKey(data, instruction);
                }
            }
        }

        private void RotateNewKeys()
        {
            // Passing false selects records with ExistsOnServer == false, so these keys can be
            // created locally instead of being fetched.
            IList<MtoContainerItem> newKeyDatas = GetDataListWithOldKeys<MtoContainerItem>(false);
            foreach (MtoContainerItem newKeyData in newKeyDatas)
            {
                IMtoKey newKey = _dataAccess.OfflineOperations.EncryptionOperations.GenerateDataKey();
                RotateKey(newKeyData, newKey);
            }
        }

        private async Task RotateExistingKeys()
        {
            IList<MtoOrganisationUnitUser> usersWithOldKey = GetDataListWithOldKeys<MtoOrganisationUnitUser>();
            IList<MtoRole> rolesWithOldKey = GetDataListWithOldKeys<MtoRole>();
            IList<JalrotorOrganisationUnitGroup> groupsWithOldKey = GetDataListWithOldKeys<JalrotorOrganisationUnitGroup>();
            IList<MtoContainerItem> containerItemsWithOldKey = GetDataListWithOldKeys<MtoContainerItem>();
            List<Guid> userIdsWithOldKey = usersWithOldKey.Select(x => x.Id).ToList();
            // Only roles whose key the online user key manager holds are reported. Other roles
            // keep their old key and get no instruction.
            List<Guid> roleIdsWithOldKey = rolesWithOldKey.Select(x => x.Id).Where(r => _dataAccess.OnlineOperations.Api.UserKeyManager.HasKeyFor(r)).ToList();
            List<Guid> groupIdsWithOldKey = groupsWithOldKey.Select(x => x.Id).ToList();
            List<Guid> containerItemIdsWithOldKey = containerItemsWithOldKey.Select(x => x.Id).ToList();
            var getMigratedKeyArgs = new VelrivikGetMigratedKeysArgs
            {
                UserIdsWithOldKey = userIdsWithOldKey,
                RoleIdsWithOldKey = roleIdsWithOldKey,
                GroupIdsWithOldKey = groupIdsWithOldKey,
                ContainerItemIdsWithOldKey = containerItemIdsWithOldKey
            };
            VelrivikGetMigratedKeysResult migratedKeysResult = await GetMigratedKeys(getMigratedKeyArgs);
            // The order matters. Users and roles are rotated before groups and container items, so
            // ReplaceCachedLegitimateKey has already put their new public keys in the cache when
            // the rights of later records are re-encrypted.
            ProcessFixKeyInstructions(usersWithOldKey, migratedKeysResult.UserKeyInstructions);
            ProcessFixKeyInstructions(rolesWithOldKey, migratedKeysResult.RoleKeyInstructions);
            ProcessFixKeyInstructions(groupsWithOldKey, migratedKeysResult.GroupKeyInstructions);
            ProcessFixKeyInstructions(containerItemsWithOldKey, migratedKeysResult.ContainerItemKeyInstructions);
        }

        /// <summary>
        /// The instruction carries the new key encrypted for the online user. A null PublicKey
        /// selects a symmetric AES key; otherwise the decrypted bytes are the private half of an
        /// asymmetric pair.
        /// </summary>
        private void RotateKeyToServerKey(MtoData data, VelrivikGetMigratedDataKeyInstruction instruction)
        {
            byte[] decryptedKey = DecryptOnlineKey(instruction);
            IMtoKey serverKey;
            if (instruction.PublicKey == null)
            {
                serverKey = new MtoSymmetricAesKey(decryptedKey);
            }
            else
            {
                MtoAsymmetricEncryptionAlgorithm publicKeyType = MtoKeyDetection.GetPublicKeyType(instruction.PublicKey);
                // A private key that does not match the algorithm family of the public key would
                // give a pair that cannot decrypt what it encrypts, so the rotation aborts with an
                // exception.
                if (MtoKeyDetection.GetPrivateKeyType(decryptedKey) != publicKeyType)
                {
                    throw new Exception("Error while rotating to server key - public key type does not match private key type");
                }
                serverKey = new MtoAsymmetricKey(decryptedKey, instruction.PublicKey);
            }
            RotateKey(data, serverKey);
        }

        private void RotateKey(MtoData data, IMtoKey key)
        {
            using var repository =_dataAccess.OfflineOperations.NewRepository;

            // Rights granted to other users, roles or seals are selected. A self entry (DataId
            // equal to LegitimateId) and an entry with an empty LegitimateId are left out.
            List<MtoDataRight> dataRights = repository.GetList<MtoDataRight>(x=>x.DataId == data.Id && x.DataId != x.LegitimateId && x.LegitimateId != Guid.Empty).ToList();
            if (data is MtoContainerItem && dataRights.Any())
            {
                // A container item whose rights are all sealed has no right this device can use to
                // recover the old key, so it is skipped with a warning and keeps its old key.
                if (dataRights.All(r => r.SealId.HasValue))
                {
                    _dataAccess.DataAccessCallback.Warning($"RotateKey - No offline rights found for {data.DataName()} (Id: {data.Id})");
                    return;
                }
            }
            dataRights = dataRights.Where(r => r.RightKey != null).ToList();
            // The old key must be recovered before the loop below overwrites RightKey on these
            // same objects. For a user or role the private key comes from the user key store; for
            // other records it is decrypted from the remaining rights.
            byte[] decryptedKey = GetOfflineDataKey(data, dataRights);
            if (decryptedKey == null || !decryptedKey.Any())
            {
                _dataAccess.DataAccessCallback.Warning($"RotateKey - Unable to decrypt the old key of {data.DataName()} (Id: {data.Id})");
                return;
            }
            foreach (MtoDataRight right in dataRights)
            {
                // A sealed right is encrypted for the seal's key rather than for the legitimate
                // user or role.
                Guid legitimateId = right.SealId ?? right.LegitimateId;
                byte[] publicKey = GetPublicKey(legitimateId);
                // If neither a user nor a role with this id exists locally, nobody can open the
                // right again, so the right is deleted instead of re-encrypted.
                if (publicKey == null)
                {
                    right.EntityState = MtoEntityState.Delete;
                    repository.BulkDelete(new List<MtoDataRight>{right});
                }
                else
                {
                    right.RightKey = _dataAccess.OfflineOperations.EncryptionOperations.EncryptWithPublicKey(publicKey, key.DecryptionKey);
                    repository.BulkUpdate(right, x=>x.RightKey);
                }
            }
            if (data is MtoContainerItem containerItem)
            {
                // An empty ValueMemo yields null here. The null check on the next result then
                // stores a null memo.
                byte[] plainValue = DecryptString(decryptedKey, containerItem.ValueMemo);
                byte[] newCachedValue = EncryptWithKey(key, plainValue);
                containerItem.ValueMemo = newCachedValue == null ? null : Convert.ToBase64String(newCachedValue);
                // Only an asymmetric key stores its public half on the item. A symmetric key
                // clears the field so the item's key type can be detected again from the key data.
                containerItem.PublicKey = key is ISymmetricKey ? null : key.EncryptionKey;
                _dataAccess.OfflineOperations.EncryptionOperations.AutodetectAndSetEncryptionKeyType(containerItem);
                repository.BulkUpdate(containerItem, x => x.ValueMemo,x=>x.PublicKey,x=>x.EncryptionKeyType);
            }
            //Replace the key itself
            if (data is MtoRole || data is MtoOrganisationUnitUser)
            {
                // These are rights granted to this user or role for other records. They are still
                // wrapped with the old key and must be re-wrapped with the new public key.
                IList<MtoDataRight> legitimateRights = repository.GetList<MtoDataRight>(x=>x.LegitimateId == data.Id && x.RightKey != null);
                if (data is MtoOrganisationUnitUser)
                {
                    Guid userId = _dataAccess.UserProfile.UserId ?? Guid.Empty;
                    // For the signed-in user's own record, the user's own right is encrypted with
                    // the password in use rather than with a public key. It is inserted with a
                    // full rights set if it does not exist yet.
                    if (data.Id == userId)
                    {
                        byte[] userPassword = _dataAccess.DataAccessCallback.UsedPassword?.GetBytes();
                        MtoDataRight ownRight = legitimateRights.FirstOrDefault(x => x.DataId == data.Id);
                        if (ownRight == null)
                        {
                            ownRight = new MtoDataRight
                            {
                                DataId = userId,
                                LegitimateId = userId,
                                Rights = Rights.Read | Rights.Write | Rights.Delete | Rights.Permission | Rights.Explicit | Rights.Granted | Rights.Group,
                                RightKey = _dataAccess.OfflineOperations.EncryptionOperations.EncryptWithPassword(userPassword, key.DecryptionKey),
                                EntityState = MtoEntityState.Insert
                            };
                            repository.BulkInsert(ownRight);
                        }
                        else
                        {
                            ownRight.RightKey = _dataAccess.OfflineOperations.EncryptionOperations.EncryptWithPassword(userPassword, key.DecryptionKey);
                            repository.BulkUpdate(ownRight, x => x.RightKey);
                        }
                    }
                    // The user's own right is removed from the list for every user, not just the
                    // signed-in one, so the loop below does not re-encrypt it with the public key.
                    legitimateRights = legitimateRights.Where(x => x.DataId != data.Id).ToList();
                }
                foreach (MtoDataRight right in legitimateRights)
                {
                    // This decryption uses the old private key, which is still valid here because
                    // the key store is replaced only after the loop.
                    byte[] plainKey = MtoEncryption.Decrypt(decryptedKey, right.RightKey);
                    right.RightKey = MtoEncryption.EncryptWithPublicKey(key.EncryptionKey, plainKey);
                    repository.BulkUpdate(right,x=>x.RightKey);
                }
                ReplaceCachedLegitimateKey(data.Id, key.DecryptionKey, key.EncryptionKey);
            }
        }

        private readonly Dictionary<Guid, byte[]> _offlineLegitimatePublicKeyCache = new Dictionary<Guid, byte[]>();

        /// <summary>
        /// The user key store and the public-key cache are updated together so that later rotations
        /// in the same run use the new keys for this legitimate id.
        /// </summary>
        private void ReplaceCachedLegitimateKey(Guid legitimateId, byte[] privateKey, byte[] publicKey)
        {
            _dataAccess.OfflineOperations.UserSensitiveData.UserKey.ReplaceKey(legitimateId, privateKey);
            if (_offlineLegitimatePublicKeyCache.ContainsKey(legitimateId))
            {
                _offlineLegitimatePublicKeyCache.Remove(legitimateId);
            }
            _offlineLegitimatePublicKeyCache.Add(legitimateId, publicKey);
        }       

        private byte[] GetOfflineDataKey(MtoData data, List<MtoDataRight> dataRights)
        {
            if (data is MtoRole || data is MtoOrganisationUnitUser)
            {
                // Users and roles hold their own key pair, so the old key is their private key
                // from the store, looked up by record id.
                return _dataAccess.OfflineOperations.UserSensitiveData.UserKey.GetPrivateKey(data.Id);
            }
            return _dataAccess.OfflineOperations.UserSensitiveData.UserKey.DecryptDataRight(dataRights);
        }

        private byte[] EncryptWithKey(IMtoKey key, byte[] plainValue)
        {
            // The type of the new key decides between symmetric encryption and public-key
            // encryption of the plain value.
            if (MtoKeyDetection.IsSymmetricKey(key.EncryptionKey))
            {
                return _dataAccess.OfflineOperations.EncryptionOperations.EncryptWithKey(key.EncryptionKey, plainValue);
            }
            return _dataAccess.OfflineOperations.EncryptionOperations.EncryptWithPublicKey(key.EncryptionKey, plainValue);
        }

        private byte[] DecryptString(byte[] key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return MtoEncryption.Decrypt(key, Convert.FromBase64String(value));
        }

        /// <summary>
        /// Looks up a user first and then a role with this id and caches the public key it finds. A
        /// missing id is not cached and returns null, which makes RotateKey delete the right.
        /// </summary>
        private byte[] GetPublicKey(Guid dataId)
        {
            if (_offlineLegitimatePublicKeyCache.ContainsKey(dataId))
            {
                return _offlineLegitimatePublicKeyCache[dataId];
            }
            using (OfflineAccessDataLayer.Database.DataAccess.Repository repository = _dataAccess.OfflineOperations.NewRepository)
            {
                MtoOrganisationUnitUser user =repository.GetFirstOrDefault<MtoOrganisationUnitUser>(x => x.Id == dataId);
                if (user != null)
                {
                    _offlineLegitimatePublicKeyCache.Add(dataId, user.PublicKey);
                    return user.PublicKey;
                }
                MtoRole role = repository.GetFirstOrDefault<MtoRole>(x=>x.Id == dataId);
                if (role != null)
                {
                    _offlineLegitimatePublicKeyCache.Add(dataId, role.PublicKey);
                    return role.PublicKey;
                }
            }
            return null;
        }

        private byte[] DecryptOnlineKey(VelrivikGetMigratedDataKeyInstruction instruction)
        {
            return _dataAccess.OnlineOperations.Api.UserKeyManager.Decrypt(instruction.DecryptionInstruction);
        }

        private async Task<VelrivikGetMigratedKeysResult> GetMigratedKeys(VelrivikGetMigratedKeysArgs args)
        {
            // The server returns results in pages. Each follow-up request is keyed by the
            // MigratedKeysId of the previous page, and all pages are merged into one result.
            var results = new List<VelrivikGetMigratedKeysResult>();
            VelrivikGetMigratedKeysResult curr = await _dataAccess.OnlineOperations.Api.SynchronizationManager.GetMigratedKeys(args);
            results.Add(curr);
            while (curr.HasMoreResults)
            {
                curr =await _dataAccess.OnlineOperations.Api.SynchronizationManager.GetNextMigratedKeys(curr.MigratedKeysId);
                // A page that cannot be fetched aborts the whole run with an exception, because a
                // partial instruction set would leave some records on their old keys.
                if (curr == null)
                {
                    //happens if the migratedKeysId is no longer found in the server cache
                    throw new Exception("GetNextMigrated keys expired on the server cache");
                }
                results.Add(curr);
            }
            var combined = new VelrivikGetMigratedKeysResult
            {
                UserKeyInstructions = results.SelectMany(x=>x.UserKeyInstructions).ToList(),
                RoleKeyInstructions = results.SelectMany(x => x.RoleKeyInstructions).ToList(),
                GroupKeyInstructions = results.SelectMany(x => x.GroupKeyInstructions).ToList(),
                ContainerItemKeyInstructions = results.SelectMany(x => x.ContainerItemKeyInstructions).ToList()
            };
            return combined;
        }

        /// <summary>
        /// Builds the filter x =&gt; (int?)x.EncryptionKeyType == (int?)MtoKeyType.Normal
        /// &amp;&amp; x.ExistsOnServer == existsOnServer for any T and passes it to
        /// repository.GetList as an expression.
        /// </summary>
        private IList<T> GetDataListWithOldKeys<T>(bool existsOnServer = true) where T : MtoData, IDataWithKey
        {
            //Prepare expression tree for evaluation
            ParameterExpression parameter = Expression.Parameter(typeof(T), "x");
            ConstantExpression enumNormalValue = Expression.Constant(MtoKeyType.Normal, typeof(MtoKeyType));
            // Expression.Equal needs both operands to have the same type, so the constant and the
            // property are both converted to int?.
            UnaryExpression enumNormalValueAsNumber = Expression.Convert(enumNormalValue, typeof(int?));
            MemberExpression enumKeyTypeAccess = Expression.Property(parameter, typeof(IDataWithKey).GetProperty("EncryptionKeyType"));
            UnaryExpression enumKeyTypeAccessAsNumber = Expression.Convert(enumKeyTypeAccess, typeof(int?));
            BinaryExpression normalKeyType = Expression.Equal(enumKeyTypeAccessAsNumber,enumNormalValueAsNumber);
            
            ConstantExpression existsOnServerValue = Expression.Constant(existsOnServer, typeof(bool));
            
            // The property is looked up on MtoData, which the generic constraint guarantees T
            // derives from.
            MemberExpression existOnServerAccess = Expression.Property(parameter, typeof(MtoData).GetProperty("ExistsOnServer"));
            BinaryExpression existsOnServerCheck = Expression.Equal(existOnServerAccess, existsOnServerValue);

            var binAnd = Expression.AndAlso(normalKeyType, existsOnServerCheck);
            var lambdaExpression = Expression.Lambda<Func<T, bool>>(binAnd, parameter);
            using (OfflineAccessDataLayer.Database.DataAccess.Repository repository = _dataAccess.OfflineOperations.NewRepository)
            {
                return repository.GetList(lambdaExpression);
            }
        }

        private readonly DataAccess _dataAccess;
    }
}
