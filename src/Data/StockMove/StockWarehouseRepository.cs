/*
 * Reads and writes warehouse records one application at a time and keeps each application's full
 * list in a cache. Reads load that cached list and filter, search and page it in memory, so the
 * query predicate is compiled to a delegate instead of being sent to the database. Each write
 * saves through the database context and then drops that application's cache entry, so the next
 * read reloads the list from the database.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Framework.Services;
using GALREVAN.SWarehouse.Business;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    public class StockWarehouseRepository : IStockWarehouseRepository
    {
        private const string CachePrefix = "StockWarehouse-";
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;

        public StockWarehouseRepository(WarehouseDbContext dataContext, ICacheService cacheService)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// The page defaults to 1 and the page size to 20 when they are not given. Filtering runs
        /// over the cached list of this application's warehouses.
        /// </summary>
        public virtual async Task<Pagination<Entities.StockWarehouse>> GetFilterAsync(Guid applicationId, StockWarehouseQueryModel model)
        {
            var stockWarehouses = await ListAllAsync(applicationId);
            var query = BuildQuery(applicationId, model);
            string sortInput = QueryUtils.FormatSortInput(model.Sort);
            return stockWarehouses.Where(query)
                                  .GetPaged(model.CurrentPage ?? 1, model.PageSize ?? 20, sortInput);
        }

        public virtual async Task<IEnumerable<Entities.StockWarehouse>> ListAllAsync(Guid applicationId)
        {
            string cacheKey = BuildCacheKey(applicationId);
            // On a cache miss the factory loads every warehouse of the application from the
            // database. Because the key is built from the application id, each application's list
            // is cached separately.
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dbContext.StockWarehouses
                    .Where(s => s.ApplicationId.Equals(applicationId)).ToListAsync();
            });
        }

        public virtual async Task<Entities.StockWarehouse> FindAsync(Guid applicationId, Guid id)
        {
            var stockWarehouses = await ListAllAsync(applicationId);
            return stockWarehouses.FirstOrDefault(x => x.Id == id);
        }

        public virtual async Task<Entities.StockWarehouse> SaveAsync(Guid applicationId, Entities.StockWarehouse stockWarehouse, Guid actorId)
        {
            // An empty Id marks a new record, which gets a fresh Id and creation stamps. Otherwise
            // only the modification stamps are set and the entity is updated. In both branches
            // ApplicationId is overwritten with the given one.
            if (stockWarehouse.Id == Guid.Empty)
            {
                stockWarehouse.Id = Guid.NewGuid();
                stockWarehouse.ApplicationId = applicationId;
                stockWarehouse.CreatedByUserId = actorId;
                stockWarehouse.CreatedOnDate = DateTime.Now;
                stockWarehouse.LastModifiedOnDate = DateTime.Now;
                await _dbContext.StockWarehouses.AddAsync(stockWarehouse);
            }
            else
            {
                stockWarehouse.LastModifiedOnDate = DateTime.Now;
                stockWarehouse.LastModifiedByUserId = actorId;
                stockWarehouse.ApplicationId = applicationId;
                _dbContext.StockWarehouses.Update(stockWarehouse);
            }
            await _dbContext.SaveChangesAsync();
            // Clears the cached list so that later reads include this change.
            InvalidCache(applicationId);
            return stockWarehouse;
        }

        public virtual async Task<Entities.StockWarehouse> DeleteAsync(Guid applicationId, Guid id)
        {
            // Reads the database directly instead of the cache and matches the application as well
            // as the id, so an id from another application is treated as not found.
            var stockWarehouse = await _dbContext.StockWarehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (stockWarehouse == null)
                throw new ArgumentException("StockWarehouseNotFound");
            _dbContext.StockWarehouses.Remove(stockWarehouse);
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return stockWarehouse;
        }

        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Removals are only staged until SaveChangesAsync. If any id is missing, the exception
            // is thrown before anything has been saved by this call.
            foreach (Guid id in deleteIds)
            {
                var stockWarehouse = await _dbContext.StockWarehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
                if (stockWarehouse == null)
                    throw new ArgumentException("StockWarehouseNotFound");
                _dbContext.StockWarehouses.Remove(stockWarehouse);
            }
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return true;
        }
        public void InvalidCache(Guid applicationId)
        {
            string cacheKey = BuildCacheKey(applicationId);
            _cacheService.Remove(cacheKey);
        }
        private string BuildCacheKey(Guid applicationId)
        {
            return $"{CachePrefix}all-{applicationId}";
        }
        private Func<Entities.StockWarehouse, bool> BuildQuery(Guid applicationId, StockWarehouseQueryModel q)
        {
            var query = PredicateBuilder.True<Entities.StockWarehouse>();
            // Only active warehouses of the given application pass, whatever else the query asks
            // for.
            query = query.And(s => s.ApplicationId == applicationId && s.Active);
            if (q.ListId != null)
            {
                query = query.And(s => q.ListId.Contains(s.Id));
            }
            // Starting from False makes the terms combine with OR: a warehouse passes if its Code,
            // Name or PartnerName contains any one term, ignoring case. For example, with the
            // terms "ab" and "cd", a Name of "XCD" passes. A null PartnerName counts as an empty
            // string.
            if (q.ListTextSearch != null && q.ListTextSearch.Count > 0)
            {
                var queryWarehouseText = PredicateBuilder.False<Entities.StockWarehouse>();
                foreach (string ts in q.ListTextSearch)
                {
                    queryWarehouseText = queryWarehouseText.Or(x => 
                    x.Code.ToLower().Contains(ts.ToLower())
                    || x.Name.ToLower().Contains(ts.ToLower())
                    || (x.PartnerName ?? "").ToLower().Contains(ts.ToLower())
                    );
                }
                query = query.And(queryWarehouseText);
            }
            // Unlike the term list, the full-text string is ANDed as one single term and checked
            // against the same three fields.
            if(!string.IsNullOrEmpty(q.FullTextSearch))
            {
                query = query.And(x => x.Code.ToLower().Contains(q.FullTextSearch.ToLower())
                    || x.Name.ToLower().Contains(q.FullTextSearch.ToLower())
                    || (x.PartnerName ?? "").ToLower().Contains(q.FullTextSearch.ToLower())
                    );
            }

            return query.Compile();
        }
    }
}
