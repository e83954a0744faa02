/*
 * Stores stock-on-hand rows per application in the warehouse database and keeps a cached copy of
 * each application's full list. Reads by Id, by object and location, or by filter go straight to
 * the database. The unfiltered list is served from the cache under a key built from the
 * application Id. Saving writes the row and then drops that application's cached list, so the next
 * full-list read reloads from the database.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.Business.Stock.StockOnHand;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    public class StockOnHandRepository : IStockOnHandRepository
    {
        private const string CachePrefix = "StockOnHand-";
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;

        public StockOnHandRepository(WarehouseDbContext dataContext, ICacheService cacheService)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// The stored row is looked up by Id alone. When none exists, the row is inserted with a
        /// fresh Id, replacing any Id the caller set, and gets creation and modification stamps
        /// from actorId and the local clock.
        /// </summary>
        public virtual async Task<StockOnHand> SaveAsync(Guid applicationId, StockOnHand stockOnHand, Guid actorId)
        {
            var entity = _dbContext.StockOnHands.Find(stockOnHand.Id);
            if (entity == null)
            {
                stockOnHand.Id = Guid.NewGuid();
                stockOnHand.LastModifiedByUserId = actorId;
                stockOnHand.LastModifiedOnDate = DateTime.Now;
                stockOnHand.CreatedByUserId = actorId;
                stockOnHand.CreatedOnDate = DateTime.Now;
                stockOnHand.ApplicationId = applicationId;
                await _dbContext.StockOnHands.AddAsync(stockOnHand);
            }
            else
            {
                stockOnHand.LastModifiedOnDate = DateTime.Now;
                stockOnHand.LastModifiedByUserId = actorId;
                stockOnHand.ApplicationId = applicationId;
                // The tracked copy from Find is detached before Update so the context does not
                // hold two instances with the same key, which EF Core rejects. The passed object
                // is then written as a whole, so its Created fields are kept as given.
                _dbContext.Entry(entity).State = EntityState.Detached;
                _dbContext.StockOnHands.Update(stockOnHand);
            }

            await _dbContext.SaveChangesAsync();
            // Runs after SaveChangesAsync, so the cache is cleared only once the write has
            // succeeded.
            InvalidCache(applicationId);
            return stockOnHand;
        }

        public virtual async Task<IEnumerable<StockOnHand>> ListAllAsync(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);
            // On a cache miss the database query runs, and its list is stored under the
            // application's key until InvalidCache removes it.
            return await _cacheService.GetOrCreate(cacheKey, async () =>
             {
                 return _dbContext.StockOnHands
                                .Where(s => s.ApplicationId.Equals(applicationId))
                                .ToList();
             });
        }

        public virtual async Task<StockOnHand> FindAsync(Guid applicationId, string objectId, Guid locationId)
        {
            return await _dbContext.StockOnHands.FirstOrDefaultAsync(x => x.ApplicationId.Equals(applicationId) && x.ObjectId == objectId && x.LocationId == locationId);
        }

        public virtual async Task<StockOnHand> FindAsync(Guid applicationId, Guid id)
        {
            return await _dbContext.StockOnHands.FirstOrDefaultAsync(x => x.ApplicationId.Equals(applicationId) && x.Id == id);
        }

        /// <summary>
        /// Each supplied filter narrows the query further, and a null filter is skipped. Owner and
        /// ParentPath match as case-insensitive substrings, with Owner searched inside
        /// MetadataContent.
        /// </summary>
        public virtual async Task<List<StockOnHand>> GetFilterAsync(Guid applicationId, StockOnHandQueryModel model)
        {
            var query = _dbContext.StockOnHands
              .Where(s => s.ApplicationId == applicationId);

            if (model.LocationId.HasValue)
            {
                query = query.Where(s => s.LocationId == model.LocationId);
            }

            if (model.Owner != null)
            {
                query = query.Where(s => s.MetadataContent.ToLower().Contains(model.Owner.ToLower()));
            }

            if (model.ProducTmpId.HasValue)
            {
                query = query.Where(s => s.ProductTmpId == model.ProducTmpId);
            }

            if (model.ParentPath != null)
            {
                query = query.Where(s => s.ParentPath.ToLower().Contains(model.ParentPath.ToLower()));
            }

            if (model.ObjecId != null)
            {
                query = query.Where(s => s.ObjectId == model.ObjecId);
            }

            if (model.ListTextSearch != null && model.ListTextSearch.Any())
            {
                // Search terms are OR'd together: a row matches if any term occurs, ignoring case,
                // in its ObjectName, LocationName or MetadataContent. For example, the terms "a"
                // and "b" return rows containing either one.
                var ltspredicate = LinqKit.PredicateBuilder.New<StockOnHand>();
                foreach (var ts in model.ListTextSearch)
                {
                    ltspredicate = ltspredicate.Or(x => x.ObjectName.ToLower().Contains(ts.ToLower())
                                                        || x.LocationName.ToLower().Contains(ts.ToLower())
                                                        || x.MetadataContent.ToLower().Contains(ts.ToLower()));
                }

                query = query.Where(ltspredicate);
            }

            //setup sort collumn
            var sort = QueryUtils.FormatSortInput(model.Sort);

            // Requests page 1 with int.MaxValue as the page size, so every matching row comes back
            // in the requested sort order.
            return (await query.GetPagedAsync(1, int.MaxValue, sort)).Content.ToList();
        }

        public void InvalidCache(Guid applicationId)
        {
            var cachekey = BuildCacheKey(applicationId);
            this._cacheService.Remove(cachekey);
        }

        private string BuildCacheKey(Guid applicationId)
        {
            // Gives one key per application, formed from the prefix, "all-" and the application
            // Id.
            return $"{CachePrefix}all-{applicationId}";
        }
    }
}
