/*
 * Holds a user's private keys, each tagged with a Guid, and uses them to decrypt data rights and
 * seal keys through MtoEncryption.Decrypt. The entry at index 0 is treated as the user's root key:
 * AddRoleKeys decrypts role keys with it and appends them, and ClearRoleKeys trims the list back
 * to it. The decrypt methods look up a key whose Id equals the item's LegitimateId, and they
 * return null when nothing matches or when Decrypt throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using OfflineAccessDataLayer.Database.MtoEntity;
using MtoEncryptionLibV2.MtoEncryption;

namespace OfflineAccessDataLayer.KeyStore
{
    [DataContract]
    public class UserKey
	{
        /// <summary>
        /// Leaves Keys null, so Keys must be assigned, for example by data contract
        /// deserialization, before any other member is used.
        /// </summary>
        public UserKey()
		{
		}

        public UserKey(MtoOrganisationUnitUser user, byte[] userPrivateKey)
		{
			Keys = new List<Key>();
			var key = new Key
			{
				Id = user.Id,
				PrivateKey = userPrivateKey
			};
			Keys.Add(key);
		}

		/// <summary>
		/// Order matters: index 0 is the root key, and entries after it can be discarded by
		/// ClearRoleKeys.
		/// </summary>
		[DataMember]
		public List<Key> Keys { get; set; }

		/// <summary>
		/// Duplicate ids are accepted, but every lookup by id uses only the first matching entry.
		/// </summary>
		public void AddKey(Guid id, byte[] keyBytes)
		{
			var key = new Key
			{
				Id = id,
				PrivateKey = keyBytes
			};
			Keys.Add(key);
		}

		/// <summary>
		/// Only the first entry with this id is changed; an unknown id is ignored without error.
		/// </summary>
		public void ReplaceKey(Guid id, byte[] keyBytes)
		{
			Key key = Keys.FirstOrDefault(x => x.Id == id);
			if (key == null) return;
			key.PrivateKey = keyBytes;
		}

		public byte[] GetPrivateKey(Guid legitimateId)
		{
			return Keys.FirstOrDefault(x => x.Id == legitimateId)?.PrivateKey;
		}

		public byte[] DecryptDataRight(MtoDataRight right)
		{
			if (right?.RightKey == null)
				return null;

			try
			{
				// Only the first key with a matching id is decrypted, because Select is lazy and
				// FirstOrDefault stops there; a failure returns null and no later duplicate is
				// tried.
				return Keys.Where(key => key.Id == right.LegitimateId).Select(key => MtoEncryption.Decrypt(key.PrivateKey, right.RightKey)).FirstOrDefault();
			}
			catch (Exception)
			{
				return null;
			}
		}

        public byte[] DecryptDataRight(List<MtoDataRight> rights)
        {
            // Considers only unsealed rights (SealId null) that have a right key and that a held
            // key can open; sealed rights go through DecryptDataRightWithSealKeyRelease.
            MtoDataRight firstRight = rights?.FirstOrDefault(r => r.RightKey != null && r.SealId == null && Keys.Any(l => l.Id == r.LegitimateId));
            if (firstRight == null)
                return null;

            Key key = Keys.FirstOrDefault(k => k.Id == firstRight.LegitimateId);
            if (key == null)
                return null;

            try
            {
                return MtoEncryption.Decrypt(key.PrivateKey, firstRight.RightKey);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public byte[] DecryptSealKey(MtoSealKey sealKey)
        {
            if (sealKey == null)
                return null;

            Key key = Keys.FirstOrDefault(k => k.Id == sealKey.LegitimateId);
            if (key == null)
                return null;

            try
            {
                return MtoEncryption.Decrypt(key.PrivateKey, sealKey.SealKey);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public byte[] DecryptSealKeys(MtoSeal seal)
        {
            if (seal?.Keys == null)
                return null;

            byte[] result = null;
            // Seal keys are tried in order, and the first non-null decryption wins; a failed
            // decryption moves on to the next, and null is returned if none succeeds.
            foreach (MtoSealKey sealkey in seal.Keys)
            {
                Key key = Keys.FirstOrDefault(k => k.Id == sealkey.LegitimateId);
                if (key != null)
                {
                    try
                    {
                        result = MtoEncryption.Decrypt(key.PrivateKey, sealkey.SealKey);
                        if (result != null)
                            return result;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        public byte[] DecryptDataRightWithSealKeyRelease(List<MtoDataRight> rights, MtoSeal seal, Guid currentUserId)
        {
            if (rights == null || seal == null)
                return null;

            MtoSealKey sealkey = seal.Keys.FirstOrDefault(k => k.KeyReleases.Any(r => r.LegitimateSealKey != null && r.LegitimateId == currentUserId && Keys.Any(l => l.Id == r.LegitimateId)));
            // The release must belong to currentUserId, so the seal key is picked by a release to
            // that user that a held key can open.
            MtoSealKeyRelease selectedRelease = sealkey?.KeyReleases.FirstOrDefault(r => r.LegitimateSealKey != null && r.LegitimateId == currentUserId);
            if (selectedRelease == null)
                return null;

            Key key = Keys.FirstOrDefault(k => k.Id == selectedRelease.LegitimateId);
            if (key == null)
                return null;

            // The right must belong to this seal, because its key is opened with the seal key
            // recovered below.
            MtoDataRight right = rights.FirstOrDefault(r => r.RightKey != null && r.SealId == seal.Id && Keys.Any(l => l.Id == r.LegitimateId));
            if (right == null)
                return null;

            try
            {
                // Decryption is two-step: the user's private key opens the release's sealed key,
                // and that seal key then opens the right key.
                return MtoEncryption.Decrypt(MtoEncryption.Decrypt(key.PrivateKey, selectedRelease.LegitimateSealKey), right.RightKey);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void AddRoleKeys(List<MtoDataRight> currentUserRoleDataRights)
        {
            if (Keys == null || Keys.Count <= 0)
                return;

            // Each role right key is decrypted with the root key and stored under the right's
            // DataId, so later lookups by LegitimateId can match role-held rights; a failing entry
            // is traced and skipped.
            byte[] tempRootKey = Keys[0].PrivateKey;
            foreach (MtoDataRight right in currentUserRoleDataRights.Where(r => r.RightKey != null))
            {
                try
                {
                    byte[] key = MtoEncryption.Decrypt(tempRootKey, right.RightKey);
                    var keyEntry = new Key()
                    {
                        Id = right.DataId,
                        PrivateKey = key
                    };
                    Keys.Add(keyEntry);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message);
                }
            }
        }

        public void ClearRoleKeys()
        {
            if (Keys.Count <= 1)
                return;

            // Keeps only the root key; for example, with 4 keys RemoveRange(1, 3) leaves index 0.
            Keys.RemoveRange(1, Keys.Count - 1);
        }
    }
}
