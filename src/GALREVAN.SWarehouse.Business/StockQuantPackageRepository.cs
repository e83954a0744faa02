/*
 * Stores, looks up, filters, pages and deletes stock quant packages through the warehouse database
 * context, with every query and save tied to one application id. Reads go through BuildQuery,
 * which narrows rows by application and then by optional text, location, packaging and company
 * filters. GetAllAsync adds sorting and paging on top of it, and ListAllAsync returns every match.
 * Saves check each code for uniqueness, create or update tracked entities, commit the batch with
 * one SaveChangesAsync, and by default drop the application's cache entry, as deletes also do.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LinqKit;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    public class StockQuantPackageRepository : IStockQuantPackageRepository
    {
        private const string CachePrefix = "StockQuantPackage-";
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;
        private readonly ILogger _logger;
        public StockQuantPackageRepository(WarehouseDbContext dataContext,
                                    ICacheService cacheService,
                                    ILogger<StockQuantPackageRepository> logger)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
            _logger = logger;
        }

        public virtual async Task<Pagination<StockQuantPackage>> GetAllAsync(Guid applicationId, StockQuantPackageQueryModel queryModel)
        {
            // Missing paging values default to page 1 with 20 rows, and the defaults are written
            // back into the caller's query model.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            IQueryable<StockQuantPackage> queryElement = BuildQuery(applicationId, queryModel);

            string orderBy = string.Empty;

            // A blank sort or "-LastModifiedOnDate" orders newest first here and passes an empty
            // orderBy. Any other sort string is passed to GetPagedAsync as is, and the query is
            // left unordered at this point.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                queryElement = queryElement.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                orderBy = queryModel.Sort;
            }

            return await queryElement.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderBy);
        }

        public virtual async Task<IEnumerable<StockQuantPackage>> ListAllAsync(Guid applicationId, StockQuantPackageQueryModel queryModel)
        {
            // Nothing is paged here, so every row matching the filters is loaded.
            return await BuildQuery(applicationId, queryModel).ToListAsync();
        }

        public virtual async Task<StockQuantPackage?> FindAsync(Guid applicationId, Guid id)
        {
            return await _dbContext.StockQuantPackages.FirstOrDefaultAsync(x => x.Id == id && x.ApplicationId == applicationId);
        }

        public virtual async Task<StockQuantPackage?> FindByCodeAsync(Guid applicationId, string code)
        {
            return await _dbContext.StockQuantPackages.FirstOrDefaultAsync(x => x.Code == code && x.ApplicationId == applicationId);
        }

        public virtual async Task<IEnumerable<StockQuantPackage?>> SaveAsync(Guid applicationId, IEnumerable<StockQuantPackage> stockQuantPackages, Guid actorId)
        {
            return await SaveAsync(applicationId, stockQuantPackages, true, actorId);
        }

        public virtual async Task<IEnumerable<StockQuantPackage?>> SaveAsync(Guid applicationId, IEnumerable<StockQuantPackage> stockQuantPackages, bool refreshCache, Guid actorId)
        {
            List<StockQuantPackage> updated = new List<StockQuantPackage>();
            foreach (var model in stockQuantPackages)
            {
                // Throws on the first conflicting code. SaveChangesAsync runs only after the loop,
                // so items earlier in the batch are not committed by this call.
                if (await IsCodeExist(applicationId, model.Code, model.Id))
                {
                    throw new ArgumentException("StockQuantPackageCodeExist");
                }

                StockQuantPackage? stockQuantPackage = null;
                bool createNew = false;
                // An empty id always creates a new record. A non-empty id that is not found in
                // this application also creates one.
                if (model.Id != Guid.Empty)
                {
                    stockQuantPackage = await FindAsync(applicationId, model.Id);
                }

                if (stockQuantPackage == null)
                {
                    stockQuantPackage = new StockQuantPackage();
                    // For example, a model with id X that is not found is inserted with id X, and
                    // a model with Guid.Empty gets a fresh Guid.
                    stockQuantPackage.Id = model.Id != Guid.Empty ? model.Id : Guid.NewGuid();
                    createNew = true;
                    stockQuantPackage.CreateTracking(actorId);
                }
                stockQuantPackage.ApplicationId = applicationId;
                // The modified date uses local server time, not UTC.
                stockQuantPackage.LastModifiedOnDate = DateTime.Now;
                stockQuantPackage.LastModifiedByUserId = actorId;

                stockQuantPackage.Name = model.Name;
                stockQuantPackage.Code = model.Code;

                stockQuantPackage.PackgingId = model.PackgingId;
                stockQuantPackage.Weight = model.Weight;
                stockQuantPackage.ShippingWeight = model.ShippingWeight;
                stockQuantPackage.MetadataContentObjs = model.MetadataContentObjs;
                stockQuantPackage.LabelsObjs = model.LabelsObjs;
                // A null CompanyId keeps the stored company. Guid.Empty clears it to null, and any
                // other value replaces it.
                if (model.CompanyId != null)
                {
                    stockQuantPackage.CompanyId = model.CompanyId.Value != Guid.Empty ? model.CompanyId.Value : null;
                }

                stockQuantPackage.UpdateTracking(actorId);

                // Only records that were not found are added. Loaded entities are marked as
                // updated instead.
                if (createNew)
                {
                    _dbContext.StockQuantPackages.Add(stockQuantPackage);
                }
                else
                {
                    _dbContext.StockQuantPackages.Update(stockQuantPackage);
                }
                updated.Add(stockQuantPackage);
            }

            // A single commit covers the whole batch.
            await _dbContext.SaveChangesAsync();

            // Callers passing false must call InvalidCache themselves, or the cached "all" entry
            // for this application stays stale.
            if (refreshCache)
            {
                InvalidCache(applicationId);
            }
            return updated;
        }

        public virtual async Task<StockQuantPackage?> SaveAsync(Guid applicationId, StockQuantPackage StockQuantPackage, Guid actorId)
        {
            // The batch save returns one item for one input, so FirstOrDefault yields the saved
            // entity.
            return (await SaveAsync(applicationId, new StockQuantPackage[] { StockQuantPackage }, actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<StockQuantPackage>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Ids that are missing or belong to another application are skipped, so the returned
            // list holds only the rows that were removed.
            var packages = await _dbContext.StockQuantPackages.Where(x => x.ApplicationId == applicationId && deleteIds.Contains(x.Id)).ToListAsync();

            _dbContext.StockQuantPackages.RemoveRange(packages);
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return packages;
        }

        public virtual void InvalidCache(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);
            // Only the application's "all" key is removed. Other keys that use the same prefix are
            // left alone.
            _cacheService.Remove(cacheKey);
        }

        private string BuildCacheKey(Guid applicationId)
        {
            // For example, application id A gives the key "StockQuantPackage-all-A".
            return $"{CachePrefix}all-{applicationId}";
        }

        private IQueryable<StockQuantPackage> BuildQuery(Guid applicationId, StockQuantPackageQueryModel queryModel)
        {
            var queryElement = _dbContext.StockQuantPackages.Where(x => x.ApplicationId == applicationId);
            // The single search term matches as a substring of Code, Name or MetadataContent.
            if (queryModel.FullTextSearch != null && !string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                var textSearch = queryModel.FullTextSearch;
                queryElement = queryElement.Where(q => q.Code.Contains(textSearch) || q.Name.Contains(textSearch) || q.MetadataContent.Contains(textSearch));
            }

            // The list terms are OR-ed together, so a row matching any one term passes. This group
            // is still AND-ed with the single search term above.
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                var predicate = PredicateBuilder.New<StockQuantPackage>();
                foreach (var textSearch in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(q => q.Code.Contains(textSearch) || q.Name.Contains(textSearch) || q.MetadataContent.Contains(textSearch));
                }
                queryElement = queryElement.Where(predicate);
            }

            // Each optional id filter applies only when it has a value, and all active filters are
            // AND-ed.
            if (queryModel.LocationId.HasValue)
            {
                queryElement = queryElement.Where(x => x.LocationId == queryModel.LocationId);
            }

            if (queryModel.PackgingId.HasValue)
            {
                queryElement = queryElement.Where(x => x.PackgingId == queryModel.PackgingId);
            }

            if (queryModel.CompanyId.HasValue)
            {
                queryElement = queryElement.Where(x => x.CompanyId == queryModel.CompanyId);
            }
            
            return queryElement;
        }

        /// <summary>
        /// Returns true when another record already holds the code. With a null or empty id, any
        /// match counts as a conflict. Otherwise a match on the same record is not a conflict:
        /// saving record R with its own code is allowed, but using code C held by record S is
        /// rejected.
        /// </summary>
        private async Task<bool> IsCodeExist(Guid applicationId, string code, Guid? id)
        {
            var stockQuantPackage = await FindByCodeAsync(applicationId, code);
            if (stockQuantPackage == null)
            {
                return false;
            }
            if (id == null || id == Guid.Empty)
            {
                return true;
            }
            return stockQuantPackage.Id != id;

        }
    }
}
