/*
 * Stores warehouses for each application in the database and serves reads from a cached list of
 * that application's warehouses. All read methods go through ListAllAsync, which loads the
 * application's rows under a per-application cache key, and then look up, filter and page that
 * list in memory. Writes go through the DbContext and commit with SaveChangesAsync, and only then
 * drop the cached list so the next read reloads it. BuildQuery turns a query model into one
 * predicate by AND-ing one clause for each filter that is set.
 */
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using GALREVAN.Framework.Common;
using System.Linq.Expressions;
using GALREVAN.Framework.Business;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SWarehouse.Business.Implementations
{
    public class WarehouseRepository : IWarehouseRepository
    {

        #region fields

        /// <summary>
        /// Combined in BuildCacheKey into keys of the form "warehouse-all-{applicationId}", so each
        /// application has its own cache entry.
        /// </summary>
        private const string CachePrefix = "warehouse-";
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;

        #endregion
        #region ctor

        public WarehouseRepository(WarehouseDbContext dataContext,
            ICacheService cacheService)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
        }

        #endregion

        #region methods

        /// <summary>
        /// Scoping to the application comes from the cached list rather than the predicate; paging
        /// defaults to page 1 with 20 items when the model leaves them null.
        /// </summary>
        public virtual async Task<Pagination<Warehouse>> GetAllAsync(Guid applicationId, WarehouseQueryModel q)
        {
            var data = await ListAllAsync(applicationId);
            var query = BuildQuery(applicationId, q);

            var sort = QueryUtils.FormatSortInput(q.Sort);


            // The data is an in-memory list, so AsQueryable runs the predicate as LINQ to Objects:
            // ToLower, Contains and the ?? fallbacks run as ordinary C# over every cached
            // warehouse.
            var query2 = data.AsQueryable().Where(query);
            var result = query2.GetPaged(q.CurrentPage ?? 1, q.PageSize ?? 20, sort);
            return result;
        }

        public virtual async Task<IEnumerable<Warehouse>> ListAllAsync(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);

            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                // The factory loads only this application's rows, so one cached list never mixes
                // applications.
                return await _dbContext.Warehouses.Where(s => s.ApplicationId.Equals(applicationId)).ToListAsync();
            });
        }

        public virtual async Task<Warehouse> FindAsync(Guid applicationId, Guid id)
        {
            var data = await ListAllAsync(applicationId);
            // Returns null when no cached warehouse has this id.
            return data.FirstOrDefault(x => x.WarehouseId == id);
        }

        public virtual async Task<Warehouse> FindAsync(Guid applicationId, string code)
        {
            var data = await ListAllAsync(applicationId);
            // String == is an ordinal, case-sensitive comparison, so "a1" does not find a
            // warehouse whose code is "A1".
            return data.FirstOrDefault(x => x.Code == code);
        }

        /// <summary>
        /// Returns true when the code is taken by some other warehouse. Example: code "A1" belongs
        /// to warehouse X; passing X gives false (a record keeping its own code), passing Y gives
        /// true, and passing null or Guid.Empty (a record not yet saved) gives true.
        /// </summary>
        public virtual async Task<bool> IsCodeExist(Guid applicationId, string warehouseCode, Guid? warehouseId)
        {
            var data = await FindAsync(applicationId, warehouseCode);
            if (data == null) { return false; }
            if (!warehouseId.HasValue) { return true; } // warehouseId null => one record => code exist
            if (warehouseId.HasValue && warehouseId.Value == Guid.Empty) { return true; }
            return data.WarehouseId != warehouseId;
        }

        public virtual async Task<Warehouse> SaveAsync(Guid applicationId, Warehouse warehouse, Guid actorId)
        {
            // An empty id marks a new record: the id and the creation audit fields are set here
            // before insertion.
            if (warehouse.WarehouseId == Guid.Empty)
            {
                warehouse.WarehouseId = Guid.NewGuid();
                warehouse.ApplicationId = applicationId;
                warehouse.CreatedByUserId = actorId;
                warehouse.CreatedOnDate = DateTime.Now;
                warehouse.LastModifiedOnDate = DateTime.Now;

                await _dbContext.Warehouses.AddAsync(warehouse);
            }
            else
            {
                // Update marks every property as modified, so creation fields are written with
                // whatever values the passed entity holds.
                warehouse.LastModifiedOnDate = DateTime.Now;
                warehouse.LastModifiedByUserId = actorId;
                warehouse.ApplicationId = applicationId;

                _dbContext.Warehouses.Update(warehouse);
            }

            await _dbContext.SaveChangesAsync();

            // Invalidated only after a successful commit; if SaveChangesAsync throws, the cached
            // list is left as it was.
            InvalidCache(applicationId);

            return warehouse;
        }

        public virtual async Task<Warehouse> DeleteAsync(Guid applicationId, Guid id)
        {
            // Reads from the database, not the cache, and matches on both application and id, so
            // an id from another application counts as not found.
            var warehouse = await _dbContext.Warehouses
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.WarehouseId == id);

            if (warehouse == null)
            {
                throw new ArgumentException("WarehouseNotFound");
            }

            _dbContext.Warehouses.Remove(warehouse);
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);

            return warehouse;
        }

        /// <summary>
        /// Each id is looked up one at a time; a missing id throws before SaveChangesAsync, so this
        /// call commits none of the removals. An empty array commits nothing, invalidates the cache
        /// and returns true.
        /// </summary>
        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            foreach (var id in deleteIds)
            {
                var warehouse = await _dbContext.Warehouses
                    .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.WarehouseId == id);

                if (warehouse == null)
                {
                    throw new ArgumentException("WarehouseNotFound");
                }

                _dbContext.Warehouses.Remove(warehouse);
            }
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return true;
        }

        /// <summary>
        /// Public so that other code can force the next ListAllAsync to reload from the database.
        /// </summary>
        public void InvalidCache(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);
            _cacheService.Remove(cacheKey);
        }

        private string BuildCacheKey(Guid applicationId)
        {
            return $"{CachePrefix}all-{applicationId}";
        }

        #endregion methods

        #region utils

        private Expression<Func<Warehouse, bool>> BuildQuery(Guid applicationId, WarehouseQueryModel q)
        {
            // Starts from an always-true predicate so that each filter narrows it with And; with
            // no filters set, every warehouse matches.
            var query = PredicateBuilder.True<Warehouse>();

            if (!String.IsNullOrEmpty(q.Code))
            {
                query = query.And(x => x.Code == q.Code);
            }

            if (!String.IsNullOrEmpty(q.Name))
            {
                query = query.And(x => x.Name == q.Name);
            }

            if (q.Id.HasValue)
            {
                query = query.And(x => x.WarehouseId == q.Id);
            }

            if (q.ListId != null)
            {
                query = query.And(x => q.ListId.Contains(x.WarehouseId));
            }

            if (q.ListTextSearch != null && q.ListTextSearch.Any())
            {
                // Starts from an always-false predicate so that the Or calls build an "any term
                // matches" group. Example: terms ["north", "B2"] keep a warehouse whose Name
                // contains "North" or whose Code contains "b2", ignoring case, across Code, Name
                // and Location.
                Expression<Func<Warehouse, bool>> queryTextSearch = PredicateBuilder.False<Warehouse>();
                foreach (var ts in q.ListTextSearch)
                {
                    queryTextSearch = queryTextSearch.Or(x => x.Code.ToLower().Contains(ts.ToLower())
                       || x.Name.ToLower().Contains(ts.ToLower())
                       || (x.Location ?? "").ToLower().Contains(ts.ToLower()));
                }
                query = query.And(queryTextSearch);
            }

            if (!String.IsNullOrEmpty(q.FullTextSearch))
            {
                query = query.And(x => x.Code.ToLower().Contains(q.FullTextSearch.ToLower())
                       || x.Name.ToLower().Contains(q.FullTextSearch.ToLower())
                       || (x.Location ?? "").ToLower().Contains(q.FullTextSearch.ToLower()));
            }

            if (q.IsActive.HasValue)
            {
                query = query.And(x => x.IsActive.Equals(q.IsActive.Value));
            }

            if (q.Type.HasValue)
            {
                // && binds tighter than ||, so a warehouse matches if its type name equals the
                // enum name, or if its type value equals the enum's integer value.
                query = query.And(x => x.WarehouseTypeName != null && x.WarehouseTypeName.Equals(q.Type.ToString())
                      || (x.WarehouseTypeValue != null && x.WarehouseTypeValue.Equals((int)q.Type)));
            }

            if (!String.IsNullOrEmpty(q.Code))
            {
                query = query.And(x => x.Code.Contains(q.Code));
            }

            if (q.WarehouseIds != null && q.WarehouseIds.Count() > 0)
            {
                query = query.And(x => q.WarehouseIds.Contains(x.WarehouseId));
            }

            if (q.ACLFilters != null && q.ACLFilters.Count() > 0)
            {
                Expression<Func<Warehouse, bool>> queryIn = PredicateBuilder.False<Warehouse>();
                foreach (var aclFilter in q.ACLFilters)
                {
                    // A null ACL is treated as an empty string; a warehouse matches when its ACL
                    // text contains at least one of the filter strings.
                    queryIn = queryIn.Or(x => (x.ACL ?? "").Contains(aclFilter));
                }
                query = query.And(queryIn);
            }

            if (q.ManagerId.HasValue)
            {
                query = query.And(x => x.ManagerId.Equals(q.ManagerId.Value));
            }

            if (!String.IsNullOrEmpty(q.ManagerName))
            {
                // Substring match on ManagerName, case-sensitive, with a null name treated as
                // empty.
                query = query.And(x => (x.ManagerName ?? "").Contains(q.ManagerName));
            }

            return query;
        }

        #endregion
    }
}
