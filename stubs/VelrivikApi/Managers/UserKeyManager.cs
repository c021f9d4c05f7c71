// Stand-in for the server API client library's user key manager (the library is not in the repo and no registry
// serves it): keeps the logged-in user's private key (and the keys of the user's roles) on the client and decrypts
// key instructions locally with the encryption library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MtoEncryptionLibV2.MtoEncryption;
using VelrivikApi.Data;

namespace VelrivikApi.Managers
{
    public class UserKeyManager
    {
        private Guid _userId;
        private byte[] _privateKey;
        private Dictionary<Guid, byte[]> _roleKeys = new Dictionary<Guid, byte[]>();

        /// <summary>Opens the private key (encrypted with the user's password) and with it the role keys (encrypted with the user's public key).</summary>
        internal void Open(Guid userId, string password, UserKeys keys)
        {
            _userId = userId;
            _privateKey = MtoEncryption.Decrypt(Encoding.UTF8.GetBytes(password), keys.EncryptedPrivateKey);
            _roleKeys = (keys.RoleKeys ?? new Dictionary<Guid, byte[]>()).ToDictionary(k => k.Key, k => MtoEncryption.Decrypt(_privateKey, k.Value));
        }

        internal void Close()
        {
            _privateKey = null;
            _roleKeys = new Dictionary<Guid, byte[]>();
        }

        public byte[] GetUserPrivateKey()
        {
            return _privateKey;
        }

        /// <summary>True for the logged-in user and the roles whose private key the user holds.</summary>
        public bool HasKeyFor(Guid legitimateId)
        {
            return _privateKey != null && (legitimateId == _userId || _roleKeys.ContainsKey(legitimateId));
        }

        /// <summary>Decrypts a key the server encrypted for the logged-in user or one of the user's roles (a decryption instruction).</summary>
        public byte[] Decrypt(VelrivikDecryptionInstruction decryptionInstruction)
        {
            var key = decryptionInstruction.LegitimateId == _userId ? _privateKey : _roleKeys[decryptionInstruction.LegitimateId];
            return MtoEncryption.Decrypt(key, decryptionInstruction.EncryptedKey);
        }
    }

    /// <summary>The answer of user/privatekey (PROTOCOL.md).</summary>
    internal class UserKeys
    {
        public byte[] EncryptedPrivateKey { get; set; }
        public Dictionary<Guid, byte[]> RoleKeys { get; set; }
    }
}
