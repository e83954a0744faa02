/*
 * Stores warehouse records per application and serves all reads from one cached list per
 * application. ListAllAsync loads that list untracked through the cache service. Lookup by id,
 * lookup by code and paged listing all filter that list in memory; paging applies a compiled
 * predicate from BuildQuery. Save, delete and bulk delete write through the database context and
 * then drop the cached list with InvalidCache, so the next read reloads it from the database.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.SWarehouse.Business.Stock.StockWarehouse.Models;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockWarehouse
{
    public class StockWarehouseRepository : IStockWarehouseRepository
    {
        /// <summary>
        /// Combined with the application id in BuildCacheKey, so each application has its own
        /// cached list.
        /// </summary>
        private const string CachePrefix = "StockWarehouse-";
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;

        public StockWarehouseRepository(WarehouseDbContext dataContext, ICacheService cacheService)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
        }

        public virtual async Task<IEnumerable<Entities.StockWarehouse>> ListAllAsync(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);
            // GetOrCreate runs the query only when the key is absent, so the first call per
            // application reads the database and later calls reuse the stored list until
            // InvalidCache removes it.
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                // Entities are loaded untracked, so instances taken from the cached list are not
                // attached to this context.
                return await _dbContext.StockWarehouses.AsNoTracking().Where(s => s.ApplicationId.Equals(applicationId)).ToListAsync();
            });
        }

        public virtual async Task<Pagination<Entities.StockWarehouse>> GetAllAsync(Guid applicationId, StockWarehouseQueryModel query)
        {
            var all = await ListAllAsync(applicationId);
            // Missing paging values default to 20 items per page and page 1; the caller's query
            // object is changed in place.
            query.PageSize = query.PageSize.HasValue ? query.PageSize.Value : 20;
            query.CurrentPage = query.CurrentPage.HasValue ? query.CurrentPage.Value : 1;

            var queryFunc = BuildQuery(applicationId, query);
            // Filtering, sorting and paging all run on the in-memory list, not as a database
            // query.
            var filteredResults = all.Where(queryFunc);
            string defaultSort = string.Empty;
            // No sort, or the sort "-LastModifiedOnDate", is replaced by ascending CompleteCode;
            // any other sort string goes through FormatSortInput.
            if (string.IsNullOrWhiteSpace(query.Sort) || query.Sort.Equals("-LastModifiedOnDate"))
            {
                defaultSort = $"+CompleteCode";
            }
            else
            {
                defaultSort = QueryUtils.FormatSortInput(query.Sort);
            }
            return filteredResults.GetPaged(query.CurrentPage.GetValueOrDefault(1), query.PageSize.GetValueOrDefault(20), defaultSort);
        }

        public virtual async Task<Entities.StockWarehouse> FindAsync(Guid applicationId, Guid id)
        {
            // Reads the cached list, so a record saved by another path is seen only after that
            // path clears the cache.
            return (await ListAllAsync(applicationId)).FirstOrDefault(x => x.Id == id);
        }

        public virtual async Task<Entities.StockWarehouse> FindByCodeAsync(Guid applicationId, string code)
        {
            return (await ListAllAsync(applicationId)).FirstOrDefault(x => x.Code == code);
        }


        /// <summary>
        /// Upserts one warehouse: it matches a stored record first by Id, then by Code, updates
        /// that match, or else inserts the given entity. Example: an incoming record with an empty
        /// Id and Code "WH01" gets a new Id, then matches the stored "WH01" by code. That stored
        /// record is updated and returned with its own Id, and the new Id is discarded.
        /// </summary>
        public virtual async Task<Entities.StockWarehouse> SaveAsync(Guid applicationId, Entities.StockWarehouse warehouse, Guid actorId)
        {
            Entities.StockWarehouse curWarehouse = null;
            if (warehouse.Id != Guid.Empty)
            {
                curWarehouse = await FindAsync(applicationId, warehouse.Id);
            }
            else
            {
                warehouse.Id = Guid.NewGuid();
            }

            if (curWarehouse == null && !string.IsNullOrWhiteSpace(warehouse.Code))
            {
                curWarehouse = await FindByCodeAsync(applicationId, warehouse.Code);
            }
            else if (string.IsNullOrEmpty(warehouse.Code))
            {
                // A missing code is derived from the name with Vietnamese diacritics and special
                // characters removed, then cut to 200 characters. This also runs when a record
                // matched by Id arrives without a code.
                var code = GALREVAN.Framework.Common.Utils.RemoveSpecialCharacters(GALREVAN.Framework.Common.Utils.RemoveVietnameseSign(warehouse.Name));
                var maxLenght = 200;
                warehouse.Code = code.Length > maxLenght ? code.Substring(0, maxLenght) : code;
            }
            switch (curWarehouse)
            {
                case null:
                    {
                        if (warehouse.Id == Guid.Empty)
                        {
                            warehouse.Id = Guid.NewGuid();
                        }
                        warehouse.ApplicationId = applicationId;
                        warehouse.CreatedByUserId = actorId;
                        warehouse.LastModifiedByUserId = actorId;
                        //Update System Fields
                        warehouse.CreatedOnDate = DateTime.Now;
                        warehouse.LastModifiedOnDate = DateTime.Now;

                        await _dbContext.StockWarehouses.AddAsync(warehouse);
                        break;
                    }
                default:
                    {
                        // Only the fields listed here are copied onto the stored record; creation
                        // fields and LotStockId keep their stored values.
                        curWarehouse.Type = warehouse.Type;
                        curWarehouse.Code = warehouse.Code;
                        curWarehouse.Name = warehouse.Name;
                        curWarehouse.Address = warehouse.Address;
                        curWarehouse.IsActive = warehouse.IsActive;
                        curWarehouse.PartnerId = warehouse.PartnerId;
                        curWarehouse.PartnerName = warehouse.PartnerName;
                        curWarehouse.ReceptionSteps = warehouse.ReceptionSteps;
                        curWarehouse.DeliverySteps = warehouse.DeliverySteps;
                        curWarehouse.ManufactureToResupply = warehouse.ManufactureToResupply;
                        curWarehouse.ManufactureSteps = warehouse.ManufactureSteps;
                        curWarehouse.BuyToResupply = warehouse.BuyToResupply;
                        curWarehouse.BuyPullId = warehouse.BuyPullId;
                        curWarehouse.CompanyId = warehouse.CompanyId;
                        curWarehouse.ViewLocationId = warehouse.ViewLocationId;
                        curWarehouse.MetadataContentObjs = warehouse.MetadataContentObjs;


                        curWarehouse.ApplicationId = applicationId;
                        curWarehouse.LastModifiedOnDate = DateTime.Now;
                        curWarehouse.LastModifiedByUserId = actorId;
                        // The stored instance came from the untracked cached list, so Update
                        // attaches it and marks all its properties as modified.
                        _dbContext.StockWarehouses.Update(curWarehouse);
                        break;
                    }
            }

            await _dbContext.SaveChangesAsync();
            // The cache is cleared only after SaveChangesAsync completes; if the save throws, this
            // line is not reached.
            InvalidCache(applicationId);
            // Returns the stored record when one was matched, otherwise the inserted entity with
            // its assigned Id and system fields.
            return curWarehouse ?? warehouse;
        }

        public virtual async Task<Entities.StockWarehouse> DeleteAsync(Guid applicationId, Guid id)
        {
            // Reads from the database rather than the cache, so the entity is tracked by this
            // context and can be removed.
            var entity = await _dbContext.StockWarehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (entity == null)
            {
                throw new ArgumentException("StockWarehouseNotFound");
            }
            _dbContext.StockWarehouses.Remove(entity);
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return entity;
        }

        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Removals are only staged inside the loop. If any id is missing, the method throws
            // before SaveChangesAsync, so this call saves none of the batch. An empty array saves
            // nothing and returns true.
            foreach (var id in deleteIds)
            {
                var entity = await _dbContext.StockWarehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
                if (entity == null)
                {
                    throw new ArgumentException("StockWarehouseNotFound");
                }
                _dbContext.StockWarehouses.Remove(entity);
            }
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return true;
        }

        /// <summary>
        /// Public, so other code that changes warehouse rows can force the next read to reload.
        /// </summary>
        public void InvalidCache(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);
            _cacheService.Remove(cacheKey);
        }

        #region Privates

        private string BuildCacheKey(Guid applicationId)
        {
            // Example: prefix "StockWarehouse-" plus "all-" plus the application id gives the
            // single key holding that application's whole list.
            return $"{CachePrefix}all-{applicationId}";
        }

        /// <summary>
        /// Joins every supplied filter with AND, starting from an always-true predicate and the
        /// application id. It compiles the result for use on the in-memory list; any filter left
        /// null or empty is skipped.
        /// </summary>
        private Func<Entities.StockWarehouse, bool> BuildQuery(Guid applicationId, StockWarehouseQueryModel query)
        {
            Expression<Func<Entities.StockWarehouse, bool>> expression = PredicateBuilder.True<Entities.StockWarehouse>();

            expression = expression.And(s => s.ApplicationId == applicationId);

            if (query.ListId != null)
            {
                expression = expression.And(s => query.ListId.Contains(s.Id));
            }

            if (query.ListTextSearch != null && query.ListTextSearch.Any())
            {
                // Terms start from False and are joined with OR. A record passes if any term
                // appears, ignoring case, in its code, name or address; for example, terms "a" and
                // "z" match a warehouse named "Bay".
                Expression<Func<Entities.StockWarehouse, bool>> exTextSearch = PredicateBuilder.False<Entities.StockWarehouse>();
                foreach (var ts in query.ListTextSearch)
                {
                    exTextSearch = exTextSearch.Or(x => x.Code.ToLower().Contains(ts.ToLower()) || (x.Name ?? "").ToLower().Contains(ts.ToLower()) || (x.Address ?? "").ToLower().Contains(ts.ToLower()));
                }
                expression = expression.And(exTextSearch);
            }

            if (!string.IsNullOrEmpty(query.FullTextSearch))
            {
                // The single full-text string searches the same three fields and is joined with
                // AND, so it narrows any list-term match.
                expression = expression.And(x => x.Code.ToLower().Contains(query.FullTextSearch.ToLower()) || (x.Name ?? "").ToLower().Contains(query.FullTextSearch.ToLower()) || (x.Address ?? "").ToLower().Contains(query.FullTextSearch.ToLower()));
            }

            if (query.IsActive.HasValue)
            {
                expression = expression.And(s => s.IsActive == query.IsActive.Value);
            }

            if (query.Type != null)
            {
                // Type must match exactly, including case.
                expression = expression.And(s => s.Type != null && s.Type == query.Type);
            }
            
            return expression.Compile();
        }
        #endregion
    }
}
