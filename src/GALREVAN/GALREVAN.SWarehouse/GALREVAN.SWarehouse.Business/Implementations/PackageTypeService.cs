using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using GALREVAN.SWarehouse.Business.Interfaces;
using Microsoft.EntityFrameworkCore;
namespace GALREVAN.SWarehouse.Business.Implementations
{
    /// <summary>
    /// Package types are always read and written per application id. Single items are cached under
    /// "package-type-{applicationId}-{id}".
    /// </summary>
    public class PackageTypeService : IPackageTypeService
    {
        private const string CachePrefix = "package-type-";
        private readonly WarehouseDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PackageTypeService(WarehouseDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Pagination<PackageTypeViewModel>> GetFilterAsync(Guid applicationId, PackageTypeQueryModel queryModel)
        {
            // Defaults are written back onto the caller's query model: 20 rows per page, page 1.
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;

            if (!string.IsNullOrEmpty(queryModel.Sort))
            {
                queryModel.Sort = FormatSortInput(queryModel.Sort);
            }

            var query = _dataContext.PackageTypes.Where(x => x.ApplicationId == applicationId)
                    .Select(x => new PackageTypeViewModel()
                    {
                        PackageTypeId = x.PackageTypeId,
                        Code = x.Code,
                        Name = x.Name,
                        Length = x.Length,
                        Width = x.Width,
                        Height = x.Height,
                        LastModifiedOnDate = x.LastModifiedOnDate,
                        Package_Sum = _dataContext.Packages.Count(y => y.ApplicationId == applicationId && y.PackageTypeId == x.PackageTypeId),
                    });

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                foreach (var ts in queryModel.ListTextSearch)
                {
                    // Each term adds its own Where, so a row must match every term, each in any of
                    // the five fields. The foreach variable is a fresh copy per pass, so each
                    // filter keeps its own term.
                    query = query.Where(q =>
                         q.Code.Contains(ts) ||
                         q.Name.Contains(ts) ||
                         q.Length.Contains(ts) ||
                         q.Width.Contains(ts) ||
                         q.Height.Contains(ts)
                        );
                }
            }
            return await query.GetPagedAsync((int)queryModel.CurrentPage, (int)queryModel.PageSize, queryModel.Sort);
        }
        public async Task<PackageType> GetAsync(Guid applicationId, Guid id)
        {
            var key = BuildCacheKey(applicationId, id);
            return await _cacheService.GetOrCreate(key, async () =>
            {
                return await _dataContext.PackageTypes
                        .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PackageTypeId == id);
            });
        }
        public bool CheckCodeExist(Guid applicationId, string packageTypeCode)
        {
            var packageType = _dataContext.PackageTypes
                            .Where(x => x.Code == packageTypeCode && x.ApplicationId == applicationId).FirstOrDefault();

            if (packageType != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<PackageType> SaveAsync(Guid userId, Guid applicationId, PackageType packageType)
        {
            // An empty id marks a new record, and its id is generated here.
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
                // The check is scoped to the application, so an id from another application is
                // treated as not found.
                var exists = await _dataContext.PackageTypes
                                .AnyAsync(x => x.ApplicationId == applicationId && x.PackageTypeId == packageType.PackageTypeId);

                if (!exists)
                {
                    throw new ArgumentException("PackageTypeNotFound");
                }

                packageType.LastModifiedOnDate = DateTime.Now;
                packageType.LastModifiedByUserId = userId;
                // Reassigned so the saved row stays in the caller's application whatever the
                // incoming entity holds.
                packageType.ApplicationId = applicationId;
                _dataContext.PackageTypes.Update(packageType);
            }
            await _dataContext.SaveChangesAsync();
            // Invalidation follows the save so a failed save leaves the cache as it was.
            InvalidCache(applicationId, packageType.PackageTypeId);
            return packageType;
        }
        public async Task<PackageType> DeleteAsync(Guid applicationId, Guid id)
        {
            var packageTypes = await _dataContext.PackageTypes
                                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PackageTypeId == id);

            if (packageTypes == null)
            {
                throw new ArgumentException("PackageTypeNotFound");
            }

            _dataContext.PackageTypes.Remove(packageTypes);
            await _dataContext.SaveChangesAsync();
            InvalidCache(applicationId, packageTypes.PackageTypeId);
            return packageTypes;
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            foreach (var id in deleteIds)
            {
                var packageTypes = await _dataContext.PackageTypes
                                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PackageTypeId == id);

                if (packageTypes == null)
                {
                    throw new ArgumentException("PackageTypeNotFound");
                }
                _dataContext.PackageTypes.Remove(packageTypes);
            };

            // A single save after the loop means a missing id throws before anything is saved, so
            // no row in the batch is deleted.
            await _dataContext.SaveChangesAsync();
            // Cache entries are dropped only after the save succeeds.
            foreach (var id in deleteIds)
            {
                InvalidCache(applicationId, id);
            }
            return true;
        }

        private void InvalidCache(Guid applicationId, Guid id)
        {
            var key = BuildCacheKey(applicationId, id);
            // The master key is removed alongside the item key on every save and delete.
            var masterKey = BuildCacheMasterKey();
            _cacheService.Remove(key);
            _cacheService.Remove(masterKey);
        }

        private string BuildCacheKey(Guid applicationId, Guid id)
        {
            return $"{CachePrefix}{applicationId}-{id}";
        }

        private string BuildCacheMasterKey()
        {
            return $"{CachePrefix}*";
        }

        /// <summary>
        /// Needs a sort string of at least two characters, because index 1 is read. A leading space
        /// is taken as a '+' lost in URL decoding, and every space becomes '+'. The character at
        /// index 1 is then upper-cased, e.g. " name" becomes "+name" and then "+Name".
        /// </summary>
        private string FormatSortInput(string sort)
        {
            sort = sort.IndexOf(" ") == 0 ? sort.Replace(" ", "+") : sort;
            var firstUpper = sort[1].ToString().ToUpper();
            sort = sort.Remove(1, 1);
            sort = sort.Insert(1, firstUpper);
            return sort;
        }
    }
}
