// Stand-in for the encryption library MtoEncryptionLibV2 (not served by any registry): the static entry point
// MtoEncryption, the encryption collection an encryption version creates, and the byte formats below. Real RSA, AES,
// HMAC and PBKDF2 from System.Security.Cryptography; only the members the client layer and the offline store call.
//
// Byte formats (chosen by this stand-in; the first byte tells the kind):
//   Keys
//     A1 | 32-byte AES-256 key                                    symmetric data key (33 bytes)
//     A2 | Modulus | Exponent                                     RSA public key
//     A3 | Modulus | Exponent | D | P | Q | DP | DQ | InverseQ    RSA private key
//     Each RSA field: 4-byte little-endian length, then the big-endian bytes of RSAParameters.
//     Any other bytes are a password (UTF-8 text never starts with a byte 80..BF, so it cannot look like a key).
//   Ciphers
//     01 | AesBody                                    with a symmetric data key
//     02 | salt(16) | AesBody                         with a password (PBKDF2-SHA1, 10000 iterations, 64 bytes)
//     03 | RSA-OAEP-SHA1(plain)                       with a public key, when plain fits (<= modulus bytes - 42)
//     04 | RSA-OAEP-SHA1(32-byte AES key) | AesBody   with a public key, hybrid for longer plain
//     AesBody = IV(16) | AES-256-CBC-PKCS7(plain) | HMAC-SHA256 over every byte before the HMAC, tag included.
//     AES and HMAC keys: for a data key or hybrid key K, K and SHA256(K); for a password, the first and second
//     32 bytes of the PBKDF2 output.
//   Signatures: RSA PKCS#1 v1.5 over SHA-256.
// Decrypt tells the key kind from the key's bytes; a cipher that does not open with that key (other tag, HMAC or
// OAEP check fails) throws DecryptionInvalidKeyException.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MtoEncryptionLibV2.Exceptions;
using MtoEncryptionLibV2.KeyDetection;
using MtoEncryptionLibV2.Keys;

namespace MtoEncryptionLibV2.MtoEncryption
{
    public static class MtoEncryption
    {
        private const byte KeyCipher = 0x01, PasswordCipher = 0x02, RsaCipher = 0x03, HybridCipher = 0x04;
        private const int PasswordIterations = 10000;

        public static byte[] EncryptWithKey(byte[] key, byte[] plain)
        {
            if (!MtoKeyDetection.IsSymmetricKey(key))
                throw new ArgumentException("Not a symmetric data key", nameof(key));
            byte[] aesKey = Slice(key, 1, 32);
            return AesEncrypt(new[] { KeyCipher }, aesKey, Sha256(aesKey), plain);
        }

        public static byte[] EncryptWithPassword(byte[] password, byte[] plain)
        {
            byte[] salt = Random(16);
            byte[] derived = Pbkdf2(password, salt);
            return AesEncrypt(new[] { PasswordCipher }.Concat(salt).ToArray(), Slice(derived, 0, 32), Slice(derived, 32, 32), plain);
        }

        public static byte[] EncryptWithPublicKey(byte[] publicKey, byte[] plain)
        {
            using (RSA rsa = RsaKeyFormat.Import(publicKey, RsaKeyFormat.PublicKeyTag))
            {
                if (plain.Length <= rsa.KeySize / 8 - 42)
                    return new[] { RsaCipher }.Concat(rsa.Encrypt(plain, RSAEncryptionPadding.OaepSHA1)).ToArray();
                byte[] aesKey = Random(32);
                byte[] header = new[] { HybridCipher }.Concat(rsa.Encrypt(aesKey, RSAEncryptionPadding.OaepSHA1)).ToArray();
                return AesEncrypt(header, aesKey, Sha256(aesKey), plain);
            }
        }

