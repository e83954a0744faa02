/*
 * Serves warehouse records scoped to one application id, with reads served from a per-application
 * list and writes going straight to the Entity Framework context. ListAllAsync is the single read
 * source: it asks the cache service for the list under a per-application key, with a factory that
 * loads that application's rows from the database. GetAllAsync, both FindAsync overloads and
 * IsCodeExist all filter that in-memory list instead of querying the database. Save and delete
 * paths call SaveChangesAsync and then InvalidCache, so the next read rebuilds the list with the
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using GALREVAN.SWarehouse.Models.OldWarehouse;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SWarehouse.Business.Warehouses
{
    public class WarehouseRepository : IWarehouseRepository
    {
        private const string CachePrefix = "warehouse-";
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;

        public WarehouseRepository(
            WarehouseDbContext dataContext,
            ICacheService cacheService)
        {

            _dbContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Filtering, sorting and paging all run in memory over the cached list via AsQueryable,
        /// with page 1 and size 20 used when the query leaves them null.
        /// </summary>
        public virtual async Task<Pagination<Warehouse>> GetAllAsync(Guid applicationId, WarehouseQueryModel q)
        {
            var all = (await ListAllAsync(applicationId));
            var filter = BuildQuery(applicationId, q);
            string sort = QueryUtils.FormatSortInput(q.Sort);
            var qc = all.AsQueryable();
            return qc.Where(filter).GetPaged(q.CurrentPage ?? 1, q.PageSize ?? 20, sort);
        }

        public virtual async Task<IEnumerable<Warehouse>> ListAllAsync(Guid applicationId)
        {

            string cacheKey = BuildCacheKey(applicationId);
            // The factory filters by ApplicationId in the database, so each cached list holds only
            // one application's warehouses.
            return await _cacheService.GetOrCreate(cacheKey, async () => await _dbContext.Warehouses.Where(s => s.ApplicationId.Equals(applicationId)).ToListAsync());
        }

        public virtual async Task<Warehouse> FindAsync(Guid applicationId, Guid id)
        {
            return (await ListAllAsync(applicationId)).FirstOrDefault(x => x.WarehouseId == id);
        }

        public virtual async Task<Warehouse> FindAsync(Guid applicationId, string code)
        {
            return (await ListAllAsync(applicationId)).FirstOrDefault(x => x.Code == code);
        }

        /// <summary>
        /// Returns true when the code is taken by a warehouse other than the one being edited; for
        /// example, if code "A" belongs to warehouse X, passing X gives false, while passing
        /// another id, null or Guid.Empty gives true, so new records treat any existing use as a
        /// clash.
        /// </summary>
        public virtual async Task<bool> IsCodeExist(Guid applicationId, string warehouseCode, Guid? warehouseId)
        {
            var item = await FindAsync(applicationId, warehouseCode);
            return item != null && (warehouseId == null || (warehouseId != null && warehouseId == Guid.Empty) || item.WarehouseId != warehouseId.GetValueOrDefault());
        }
        public virtual async Task<Warehouse> SaveAsync(Guid applicationId, Warehouse warehouse, Guid actorId)
        {

            // An empty WarehouseId marks a new record: it gets a fresh id, creator and creation
            // time, while an update records the modifier instead; both branches force
            // ApplicationId to the caller's value.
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
                warehouse.LastModifiedOnDate = DateTime.Now;
                warehouse.LastModifiedByUserId = actorId;
                warehouse.ApplicationId = applicationId;
                _dbContext.Warehouses.Update(warehouse);
            }
            await _dbContext.SaveChangesAsync();
            // Runs only after the save succeeds, so a failed save leaves the cached list
            // untouched.
            InvalidCache(applicationId);
            return warehouse;
        }

        public virtual async Task<Warehouse> DeleteAsync(Guid applicationId, Guid id)
        {
            // Looks up the row in the database, not the cached list, and requires it to belong to
            // the given application.
            var item = await _dbContext.Warehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.WarehouseId == id);
            if (item == null)
            {
                throw new ArgumentException("WarehouseNotFound");
            }
            _dbContext.Warehouses.Remove(item);
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return item;

        }

        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Every id is looked up before anything is committed; one unknown id throws, and
            // because SaveChangesAsync comes after the loop, none of the deletions from that call
            // are saved.
            foreach (var id in deleteIds)
            {
                var item = await _dbContext.Warehouses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.WarehouseId == id);
                if (item == null)
                {
                    throw new ArgumentException("WarehouseNotFound");
                }
                _dbContext.Warehouses.Remove(item);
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

        #region Private
        /// <summary>
        /// Builds keys such as "warehouse-all-" followed by the application id, one per
        /// application.
        /// </summary>
        private string BuildCacheKey(Guid applicationId)
        {
            return $"{CachePrefix}all-{applicationId}";
        }
        #endregion

        #region Private
        /// <summary>
        /// Starts from an always-true predicate and ANDs one condition for each query field that is
        /// set, so an empty query matches every warehouse.
        /// </summary>
        private Expression<Func<Warehouse, bool>> BuildQuery(Guid applicationId, WarehouseQueryModel q)
        {
            var filter = PredicateBuilder.True<Warehouse>();

            if (!string.IsNullOrEmpty(q.Code))
            {
                filter = filter.And(s => s.Code == q.Code);
            }
            if (!string.IsNullOrEmpty(q.Name))
            {
                filter = filter.And(s => s.Name == q.Name);
            }

            if (q.Id.HasValue)
            {
                filter = filter.And(s => s.WarehouseId == q.Id);
            }

            // A non-null but empty ListId matches nothing, since Contains on an empty list is
            // never true.
            if (q.ListId != null)
            {
                filter = filter.And(s => q.ListId.Contains(s.WarehouseId));
            }

            // Terms are ORed onto an always-false seed, so a warehouse passes if any one term
            // appears in its code, name or location; the Any check keeps an empty list from
            // excluding everything.
            if (q.ListTextSearch != null && q.ListTextSearch.Any())
            {
                var predicateTextSearch = PredicateBuilder.False<Warehouse>();
                foreach (var textSearch in q.ListTextSearch)
                {
                    // Both sides are lowercased, making the match case-insensitive, and a null
                    // Location counts as an empty string.
                    predicateTextSearch = predicateTextSearch.Or(x => x.Code.ToLower().Contains(textSearch.ToLower()) || x.Name.ToLower().Contains(textSearch.ToLower())
                     || (x.Location ?? "").ToLower().Contains(textSearch.ToLower()));
                }
                filter = filter.And(predicateTextSearch);
            }

            if (!string.IsNullOrEmpty(q.FullTextSearch))
            {
                filter = filter.And(x => x.Code.ToLower().Contains(q.FullTextSearch.ToLower())
                     || x.Name.ToLower().Contains(q.FullTextSearch.ToLower())
                     || (x.Location ?? "").ToLower().Contains(q.FullTextSearch.ToLower()));
            }

            if (q.IsActive.HasValue)
            {
                filter = filter.And(x => x.IsActive.Equals(q.IsActive.Value));
            }

            if (q.Type.HasValue)
            {
                // A type matches either by its name stored as text or by its integer value, so
                // records holding only one of the two still match.
                filter = filter.And(x => (x.WarehouseTypeName != null && x.WarehouseTypeName.Equals(q.Type.ToString())) ||
                                          (x.WarehouseTypeValue != null && x.WarehouseTypeValue.Equals((int)q.Type)));
            }


            if (!string.IsNullOrEmpty(q.Code))
            {
                filter = filter.And(x => x.Code.Contains(q.Code));
            }

            if (q.WarehouseIds != null && q.WarehouseIds.Count() > 0)
            {
                filter = filter.And(x => q.WarehouseIds.Contains(x.WarehouseId));
            }

            if (q.ACLFilters != null && q.ACLFilters.Count() > 0)
            {
                var predicateAcl = PredicateBuilder.False<Warehouse>();
                // As with the text terms, any single ACL entry found within the warehouse's ACL
                // string is enough, and a null ACL is treated as empty.
                foreach (var aclFilter in q.ACLFilters)
                {
                    predicateAcl = predicateAcl.Or(x => (x.ACL ?? "").Contains(aclFilter));
                }
                filter = filter.And(predicateAcl);
            }

            if (q.ManagerId.HasValue)
            {
                filter = filter.And(x => x.ManagerId.Equals(q.ManagerId.Value));
            }

            if (!string.IsNullOrEmpty(q.ManagerName))
            {
                // A partial, case-sensitive match on the manager's name, with a null name treated
                // as empty.
                filter = filter.And(x => (x.ManagerName ?? "").Contains(q.ManagerName));
            }


            return filter;
        }
        #endregion
    }
}
