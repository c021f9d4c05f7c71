/*
 * Holds caches built on one DataAccess: a tag list loaded through tag operations with an empty
 * ListFilter, a data image cache that gets this object, and a concurrent Guid-to-path map. The
 * constructor subscribes to tag changes on the data access distributor. Any tag change empties and
 * then reloads the tag cache. ClearCaches empties the caches chosen by flag.
 */
using MobileClientLayer.Enums;
using MobileClientLayer.Events;
using MobileClientLayer.Session;
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.Collections.Concurrent;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Filter;

namespace MobileClientLayer.Caches
{
	public class CachedData
	{
        public readonly DataAccess DataAccess;
		public readonly ListCache<MtoTag> TagCache;
	    public readonly DataImageCache DataImageCache;
        public readonly ConcurrentDictionary<Guid, string> OrganisationUnitPaths;

		public CachedData(DataAccess dataAccess)
        {
            this.DataAccess = dataAccess;
            this.TagCache = new ListCache<MtoTag>(() => DataAccess.Operations.TagOperations.GetTags(new ListFilter()));
            // DataImageCache receives this before OrganisationUnitPaths is assigned on the next
            // line, so that field is still null during its constructor.
            this.DataImageCache = new DataImageCache(this);
			this.OrganisationUnitPaths = new ConcurrentDictionary<Guid, string>();
			DataAccess.Distributor.SubscribeChanges<MtoTag>(this.TagsChanged);
        }

		/// <summary>
		/// Each CacheType flag set in clearType selects one cache, and flags can be combined.
		/// </summary>
		public void ClearCaches(CacheType clearType = CacheType.All)
        {

            if (clearType.HasFlag(CacheType.CacheTypeTag))
                this.TagCache.ClearCache();
            if (clearType.HasFlag(CacheType.CacheTypeDataImage))
                this.DataImageCache.ClearCache();
			if (clearType.HasFlag(CacheType.CacheTypeOrganisationUnitPath))
				this.OrganisationUnitPaths.Clear();
        }

        #region Event Handling

        private void TagsChanged(ChangedItems<MtoTag> changedTags)
        {
			if (this.TagCache != null)
            {
				this.TagCache.ClearCache();
                // Reloading right after clearing refills the cache from the tag loader, so later
                // readers see the changed tags.
                this.TagCache.Reload();
            }
        }

        #endregion

	}
}