        /// <summary>Decrypts what any of the Encrypt methods made, with the matching data key, private key or password.</summary>
        public static byte[] Decrypt(byte[] key, byte[] cipher)
        {
            if (cipher == null)
                throw new ArgumentNullException(nameof(cipher));
            if (key == null || key.Length == 0 || cipher.Length == 0)
                throw new DecryptionInvalidKeyException("No key or no cipher");
            try
            {
                if (MtoKeyDetection.IsSymmetricKey(key))
                {
                    Expect(cipher, KeyCipher);
                    byte[] aesKey = Slice(key, 1, 32);
                    return AesDecrypt(cipher, 1, aesKey, Sha256(aesKey));
                }
                if (key[0] == RsaKeyFormat.PublicKeyTag)
                    throw new DecryptionInvalidKeyException("A public key cannot decrypt");
                if (key[0] == RsaKeyFormat.PrivateKeyTag)
                {
                    using (RSA rsa = RsaKeyFormat.Import(key, RsaKeyFormat.PrivateKeyTag))
                    {
                        if (cipher[0] == RsaCipher)
                            return rsa.Decrypt(Slice(cipher, 1, cipher.Length - 1), RSAEncryptionPadding.OaepSHA1);
                        Expect(cipher, HybridCipher);
                        int n = rsa.KeySize / 8;
                        byte[] aesKey = rsa.Decrypt(Slice(cipher, 1, n), RSAEncryptionPadding.OaepSHA1);
                        return AesDecrypt(cipher, 1 + n, aesKey, Sha256(aesKey));
                    }
                }
                Expect(cipher, PasswordCipher);
                byte[] derived = Pbkdf2(key, Slice(cipher, 1, 16));
                return AesDecrypt(cipher, 17, Slice(derived, 0, 32), Slice(derived, 32, 32));
            }
            catch (CryptographicException e)
            {
                throw new DecryptionInvalidKeyException("The key does not decrypt this cipher", e);
            }
            catch (ArgumentException e)
            {
                throw new DecryptionInvalidKeyException("The cipher does not fit this key", e);
            }
        }

        public static byte[] SignData(byte[] privateKey, byte[] data)
        {
            using (RSA rsa = RsaKeyFormat.Import(privateKey, RsaKeyFormat.PrivateKeyTag))
                return rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        public static bool VerifyData(byte[] publicKey, byte[] data, byte[] signature)
        {
            using (RSA rsa = RsaKeyFormat.Import(publicKey, RsaKeyFormat.PublicKeyTag))
                return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        internal static byte[] Random(int length)
        {
            byte[] bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }

        private static byte[] Pbkdf2(byte[] password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, PasswordIterations))
                return pbkdf2.GetBytes(64);
        }

        private static byte[] Sha256(byte[] data)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(data);
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(data, offset, part, 0, count);
            return part;
        }

        private static void Expect(byte[] cipher, byte tag)
        {
            if (cipher[0] != tag)
                throw new DecryptionInvalidKeyException($"Cipher of kind {cipher[0]} does not open with this kind of key");
        }

