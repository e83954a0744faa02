/*
 * Manages warehouse racks and their level/number positions for one application at a time. It reads
 * and writes through the shared DataContext and caches single-rack lookups through ICacheService.
 * Listing projects racks into view models, filters and pages them, then adds each page item's
 * highest level and number and whether any package sits on it. Creating and updating give the rack
 * a code made of the warehouse code plus a three-digit sequence, then give each supplied position
 * a code built from that rack code. Writes are saved in one SaveChangesAsync per call, and updates
 * and deletes drop the rack's cache entries.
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
    public class WarehouseRackService : IWarehouseRackService
    {
        /// <summary>
        /// Prefix of every cache key this service builds in BuildCacheKey and BuildCacheMasterKey.
        /// </summary>
        private const string CachePrefix = "warehouseRack-";
        private readonly DataContext _dataContext;
        private readonly ICacheService _cacheService;

        public WarehouseRackService(DataContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Pagination<WarehouseRackViewModel>> GetFilterAsync(Guid applicationId, WarehouseRackQueryModel queryModel)
        {
            // Missing paging values default to page 1 of 20 rows. They are written back so the
            // later .Value reads passed to GetPagedAsync can't meet null.
            queryModel.PageSize = (queryModel.PageSize.HasValue) ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = (queryModel.CurrentPage.HasValue) ? queryModel.CurrentPage.Value : 1;
            // Only a literal empty string skips formatting. Null still reaches FormatSortInput,
            // which returns it unchanged.
            if (queryModel.Sort != "") {
                queryModel.Sort = FormatSortInput(queryModel.Sort);
            }
            // Level and Number are the highest position level and number recorded for the rack, or
            // 0 when it has none. They are computed by correlated subqueries inside the projection
            // so the text search below can filter on them.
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
                    Number = _dataContext.WarehouseRackAttributes.Where(a => a.ApplicationId == applicationId && a.RackId == w.RackId).Max(a => (int?)a.Number) ?? 0
                });

            if (queryModel.WarehouseId.HasValue)
            {
                query = query.Where(x => x.WarehouseId == queryModel.WarehouseId);
            }
            if (!string.IsNullOrEmpty(queryModel.Code))
            {
                query = query.Where(x => x.Code.Contains(queryModel.Code.ToLower()));
            }
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Count > 0)
            {
                // Each search term adds another Where, so a row must match every term. Within one
                // term, a match in name, warehouse code or rack code counts, and so does an exact
                // match on the level or number text. Example: terms "A" and "3" keep only racks
                // that match "A" somewhere and also match "3".
                foreach (var ts in queryModel.ListTextSearch)
                {
                    query = query.Where(q => q.Name.Contains(ts) || q.WarehouseCode.Contains(ts) || q.Code.Contains(ts) || q.Level.ToString() == ts || q.Number.ToString() == ts);
                }
            }
            // Filtering and paging run in the database, so only the requested page is loaded. The
            // loop below then runs two more queries for each item on that page.
            var result = await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, queryModel.Sort);
            // Cập nhật giá trị số Tầng/Kệ và trạng thái Có/Không hàng hóa trong giá trị Vị trí kệ
            foreach (var item in result.Content)
            {
                // Reloads the rack's positions and sets Number and Level from their maxima. When
                // the rack has no positions, the projected 0 values stay.
                var levels = await _dataContext.WarehouseRackAttributes.Where(q => q.ApplicationId == applicationId && q.RackId == item.RackId).ToListAsync();
                if (levels.Any() && levels.Count > 0)
                {
                    item.Number = levels.Select(x => x.Number).Max();
                    item.Level = levels.Select(x => x.Level).Max();
                }
                // Any PackageRacks row pointing at this rack marks it as holding goods; only
                // existence matters, not how many rows there are.
                var packageLocation = await _dataContext.PackageRacks.Where(x => x.RackId == item.RackId).FirstOrDefaultAsync();
                if (packageLocation != null)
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

        public async Task<WarehouseRack> GetAsync(Guid applicationId, Guid id)
        {
            // The key is "warehouseRack-{applicationId}-{id}", the same key InvalidCache removes,
            // so updates and deletes send the next read back to the database.
            var cacheKey = BuildCacheKey(applicationId, id);
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dataContext.WarehouseRacks.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.RackId == id);
            });
        }

        public async Task<System.Collections.Generic.List<WarehouseRackAttribute>> GetListAttributesByRackIdAsync(Guid applicationId, Guid rackId)
        {
           // Ordering is by the position code text (rackCode.level-number), not by numeric level.
           // For example, "WH.001.10-1" sorts before "WH.001.2-1".
           return await _dataContext.WarehouseRackAttributes.Where(x => x.ApplicationId == applicationId && x.RackId == rackId).OrderBy(x => x.Code).ToListAsync();
        }

        public async Task<WarehouseRackAttribute> GetAttributeByRackIdAsync(Guid applicationId, Guid rackId, int level, int number)
        {
            // Finds one position by its exact level and number and returns null when the rack has
            // nothing at that spot.
            return await _dataContext.WarehouseRackAttributes.FirstOrDefaultAsync(x =>
                x.ApplicationId == applicationId && x.RackId == rackId && x.Level == level && x.Number == number);
        }

        public async Task<WarehouseRack> CreateAsync(Guid userId, Guid applicationId, WarehouseRack rack, System.Collections.Generic.List<WarehouseRackAttribute> warehouseRackAttributes)
        {
            // The code is generated before the rack is added, so the sequence counts only racks
            // already stored in that warehouse. GenerateCode throws ArgumentException if the
            // warehouse isn't found for this application.
            rack.Code = GenerateCode(rack.WarehouseId, applicationId);
            rack.RackId = Guid.NewGuid();
            rack.ApplicationId = applicationId;
            rack.CreatedByUserId = userId;
            rack.CreatedOnDate = DateTime.Now;
            rack.LastModifiedOnDate = DateTime.Now;
            await _dataContext.WarehouseRacks.AddAsync(rack);
                foreach (var item in  warehouseRackAttributes)
                {
                    item.RackAttributeId = Guid.NewGuid();
                    item.RackAttributeId = new Guid();
                    item.RackId = rack.RackId;
                    // The position code joins rack code, level and number. Example: rack WH.008
                    // with level 2 and number 5 gives "WH.008.2-5".
                    item.Code = rack.Code + '.' + item.Level + '-' + item.Number;
                    item.ApplicationId = applicationId;
                    item.CreatedByUserId = userId;
                    item.CreatedOnDate = DateTime.Now;
                    item.LastModifiedOnDate = DateTime.Now;
                    await _dataContext.WarehouseRackAttributes.AddAsync(item);
                }
            // The rack and all its positions are written by this one SaveChangesAsync call.
            await _dataContext.SaveChangesAsync();
            return rack;
        }

        public async Task<WarehouseRack> UpdateAsync(Guid userId, Guid applicationId, Guid id, Guid warehouseIdOld, WarehouseRack rack, System.Collections.Generic.List<WarehouseRackAttribute> warehouseRackAttributes)
        {
            // Tạo mã khi thay đổi kho hàng
            if (warehouseIdOld != rack.WarehouseId)
            {
                // Only a change of warehouse renumbers the rack. GenerateCode runs while the
                // stored row still belongs to the old warehouse, so this rack isn't counted in the
                // new warehouse's sequence.
                rack.Code = GenerateCode(rack.WarehouseId, applicationId);
            }
            // Lưu thông tin vào dãy kệ
            rack.LastModifiedByUserId = userId;
            rack.LastModifiedOnDate = DateTime.Now;
            // Marks the whole rack entity as modified, so every column is written from the passed
            // object.
            _dataContext.WarehouseRacks.UpdateRange(rack);
            // Tìm tất cả vị trí thuộc dãy kệ để xóa
            var locations = _dataContext.WarehouseRackAttributes.Where(x => x.ApplicationId == applicationId && x.RackId == rack.RackId);
            // Xóa tất cả vị trí thuộc dãy kệ
            _dataContext.WarehouseRackAttributes.RemoveRange(locations);
            // Tạo lại vị trí mới trong dãy kệ
            foreach (var item in warehouseRackAttributes)
            {
                // Positions are replaced as a whole: the old rows are removed above, and the
                // supplied list is re-added with fresh ids and codes rebuilt from the possibly new
                // rack code. Callers must therefore pass every position the rack should keep.
                item.RackAttributeId = Guid.NewGuid();
                item.RackId = rack.RackId;
                item.Code = rack.Code + '.' + item.Level + '-' + item.Number;
                item.ApplicationId = applicationId;
                item.LastModifiedByUserId = userId;
                item.LastModifiedOnDate = DateTime.Now;
                await _dataContext.WarehouseRackAttributes.AddAsync(item);
            }
            // Cache entries are dropped before the save. If SaveChangesAsync throws, the next
            // GetAsync simply rereads the unchanged row.
            InvalidCache(applicationId, rack.RackId);
            await _dataContext.SaveChangesAsync();
            return rack;
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // A missing id throws before SaveChangesAsync, so none of this call's removals are
            // saved. Cache entries for racks earlier in the list have already been dropped by
            // then.
            foreach (var id in deleteIds)
            {
                var rack = await _dataContext.WarehouseRacks.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.RackId == id);
                if (rack == null)
                {
                    throw new ArgumentException("WarehouseRackNotFound");
                }

                var locations = _dataContext.WarehouseRackAttributes.Where(x => x.ApplicationId == applicationId && x.RackId == rack.RackId);

                // The rack's positions are removed together with the rack, in the same final save.
                _dataContext.WarehouseRackAttributes.RemoveRange(locations);
                _dataContext.WarehouseRacks.Remove(rack);
                InvalidCache(applicationId, rack.RackId);
            }
                                   
            await _dataContext.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Removes both the per-rack key and the key made of the prefix followed by an asterisk.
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
        /// Expects a sign character followed by a property name and capitalises the property's
        /// first letter. A leading space makes every space become '+', so a '+' that arrived as a
        /// space is restored. Examples: "-name" gives "-Name" and " code" gives "+Code". Strings
        /// shorter than two characters are returned unchanged.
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
		
        /// <summary>
        /// Builds "{warehouseCode}.{NNN}", where NNN is one more than the highest three-character
        /// suffix among that warehouse's racks. Example: rack codes WH.001 and WH.007 give suffixes
        /// 1 and 7, so the next code is WH.008.
        /// </summary>
        private string GenerateCode(Guid warehouseId, Guid applicationId)
        {
            // Tìm mã kho
            var warehouse = _dataContext.Warehouses.FirstOrDefault(x=>x.WarehouseId == warehouseId && x.ApplicationId == applicationId);
            if (warehouse == null)
            {
                throw new ArgumentException("WarehouseRackNotFound");
            }       
            // Chuỗi số thứ tự
            string contentLastedLocationCode = "";
            // Lấy mã cuối cùng nhất của vị trí và mã vị trí cuối cùng nhất
            var listLastCodeString = _dataContext.WarehouseRacks.Where(x => x.WarehouseId == warehouseId && x.ApplicationId == applicationId).Select(x => x.Code.Substring(x.Code.Length - 3)).ToList();
            // Nếu dữ liệu chưa có trong bảng
            if (listLastCodeString.Count == 0)
            {
                // With no racks in the warehouse yet, the sequence starts at 001.
                return warehouse.Code + '.' + 1.ToString("000");
            }
            // int.Parse expects every stored suffix to consist of digits.
            int listLastCodeNumber = listLastCodeString.Select(int.Parse).Max() + 1;
            // Tạo đuôi tương ứng với tổng số dãy kệ
            if (listLastCodeNumber < 10)
            {
                // Pads to three digits: 8 becomes "008", 42 becomes "042", and 100 or more is used
                // as is.
                contentLastedLocationCode = "00" + listLastCodeNumber;
            }
            if (10 <= listLastCodeNumber && listLastCodeNumber < 100)
            {
                contentLastedLocationCode = "0" + listLastCodeNumber;
            }
            if (listLastCodeNumber >= 100)
            {
                contentLastedLocationCode = listLastCodeNumber.ToString();
            }
            return warehouse.Code + '.' + contentLastedLocationCode;
        }
    }
}
