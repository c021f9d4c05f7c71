// Stand-in for the encryption library MtoEncryptionLibV2 (not served by any registry): key classes, key type,
// key detection and the RSA key byte format described at the top of MtoEncryption.cs.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MtoEncryptionLibV2.AsymmetricEncryption;
using MtoEncryptionLibV2.Keys;

namespace MtoEncryptionLibV2.Keys
{
    public interface IMtoKey
    {
        byte[] EncryptionKey { get; }
        byte[] DecryptionKey { get; }
    }

    public interface ISymmetricKey : IMtoKey
    {
    }

    public interface IAsymmetricKeyPair : IMtoKey
    {
    }

    /// <summary>An AES data key: the same bytes encrypt and decrypt.</summary>
    public class MtoSymmetricAesKey : ISymmetricKey
    {
        public MtoSymmetricAesKey(byte[] key)
        {
            EncryptionKey = key;
        }

        public byte[] EncryptionKey { get; }
        public byte[] DecryptionKey => EncryptionKey;
    }

    /// <summary>An RSA key pair: the public key encrypts, the private key decrypts.</summary>
    public class MtoAsymmetricKey : IAsymmetricKeyPair
    {
        public MtoAsymmetricKey(byte[] privateKey, byte[] publicKey)
        {
            DecryptionKey = privateKey;
            EncryptionKey = publicKey;
        }

        public byte[] EncryptionKey { get; }
        public byte[] DecryptionKey { get; }
    }

    /// <summary>How a record's key was made; Normal marks a key from before the key types.</summary>
    public enum MtoKeyType
    {
        Normal = 0,
        SymmetricKey = 1,
        AsymmetricKeyRsa2048 = 2,
        AsymmetricKeyRsa4096 = 3
    }

    internal static class RsaKeyFormat
    {
        internal const byte PublicKeyTag = 0xA2, PrivateKeyTag = 0xA3;

        internal static byte[] Export(RSAParameters p, bool includePrivate)
        {
            byte[][] fields = includePrivate
                ? new[] { p.Modulus, p.Exponent, p.D, p.P, p.Q, p.DP, p.DQ, p.InverseQ }
                : new[] { p.Modulus, p.Exponent };
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(includePrivate ? PrivateKeyTag : PublicKeyTag);
                foreach (byte[] field in fields)
                {
                    writer.Write(field.Length);
                    writer.Write(field);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>Reads a public or private key; throws ArgumentException where the bytes are not one.</summary>
        internal static RSAParameters Read(byte[] key)
        {
            if (key == null || key.Length == 0 || (key[0] != PublicKeyTag && key[0] != PrivateKeyTag))
                throw new ArgumentException("Not an RSA key", nameof(key));
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(key, 1, key.Length - 1)))
                {
                    byte[][] fields = Enumerable.Range(0, key[0] == PrivateKeyTag ? 8 : 2).Select(_ => reader.ReadBytes(reader.ReadInt32())).ToArray();
                    if (reader.BaseStream.Position != reader.BaseStream.Length)
                        throw new ArgumentException("Not an RSA key", nameof(key));
                    var p = new RSAParameters { Modulus = fields[0], Exponent = fields[1] };
                    if (key[0] == PrivateKeyTag)
                    {
                        p.D = fields[2]; p.P = fields[3]; p.Q = fields[4]; p.DP = fields[5]; p.DQ = fields[6]; p.InverseQ = fields[7];
                    }
                    return p;
                }
            }
            catch (IOException e)
            {
                throw new ArgumentException("Not an RSA key", nameof(key), e);
            }
        }

        /// <summary>Imports a key of the given kind (a private key also serves where a public key is asked for).</summary>
        internal static RSA Import(byte[] key, byte tag)
        {
            RSAParameters parameters = Read(key);
            if (tag == PrivateKeyTag && key[0] != PrivateKeyTag)
                throw new ArgumentException("Not an RSA private key", nameof(key));
            RSA rsa = RSA.Create();
            rsa.ImportParameters(parameters);
            return rsa;
        }
    }
}

namespace MtoEncryptionLibV2.AsymmetricEncryption
{
    public enum MtoAsymmetricEncryptionAlgorithm
    {
        RSA2048,
        RSA4096
    }
}

namespace MtoEncryptionLibV2.KeyDetection
{
    /// <summary>Tells from a key's bytes what kind of key it is.</summary>
    public static class MtoKeyDetection
    {
        internal const byte SymmetricKeyTag = 0xA1;

        public static bool IsSymmetricKey(byte[] key)
        {
            return key != null && key.Length == 33 && key[0] == SymmetricKeyTag;
        }

        public static MtoAsymmetricEncryptionAlgorithm GetPublicKeyType(byte[] publicKey)
        {
            return GetKeyType(publicKey, RsaKeyFormat.PublicKeyTag);
        }

        public static MtoAsymmetricEncryptionAlgorithm GetPrivateKeyType(byte[] privateKey)
        {
            return GetKeyType(privateKey, RsaKeyFormat.PrivateKeyTag);
        }

        /// <summary>True where both are RSA keys and the private key belongs to the public key.</summary>
        public static bool IsUseableAsymmetricKeyPair(byte[] privateKey, byte[] publicKey)
        {
            if (privateKey?.FirstOrDefault() != RsaKeyFormat.PrivateKeyTag || publicKey?.FirstOrDefault() != RsaKeyFormat.PublicKeyTag)
                return false;
            try
            {
                RSAParameters privateParameters = RsaKeyFormat.Read(privateKey), publicParameters = RsaKeyFormat.Read(publicKey);
                return privateParameters.Modulus.SequenceEqual(publicParameters.Modulus) && privateParameters.Exponent.SequenceEqual(publicParameters.Exponent);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static MtoAsymmetricEncryptionAlgorithm GetKeyType(byte[] key, byte tag)
        {
            if (key?.FirstOrDefault() != tag)
                throw new ArgumentException(tag == RsaKeyFormat.PublicKeyTag ? "Not an RSA public key" : "Not an RSA private key", nameof(key));
            switch (RsaKeyFormat.Read(key).Modulus.Length)
            {
                case 256: return MtoAsymmetricEncryptionAlgorithm.RSA2048;
                case 512: return MtoAsymmetricEncryptionAlgorithm.RSA4096;
                default: throw new NotSupportedException("Only RSA 2048 and RSA 4096 keys are known");
            }
        }
    }
}
