/*
 * Adds items to dictionaries and hash sets without throwing on repeated keys. It also builds such
 * collections from sequences, keeping the first item for each key and dropping later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppUtils.Extensions
{
    public static class DuplicateCheckExtension
    {
        /// <summary>
        /// Returns true when the pair was added and false when the key was already present; in that
        /// case the stored value is left unchanged. A null dictionary, key or value throws
        /// ArgumentNullException.
        /// </summary>
        public static bool AddIfNotExists<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (dictionary.ContainsKey(key))
            {
                return false;
            }

            dictionary.Add(key, value);
            return true;
        }

        public static bool AddIfNotExists<TKey>(this HashSet<TKey> hashSet, TKey key)
        {
            if (hashSet == null)
            {
                throw new ArgumentNullException(nameof(hashSet));
            }

            // Unlike the dictionary overload, this one does not reject a null key, and HashSet
            // accepts one null element.
            if (hashSet.Contains(key))
            {
                return false;
            }

            hashSet.Add(key);
            return true;
        }

        /// <summary>
        ///     prüft auf Duplikate
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionarySkipDuplicates<TKey, TValue>(
            this IEnumerable<TValue> source,
            Func<TValue, TKey> keySelector, bool skipNullValues = false)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (keySelector == null)
            {
                throw new ArgumentNullException(nameof(keySelector));
            }

            var dict = new Dictionary<TKey, TValue>();
            foreach (var item in source)
            {
                var key = keySelector(item);
                // Without skipNullValues, a null item or null key reaches AddIfNotExists, which
                // throws; with it, such entries are skipped. Example: keys a, b, a give two
                // entries, and the first a item is kept.
                if (skipNullValues && (key == null || item == null))
                {
                    continue;   
                }

                dict.AddIfNotExists(key, item);
            }

            return dict;
        }

        /// <summary>
        ///     prüft auf Duplikate
        /// </summary>
        public static HashSet<TKey> ToHashSetSkipDuplicates<TKey, TValue>(this IEnumerable<TValue> source,
            Func<TValue, TKey> keySelector)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (keySelector == null)
            {
                throw new ArgumentNullException(nameof(keySelector));
            }

            var hash = new HashSet<TKey>();
            foreach (var item in source)
            {
                // Keys already in the set are ignored, so each distinct key appears once.
                hash.AddIfNotExists(keySelector(item));
            }

            return hash;
        }
    }
}
