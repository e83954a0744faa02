/*
 * Lists, reads, saves and deletes package types, always filtered by application id, using the EF
 * Core context for storage and ICacheService for single-record reads. GetAsync caches each record
 * under a key built from the application id and the record id. Each save or delete commits to the
 * database first, then removes that record's key and a shared master key from the cache.
 * GetFilterAsync projects rows to view models, adds one filter per search term, then pages and
 * sorts through GetPagedAsync.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using GALREVAN.SWarehouse.Models.OldWarehouse;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Warehouses
{
    public class PackageTypeService : IPackageTypeService
    {   
        //CacheKey
        private const string CachePrefix = "package-type-";

        private readonly WarehouseDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PackageTypeService(WarehouseDbContext dataContext,
            ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Fills in defaults on the caller's query model (page size 20, page 1) and normalises the
        /// sort text before building the query.
        /// </summary>
        public async Task<Pagination<PackageTypeViewModel>> GetFilterAsync(Guid applicationId, PackageTypeQueryModel queryModel)
        {
            if (queryModel.PageSize == null)
                queryModel.PageSize = 20;

            if (queryModel.CurrentPage == null)
                queryModel.CurrentPage = 1;

            if (!string.IsNullOrEmpty(queryModel.Sort))
                queryModel.Sort = FormatSortInput(queryModel.Sort);

            // Package_Sum is a per-row count of packages in the same application with this package
            // type, computed inside the projection.
            var query = _dataContext.PackageTypes
                .Where(q => q.ApplicationId == applicationId)
                .Select(x => new PackageTypeViewModel
                {
                    PackageTypeId = x.PackageTypeId,
                    Code = x.Code,
                    Name = x.Name,
                    Length = x.Length,
                    Width = x.Width,
                    Height = x.Height,
                    LastModifiedOnDate = x.LastModifiedOnDate,
                    Package_Sum = _dataContext.Packages
                                             .Count(y => y.ApplicationId == applicationId
                                                      && y.PackageTypeId == x.PackageTypeId)
                });

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // Each term adds another Where, so the terms are ANDed: with ["box", "40"], a row
                // is kept only if some column contains "box" and some column contains "40".
                foreach (var textSearch in queryModel.ListTextSearch)
                {
                    query = query.Where(q =>
                        q.Code.Contains(textSearch) ||
                        q.Name.Contains(textSearch) ||
                        q.Length.Contains(textSearch) ||
                        q.Width.Contains(textSearch) ||
                        q.Height.Contains(textSearch)
                    );
                }
            }

            // The null checks above make both .Value reads non-null here.
            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, queryModel.Sort);
        }

        public async Task<PackageType> GetAsync(Guid applicationId, Guid id)
        {
            // The key contains both ids, so the same package type id under another application
            // gets a separate cache entry.
            string cacheKey     = BuildCacheKey(applicationId, id);
            var results = await _cacheService.GetOrCreate(cacheKey, async () => await _dataContext.PackageTypes.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PackageTypeId == id));
             
            return results;
        }

        public bool CheckCodeExist(Guid applicationId, string packageTypeCode)
        {
            // Returns true if any package type in this application already has this code. Only
            // this application's rows are checked.
            if (_dataContext.PackageTypes.Where(x => x.Code == packageTypeCode && x.ApplicationId == applicationId).FirstOrDefault () != null)
            {
                return true;
            }
            return false;
        }
     
        public async Task<PackageType> SaveAsync(Guid userId, Guid applicationId, PackageType packageType)
        {
            // An empty id marks a new record. It gets a fresh id and the caller's application, and
            // its creation and modification times are stamped in local time.
            if (packageType.PackageTypeId == Guid.Empty)
            {
                packageType.PackageTypeId = Guid.NewGuid();
                packageType.ApplicationId = applicationId;

                packageType.CreatedByUserId = userId;
                packageType.CreatedOnDate = DateTime.Now;

                packageType.LastModifiedOnDate = DateTime.Now;

                await _dataContext.PackageTypes.AddAsync(packageType);
            }
            else
            {
                // The existence check is limited to the caller's application, so an id from
                // another application throws instead of being updated.
                var exists = await _dataContext.PackageTypes.AnyAsync(x => x.ApplicationId == applicationId && x.PackageTypeId == packageType.PackageTypeId);
                if (!exists)
                {
                    throw new ArgumentException("PackageTypeNotFound");
                }
                packageType.LastModifiedOnDate = DateTime.Now;
                packageType.LastModifiedByUserId = userId;
                packageType.ApplicationId = applicationId;
                // Update marks the whole entity as modified, so every property on the passed
                // object is written, including its creation fields.
                _dataContext.PackageTypes.Update(packageType);
            }

            await _dataContext.SaveChangesAsync();
            // The cache is cleared only after SaveChangesAsync succeeds, so a failed save leaves
            // the cache as it was.
            InvalidCache(applicationId, packageType.PackageTypeId);
            return packageType;
        }

        public async Task<PackageType> DeleteAsync(Guid applicationId, Guid id)
        {
            var obj = await _dataContext.PackageTypes.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PackageTypeId == id);
            if (obj == null)
            {
                throw new ArgumentException("PackageTypeNotFound");
            }
            _dataContext.PackageTypes.Remove(obj);
            await _dataContext.SaveChangesAsync();
            InvalidCache(applicationId, obj.PackageTypeId);
            return obj;
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Removals are only staged in this loop. If any id is missing, the method throws
            // before SaveChangesAsync and nothing is committed.
            foreach (var id in deleteIds)
            {
                var obj = await _dataContext.PackageTypes.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PackageTypeId == id);
                if (obj == null)
                {
                    throw new ArgumentException("PackageTypeNotFound");
                }
                _dataContext.PackageTypes.Remove(obj);
            }
            await _dataContext.SaveChangesAsync();
            // Cache entries are removed only after the whole batch has been committed.
            foreach (var id in deleteIds)
            {
                InvalidCache(applicationId, id);
            }
            return true;
        }

        private void InvalidCache(Guid applicationId, Guid id)
        {
            string cacheKey = BuildCacheKey(applicationId, id);
            string masterKey = BuildCacheMasterKey();

            _cacheService.Remove(cacheKey);
            // Also removes the master key, "package-type-*".
            _cacheService.Remove(masterKey);
        }
        private string BuildCacheKey(Guid applicationId, Guid id)
        {
            // Produces "package-type-{applicationId}-{id}".
            return $"{CachePrefix}{applicationId}-{id}";
        }

        private string BuildCacheMasterKey()
        {
            return $"{CachePrefix}*";
        }

        /// <summary>
        /// Expects at least two characters; shorter input makes sort[1] throw.
        /// </summary>
        private string FormatSortInput(string sort)
        {
            // If the text starts with a space, every space becomes "+", so " name" becomes
            // "+name".
            sort = sort.IndexOf(" ") == 0 ? sort.Replace(" ", "+") : sort;

            // Upper-cases the character after the direction sign: "+name" becomes "+Name" and
            // "-code" becomes "-Code".
            var nextLetter = sort[1].ToString().ToUpper();
            sort = sort.Remove(1, 1);
            sort = sort.Insert(1, nextLetter);
            return sort;
        }
    }
}
