/*
 * Lists image records from the repository and keeps each record's logo and icon bytes as files in
 * a directory given to the constructor, which creates that directory if it is missing.
 * GetDataImageList builds a filter expression through the data manager, loads a page or the whole
 * list, clears the loaded Icon and Logo values, and can then narrow the list by content filter
 * groups. The logo and icon methods all locate their file through GetLogoPath or GetIconPath, so
 * one image id always maps to the same two file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.UserContext;
using LinqKit;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Manager
{
    public class DataImageManager : BaseManager
    {
        private readonly string _imagePath;
        public DataImageManager(Repository repository, UserContext.UserContext userContext, string imagePath) : base(repository, userContext)
        {
           _imagePath = imagePath;
            try
            {
                if (!Directory.Exists(imagePath))
                {
                    Directory.CreateDirectory(imagePath);
                }
            }
            catch (Exception)
            {
                
            }

        }

        public IList<MtoDataImage> GetDataImageList(ListFilter filter)
        {
            using (var dataManager = DataManager)
            {
                IList<MtoDataImage> result;
                // Paging needs both a positive PageSize and a PageOrder; the rows skipped are Page
                // times PageSize, so Page 2 with PageSize 20 skips 40 rows. Expand is applied to
                // the built expression so that the repository gets an expression tree it can use.
                if (filter.PageSize > 0 && !String.IsNullOrEmpty(filter.PageOrder))
                {
                    result = DataRepository.GetPagedList<MtoDataImage>(dataManager.GetListExpressionWithoutRights<MtoDataImage>(filter).Expand(), filter.Page * filter.PageSize, filter.PageSize, filter.PageOrder, filter.PageOrderAsc).ToList();
                }
                else
                {
                    result = DataRepository.GetList<MtoDataImage>(dataManager.GetListExpressionWithoutRights<MtoDataImage>(filter).Expand()).ToList();

                }

                // Icon and Logo are set to null on each returned object, so callers of this list
                // get no image bytes.
                foreach (var r in result)
                {
                    r.Icon = null;
                    r.Logo = null;
                }

                //Content-Filter-Suche
                if (filter.FilterGroups != null && filter.FilterGroups.Any(g => g is ListFilterGroupContent))
                {
                    // Once any content group is present, the method returns only this collected
                    // list, with matches from every group and search. If no group has a search
                    // list, that list is empty.
                    List<MtoDataImage> searchResults = new List<MtoDataImage>();
                    foreach (ListFilterGroupContent filterGroupContent in filter.FilterGroups.Where(g => g is ListFilterGroupContent).Select(g => (ListFilterGroupContent)g))
                    {
                        if (filterGroupContent?.SearchList != null)
                        {
                            foreach (var search in filterGroupContent.SearchList)
                            {

                                // A blank search adds every loaded item.
                                if (string.IsNullOrWhiteSpace(search.Search))
                                {
                                    //Suche nach Content in der Liste:
                                    foreach (var searchResult in result)
                                    {
                                        // Items are compared by Id, so an item that several
                                        // searches match is added only once.
                                        if (!searchResults.Any(r => r.Id == searchResult.Id))
                                        {
                                            searchResults.Add(searchResult);
                                        }
                                    }
                                }
                                //Suche nach Namen direkt in Namensliste
                                if (!string.IsNullOrWhiteSpace(search?.Search))
                                {
                                    // SearchValue is split at commas, each part is trimmed, and
                                    // the search must equal one whole part, ignoring case. For
                                    // example, "Red, Blue" matches "blue" but not "blu".
                                    foreach (var dataImage in result)
                                    {
                                        //Normal:
                                        if (dataImage.SearchValue.Split(',').Select(s => s.Trim()).Any(i => i.Equals(search.Search, StringComparison.InvariantCultureIgnoreCase)))
                                        {
                                            if (!searchResults.Any(r => r.Id == dataImage.Id))
                                            {
                                                searchResults.Add(dataImage);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                      
                    }
                    return searchResults;
                }

                // Without content groups, the list as loaded is returned, paged or not.
                return result;
            }
        }
        public async Task AddOrUpdateLogo(Guid dataIamgeId, byte[] logoBytes)
        {
            var filePath = GetLogoPath(dataIamgeId);
            // File.Create truncates an existing file, so the same call both adds and replaces the
            // logo.
            using (FileStream writer = File.Create(filePath))
            {
                await writer.WriteAsync(logoBytes, 0, logoBytes.Length);

            }
        }

        public async Task DeleteLogo(Guid dataImageId)
        {
            // If there is no file, nothing happens; the method does its work synchronously and
            // returns a completed task.
            var filePath = GetLogoPath(dataImageId);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public bool DoesLogoForImageExist(Guid dataImageId)
        {
            var path = GetLogoPath(dataImageId);
            return File.Exists(path);

        }

        public async Task AddOrUpdateIcon(Guid dataIamgeId, byte[] iconBytes)
        {
            var filePath = GetIconPath(dataIamgeId);
            // The icon file is overwritten in the same way as the logo file.
            using (FileStream writer = File.Create(filePath))
            {
                await writer.WriteAsync(iconBytes, 0, iconBytes.Length);

            }
        }


        public async Task DeleteIcon(Guid dataImageId)
        {
            var filePath = GetIconPath(dataImageId);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public bool DoesIconForImageExist(Guid dataImageId)
        {
            var path = GetIconPath(dataImageId);
            return File.Exists(path);
        }

        public string GetLogoPath(Guid dataImageId)
        {
            // The file name is the "logo_" prefix followed by the Guid's default string form, with
            // no extension.
            return Path.Combine(_imagePath, "logo_" + dataImageId);
        }


        public string GetIconPath(Guid dataImageId)
        {
            // This uses the "icon_" prefix so that an image's icon and logo files never share a
            // name.
            return Path.Combine(_imagePath, "icon_" + dataImageId);
        }
    }
}
