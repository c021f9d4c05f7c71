using System;
using System.Linq;
using System.Security.Cryptography;

namespace AlleRo
{
    /// <summary>
    ///     Helper class to generate 6-digit, two-factor authentication codes, using a secret based on Base32 encoding (sometimes called base32 decoding).
    /// </summary>
    public static class GoogleAuth
    {
        /// <summary>
        /// Create 6-digit, two-factor authentication code from a byte array representing an Base32 encoded string.
        /// </summary>
        /// <param name="secret">Byte array representing a valid Base32 encoded string.</param>
        /// <returns>Returns Tuple Value1: 6-digit, two-factor authentication code; and Value2: Milliseconds countdown until code expiration.</returns>
        public static Tuple<string, long> GetOneTimePasswordWithSecretBase32(byte[] secret, DateTime? baseTimestamp = null)
        {
            var unixTimestamp = GetUnixTimestamp(baseTimestamp);
            // thirty-second window
            var windowedUnixTimestamp = unixTimestamp / 30000;
            // Turns the 8-byte counter into big-endian order for the HMAC input; BitConverter is
            // little-endian on common platforms.
            var windowByte = BitConverter.GetBytes(windowedUnixTimestamp).Reverse().ToArray();
            var computedHash = new HMACSHA1(secret).ComputeHash(windowByte);
            // The low nibble of the last byte picks an offset from 0 to 15, so offset+3 stays
            // within the 20-byte SHA-1 hash.
            var offset = computedHash.Last() & 0xf;
            // Masks the top bit to get a positive 31-bit value; modulo 1,000,000 keeps six digits.
            var truncatedHash = (((computedHash[offset] & 0x7f) << 24)
                | ((computedHash[offset + 1] & 0xff) << 16)
                | ((computedHash[offset + 2] & 0xff) << 8)
                | (computedHash[offset + 3] & 0xff)) % 1000000;
            // "D6" pads with zeros, e.g. 1234 becomes "001234". The second value is the time left
            // in the window, e.g. 95,000 ms gives 30,000 - 5,000 = 25,000.
            return new Tuple<string, long>(truncatedHash.ToString("D6"), 30000 - (unixTimestamp % 30000));
        }

        /// <summary>
        /// Create 6-digit, two-factor authentication code from a string | expected to be a valid Base32 encoded string.
        /// </summary>
        /// <param name="secretString">String expected to be valid Base32 encoding.</param>
        /// <returns>Returns Tuple Value1: 6-digit, two-factor authentication code; and Value2: Milliseconds countdown until code expiration.</returns>
        public static Tuple<string, long> GetOneTimePasswordWithSecretString(string secretString, DateTime? baseTimestamp = null)
        {
            var hash = Base32Encoding.ToBase32ByteArray(secretString);
            // A secret that decodes to null or to no bytes gives (null, 0) instead of a code.
            if (hash == null || !hash.Any())
            {
                return new Tuple<string, long>(null,0);
            }
            return GetOneTimePasswordWithSecretBase32(hash, baseTimestamp);
        }

        /// <summary>
        ///     Generate Unix Timestamp in milliseconds based on provided date. If no date is provided, DateTime.UtcNow is used.
        /// </summary>
        private static long GetUnixTimestamp(DateTime? baseDateTime = null)
        {
            var dateTimeToUnixTimestampFrom = baseDateTime ?? DateTime.UtcNow;
            var elapsedTime = dateTimeToUnixTimestampFrom - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Rounds to whole milliseconds, so the window counter is based on rounded time.
            return Convert.ToInt64(Math.Round(elapsedTime.TotalMilliseconds));
        }
    }
}
