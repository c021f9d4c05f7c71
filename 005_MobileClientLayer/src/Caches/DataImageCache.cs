/*
 * Finds the data image to show for a container and caches lookups by search key. A container is
 * matched first by the domain of its lowest-positioned URL item, then by its tag names in DataTags
 * order, then by its DataName, stopping at the first hit. Each key is searched non-exactly in the
 * offline image list, and the first result, or null, is remembered. A found image gets its icon
 * path, with the icon downloaded once per image id if it is not already stored offline.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppUtils;
using AppUtils.Extensions;
using OfflineAccessDataLayer;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using MobileClientLayer.Session;
using AlleRo;

namespace MobileClientLayer.Caches
{
    public class DataImageCache
    {
        internal readonly DataAccess DataAccess;
        internal readonly CachedData CachedData;
        internal readonly NamedSemaphoreLocker RequestImageByIdLock;

        /// <summary>
        /// Keyed by the search value actually queried; a null value records that nothing matched,
        /// so that key is not queried again until ClearCache.
        /// </summary>
        protected readonly ConcurrentDictionary<string, MtoDataImage> SearchValueImageCache;
        public readonly ConcurrentDictionary<Guid, string> ContainerImagePathCache;
        /// <summary>
        /// The entry for an icon or logo path is removed whenever that path is returned, so no
        /// earlier flag for the path survives.
        /// </summary>
        public readonly ConcurrentDictionary<string, bool> IsSvgImageCache;



        public DataImageCache(CachedData cachedData)
        {
            this.CachedData = cachedData;
            DataAccess = cachedData.DataAccess;
            SearchValueImageCache = new ConcurrentDictionary<string, MtoDataImage>();
            ContainerImagePathCache = new ConcurrentDictionary<Guid, string>();
            IsSvgImageCache = new ConcurrentDictionary<string, bool>();
            RequestImageByIdLock = new NamedSemaphoreLocker();
        }

        public async Task<MtoDataImage> GetImage(MtoContainer container)
        {
            MtoDataImage image = null;


            var urlContainerItem = container.Items
                .Where(x => x.ContainerItemType == MtoContainerItemType.Url).OrderBy(x => x.Position)
                .FirstOrDefault();
            // Blank or missing URL values skip straight to the tag and name fallbacks.
            if (!string.IsNullOrWhiteSpace(urlContainerItem?.Value))
            {
                image = await GetImage(urlContainerItem.Value);
            }

            if (image == null)
            {
                if (container.DataTags != null && container.DataTags.Count > 0)
                {
                    // Tags whose id is not in the cached tag list are skipped; each found tag name
                    // is tried in turn until one yields an image.
                    var tags = await CachedData.TagCache.GetList();
                    foreach (var dataTag in container.DataTags)
                    {
                        var tag = tags.FirstOrDefault(x => x.Id == dataTag.TagId);
                        if (tag != null)
                        {
                            image = await GetImage(tag.Name, false);

                            if (image != null)
                                break;
                        }
                    }
                }




                if (image == null)
                {

                    // Reached whenever neither the URL nor any tag produced an image.
                    image = await GetImage(container.DataName(), false);
                }
            }

            return image;
        }

        /// <summary>
        /// Leaves the per-id locks and the offline-stored icons untouched.
        /// </summary>
        public void ClearCache()
        {
            SearchValueImageCache.Clear();
            ContainerImagePathCache.Clear();
            IsSvgImageCache.Clear();
        }

        private async Task<string> GetLogoAndReturnPath(Guid dataImageId)
        {
            if (!DataAccess.OfflineOperations.ImageOperations.DoesLogoForImageExist(dataImageId))
            {
                try
                {
                    var logoBytes = await DataAccess.OnlineOperations.ImageOperations.GetDataImageLogo(dataImageId);

                    await DataAccess.OfflineOperations.ImageOperations.AddOrUpdateLogo(dataImageId, logoBytes);
                }
                catch (Exception ex)
                {
                    // A failed download or store yields a null path instead of an exception.
                    return null;
                }
            }

            var logoPath = DataAccess.OfflineOperations.ImageOperations.GetLogoPath(dataImageId);

            if (IsSvgImageCache.ContainsKey(logoPath))
                IsSvgImageCache.TryRemove(logoPath, out _);

            return logoPath;
        }

        private async Task<string> GetIconAndReturnPath(Guid dataImageId)
        {
            if (!DataAccess.OfflineOperations.ImageOperations.DoesIconForImageExist(dataImageId))
            {
                try
                {
                    // Waits on the lock named by the image id, and the existence check is repeated
                    // inside, so a caller that waited behind another finds the icon stored and
                    // skips the download.
                    await RequestImageByIdLock.GetLock(dataImageId.ToString()).LockAsync(async () =>
                    {
                        if (DataAccess.OfflineOperations.ImageOperations.DoesIconForImageExist(dataImageId))
                            return;

                        var iconBytes = await DataAccess.OnlineOperations.ImageOperations.GetDataImageIcon(dataImageId);

                        await DataAccess.OfflineOperations.ImageOperations.AddOrUpdateIcon(dataImageId, iconBytes);
                    });
                }
                catch (Exception ex)
                {
                    // Any failure, including a lock or download error, leaves the caller's
                    // IconPath null.
                    return null;
                }
            }

            var iconPath = DataAccess.OfflineOperations.ImageOperations.GetIconPath(dataImageId);

            if (IsSvgImageCache.ContainsKey(iconPath))
                IsSvgImageCache.TryRemove(iconPath, out _);

            return iconPath;
        }


        private async Task<MtoDataImage> GetImage(string url, bool isUrl = true)
        {

            var urlHost = "";
            var hostWithoutSubdomain = "";
            var searchValue = url;

            if (string.IsNullOrWhiteSpace(searchValue))
                return null;


            if (isUrl)
            {
                // The GetDomain(true) result is the first key and is checked in the cache before
                // any query.
                urlHost = url.GetDomain(true);

                searchValue = urlHost;
                if (SearchValueImageCache.ContainsKey(searchValue))
                    return SearchValueImageCache[searchValue];

                // Second key, tried only if the first key finds no images.
                hostWithoutSubdomain = searchValue.GetDomain(false);
            }
            else
            {
                if (SearchValueImageCache.ContainsKey(searchValue))
                    return SearchValueImageCache[searchValue];
            }




            IList<MtoDataImage> images;

            ListFilter filter = new ListFilter()
            {
                FilterGroups = new List<ListFilterGroup>()
                {
                    new ListFilterGroupContent()
                    {
                        SearchList = new List<ListFilterObjectContent>()
                        {
                            new ListFilterObjectContent()
                            {
                                Search = "",
                                ExactSearch = false,
                                FilterActive = true
                            }
                        },
                    },
                }
            };


            var contentFilter = filter.FilterGroups[0] as ListFilterGroupContent;
            if (contentFilter != null)
            {
                if (isUrl)
                {
                    searchValue = urlHost;
                    contentFilter.SearchList[0].Search = searchValue;
                    images = await DataAccess.OfflineOperations.ImageOperations.GetDataImageList(filter);
                    // Example: if the first key finds nothing, searchValue switches to the second
                    // key, so only that key gets cached; a later call for the same URL repeats the
                    // first query and then hits the cache.
                    if (images.Count < 1)
                    {
                        searchValue = hostWithoutSubdomain;
                        if (SearchValueImageCache.ContainsKey(searchValue))
                            return SearchValueImageCache[searchValue];
                        contentFilter.SearchList[0].Search = searchValue;
                        images = await DataAccess.OfflineOperations.ImageOperations.GetDataImageList(filter);
                    }
                }
                else
                {
                    contentFilter.SearchList[0].Search = searchValue;

                    images = await DataAccess.OfflineOperations.ImageOperations.GetDataImageList(filter);
                }
            }
            else
            {
                images = new List<MtoDataImage>();
            }


            // Only the first match is used.
            var resultImage = images.FirstOrDefault();

            // The result is cached even when null, for a non-blank key not yet present; TryAdd
            // keeps whichever value a concurrent lookup stored first.
            if (!string.IsNullOrWhiteSpace(searchValue) && !SearchValueImageCache.ContainsKey(searchValue))
            {
                SearchValueImageCache.TryAdd(searchValue, resultImage);
            }

            if (resultImage == null)
            {
                return null;
            }

            // Cache hits return earlier and skip this, so icon resolution happens only on lookups
            // that queried the image list.
            resultImage.IconPath = await GetIconAndReturnPath(resultImage.Id);

            return resultImage;
        }
    }
}