        private static byte[] AesEncrypt(byte[] header, byte[] aesKey, byte[] macKey, byte[] plain)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = aesKey;
                aes.GenerateIV();
                byte[] encrypted;
                using (var encryptor = aes.CreateEncryptor())
                    encrypted = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                byte[] body = header.Concat(aes.IV).Concat(encrypted).ToArray();
                using (var hmac = new HMACSHA256(macKey))
                    return body.Concat(hmac.ComputeHash(body)).ToArray();
            }
        }

        private static byte[] AesDecrypt(byte[] cipher, int offset, byte[] aesKey, byte[] macKey)
        {
            int macOffset = cipher.Length - 32;
            if (aesKey.Length != 32 || macOffset < offset + 32)
                throw new DecryptionInvalidKeyException("Cipher too short or key of wrong length");
            byte[] mac;
            using (var hmac = new HMACSHA256(macKey))
                mac = hmac.ComputeHash(cipher, 0, macOffset);
            int diff = 0;
            for (int i = 0; i < 32; i++)
                diff |= mac[i] ^ cipher[macOffset + i];
            if (diff != 0)
                throw new DecryptionInvalidKeyException("The key does not decrypt this cipher");
            using (var aes = Aes.Create())
            {
                aes.Key = aesKey;
                aes.IV = Slice(cipher, offset, 16);
                using (var decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(cipher, offset + 16, macOffset - offset - 16);
            }
        }
    }

    /// <summary>What EncryptData returns: the item's public key (null for a symmetric data key), the cipher, and
    /// the data key when a new one was made (null when the item's existing key was used).</summary>
    public class MtoEncryptedData
    {
        public byte[] PublicKey { get; set; }
        public byte[] EncryptedValue { get; set; }
        public byte[] NewDecryptionKey { get; set; }
    }

    /// <summary>Version 0 keeps data under an RSA key pair per item; from version 1 on data keys are AES keys.</summary>
    public enum MtoEncryptionVersion
    {
        Version0 = 0,
        Version1 = 1
    }

    public static class MtoEncryptionVersionExtensions
    {
        public static MtoEncryptionVersion ToMtoEncryptionVersion(this int encryptionVersion)
        {
            return encryptionVersion <= 0 ? MtoEncryptionVersion.Version0 : MtoEncryptionVersion.Version1;
        }

        public static IMtoEncryptionCollection CreateEncryptionCollection(this MtoEncryptionVersion encryptionVersion)
        {
            return new MtoEncryptionCollection(encryptionVersion != MtoEncryptionVersion.Version0);
        }
    }

    public interface IMtoEncryptionCollection
    {
        IAsymmetricKeyPair GenerateKeyPair();
        IMtoKey GenerateDataKey();
        bool AreDataKeysAsymmetric();
        MtoEncryptedData EncryptData(byte[] plain, byte[] publicKey, Func<byte[]> getCurrentSymmetricKey);
        byte[] EncryptWithPublicKey(byte[] publicKey, byte[] plain);
        byte[] EncryptWithPassword(byte[] password, byte[] plain);
        byte[] EncryptWithKey(byte[] key, byte[] plain);
        byte[] Decrypt(byte[] key, byte[] cipher);
        void EncryptFile(byte[] key, string plainFilePath, string encryptedFilePath);
        void DecryptFile(byte[] key, string plainFilePath, string encryptedFilePath);
        byte[] SignData(byte[] privateKey, byte[] data);
        bool VerifyData(byte[] publicKey, byte[] data, byte[] signature);
    }

    internal class MtoEncryptionCollection : IMtoEncryptionCollection
    {
        private readonly bool _symmetricDataKeys;

        internal MtoEncryptionCollection(bool symmetricDataKeys)
        {
            _symmetricDataKeys = symmetricDataKeys;
        }

        public IAsymmetricKeyPair GenerateKeyPair()
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.KeySize = 2048;
                RSAParameters parameters = rsa.ExportParameters(true);
                return new MtoAsymmetricKey(RsaKeyFormat.Export(parameters, true), RsaKeyFormat.Export(parameters, false));
            }
        }

        public IMtoKey GenerateDataKey()
        {
            if (!_symmetricDataKeys)
                return GenerateKeyPair();
            return new MtoSymmetricAesKey(new byte[] { MtoKeyDetection.SymmetricKeyTag }.Concat(MtoEncryption.Random(32)).ToArray());
        }

        public bool AreDataKeysAsymmetric() => !_symmetricDataKeys;

        /// <summary>Encrypts under the item's public key, or under the current symmetric key the callback gives;
        /// where there is neither, a new data key is made and returned as NewDecryptionKey.</summary>
        public MtoEncryptedData EncryptData(byte[] plain, byte[] publicKey, Func<byte[]> getCurrentSymmetricKey)
        {
            if (!_symmetricDataKeys)
            {
                byte[] newPrivateKey = null;
                if (publicKey == null)
                {
                    IMtoKey pair = GenerateKeyPair();
                    publicKey = pair.EncryptionKey;
                    newPrivateKey = pair.DecryptionKey;
                }
                return new MtoEncryptedData { PublicKey = publicKey, EncryptedValue = EncryptWithPublicKey(publicKey, plain), NewDecryptionKey = newPrivateKey };
            }
            byte[] key = publicKey == null ? getCurrentSymmetricKey?.Invoke() : null;
            byte[] newKey = null;
            if (!MtoKeyDetection.IsSymmetricKey(key))
                key = newKey = GenerateDataKey().DecryptionKey;
            return new MtoEncryptedData { PublicKey = null, EncryptedValue = EncryptWithKey(key, plain), NewDecryptionKey = newKey };
        }

        public byte[] EncryptWithPublicKey(byte[] publicKey, byte[] plain) => MtoEncryption.EncryptWithPublicKey(publicKey, plain);

        public byte[] EncryptWithPassword(byte[] password, byte[] plain) => MtoEncryption.EncryptWithPassword(password, plain);

        public byte[] EncryptWithKey(byte[] key, byte[] plain) => MtoEncryption.EncryptWithKey(key, plain);

        public byte[] Decrypt(byte[] key, byte[] cipher) => MtoEncryption.Decrypt(key, cipher);

        /// <summary>The key is a symmetric data key, a public key or a password.</summary>
        public void EncryptFile(byte[] key, string plainFilePath, string encryptedFilePath)
        {
            byte[] plain = File.ReadAllBytes(plainFilePath);
            byte[] cipher = MtoKeyDetection.IsSymmetricKey(key) ? EncryptWithKey(key, plain)
                : key[0] == RsaKeyFormat.PublicKeyTag ? EncryptWithPublicKey(key, plain)
                : EncryptWithPassword(key, plain);
            File.WriteAllBytes(encryptedFilePath, cipher);
        }

        public void DecryptFile(byte[] key, string plainFilePath, string encryptedFilePath)
        {
            File.WriteAllBytes(plainFilePath, Decrypt(key, File.ReadAllBytes(encryptedFilePath)));
        }

        public byte[] SignData(byte[] privateKey, byte[] data) => MtoEncryption.SignData(privateKey, data);

        public bool VerifyData(byte[] publicKey, byte[] data, byte[] signature) => MtoEncryption.VerifyData(publicKey, data, signature);
    }
}
