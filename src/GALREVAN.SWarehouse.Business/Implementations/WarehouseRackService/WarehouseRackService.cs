/*
 * Manages warehouse racks and their attribute rows (one per level and number position) through an
 * Entity Framework context, with a cache service holding single-rack lookups. Create and update
 * derive the rack code from the warehouse code plus a three-digit sequence, then build each
 * attribute code from that rack code, so the rack code must be set before its attributes are
 * written. Update and delete replace or remove the attribute rows along with the rack and clear
 * its cache keys, and each method commits its changes with one SaveChangesAsync at the end.
 * Listing projects racks to view models, then filters and pages them, then adds attribute maxima
 * and a package flag to each item on the page.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;

namespace GALREVAN.SWarehouse.Business.Implementations
{
    public class WarehouseRackService : IWarehouseRackService
    {
        /// <summary>
        /// Shared start of every cache key built below, whether scoped by application or by rack id
        /// alone.
        /// </summary>
        private const string CachePrefix = "warehouseRack-";
        private readonly WarehouseDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public WarehouseRackService(WarehouseDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Mutates the passed query model: paging defaults and the sort text are written back into
        /// it before the query is built.
        /// </summary>
        public async Task<Pagination<WarehouseRackViewModel>> GetFilterAsync(Guid applicationId, WarehouseRackQueryModel queryModel)
        {
            // Missing paging values fall back to page 1 with 20 rows, so the Value reads passed to
            // GetPagedAsync below cannot be null.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            if (!string.IsNullOrEmpty(queryModel.Sort))
            {
                queryModel.Sort = FormatSortInput(queryModel.Sort);
            }
            // Level and Number are the highest attribute Level and Number for the rack, or 0 when
            // it has no attribute rows, so they can be filtered and sorted in the database.
            var query = _dataContext.WarehouseRacks.Where(w => w.ApplicationId == applicationId)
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
            if (queryModel.WarehouseId.HasValue)
            {
                query = query.Where(x => x.WarehouseId == queryModel.WarehouseId);
            }
            if (!string.IsNullOrEmpty(queryModel.Code))
            {
                // The search value is lower-cased before the match, while the stored Code is not.
                query = query.Where(x => x.Code.Contains(queryModel.Code.ToLower()));
            }
            // Each search term adds its own Where, so a row must match every term; a term matches
            // on a Name, WarehouseCode or Code substring, or on the exact text of Level or Number
            // (for example "3" matches Level 3 but not Level 13).
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                foreach (var textSearch in queryModel.ListTextSearch)
                {
                    query = query.Where(q => q.Name.Contains(textSearch) ||
                                            q.WarehouseCode.Contains(textSearch) ||
                                            q.Code.Contains(textSearch) ||
                                            q.Level.ToString() == textSearch ||
                                            q.Number.ToString() == textSearch);
                }
            }
            // Filters and sort are applied before paging, so only the requested page is loaded.
            var result = await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, queryModel.Sort);
            // Runs two extra queries for each item on the page, to recompute the attribute maxima
            // and to check for any package on the rack.
            foreach (var item in result.Content)
            {
                var attribute = await _dataContext.WarehouseRackAttributes
                                .Where(q => q.ApplicationId == applicationId && q.RackId == item.RackId)
                                .ToListAsync();
                if (attribute.Any() && attribute.Count > 0)
                {
                    item.Number = attribute.Select(x => x.Number).Max();
                    item.Level = attribute.Select(x => x.Level).Max();
                }
                // HasPackage is true when at least one PackageRack row refers to this rack.
                var package = await _dataContext.PackageRacks.Where(x => x.RackId == item.RackId).FirstOrDefaultAsync();
                if(package != null)
                {
                    item.HasPackage = true;
                }
                else
                {
                    item.HasPackage = false;
                }
            }
            return result;
        }
        /// <summary>
        /// The cache key combines application and rack id, and the factory runs only when the cache
        /// service has no entry for it; a rack outside the application yields null.
        /// </summary>
        public async Task<WarehouseRack> GetAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(applicationId, id);
            var cachedEntry = await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                var entry = await _dataContext.WarehouseRacks.Where(x => x.ApplicationId == applicationId).FirstOrDefaultAsync(x => x.RackId == id);
                return entry;
            });
            return cachedEntry;
        }

        /// <summary>
        /// Attributes come back sorted by their code, for example "WH.001.1-1" before "WH.001.1-2".
        /// </summary>
        public async Task<List<WarehouseRackAttribute>> GetListAttributesByRackIdAsync(Guid applicationId, Guid rackId)
        {
            return await _dataContext.WarehouseRackAttributes.Where(x => x.ApplicationId == applicationId && x.RackId == rackId).OrderBy(x => x.Code).ToListAsync();
        }

        /// <summary>
        /// Looks up the single attribute at one level and number position, or returns null when
        /// there is none.
        /// </summary>
        public async Task<WarehouseRackAttribute> GetAttributeByRackIdAsync(Guid applicationId, Guid rackId, int level, int number)
        {
            return await _dataContext.WarehouseRackAttributes.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.RackId == rackId && x.Level == level && x.Number == number);
        }

        /// <summary>
        /// The rack and all its attributes are added to the context first and saved together by the
        /// single SaveChangesAsync at the end.
        /// </summary>
        public async Task<WarehouseRack> CreateAsync(Guid userId, Guid applicationId, WarehouseRack rack, List<WarehouseRackAttribute> warehouseRackAttributes)
        {
            // Throws ArgumentException before anything is added when the warehouse does not exist
            // in this application.
            rack.Code = GenerateCode(rack.WarehouseId, applicationId);

            rack.RackId = Guid.NewGuid();
            rack.ApplicationId = applicationId;
            rack.CreatedByUserId = userId;
            rack.CreatedOnDate = DateTime.Now;
            rack.LastModifiedOnDate = DateTime.Now;
            await _dataContext.WarehouseRacks.AddAsync(rack);

            foreach (var attribute in warehouseRackAttributes)
            {
                attribute.RackAttributeId = Guid.NewGuid();
                attribute.RackAttributeId = new Guid();
                attribute.RackId = rack.RackId;
                // Attribute codes combine rack code, level and number, so level 2, number 5 on
                // rack "WH.003" gives "WH.003.2-5".
                attribute.Code = rack.Code + "." + attribute.Level + "-" + attribute.Number;
                attribute.ApplicationId = applicationId;
                attribute.CreatedByUserId = userId;
                attribute.CreatedOnDate = DateTime.Now;
                attribute.LastModifiedOnDate = DateTime.Now;
                await _dataContext.WarehouseRackAttributes.AddAsync(attribute);
            };
            await _dataContext.SaveChangesAsync();
            return rack;
        }

        /// <summary>
        /// The rack is matched by rack.RackId; the id argument is not read here.
        /// </summary>
        public async Task<WarehouseRack> UpdateAsync(Guid userId, Guid applicationId, Guid id, Guid warehouseIdOld, WarehouseRack rack, List<WarehouseRackAttribute> warehouseRackAttributes)
        {
            // Reads only the stored warehouse id, cast to nullable so that a missing rack gives
            // null rather than an empty Guid.
            var currentWarehouseId = await _dataContext.WarehouseRacks
                                .Where(x => x.ApplicationId == applicationId && x.RackId == rack.RackId)
                                .Select(x => (Guid?)x.WarehouseId)
                                .FirstOrDefaultAsync();
            if (currentWarehouseId == null)
            {
                throw new ArgumentException("WarehouseRackNotFound");
            }
            rack.ApplicationId = applicationId;
            // A new code is generated when the warehouse differs from either the caller's old
            // value or the stored value; otherwise the incoming rack.Code is kept.
            if (warehouseIdOld != rack.WarehouseId || currentWarehouseId != rack.WarehouseId)
            {
                rack.Code = GenerateCode(rack.WarehouseId, applicationId);
            }
            rack.LastModifiedByUserId = userId;
            rack.LastModifiedOnDate = DateTime.Now;
            // Update attaches the passed entity and marks all of its properties modified, so any
            // field the caller leaves unset is saved as such.
            _dataContext.WarehouseRacks.UpdateRange(rack);

            // All existing attributes are removed and the given list is added again with new ids,
            // so the attribute codes pick up a regenerated rack code.
            var rackAttributes = _dataContext.WarehouseRackAttributes.Where(x => x.ApplicationId == applicationId && x.RackId == rack.RackId);
            _dataContext.WarehouseRackAttributes.RemoveRange(rackAttributes);

            foreach (var attribute in warehouseRackAttributes)
            {
                attribute.RackAttributeId = Guid.NewGuid();
                attribute.RackId = rack.RackId;
                attribute.Code = rack.Code + "." + attribute.Level + "-" + attribute.Number;
                attribute.ApplicationId = applicationId;
                attribute.LastModifiedByUserId = userId;
                attribute.LastModifiedOnDate = DateTime.Now;
                await _dataContext.WarehouseRackAttributes.AddAsync(attribute);
            };
            InvalidCache(applicationId, rack.RackId);
            await _dataContext.SaveChangesAsync();
            return rack;
        }

        /// <summary>
        /// Each id must exist in the application; the first missing id throws before
        /// SaveChangesAsync, so no deletion in the call is saved.
        /// </summary>
        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            foreach (var id in deleteIds)
            {
                var warehouseRack = await _dataContext.WarehouseRacks.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.RackId == id);
                if (warehouseRack == null)
                {
                    throw new ArgumentException("WarehouseRackNotFound");
                }

                // attributes
                var rackAttributes = _dataContext.WarehouseRackAttributes.Where(x => x.ApplicationId == applicationId && x.RackId == warehouseRack.RackId);
                _dataContext.WarehouseRackAttributes.RemoveRange(rackAttributes);

                // rack
                _dataContext.WarehouseRacks.Remove(warehouseRack);
                // Attributes and rack are only marked for removal here; the cache entries are
                // cleared at once, before the commit.
                InvalidCache(applicationId, warehouseRack.RackId);
            }
            await _dataContext.SaveChangesAsync();
            return true;
        }
        /// <summary>
        /// Removes the key built from the rack id alone and the key built by BuildCacheMasterKey.
        /// </summary>
        private void InvalidCache(Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            var cacheMasterKey = BuildCacheMasterKey();
            _cacheService.Remove(cacheKey);
            _cacheService.Remove(cacheMasterKey);
        }
        /// <summary>
        /// Clears the application-scoped key read by GetAsync, then the other two keys.
        /// </summary>
        private void InvalidCache(Guid applicationId, Guid id)
        {
            _cacheService.Remove(BuildCacheKey(applicationId, id));
            InvalidCache(id);
        }
        private string BuildCacheKey(Guid id)
        {
            return $"{CachePrefix}{id}";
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
        /// A leading space turns every space into "+", then the second character is upper-cased, so
        /// " name" becomes "+Name" and "-code" becomes "-Code"; input shorter than two characters
        /// is returned unchanged.
        /// </summary>
        private string FormatSortInput(string sort)
        {
            if (string.IsNullOrEmpty(sort) || sort.Length < 2)
                return sort;
            sort = (sort.IndexOf(" ") == 0) ? sort.Replace(" ", "+") : sort;

            var subSortFormat = sort[1].ToString().ToUpper();
            sort = sort.Remove(1, 1);
            sort = sort.Insert(1, subSortFormat);

            return sort;
        }

        /// <summary>
        /// Produces "&lt;warehouse code&gt;.&lt;sequence&gt;" where the sequence is one more than
        /// the highest numeric suffix among the warehouse's racks.
        /// </summary>
        private string GenerateCode(Guid warehouseId, Guid applicationId)
        {
            var warehouse = _dataContext.Warehouses.FirstOrDefault(x => x.WarehouseId == warehouseId && x.ApplicationId == applicationId);
            if(warehouse == null)
            {
                throw new ArgumentException("WarehouseRackNotFound");
            }

            var strCode = "";
            // Only the last three characters of each existing code are read, so "WH.012"
            // contributes "012".
            var codes = _dataContext.WarehouseRacks.Where(x => x.WarehouseId == warehouseId && x.ApplicationId == applicationId).Select(x => x.Code.Substring(x.Code.Length - 3)).ToList();

            // The first rack of a warehouse gets sequence 001.
            if (codes.Count == 0)
            {
                return warehouse.Code + ".001";
            }
            // int.Parse throws a FormatException if any suffix is not numeric; for suffixes "001"
            // and "007" the next value is 8.
            var maxCode = codes.Select(int.Parse).Max() + 1;
            // Values below 10 get two leading zeros, so 8 becomes "008", and values from 10 to 99
            // get one, so 42 becomes "042".
            if (maxCode < 10)
            {
                strCode = "00" + maxCode.ToString();
            }
            if (10 <= maxCode && maxCode < 100)
            {
                strCode = "0" + maxCode.ToString();
            }
            // From 100 upward the number is written without padding, so 100 gives "WH.100".
            if (maxCode >= 100)
            {
                strCode = maxCode.ToString();
            }
            return warehouse.Code + "." + strCode;
        }
    }
}
