/*
 * Holds one encryption collection, built from a version, and passes key generation, data and file
 * encryption, signing and verification on to it. The collection is built from the inherited
 * EncryptionVersion in the constructor and can be replaced later. Encrypting a container item also
 * writes the new public key and Base64 ciphertext back onto that item. The class also derives
 * password hashes with PBKDF2-SHA1 and works out the key type of stored data from its public key.
 */
using System;
using Microsoft.EntityFrameworkCore;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.UserContext;
using MtoEncryptionLibV2.Hashing;
using MtoEncryptionLibV2.MtoEncryption;
using MtoEncryptionLibV2.KeyDetection;
using MtoEncryptionLibV2.AsymmetricEncryption;
using MtoEncryptionLibV2.Keys;
using AppUtils.Exceptions;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Manager
{
	public class EncryptionManager : BaseManager
	{
		/// <summary>
		/// Every forwarding method uses whichever collection is current, so calls made after
		/// SetEncryptionVersion use the new version's algorithms.
		/// </summary>
		private IMtoEncryptionCollection _encryptionCollection;

		public EncryptionManager(Repository repository, UserContext.UserContext userContext) : base(repository, userContext) 
		{
			// This must run before any other call, because every forwarding method dereferences
			// the collection.
			SetEncryptionVersion(EncryptionVersion.ToMtoEncryptionVersion());
		}

		#region Keys gen

		public void SetEncryptionVersion(MtoEncryptionVersion encryptionVersion)
		{
			_encryptionCollection = encryptionVersion.CreateEncryptionCollection();
		}

		public IAsymmetricKeyPair GenerateKeyPair()
		{
			return _encryptionCollection.GenerateKeyPair();
		}

		public IMtoKey GenerateDataKey()
		{
			return _encryptionCollection.GenerateDataKey();
		}

		public bool AreDataKeysAsymmetric()
		{
            return _encryptionCollection.AreDataKeysAsymmetric();
		}

		#endregion

		#region Encryption engine

		internal static readonly int UserPasswordEncryptionIterations = 100000; 

		/// <summary>
		/// Passes in the item's current public key and the optional symmetric-key callback. It then
		/// overwrites the item's PublicKey and its Base64 Value with the result. The returned
		/// decryption key is not stored on the item.
		/// </summary>
		public byte[] EncryptContainerItem(MtoContainerItem item, byte[] plainValue, Func<byte[]> getCurrentSymmetricKey = null)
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

		/// <summary>
		/// With a null salt, the hasher is built with 16 instead of a salt, and the salt it ends up
		/// with is written back through ref for the caller to store. Passing that stored salt back
		/// in gives the same 32-length hash with 100000 iterations.
		/// </summary>
		public byte[] CalculateUserAuthenticationHash(byte[] password, ref byte[] salt)
		{
			var hashManager = salt != null ? new MtoHashPbkdf2Sha1(salt, UserPasswordEncryptionIterations, 32) : new MtoHashPbkdf2Sha1(16, UserPasswordEncryptionIterations, 32);
			var passwordHash = hashManager.CalculateHash(password);
			salt = hashManager.Salt;
			return passwordHash;
		}

        public void AutodetectAndSetEncryptionKeyType(IDataWithKey data)
        {
            if(data == null)
            {
                return;
            }

            var container = data as MtoContainer;
            // Containers are checked before PublicKey, so a non-document container gets null and
            // never falls through to SymmetricKey.
            if (container != null && container.ContainerType != MtoContainerType.ContainerDocument)
            {
                data.EncryptionKeyType = null;
                return;
            }

            var item = data as MtoContainerItem;
            if (item != null && !item.IsEncrypted())
            {
                item.EncryptionKeyType = null;
                return;
            }

            // Encrypted data with no public key is taken to use a symmetric key.
            if (data.PublicKey == null)
            {
                data.EncryptionKeyType = MtoKeyType.SymmetricKey;
                return;
            }

            var publicKeyType = MtoKeyDetection.GetPublicKeyType(data.PublicKey);

            switch (publicKeyType)
            {
                case MtoAsymmetricEncryptionAlgorithm.RSA2048:
                    data.EncryptionKeyType = MtoKeyType.AsymmetricKeyRsa2048;
                    break;

                case MtoAsymmetricEncryptionAlgorithm.RSA4096:
                    data.EncryptionKeyType = MtoKeyType.AsymmetricKeyRsa4096;
                    break;

                // Any other detected algorithm throws, and EncryptionKeyType is left unchanged.
                default:
                    throw new MtoException($"KeyType is not supported. {publicKeyType}");
            }
        }

        #endregion
    }
}
