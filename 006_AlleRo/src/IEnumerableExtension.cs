using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AlleRo
{
    /// <summary>
    ///     Erweitert die Enumerable-Auflistungen um diverse Funktionen.
    /// </summary>
    public static class IEnumerableExtension
    {
        /// <summary>
        ///     Konvertiert die angegebene Enumerable in ein <see cref="ObservableCollection{T}" />
        /// </summary>
        /// <typeparam name="T">Muss ein Klassentyp sein.</typeparam>
        /// <param name="enumerable">Die umzuwandelnde Enumerable-Collection.</param>
        /// <returns>Die umgewandelte Collection.</returns>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerable) where T : class
        {
            return new ObservableCollection<T>(enumerable);
        }

        /// <summary>
        ///     Überprüft, ob die Collection leer ist.
        /// </summary>
        /// <typeparam name="T">Muss ein Klassentyp sein.</typeparam>
        /// <param name="predicate">
        ///     Ein optionaler Prädikat, über den überprüft wird, ob die Collection nach diesem leer oder
        ///     nicht ist.
        /// </param>
        /// <param name="enumerable">Die umzuwandelnde Enumerable-Collection.</param>
        /// <returns>True, sollte die Auflistung leer sein.</returns>
        public static bool Empty<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate = null) where T : class
        {
            // Empty means that no element matches the predicate, or, without a predicate, that the
            // sequence has no elements.
            return predicate != null ? !enumerable.Any(predicate) : !enumerable.Any();
        }

        /// <summary>
        ///     Erzeugt eine einheitliche Liste an Items anhand einer Datenquelle.
        /// </summary>
        /// <param name="function">Die Aufbaufunktion für eine neue Liste an Items.</param>
        /// <param name="enumerable">Die umzuwandelnde Enumerable-Collection.</param>
        /// <typeparam name="T">Muss ein Klassentyp sein.</typeparam>
        /// <typeparam name="TResult">Muss ein Klassentyp sein.</typeparam>
        /// <returns>Eine neue Liste mit dem gegebenen Rückgabetyp.</returns>
        public static List<TResult> BuildList<T, TResult>(this IEnumerable<T> enumerable, Func<T, IEnumerable<TResult>> function) where T : class where TResult : class
        {
            var listToReturn = new List<TResult>();
            foreach (var item in enumerable)
            {
                // Each item's result sequence is appended in source order.
                listToReturn.AddRange(function.Invoke(item));
            }
            return listToReturn;
        }

        /// <summary>
        /// Gibt das erste Element der Liste zurück, welche weder null ist, noch null zurückgibt.
        /// </summary>
        /// <typeparam name="T">Muss ein Klassentyp sein.</typeparam>
        /// <typeparam name="TResult">Muss ein Klassentyp sein.</typeparam>
        /// <param name="function">Die auszuführende Funktion.</param>
        /// <param name="enumerable">Die umzuwandelnde Enumerable-Collection.</param>
        /// <returns>Das erste erfolgreich durchlaufene Objekt in der Liste oder null.</returns>
        public static TResult FirstOf<T, TResult>(this IEnumerable<T> enumerable, Func<T, TResult> function) where T : class where TResult : class
        {
            foreach (var item in enumerable)
            {
                var result = function.Invoke(item);
                // Returns the first non-null result; items after it are not evaluated.
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        ///     Erzeugt neue Listen von einer Datenquelle, bei welcher die Items dann paketiert werden, abhängig von der Paketgröße.
        /// </summary>
        /// <param name="values">Die Datenquelle.</param>
        /// <param name="groupSize">Die Paketgröße.</param>
        /// <param name="maxCount">Der maximale Rückgabewert.</param>
        /// <typeparam name="T">Der generische Typ.</typeparam>
        /// <returns>Die Paketierte Datenquelle.</returns>
        public static List<List<T>> SplitList<T>(this IEnumerable<T> values, int groupSize, int? maxCount = null)
        {
            var listToReturn = new List<List<T>>();
            // The source is materialised once, so it is not enumerated again.
            var enumerable = values as T[] ?? values.ToArray();
            // If everything fits into one group, a single list is returned; an empty source gives
            // one empty list.
            if (enumerable.Count() <= groupSize)
            {
                listToReturn.Add(enumerable.ToList());
            }
            else
            {
                var enumeratedValues = enumerable.ToList();
                var indexer = 0;
                var listLength = enumeratedValues.Count;
                // maxCount limits the index of the first element of each new group, not the number
                // of groups; e.g. 10 items, groupSize 3 and maxCount 4 start groups at 0 and 3
                // only.
                while (indexer < listLength && (!maxCount.HasValue || indexer < maxCount))
                {
                    // The last group takes the remainder, e.g. 10 items with size 3 give groups of
                    // 3, 3, 3 and 1.
                    var adjustedGroupSize = (indexer + groupSize) > listLength
                        ? (listLength - indexer)
                        : groupSize;
                    listToReturn.Add(enumeratedValues.GetRange(indexer, adjustedGroupSize));
                    indexer += adjustedGroupSize;
                }
            }

            return listToReturn;
        }

        /// <summary>
        ///     Erzeugt eine Liste, deren Inhalt schrittweise, anhand einer gegebenen Paketgröße aufgefüllt wird.
        /// </summary>
        /// <param name="values">Die Datenquelle.</param>
        /// <param name="func">Die ausführende Funktion.</param>
        /// <param name="splitCount">Die Paketgröße.</param>
        /// <typeparam name="T">Der Typ der Datenquelle.</typeparam>
        /// <typeparam name="TResult">Der Typ des Rückgabewerts.</typeparam>
        /// <returns>Die aufgefüllte Liste.</returns>
        public static List<TResult> BuildListPartially<T, TResult>(this IEnumerable<T> values, Func<List<T>, IList<TResult>> func, int splitCount)
        {
            var listOfSplits = values.SplitList(splitCount);
            var listToReturn = new List<TResult>();
            foreach (var item in listOfSplits)
            {
                var result = func.Invoke(item);
                // Null or empty results from func are skipped.
                if (result != null && result.Any())
                {
                    listToReturn.AddRange(result);
                }
            }
            return listToReturn;
        }

        /// <summary>
        ///     Sortiert aus einer Liste an objekten die Teilmenge raus, welche die angegebenen Regeln entsprechen.
        /// </summary>
        /// <param name="list">Die Datenmenge.</param>
        /// <param name="sortOutFunc">Die auszufilternden Objekte.</param>
        /// <param name="comparer">Der Vergleichs-Comparer.</param>
        /// <param name="otherList">Eine andere Liste zu vergleichen.</param>
        /// <typeparam name="T">Der Typ der Listenobjekte.</typeparam>
        /// <returns>Die Liste an Objekten, welche sich auf der Datenmenge befinden, jedoch diese Regeln nicht erfüllen.</returns>
        public static List<T> SortOutEqualItemsBy<T>(this IEnumerable<T> list, IList<T> otherList, Func<T, T, bool> sortOutFunc, IEqualityComparer<T> comparer)
        {
            var result = new List<T>();

            foreach (var item in list)
            {
                // Collects the entries in otherList that the comparer counts as equal to the item.
                var sortOutObjects = otherList.Where(x => comparer.Equals(x, item))
                .ToList();

                var nothingFound = true;
                foreach (var tempObject in sortOutObjects)
                {
                    var sortoutResult = sortOutFunc(item, tempObject);
                    // The item is kept only if sortOutFunc returns true for every match, and also
                    // when there is no match at all.
                    if (!sortoutResult)
                    {
                        nothingFound = false;
                        break;
                    }
                }

                if (nothingFound)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        ///     Gibt die Liste der Elemente, welche der gegebenen Anforderung entsprechen.
        /// </summary>
        /// <param name="list">Die Datenmenge.</param>
        /// <param name="item">Das Element, welches gefunden werden soll.</param>
        /// <param name="comparer">Der Vergleichs-Comparer.</param>
        /// <typeparam name="T">Der Typ der Listenobjekte.</typeparam>
        /// <returns>Die Liste an Objekten, welche sich auf der Datenmenge befinden, jedoch diese Regeln nicht erfüllen.</returns>
        public static List<T> GetMatchingItems<T>(this IEnumerable<T> list, T item, IEqualityComparer<T> comparer)
        {
            return list.Where(x => comparer.Equals(x, item)).ToList();
        }

        public static T GetFirstMatchingItem<T>(this IEnumerable<T> list, T item, IEqualityComparer<T> comparer)
        {
            return list.FirstOrDefault(x => comparer.Equals(x, item));
        }

        /// <summary>
        ///     Entfernt eine bestimmte Anzahl an Elementen aus der Liste
        /// </summary>
        /// <typeparam name="T">Der Typ</typeparam>
        /// <param name="list">Die Liste</param>
        /// <param name="count">Soviele Elemente sollen aus der Liste (temporär entfernt) und zurückgeliefert werden.</param>
        public static List<T> TakeAway<T>(this IList<T> list, int count)
        {
            List<T> dequeuedItems;
            // If count is the list length or more, the whole list is returned and the list is
            // cleared.
            if (count >= list.Count)
            {
                dequeuedItems = list.ToList();
                list.Clear();
                return dequeuedItems;
            }
            else
            {
                dequeuedItems = list.Take(count).ToList();
                for (var i = 0; i < count; i++)
                {
                    // Removes items from the front, count times, matching the items that Take
                    // returned.
                    list.RemoveAt(0);
                }

                return dequeuedItems;
            }


        }

    }
}
