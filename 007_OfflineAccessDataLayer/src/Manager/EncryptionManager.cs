using System;
using Microsoft.EntityFrameworkCore;
using OfflineAccessDataLayer.Database.DataContext;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.JalrotorEntity.Enums;
using OfflineAccessDataLayer.UserContext;
using JalrotorEncryptionLibV2.Hashing;
using JalrotorEncryptionLibV2.JalrotorEncryption;
using JalrotorEncryptionLibV2.KeyDetection;
using JalrotorEncryptionLibV2.AsymmetricEncryption;
using JalrotorEncryptionLibV2.Keys;
using AppUtils.Exceptions;

namespace OfflineAccessDataLayer.Manager
{
	public class EncryptionManager : BaseManager
	{
		private IJalrotorEncryptionCollection _encryptionCollection;

		public EncryptionManager(Repository repository, UserContext.UserContext userContext) : base(repository, userContext) 
		{
			// The collection is built from the repository's encryption version at construction;
			// calling SetEncryptionVersion later replaces it for every operation on this instance.
			SetEncryptionVersion(EncryptionVersion.ToJalrotorEncryptionVersion());
		}

		#region Keys gen

		public void SetEncryptionVersion(JalrotorEncryptionVersion encryptionVersion)
		{
			_encryptionCollection = encryptionVersion.CreateEncryptionCollection();
		}

		public IAsymmetricKeyPair GenerateKeyPair()
		{
			return _encryptionCollection.GenerateKeyPair();
		}

		public IJalrotorKey GenerateDataKey()
		{
			return _encryptionCollection.GenerateDataKey();
		}

		public bool AreDataKeysAsymmetric()
		{
            return _encryptionCollection.AreDataKeysAsymmetric();
		}

		#endregion

		#region Encryption engine

		/// <summary>
		/// Changing this count makes existing password hashes stop verifying.
		/// </summary>
		internal static readonly int UserPasswordEncryptionIterations = 100000; 

		/// <summary>
		/// Writes the returned public key and the Base64 ciphertext back into the item, so the item
		/// is changed in place. The returned key is the new decryption key from the collection.
		/// </summary>
		public byte[] EncryptContainerItem(JalrotorContainerItem item, byte[] plainValue, Func<byte[]> getCurrentSymmetricKey = null)
		{
			var result = _encryptionCollection.EncryptData(plainValue, item.PublicKey, getCurrentSymmetricKey);
			
			item.PublicKey = result.PublicKey;
			item.Value = Convert.ToBase64String(result.EncryptedValue);
			return result.NewDecryptionKey;
		}

		public byte[] EncryptWithPublicKey(byte[] publicKey, byte[] plainValue)
		{
			return _encryptionCollection.EncryptWithPublicKey(publicKey, plainValue);
		}

		public byte[] EncryptWithPassword(byte[] password, byte[] plainValue)
		{
			return _encryptionCollection.EncryptWithPassword(password, plainValue);
		}

		public byte[] EncryptWithKey(byte[] key, byte[] plainValue)
		{
			return _encryptionCollection.EncryptWithKey(key, plainValue);
		}

		public byte[] Decrypt(byte[] key, byte[] encryptedValue)
		{
			return _encryptionCollection.Decrypt(key, encryptedValue);
		}

		public void EncryptFile(byte[] key, string plainFilePath, string encryptedFilePath)
		{
			_encryptionCollection.EncryptFile(key, plainFilePath, encryptedFilePath);
		}

		public void DecryptFile(byte[] key, string plainFilePath, string encryptedFilePath)
		{
			_encryptionCollection.DecryptFile(key, plainFilePath, encryptedFilePath);
		}

		public byte[] SignData(byte[] privateKey, byte[] data)
		{
			return _encryptionCollection.SignData(privateKey, data);
		}

		public bool VerifyData(byte[] publicKey, byte[] data, byte[] signature)
		{
			return _encryptionCollection.VerifyData(publicKey, data, signature);
		}

		public byte[] CalculateUserAuthenticationHash(byte[] password, ref byte[] salt)
		{
			// A null salt means a new 16-byte random salt is generated; a given salt reproduces an
			// earlier hash. Both paths use 100000 iterations and a 32-byte output, so a stored
			// hash only matches if these stay unchanged.
			var hashManager = salt != null ? new JalrotorHashPbkdf2Sha1(salt, UserPasswordEncryptionIterations, 32) : new JalrotorHashPbkdf2Sha1(16, UserPasswordEncryptionIterations, 32);
			var passwordHash = hashManager.CalculateHash(password);
			// The salt goes back through ref so the caller can store it with the hash; on a null
			// salt this is the only way to learn the new one.
			salt = hashManager.Salt;
			return passwordHash;
		}

        /// <summary>
        /// Key type is set only for document containers and encrypted items; other containers and
        /// unencrypted items get null.
        /// </summary>
        public void AutodetectAndSetEncryptionKeyType(IDataWithKey data)
        {
            if(data == null)
            {
                return;
            }

            var container = data as JalrotorContainer;
            if (container != null && container.ContainerType != JalrotorContainerType.ContainerDocument)
            {
                data.EncryptionKeyType = null;
                return;
            }

            var item = data as JalrotorContainerItem;
            if (item != null && !item.IsEncrypted())
            {
                item.EncryptionKeyType = null;
                return;
            }

            // No public key means the record is protected by a symmetric key.
            if (data.PublicKey == null)
            {
                data.EncryptionKeyType = JalrotorKeyType.SymmetricKey;
                return;
            }

            var publicKeyType = JalrotorKeyDetection.GetPublicKeyType(data.PublicKey);

            switch (publicKeyType)
            {
                case JalrotorAsymmetricEncryptionAlgorithm.RSA2048:
                    data.EncryptionKeyType = JalrotorKeyType.AsymmetricKeyRsa2048;
                    break;

                case JalrotorAsymmetricEncryptionAlgorithm.RSA4096:
                    data.EncryptionKeyType = JalrotorKeyType.AsymmetricKeyRsa4096;
                    break;

                // Only RSA 2048 and RSA 4096 are mapped; any other detected algorithm throws
                // rather than leaving a stale key type.
                default:
                    throw new JalrotorException($"KeyType is not supported. {publicKeyType}");
            }
        }

        #endregion
    }
}
