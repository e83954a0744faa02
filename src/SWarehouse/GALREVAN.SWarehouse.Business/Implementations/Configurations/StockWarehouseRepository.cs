/*
 * Manages stock warehouses for each application, with reads served from a cached list of all
 * warehouses in that application. ListAllAsync loads the list from the database on a cache miss.
 * Paging, lookup by id and lookup by code all filter that list in memory. SaveAsync, DeleteAsync
 * and DeleteManyAsync write through WarehouseDbContext and then call InvalidCache, so the next
 * read reloads from the database. BuildCacheKey supplies the single key that ties reads and
 * invalidation together.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.SWarehouse.Business.Interfaces;

namespace GALREVAN.SWarehouse.Business.Implementations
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

        public virtual async Task<IEnumerable<StockWarehouse>> ListAllAsync(Guid applicationId)
        {
            // The key has the form "StockWarehouse-all-" followed by the application id, so each
            // application has one cache entry.
            var cacheKey = BuildCacheKey(applicationId);
            // The factory runs only on a cache miss. AsNoTracking keeps the cached entities
            // detached from this context.
            return await _cacheService.GetOrCreate(cacheKey, async () =>
                await _dbContext.StockWarehouses.AsNoTracking()
                    .Where(s => s.ApplicationId.Equals(applicationId))
                    .ToListAsync());
        }

        public virtual async Task<Pagination<StockWarehouse>> GetAllAsync(Guid applicationId, StockWarehouseQueryModel query)
        {
            var items = await ListAllAsync(applicationId);
            // Missing paging values default to page 1 with 20 items, both here and again at the
            // GetPaged call.
            query.PageSize = query.PageSize ?? 20;
            query.CurrentPage = query.CurrentPage ?? 1;
            var where = BuildQuery(applicationId, query);
            // The compiled predicate is applied to the in-memory cached list, not translated to
            // SQL.
            var results = items.Where(where);
            string orderBy = string.Empty;
            // No sort, or the sort "-LastModifiedOnDate", is replaced with ascending CompleteCode.
            // Any other value is passed through FormatSortInput.
            if (string.IsNullOrWhiteSpace(query.Sort) || query.Sort.Equals("-LastModifiedOnDate"))
            {
                orderBy = "+CompleteCode";
            }
            else
            {
                orderBy = QueryUtils.FormatSortInput(query.Sort);
            }

            return results.GetPaged(query.CurrentPage ?? 1, query.PageSize ?? 20, orderBy);
        }

        public virtual async Task<StockWarehouse> FindAsync(Guid applicationId, Guid id)
        {
            var list = await ListAllAsync(applicationId);
            // Looks up the cached list, so the entity returned is not tracked by the context.
            return list.FirstOrDefault(x => x.Id == id);
        }
        public virtual async Task<StockWarehouse> FindByCodeAsync(Guid applicationId, string code)
        {
            var list = await ListAllAsync(applicationId);
            return list.FirstOrDefault(x => x.Code == code);
        }
        /// <summary>
        /// Acts as an upsert. A non-empty Id is first looked up. If none is found and a Code is
        /// given, an existing warehouse with that code is updated instead of a duplicate being
        /// added. Example: Id empty, Code "WH1", and a stored warehouse has code "WH1": that stored
        /// row is updated, and the new Guid given to the input is dropped.
        /// </summary>
        public virtual async Task<StockWarehouse> SaveAsync(Guid applicationId, StockWarehouse warehouse, Guid actorId)
        {
            StockWarehouse result = null;
            if (warehouse.Id != Guid.Empty)
            {
                result = await FindAsync(applicationId, warehouse.Id);
            }else
            {
                warehouse.Id = Guid.NewGuid();
            }
            if (result == null && !string.IsNullOrWhiteSpace(warehouse.Code))
            {
                result = await FindByCodeAsync(applicationId, warehouse.Code);
            }
            else if (string.IsNullOrEmpty(warehouse.Code))
            {
                // With no code, one is made from the Name with Vietnamese diacritics and special
                // characters removed, then cut to 200 characters.
                var code = Utils.RemoveSpecialCharacters(Utils.RemoveVietnameseSign(warehouse.Name));
                var codeMaxLength = 200;
                warehouse.Code = code.Length > codeMaxLength ? code.Substring(0, codeMaxLength) : code;
            }
            if (result == null)
            {
                if (warehouse.Id == Guid.Empty)
                {
                    warehouse.Id = Guid.NewGuid();
                }
                warehouse.ApplicationId = applicationId;
                warehouse.CreatedByUserId = actorId;
                warehouse.LastModifiedByUserId = actorId;
                warehouse.CreatedOnDate = DateTime.Now;
                warehouse.LastModifiedOnDate = DateTime.Now;
                await _dbContext.StockWarehouses.AddAsync(warehouse);
            }
            else
            {
                // The stored row's own Id and creation audit fields are kept, and the listed
                // business fields are copied over. Because the cached entity is untracked, Update
                // attaches it and marks it modified.
                result.Type = warehouse.Type;
                result.Code = warehouse.Code;
                result.Name = warehouse.Name;
                result.Address = warehouse.Address;
                result.IsActive = warehouse.IsActive;
                result.PartnerId = warehouse.PartnerId;
                result.PartnerName = warehouse.PartnerName;
                result.ReceptionSteps = warehouse.ReceptionSteps;
                result.DeliverySteps = warehouse.DeliverySteps;
                result.ManufactureToResupply = warehouse.ManufactureToResupply;
                result.ManufactureSteps = warehouse.ManufactureSteps;
                result.BuyToResupply = warehouse.BuyToResupply;
                result.BuyPullId = warehouse.BuyPullId;
                result.CompanyId = warehouse.CompanyId;
                result.ViewLocationId = warehouse.ViewLocationId;
                result.MetadataContentObjs = warehouse.MetadataContentObjs;
                result.ApplicationId = applicationId;
                result.LastModifiedOnDate = DateTime.Now;
                result.LastModifiedByUserId = actorId;
                _dbContext.StockWarehouses.Update(result);
            }
            await _dbContext.SaveChangesAsync();
            // The cache is invalidated only after a successful commit. If the commit fails, this
            // line is not reached and the cached list is left as it is.
            InvalidCache(applicationId);
            // Returns the updated existing entity, or the newly added input entity.
            return result ?? warehouse;
        }


        public virtual async Task<StockWarehouse> DeleteAsync(Guid applicationId, Guid id)
        {
            // Reads the database directly rather than the cache, so the entity is tracked and can
            // be removed.
            var result = await _dbContext.StockWarehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (result == null)
            {
                // A missing warehouse raises ArgumentException with the message
                // "StockWarehouseNotFound".
                throw new ArgumentException("StockWarehouseNotFound");
            }
            _dbContext.StockWarehouses.Remove(result);
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return result;
        }

        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Each id is checked in turn. The first one not found throws before SaveChangesAsync,
            // so this call commits nothing and does not invalidate the cache.
            foreach (var id in deleteIds)
            {
                var result = await _dbContext.StockWarehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
                if (result == null)
                {
                    throw new ArgumentException("StockWarehouseNotFound");
                }
                _dbContext.StockWarehouses.Remove(result);
            }
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return true;
        }

        public void InvalidCache(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);
            _cacheService.Remove(cacheKey);
        }

        private string BuildCacheKey(Guid applicationId)
        {
            return $"{CachePrefix}all-{applicationId}";
        }
        /// <summary>
        /// Builds one predicate that ANDs the application filter with each supplied criterion, then
        /// compiles it for the in-memory list. A null ListId is skipped, but an empty ListId
        /// matches nothing.
        /// </summary>
        private Func<StockWarehouse, bool> BuildQuery(Guid applicationId, StockWarehouseQueryModel query)
        {
            var predicate = PredicateBuilder.True<StockWarehouse>();
            predicate = predicate.And(s => s.ApplicationId == applicationId);
            if (query.ListId != null)
            {
                predicate = predicate.And(s => query.ListId.Contains(s.Id));
            }
            if (query.ListTextSearch != null && query.ListTextSearch.Any())
            {
                // Starts from false and ORs one clause per term, so a row matches if any term
                // appears, case-insensitively, in its Code, Name or Address.
                var predicateInner = PredicateBuilder.False<StockWarehouse>();
                foreach (var ts in query.ListTextSearch)
                {
                    predicateInner = predicateInner.Or(x => (!string.IsNullOrEmpty(x.Code) && x.Code.ToLower().Contains(ts.ToLower()))
                                                            || (!string.IsNullOrEmpty(x.Name) && x.Name.ToLower().Contains(ts.ToLower()))
                                                            || (!string.IsNullOrEmpty(x.Address) && x.Address.ToLower().Contains(ts.ToLower()))
                                                            );
                }

                predicate = predicate.And(predicateInner);
            }


            if (!string.IsNullOrEmpty(query.FullTextSearch))
            {
                predicate = predicate.And(x => (!string.IsNullOrEmpty(x.Code) && x.Code.ToLower().Contains(query.FullTextSearch.ToLower()))
                                            || (!string.IsNullOrEmpty(x.Name) && x.Name.ToLower().Contains(query.FullTextSearch.ToLower()))
                                            || (!string.IsNullOrEmpty(x.Address) && x.Address.ToLower().Contains(query.FullTextSearch.ToLower()))
                                             );
            }
            if (query.IsActive.HasValue)
            {
                predicate = predicate.And(s => s.IsActive == query.IsActive.Value);
            }
            if (query.Type != null)
            {
                // Rows with a null Type never match a Type filter.
                predicate = predicate.And(s => s.Type != null && s.Type == query.Type);
            }
            return predicate.Compile();
        }
    }
}
