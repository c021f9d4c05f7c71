/*
 * Loads a list through the supplied function on the first GetList and returns the same instance
 * afterwards, until Reload replaces it or ClearCache drops it; if the function returns null, every
 * GetList calls it again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace MobileClientLayer.Caches
{
    public class ListCache<T>
    {
        private IList<T> _list;
        private readonly Func<Task<IList<T>>> _loadListFunc;
        
        public ListCache(Func<Task<IList<T>>> loadListFunc)
        {
            _loadListFunc = loadListFunc;
        }

        public async Task<IList<T>> GetList()
        {
            if (_list == null)
            {
                _list = await _loadListFunc();
            }

            return _list;
        }

        public async Task Reload()
        {
            _list = await _loadListFunc();
        }

        public void ClearCache()
        {
            _list = null;
        }

        /// <summary>
        /// Requires a loaded list, since _list is null before the first GetList or Reload and after
        /// ClearCache.
        /// </summary>
        public void AddItemToCache(T item)
        {
            _list.Add(item);
        }
    }
}
