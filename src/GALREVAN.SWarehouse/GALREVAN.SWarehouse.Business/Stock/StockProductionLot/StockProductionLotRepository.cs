/*
 * Reads, saves and deletes production lot rows in the warehouse database context, and scopes every
 * lookup to one application id. Save chooses between insert and update by looking up the row's
 * primary key and then checking which application owns it. The two delete paths commit first and
 * then remove a per-application cache entry. The service layer passes its calls straight to these
 * methods.
 */
#region Using Directives

using LinqKit;

using Microsoft.EntityFrameworkCore;

using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.DB;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Cache;
using GALREVAN.SWarehouse.Business.Stock.StockProductionLot.Models;

#endregion

namespace GALREVAN.SWarehouse.Business.Stock.StockProductionLot
{
    public class StockProductionLotRepository : IStockProductionLotRepository
    {

        /// <summary>
        /// BuildCacheKey joins this prefix with "all-" and the application id to form the only
        /// cache key this repository removes.
        /// </summary>
        private const string CachePrefix = "StockProductionLot-";
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;

        public StockProductionLotRepository(WarehouseDbContext dataContext, ICacheService cacheService)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
        }

        public virtual async Task<Entities.StockProductionLot> FindAsync(Guid applicationId, Guid id)
        {
            // Returns null when no row matches both ids, so an id owned by another application is
            // treated as missing.
            var res = _dbContext.StockProductionLots.Where(s => s.ApplicationId == applicationId && s.Id == id).FirstOrDefault();
            return res;
        }
        public virtual async Task<IEnumerable<Entities.StockProductionLot>> GetFilterAsync(Guid applicationId, StockProductionLotQueryModel model)
        {
            // Loads every lot of the application into one list at once, with no paging.
            var query = _dbContext.StockProductionLots.Where(s => s.ApplicationId == applicationId);
            return query.ToList();
        }

        public virtual async Task<Entities.StockProductionLot> SaveAsync(Guid applicationId, Entities.StockProductionLot model, Guid actorId)
        {
            // Find looks up by primary key alone and checks already tracked entities before
            // querying; the application check follows separately.
            var exist = _dbContext.StockProductionLots.Find(model.Id);
            // A missing id, or an id owned by another application, leads to an insert under a
            // fresh id, so the other application's row is left untouched and the caller's id is
            // replaced.
            if (exist == null || exist.ApplicationId != applicationId)
            {
                model.Id = Guid.NewGuid();
                model.ApplicationId = applicationId;
                model.CreatedByUserId = actorId;
                model.CreatedOnDate = DateTime.Now;
                model.LastModifiedOnDate = DateTime.Now;
                _dbContext.StockProductionLots.Add(model);
            }
            else
            {
                model.LastModifiedOnDate = DateTime.Now;
                model.LastModifiedByUserId = actorId;
                model.ApplicationId = applicationId;
                // Creation fields come from the stored row, so values sent in model cannot change
                // them.
                model.CreatedByUserId = exist.CreatedByUserId;
                model.CreatedOnDate = exist.CreatedOnDate;

                // Detaching the loaded instance lets Update attach model under the same key; with
                // both instances tracked, the context would reject the second one.
                _dbContext.Entry(exist).State = EntityState.Detached;
                _dbContext.StockProductionLots.Update(model);
            }
            await _dbContext.SaveChangesAsync();
            return model;
        }

        public virtual async Task<Entities.StockProductionLot> DeleteAsync(Guid applicationId, Guid id)
        {
            var exist = await _dbContext.StockProductionLots
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (exist == null)
            {
                // Also thrown for an id that exists under a different application.
                throw new ArgumentException("StockProductionLotNotFound");
            }

            _dbContext.StockProductionLots.Remove(exist);
            await _dbContext.SaveChangesAsync();
            // Runs only after the commit succeeds; if SaveChangesAsync throws, the cache entry
            // stays.
            InvalidCache(applicationId);
            return exist;
        }

        public virtual async Task<IEnumerable<Entities.StockProductionLot>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Ids with no match in this application are skipped silently, so the result holds only
            // the removed rows; for example, three ids with one unknown give two rows.
            var exists = await _dbContext.StockProductionLots
                .Where(x => x.ApplicationId == applicationId && deleteIds.Contains(x.Id))
                .ToListAsync();
            _dbContext.StockProductionLots.RemoveRange(exists);
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return exists;
        }

        public void InvalidCache(Guid applicationId)
        {
            var key = BuildCacheKey(applicationId);
            _cacheService.Remove(key);
        }

        private string BuildCacheKey(Guid applicationId)
        {
            return $"{CachePrefix}all-{applicationId}";
        }



    }
}
