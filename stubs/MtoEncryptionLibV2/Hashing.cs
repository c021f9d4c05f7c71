// Stand-in for the encryption library MtoEncryptionLibV2 (not served by any registry): the PBKDF2-SHA1 hasher and
// the exception thrown where a key does not decrypt a cipher.
using System;
using System.Security.Cryptography;

namespace MtoEncryptionLibV2.Hashing
{
    public class MtoHashPbkdf2Sha1
    {
        private readonly int _iterations;
        private readonly int _length;

        public MtoHashPbkdf2Sha1(byte[] salt, int iterations, int length)
        {
            Salt = salt;
            _iterations = iterations;
            _length = length;
        }

        /// <summary>Makes a new random salt of the given length.</summary>
        public MtoHashPbkdf2Sha1(int saltLength, int iterations, int length)
            : this(MtoEncryption.MtoEncryption.Random(saltLength), iterations, length)
        {
        }

        public byte[] Salt { get; }

        public byte[] CalculateHash(byte[] password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, Salt, _iterations))
                return pbkdf2.GetBytes(_length);
        }
    }
}

namespace MtoEncryptionLibV2.Exceptions
{
    public class DecryptionInvalidKeyException : Exception
    {
        public DecryptionInvalidKeyException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
