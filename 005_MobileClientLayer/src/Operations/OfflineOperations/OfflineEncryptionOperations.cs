/*
 * Exposes key generation, encryption, decryption, signing and verification by forwarding each call
 * to the EncryptionManager of a UserDataAccess. Every method reads the UserDataAccess property,
 * which builds a new access object over a new Repository each time. Each method disposes that
 * object in a using block when the call returns, so no manager instance is shared between calls.
 * All methods run synchronously on the caller's thread and add no checks of their own to the
 * arguments or results.
 */
using OfflineAccessDataLayer.Database.JalrotorEntity;
using MtoEncryptionLibV2.AsymmetricEncryption;
using MtoEncryptionLibV2.Keys;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineEncryptionOperations : OfflineBaseOperations
    {
        public OfflineEncryptionOperations(OfflineOperations operations) : base(operations)
        {
        }


        public IAsymmetricKeyPair GenerateKeyPair()
        {
            // The using block ends only after the return expression is evaluated, so the manager
            // finishes its work before the access object is disposed.
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.EncryptionManager.GenerateKeyPair();
            }
        }

        public IMtoKey GenerateDataKey()
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.EncryptionManager.GenerateDataKey();
            }
        }

        /// <summary>
        /// Returns the manager's answer unchanged; nothing is cached here, so each call asks a
        /// newly built manager.
        /// </summary>
        public bool AreDataKeysAsymmetric()
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.EncryptionManager.AreDataKeysAsymmetric();
            }
        }

        /// <summary>
        /// The three Encrypt methods differ only in which manager method receives the key material;
        /// each opens and disposes its own access object.
        /// </summary>
        public byte[] EncryptWithPublicKey(byte[] publicKey, byte[] plainValue)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.EncryptionManager.EncryptWithPublicKey(publicKey, plainValue);
            }
        }
        public byte[] EncryptWithPassword(byte[] password, byte[] plainValue)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.EncryptionManager.EncryptWithPassword(password, plainValue);
            }
        }
        public byte[] EncryptWithKey(byte[] key, byte[] plainValue)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.EncryptionManager.EncryptWithKey(key, plainValue);
            }
        }

        public byte[] Decrypt(byte[] key, byte[] encryptedValue)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.EncryptionManager.Decrypt(key, encryptedValue);
            }
        }

        public byte[] SignData(byte[] privateKey, byte[] data)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.EncryptionManager.SignData(privateKey, data);
            }
        }

        public bool VerifyData(byte[] publicKey, byte[] data, byte[] signature)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                return userDataAccess.EncryptionManager.VerifyData(publicKey, data, signature);
            }
        }

        /// <summary>
        /// Returns nothing; the call's only effect is whatever the manager does with the passed
        /// data object.
        /// </summary>
        public void AutodetectAndSetEncryptionKeyType(OfflineAccessDataLayer.Database.JalrotorEntity.IDataWithKey data)
        {
            using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
            {
                userDataAccess.EncryptionManager.AutodetectAndSetEncryptionKeyType(data);
            }
        }
    }
}
