using System.Linq;

namespace AppUtils.Extensions
{
    public static class ByteExtensions
    {
        /// <summary>
        ///     Vergleich von byte[] z.B. Passwort hash im Stack
        /// </summary>
        public static bool CompareBytes(this byte[] bytes, byte[] compareBytes)
        {
            return bytes != null && compareBytes != null &&
                   bytes.SequenceEqual(compareBytes);
        }
    }
}
