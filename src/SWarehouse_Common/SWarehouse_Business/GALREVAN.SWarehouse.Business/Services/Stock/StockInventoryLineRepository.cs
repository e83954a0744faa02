/*
 * Reads stock inventory lines per application through a cache: an application's whole list is
 * loaded once from the database and kept under a key made from the application id. Narrower
 * queries filter that cached list in memory.
 */
using System;
using System.Collections.Generic;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.DB.Repository.Criteria;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using System.Linq;
using GALREVAN.Framework.Utils.Convert;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Services.Stock
{
    public class StockInventoryLineRepository : IStockInventoryLineRepository
    {
        private const string CachePrefix = "StockInventoryLine-";
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;
        public StockInventoryLineRepository(
            WarehouseDbContext dbContext,
            ICacheService cacheService
        )
        {
            _dbContext = dbContext;
            _cacheService = cacheService;
        }
        public virtual async Task<IEnumerable<StockInventoryLine>> ListAllAsync(Guid applicationId)
        {
            var key = BuildCacheKey(applicationId);

            // The factory loads only this application's rows, and AsNoTracking keeps the context
            // from tracking the returned entities.
            return await _cacheService.GetOrCreate(key, async () => await _dbContext.StockInventoryLines.Where(s => s.ApplicationId.Equals(applicationId)).AsNoTracking().ToListAsync());
        }
        public virtual async Task<IEnumerable<StockInventoryLine>> ListAllAsyncByInventoryId(Guid applicationId, Guid inventoryId)
        {
            var data = await ListAllAsync(applicationId);

            // Filters in memory by ReferenceId and yields an empty sequence when no line matches.
            return data.Where(x => x.ReferenceId == inventoryId);
        }
        #region Helpers

        /// <summary>
        /// Passing an application id removes that application's cached list, so the next read
        /// queries the database again.
        /// </summary>
        private void InvalidCache(Guid id)
        {
            var key = BuildCacheKey(id);

            _cacheService.Remove(key);
        }

        private string BuildCacheKey(Guid id)
        {
            return $"{CachePrefix}{id}";
        }

        #endregion

    }
}
