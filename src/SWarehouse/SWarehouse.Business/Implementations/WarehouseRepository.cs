/*
 * Reads and writes warehouses for one application at a time through the shared DataContext, and
 * caches lookups by id through ICacheService. Listing applies text, code and manager-name filters,
 * then either a fixed code-then-name order or the caller's sort, before paging. Saving inserts
 * when the id is Guid.Empty and updates otherwise. Saves and deletes drop the warehouse's cache
 * entries so the cached GetAsync rereads the database.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Framework.DB;
using GALREVAN.Framework.Services;
using SWarehouse.Business.Interfaces;
using SWarehouse.Business.ViewModels;
using SWarehouse.DB;
using SWarehouse.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SWarehouse.Business.Implementations
{
    public class WarehouseRepository : IWarehouseRepository
    {
        private const string CachePrefix = "warehouse-";
        private readonly DataContext _dataContext;
        private readonly ICacheService _cacheService;

        public WarehouseRepository(DataContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Pagination<Warehouse>> GetFilterAsync(Guid applicationId, WarehouseQueryModel queryModel)
        {
            queryModel.PageSize = (queryModel.PageSize.HasValue) ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = (queryModel.CurrentPage.HasValue) ? queryModel.CurrentPage.Value : 1;
            // As in the rack listing, null still reaches FormatSortInput, which returns it
            // unchanged.
            if(queryModel.Sort !="")
            {
                queryModel.Sort = FormatSortInput(queryModel.Sort);
            } 

            var query = _dataContext.Warehouses.Where(q => q.ApplicationId == applicationId);

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Count > 0)
            {
                // One Where per term, so every term must appear in the name, location or code.
                foreach(var ts in queryModel.ListTextSearch)
                {
                    query = query.Where(q => q.Name.Contains(ts) || q.Location.Contains(ts) || q.Code.Contains(ts));
                }
            }        

            if (!string.IsNullOrEmpty(queryModel.Code))
            {
                query = query.Where(x => x.Code.Contains(queryModel.Code));
            }

            if (!string.IsNullOrEmpty(queryModel.ManagerName))
            {
                query = query.Where(x => x.ManagerName.Contains(queryModel.ManagerName));
            }
            string sortDefault = string.Empty;
            // FormatSortInput has already capitalised the second character, so
            // "-lastModifiedOnDate" arrives here as "-LastModifiedOnDate". That value and an empty
            // sort both select the fixed order by Code then Name, and GetPagedAsync then gets an
            // empty sort string. Any other sort is passed through.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.Code).ThenBy(x => x.Name);
            }
            else
            {
                sortDefault = queryModel.Sort;
            }
            
            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortDefault);
        }

        public async Task<Warehouse> GetAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(applicationId, id);
            // Cached under "warehouse-{applicationId}-{id}", the key InvalidCache removes after
            // saves and deletes.
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dataContext.Warehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.WarehouseId == id);
            });
        }

        /// <summary>
        /// Looks up by code without the cache, so CheckCodeExist sees a just-saved code at once.
        /// </summary>
        public async Task<Warehouse> GetAsync(Guid applicationId, string code)
        {
            return await _dataContext.Warehouses.Where(x => x.Code == code && x.ApplicationId == applicationId).FirstOrDefaultAsync();
        }

        public async Task<bool> CheckCodeExist(Guid applicationId, string warehouseCode)
        {
            var warehouse = await this.GetAsync(applicationId, warehouseCode);
            if (warehouse != null)
            {
                return true;
            }
            return false;
        }

        public async Task<Warehouse> SaveAsync(Guid applicationId, Warehouse warehouse, Guid actorId)
        {
            // Guid.Empty marks a new warehouse. Any other id is treated as existing and updated as
            // a whole, with ApplicationId set to the caller's application.
            if (warehouse.WarehouseId == Guid.Empty)
            {
                warehouse.WarehouseId = Guid.NewGuid();
                warehouse.ApplicationId = applicationId;
                warehouse.CreatedByUserId = actorId;
                warehouse.CreatedOnDate = DateTime.Now;
                warehouse.LastModifiedOnDate = DateTime.Now;
                await _dataContext.Warehouses.AddAsync(warehouse);
            }
            else
            {
                warehouse.LastModifiedOnDate = DateTime.Now;
                warehouse.LastModifiedByUserId = actorId;
                warehouse.ApplicationId = applicationId;
                _dataContext.Warehouses.Update(warehouse);
            }
            await _dataContext.SaveChangesAsync();
            // The cache is cleared only after the save succeeds; a failed save leaves cached data
            // in place.
            InvalidCache(applicationId, warehouse.WarehouseId);
            return warehouse;
        }

        public async Task<Warehouse> DeleteAsync(Guid applicationId, Guid id)
        {
            // Throws ArgumentException if the id isn't found in this application. The removal is
            // saved before the cache is cleared.
            var Warehouse = await _dataContext.Warehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.WarehouseId == id);
            if (Warehouse == null)
            {
                throw new ArgumentException("WarehouseNotFound");
            }
            _dataContext.Warehouses.Remove(Warehouse);
            await _dataContext.SaveChangesAsync();
            // Invalid cache item
            InvalidCache(applicationId, Warehouse.WarehouseId);
            return Warehouse;
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // A missing id throws before SaveChangesAsync, so none of this call's removals are
            // saved. Cache entries for earlier ids in the list are already dropped by then.
            foreach (var id in deleteIds)
            {
                var Warehouse = await _dataContext.Warehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.WarehouseId == id);
                if (Warehouse == null)
                {
                    throw new ArgumentException("WarehouseNotFound");
                }
                _dataContext.Warehouses.Remove(Warehouse);
                InvalidCache(applicationId, Warehouse.WarehouseId);
            }
            await _dataContext.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Removes the per-warehouse key and the key made of the prefix followed by an asterisk.
        /// </summary>
        private void InvalidCache(Guid applicationId, Guid id)
        {
            // Invalid cache item
            var cacheKey = BuildCacheKey(applicationId, id);
            var cacheMasterKey = BuildCacheMasterKey();
            _cacheService.Remove(cacheKey);
            _cacheService.Remove(cacheMasterKey);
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
        /// Capitalises the character after the sign, e.g. "-code" gives "-Code". A leading space
        /// first turns all spaces into '+'.
        /// </summary>
        private string FormatSortInput(string sort)
        {
            if (string.IsNullOrEmpty(sort) || sort.Length < 2)
                return sort;
            sort = sort.IndexOf(" ") == 0 ? sort.Replace(" ", "+") : sort;
            string UpFirstSort = sort[1].ToString().ToUpper();
            sort = sort.Remove(1, 1);
            sort = sort.Insert(1, UpFirstSort);
            return sort;
        }
    }
}
