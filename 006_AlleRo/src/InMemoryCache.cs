/*
 * Keeps values of one type in memory under string keys, each with an optional expiry, through one
 * lazily created instance per closed type T. Every key has its own lock from a NamedLocker, and
 * the dictionary is locked only briefly, always after the key lock, so work on one key does not
 * block other keys. Contains evicts expired entries, while GetOrAdd refreshes them in place with a
 * newly produced value.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace AlleRo
{
    /// <summary>
    /// Ein Zwischenspeicher der Daten im Arbeitsspeicher verwaltet
    /// </summary>
    /// <typeparam name="T">Der zu verwaltende Typ.</typeparam>
    public class InMemoryCache<T>
    {
        private readonly NamedLocker _locker;
        private readonly Dictionary<string, CacheEntry> _cache;

        ///<summary>
        /// Verhindert die Erstellung von nicht-statischen Instanzen der Klasse.
        ///</summary>
        private InMemoryCache()
        {
            _locker = new NamedLocker();
            _cache = new Dictionary<string, CacheEntry>();
        }

        private static readonly Lazy<InMemoryCache<T>> LazyInstance = new Lazy<InMemoryCache<T>>(() => new InMemoryCache<T>(), LazyThreadSafetyMode.ExecutionAndPublication);

        ///<summary>
        /// Die (statische) Singleton-Instanz
        ///</summary>
        public static InMemoryCache<T> Instance => LazyInstance.Value;

        public bool Contains(string key)
        {
            // Key lock first, then dictionary lock: the same order GetOrAdd uses, so the two
            // methods cannot deadlock each other.
            lock (_locker.GetLock(key))
            lock (_cache)
            {
                if (!_cache.TryGetValue(key, out var entry))
                {
                    return false;
                }

                if (!entry.IsExpired())
                {
                    return true;
                }

                _cache.Remove(key);
                return false;
            }
        }


        public T GetOrAdd(string key, TimeSpan? expirationTimeSpan, T item)
        {
            return GetOrAdd(key, expirationTimeSpan, k => item);
        }

        public T GetOrAdd(string key, TimeSpan? expirationTimeSpan, Func<string, T> addFunc)
        {
            lock (_locker.GetLock(key))
            {
                CacheEntry entry;
                bool found;
                lock (_cache)
                {
                    found = _cache.TryGetValue(key, out entry);
                }
                if (!found)
                {
                    // The factory runs outside the dictionary lock but under the key lock, so a
                    // slow factory blocks only callers of the same key, and the key cannot be
                    // added twice between the lookup and Add.
                    var newEntry = addFunc(key);
                    var newCacheItem = new CacheEntry(newEntry, expirationTimeSpan);
                    lock (_cache)
                    {
                        _cache.Add(key, newCacheItem);
                    }
                    return newEntry;
                }
                else
                {
                    // An expired entry keeps its dictionary slot and only its value and expiry are
                    // replaced; for example a 5-minute span moves the deadline to UtcNow plus 5
                    // minutes.
                    if (entry.IsExpired())
                    {
                        entry.CachedData = addFunc(key);
                        entry.SetExpiriation(expirationTimeSpan);
                    }
                }
                return entry.CachedData;
            }
        }


        private class CacheEntry
        {
            public CacheEntry(T cachedData, TimeSpan? expirationTimeSpan)
            {
                CachedData = cachedData;
                SetExpiriation(expirationTimeSpan);
            }

            public void SetExpiriation(TimeSpan? expirationTimeSpan)
            {
                // Null means the entry never expires; otherwise the deadline is computed from the
                // current UTC time.
                _expirationDateTimeUtc = expirationTimeSpan == null
                    ? (DateTime?)null
                    : (DateTime.UtcNow + expirationTimeSpan);
            }

            private DateTime? _expirationDateTimeUtc;
           

            public T CachedData;

            public bool IsExpired()
            {
                if (_expirationDateTimeUtc == null)
                {
                    return false;
                }

                // Only a deadline strictly earlier than now counts as expired, so an entry is
                // still valid at the exact deadline.
                return _expirationDateTimeUtc < DateTime.UtcNow;
            }
            
        }
    }
}
