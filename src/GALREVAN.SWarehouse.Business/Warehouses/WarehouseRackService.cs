/*
 * Provides paged search, cached single-rack lookup, and create, update and delete for warehouse
 * racks and their level/number attribute rows, all scoped by application id. Rack codes are built
 * by GenerateCode from the parent warehouse's code plus a zero-padded three-digit sequence, and
 * each attribute code is built from its rack's code. Create, update and delete stage every rack
 * and attribute change on the shared context and commit them with a single SaveChangesAsync.
 * Update and delete also drop the per-rack cache key that GetAsync fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using GALREVAN.SWarehouse.Business.Warehouses;
using GALREVAN.SWarehouse.Models.OldWarehouse;

namespace GALREVAN.SWarehouse.Business.Warehouses
{
    public class WarehouseRackService : IWarehouseRackService
    {
        /// <summary>
        /// Shared by both cache key builders, so a rack's key looks like
        /// "warehouseRack-{applicationId}-{rackId}".
        /// </summary>
        private const string CachePrefix = "warehouseRack-";
        readonly WarehouseDbContext _dataContext;
        readonly ICacheService _cacheService;

        public WarehouseRackService(WarehouseDbContext dataContext,
            ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Pagination<WarehouseRackViewModel>> GetFilterAsync(
            Guid applicationId,
            WarehouseRackQueryModel queryModel)
        {
            // Missing paging values default to page 1 of 20 rows, written back onto the query
            // model so the later .Value reads cannot hit null.
            queryModel.PageSize = queryModel.PageSize.HasValue
                ? queryModel.PageSize.Value
                : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue
                ? queryModel.CurrentPage.Value
                : 1;

            // A null Sort also passes this check, and FormatSortInput returns null or
            // one-character input unchanged.
            if (queryModel.Sort != "")
            {
                queryModel.Sort = FormatSortInput(queryModel.Sort);
            }

            // Level and Number are the highest attribute level and number for the rack, or 0 when
            // it has none. They are computed in the query so the text filters below can match
            // them.
            var query = _dataContext.WarehouseRacks
                .Where(w => w.ApplicationId == applicationId)
                .Select(w => new WarehouseRackViewModel
                {
                    RackId = w.RackId,
                    WarehouseId = w.WarehouseId,
                    WarehouseName = w.WarehouseTbl.Name,
                    WarehouseCode = w.WarehouseTbl.Code,
                    Code = w.Code,
                    Name = w.Name,
                    LastModifiedOnDate = w.LastModifiedOnDate,
                    Status = w.Status,
                    IsActive = w.IsActive,
                    Level = _dataContext.WarehouseRackAttributes.Where(a => a.ApplicationId == applicationId && a.RackId == w.RackId).Max(a => (int?)a.Level) ?? 0,
                    Number = _dataContext.WarehouseRackAttributes.Where(a => a.ApplicationId == applicationId && a.RackId == w.RackId).Max(a => (int?)a.Number) ?? 0,
                });

                    

            // Filter by WarehouseId
            if (queryModel.WarehouseId != null)
            {
                query = query.Where(x => x.WarehouseId == queryModel.WarehouseId);
            }

            // Filter by Code
            if (!string.IsNullOrEmpty(queryModel.Code))
            {
                // The search term is lower-cased before Contains, while the stored Code is
                // compared as is.
                query = query.Where(x => x.Code.Contains(queryModel.Code.ToLower()));
            }

            // Filter text search
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {                
                // Each term adds another Where, so a row must match every term. Within one term,
                // any field may match. Level and Number must equal the term exactly, so "3"
                // matches a rack whose highest level is 3, but "03" does not.
                foreach (var ts in queryModel.ListTextSearch)
                {
                    query = query.Where(q => q.Name.Contains(ts)
                        || q.WarehouseCode.Contains(ts)
                        || q.Code.Contains(ts)
                        || q.Level.ToString() == ts
                        || q.Number.ToString() == ts
                        );
                }
            }

            var pagination = await query.GetPagedAsync(
                queryModel.CurrentPage.Value,
                queryModel.PageSize.Value,
                queryModel.Sort);

            // This loop runs one attribute query and one package query per rack on the returned
            // page only. With the default size of 20, that is up to 40 extra round trips.
            foreach (var item in pagination.Content)
            {
                var attributes = await _dataContext.WarehouseRackAttributes
                    .Where(q => q.ApplicationId == applicationId && q.RackId == item.RackId)
                    .ToListAsync();

                // Racks without attribute rows keep the 0 values from the projection.
                if (attributes.Any() && attributes.Count > 0)
                {
                    item.Number = attributes.Select(x => x.Number).Max();
                    item.Level = attributes.Select(x => x.Level).Max();
                }

                // A rack counts as having a package when any PackageRacks row references its
                // RackId.
                var packageRack = await _dataContext.PackageRacks.Where(x => x.RackId == item.RackId).FirstOrDefaultAsync();
                if(packageRack != null)
                {
                    item.HasPackage = true;
                }
                else
                {
                    item.HasPackage = false;
                }
                
            }

            return pagination;
        }

        public async Task<WarehouseRack> GetAsync(Guid applicationId,Guid id)
        {
            // GetAsync reads through the cache under the same key that InvalidCache removes, so a
            // rack is re-read from the database after an update or delete.
            var cacheKey = this.BuildCacheKey(applicationId, id);
            return await _cacheService.GetOrCreate(cacheKey, async () => await _dataContext.WarehouseRacks
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.RackId == id));
        }

        public async Task<List<WarehouseRackAttribute>> GetListAttributesByRackIdAsync(Guid applicationId,Guid rackId)
        {

            // Attributes come back ordered by their Code string, so text ordering applies: for
            // example, "R.10-1" sorts before "R.2-1".
            return await _dataContext.WarehouseRackAttributes
                .Where(x => x.ApplicationId == applicationId && x.RackId == rackId)
                .OrderBy(x=>x.Code)
                .ToListAsync();
        }

        public async Task<WarehouseRackAttribute> GetAttributeByRackIdAsync(Guid applicationId, Guid rackId,int level,int number)
        {

            return await _dataContext.WarehouseRackAttributes
                .Where(x => x.ApplicationId == applicationId && x.RackId == rackId && x.Level == level && x.Number == number)
                .FirstOrDefaultAsync();
        }

        public async Task<WarehouseRack> CreateAsync(Guid userId, 
            Guid applicationId,
            WarehouseRack rack,
            List <WarehouseRackAttribute> warehouseRackAttributes)
        {
            // GenerateCode runs before the rack is added, so the rack's own code is not counted
            // when finding the next sequence number. It throws if the warehouse is not in this
            // application.
            rack.Code = GenerateCode(rack.WarehouseId, applicationId);

            rack.RackId = Guid.NewGuid();
            rack.ApplicationId = applicationId;
            rack.CreatedByUserId = userId;
            rack.CreatedOnDate = DateTime.Now;
            rack.LastModifiedOnDate = DateTime.Now;
            await _dataContext.WarehouseRacks.AddAsync(rack);

            foreach (var item in warehouseRackAttributes)
            {
                item.RackAttributeId = Guid.NewGuid();
                item.RackAttributeId = Guid.Empty;
                item.RackId = rack.RackId;
                // Attribute codes append level and number to the rack code. For example, rack
                // "WH1.008" with level 2 and number 3 gives "WH1.008.2-3".
                item.Code = rack.Code + "."+ item.Level.ToString() + "-" + item.Number.ToString();
                item.ApplicationId = applicationId;
                item.CreatedByUserId = userId;
                item.CreatedOnDate = DateTime.Now;
                item.LastModifiedOnDate = DateTime.Now;
                await _dataContext.WarehouseRackAttributes.AddAsync(item);
            }

            // The rack and all its attributes are committed together, so a failure leaves none of
            // them saved.
            await _dataContext.SaveChangesAsync();

            return rack;
        }

        public async Task<WarehouseRack> UpdateAsync(Guid userId, 
            Guid applicationId,
            Guid id,
            Guid warehouseIdOld,
            WarehouseRack rack,
            List<WarehouseRackAttribute> warehouseRackAttributes)
        {
            // The existence check uses rack.RackId and the application id, and it throws before
            // any change is staged.
            var exists = await _dataContext.WarehouseRacks
                .AnyAsync(x => x.ApplicationId == applicationId && x.RackId == rack.RackId);
            if (!exists)
            {
                throw new ArgumentException("WarehouseRackNotFound");
            }

            rack.ApplicationId = applicationId;

            // The code is regenerated only when the rack moves to another warehouse, which gives
            // it the next sequence number there. Otherwise, the incoming rack.Code is kept.
            if(warehouseIdOld != rack.WarehouseId)
            {
                rack.Code = GenerateCode(rack.WarehouseId, applicationId);
            }

            rack.LastModifiedByUserId = userId;
            rack.LastModifiedOnDate = DateTime.Now;

            _dataContext.WarehouseRacks.UpdateRange(rack);

            // Attributes are replaced wholesale. Every stored row for the rack is marked for
            // removal, and the supplied list is inserted with fresh ids. Both happen in the same
            // save.
            var attributes = _dataContext.WarehouseRackAttributes
                        .Where(x => x.ApplicationId == applicationId && x.RackId == rack.RackId);
                    _dataContext.WarehouseRackAttributes.RemoveRange(attributes);

            foreach (var item in warehouseRackAttributes)
            {
            
                item.RackAttributeId = Guid.NewGuid();
                item.RackId = rack.RackId;
                // Attribute codes are rebuilt from the current rack code, so they follow a
                // regenerated rack code.
                item.Code = rack.Code + "."+ item.Level.ToString() + "-" + item.Number.ToString();
                item.ApplicationId = applicationId;
                item.LastModifiedByUserId = userId;
                item.LastModifiedOnDate = DateTime.Now;
                await _dataContext.WarehouseRackAttributes.AddAsync(item);
                
            }

            // The cache entries are removed before the save, so a failing save still leaves the
            // cache cleared.
            InvalidCache(applicationId, rack.RackId);
            await _dataContext.SaveChangesAsync();

            return rack;
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Removals are only staged inside the loop. An unknown id throws before
            // SaveChangesAsync, so nothing from this call is committed. An empty array commits
            // nothing and still returns true.
            foreach (var id in deleteIds)
            {
                var warehouseRack = await _dataContext.WarehouseRacks
                    .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.RackId == id);

                if (warehouseRack == null)
                {
                    throw new ArgumentException("WarehouseRackNotFound");
                }

                var attributes = _dataContext.WarehouseRackAttributes
                    .Where(x => x.ApplicationId == applicationId && x.RackId == warehouseRack.RackId);
                // Attribute rows are staged for removal together with their rack in the same save.
                _dataContext.WarehouseRackAttributes.RemoveRange(attributes);

                _dataContext.WarehouseRacks.Remove(warehouseRack);
                InvalidCache(applicationId, warehouseRack.RackId);
 
            }

            await _dataContext.SaveChangesAsync();

            return true;
        }

        private void InvalidCache(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(applicationId, id);
            // Besides the per-rack key, the key "warehouseRack-*" is also removed.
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

        private string FormatSortInput(string sort)
        {
            // Strings shorter than two characters are returned unchanged, since index 1 is read
            // below.
            if (string.IsNullOrEmpty(sort) || sort.Length < 2)
                return sort;
            // A leading space is turned into "+". Replace also changes every other space in the
            // string.
            sort = (sort.IndexOf(" ") == 0) ? sort.Replace(" ", "+") : sort;

            // The character after the first, which is treated as a direction prefix, is
            // upper-cased. For example, "-name" becomes "-Name", and " name" becomes "+Name".
            var sortChar = sort[1].ToString().ToUpper();
            sort = sort.Remove(1, 1);
            sort = sort.Insert(1, sortChar);

            return sort;
        }


        private string GenerateCode(Guid warehouseId, Guid applicationId)
        {
            var warehouse = _dataContext.Warehouses.FirstOrDefault(x => x.WarehouseId == warehouseId && x.ApplicationId == applicationId);
            if (warehouse == null)
            {
                throw new ArgumentException("WarehouseRackNotFound");
            }

            string code = "";
            // Only the last three characters of each existing rack code in this warehouse are
            // fetched and parsed as the sequence number. int.Parse throws a FormatException if any
            // of them are not digits.
            var warehouseCodes = _dataContext.WarehouseRacks
                .Where(x => x.WarehouseId == warehouseId && x.ApplicationId == applicationId).Select(x => x.Code.Substring(x.Code.Length - 3))
                .ToList();
            if (warehouseCodes.Count == 0)
            {
                // The first rack in a warehouse with code "WH1" gets "WH1.001".
                return warehouse.Code+ ".001";
            }
            else
            {
                
                // The next code is the highest existing number plus one, not the first unused one.
                // For example, codes ending in 001 and 007 give 8, which is padded to "008".
                var lastCode = warehouseCodes.Select(int.Parse).Max();
                var nextCode = lastCode + 1;

                if (nextCode < 10) code = "00" + nextCode.ToString();
                if (nextCode >= 10 && nextCode < 100) code = "0" + nextCode.ToString();
                // From 100 upward, no padding is added, so 100 gives "100".
                if (nextCode >= 100) code = nextCode.ToString();

                return warehouse.Code + "." + code;
            }

        }
    }
}
