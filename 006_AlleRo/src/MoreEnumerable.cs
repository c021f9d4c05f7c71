using System;
using System.Collections.Generic;

namespace AlleRo
{
    /// <summary>
    /// Enumerable extensions.
    /// </summary>
    public static class MoreEnumerable
    {
        /// <summary>
        /// Gibt entsprechend des mit dem keySelector  gegebenen Schlüssel eindeutige Ergebnisse zurück.
        /// Casesensitiv.
        /// </summary>
        /// <typeparam name="TSource">Der zugrundeliegende Typ der zu ausfilternden Sequenz.</typeparam>
        /// <typeparam name="TKey">Der zugrundeliegende Typ des Schlüssels, welcher die Objekte unterscheidet.</typeparam>
        /// <param name="source">Die zu ausfilternde Sequenz.</param>
        /// <param name="keySelector">Definiert wie die Eindeutigkeit geprüft werden soll.</param>
        /// <exception cref="System.ArgumentNullException">source is null. -or-keySelector is null.</exception>
        /// <returns>Eine neue Sequenz, welche mit dem setDelegat distinctiert wurde.</returns>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            // A null comparer makes HashSet use EqualityComparer<TKey>.Default.
            return source.DistinctBy(keySelector, comparer: null);
        }

        /// <summary>
        /// Returns distinct elements from a sequence by using the provided
        /// IEqualityComparer&lt;TSource&gt; to compare key values.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of
        /// <paramref name="source" />.</typeparam>
        /// <typeparam name="TKey">The type of key to distinguish elements by.</typeparam>
        /// <param name="source">The sequence of source elements.</param>
        /// <param name="keySelector">A function that extracts the key for each element.</param>
        /// <param name="comparer">The equality comparer to use to determine whether or not keys are equal.
        /// If <c>null</c>, the default equality comparer for <c>TSource</c> is used.</param>
        /// <returns>A sequence consisting of distinct elements from the source sequence,
        /// comparing keys with the comparer.</returns>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey> comparer)
        {
            // Arguments are checked here, eagerly, because the iterator below only runs when
            // enumerated.
            if (source == null) throw new ArgumentNullException("source");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            return DistinctByImpl(source, keySelector, comparer);
        }

        static IEnumerable<TSource> DistinctByImpl<TSource, TKey>(
            IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey> comparer)
        {
            var knownKeys = new HashSet<TKey>(comparer);
            foreach (var element in source)
            {
                // The first element seen for each key is the one yielded; results are streamed
                // lazily.
                if (knownKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
