namespace AlleRo
{
    /// <summary>
    /// Base32 (RFC 4648) for the secrets of <see cref="GoogleAuth" />.
    /// </summary>
    public static class Base32Encoding
    {
        public static byte[] ToBase32ByteArray(string input)
        {
            return OtpNet.Base32Encoding.ToBytes(input);
        }
    }
}
