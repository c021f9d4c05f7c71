using System;
using System.Collections.Generic;

namespace AlleRo
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// Adds or Updates an <see cref="Dictionary{TKey,TValue}"/> with a <see cref="Dictionary{TKey,TValue}.Key"/>- and <see cref="Dictionary{TKey,TValue}.Value"/>-Pair
        /// </summary>
        /// <typeparam name="TKey">Key-Type of the <see cref="Dictionary{TKey,TValue}"/></typeparam>
        /// <typeparam name="TValue">Value-Type of the <see cref="Dictionary{TKey,TValue}"/></typeparam>
        /// <param name="dict"><see cref="Dictionary{TKey,TValue}"/> to extend</param>
        /// <param name="key"><see cref="Dictionary{TKey,TValue}.Key"/> of the new Pair</param>
        /// <param name="value"><see cref="Dictionary{TKey,TValue}.Value"/> of the new Pair</param>
        public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            if (dict == null)
            {
                throw new ArgumentNullException("dict");
            }

            // An existing entry is replaced, never duplicated, so a repeated key does not throw
            // from Add. A null key throws from ContainsKey.
            if (dict.ContainsKey(key))
            {
                dict.Remove(key);
            }

            dict.Add(key, value);
        }
    }
}
