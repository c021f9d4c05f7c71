/*
 * Tests whether an array of value types begins with the elements of another, compared with Equals;
 * an empty search array always matches.
 */
namespace AlleRo
{
    public static class GenericArrayExtension
    {
        public static bool StartsWith<T>(this T[] source, T[] search) where T : struct
        {
            if (search.Length > source.Length)
                return false;

            for (int ii = 0; ii < search.Length; ++ii)
            {
                if (!source[ii].Equals(search[ii]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
