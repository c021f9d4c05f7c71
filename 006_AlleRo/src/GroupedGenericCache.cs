using System.Collections.Generic;

namespace AlleRo
{
    /// <summary>
    ///     Ein Cache, der pro nach ihrem Hashcode Caches in diverse <see cref="GenericCache" /> einsortiert.
    /// </summary>
    /// <typeparam name="T">Der Typ des Objekts zum Einsortieren.</typeparam>
    public class GroupedGenericCache<T>
    {
        /// <summary>
        ///     Erstellt eine neue instanz des <see cref="GroupedGenericCache{T}" />.
        /// </summary>
        public GroupedGenericCache()
        {
            // Group keys are compared with the factory comparer, so equal groups share one
            // GenericCache.
            _genericCaches = new Dictionary<T, GenericCache>(FunctionEqualityComparerFactory.CreateByMostSuitable<T>());
        }

        private readonly Dictionary<T, GenericCache> _genericCaches;

        /// <summary>
        ///     Gibt einen Generic-Cache für die angegebene Gruppe an Objekten wieder.
        ///     Wenn nicht vorhanden, wird eine neue Instanz angelegt.
        /// </summary>
        /// <param name="group">Die Gruppe des Caches.</param>
        /// <returns>Der Generische Cache.</returns>
        public GenericCache Get(T group)
        {
            // Creates the cache for a group on first request; later calls return the same
            // instance.
            if (_genericCaches.ContainsKey(group))
            {
                return _genericCaches[group];
            }

            var newGenericCache = new GenericCache();
            _genericCaches.Add(group, newGenericCache);
            return newGenericCache;
        }

        /// <summary>
        ///     Löscht einen einzigen Cache aus diesem Gruppen-Cache.
        /// </summary>
        /// <param name="group">Die zu löschende Gruppe.</param>
        public void ClearCacheForGroup(T group)
        {
            if (_genericCaches.ContainsKey(group))
            {
                // Dropping a group discards its cache; the next Get for that group starts with an
                // empty one.
                _genericCaches.Remove(group);
            }
        }
        
        /// <summary>
        ///     Löscht alle Caches in diesem Gruppen-Cache.
        /// </summary>
        public void ClearCache()
        {
            _genericCaches.Clear();
        }
        
    }
}
