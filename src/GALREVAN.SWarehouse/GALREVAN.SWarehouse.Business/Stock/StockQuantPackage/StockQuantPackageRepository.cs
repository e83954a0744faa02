/*
 * Stores and queries stock quant packages for one application at a time in the warehouse database
 * context. BuildQuery assembles the shared filter chain that both the paged GetAllAsync and the
 * unpaged ListAllAsync run. All writes go through the batch SaveAsync, and every other save
 * overload funnels into it. It checks code uniqueness for each model, copies fields onto a loaded
 * or new entity, commits the whole batch in one SaveChangesAsync call and then optionally clears
 * the per-application cache key. Deletes also clear that key after committing.
 */
#region Using Directives

using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockQuantPackage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

#endregion

namespace GALREVAN.SWarehouse.Business.Stock.StockQuantPackage
{
    public class StockQuantPackageRepository : IStockQuantPackageRepository
    {

        private const string CachePrefix = "StockQuantPackage-";
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;
        private readonly ILogger _logger;

        public StockQuantPackageRepository(
        WarehouseDbContext dataContext,
        ICacheService cacheService,
        ILogger<StockQuantPackageRepository> logger)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
            _logger = logger;
        }

        public virtual async Task<Pagination<Entities.StockQuantPackage>> GetAllAsync(Guid applicationId, StockQuantPackageQueryModel queryModel)
        {
            // Writing the defaults of 20 and 1 back into queryModel changes the caller's object
            // and makes the later .Value reads safe.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20; // To restrict retrieve an unlimited number of record take from customer
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1; // To restrict retrieve an unlimited number of record take from customer
            var query = BuildQuery(applicationId, queryModel);

            var orderby = string.Empty;
            // A null, blank or exactly "-LastModifiedOnDate" sort orders newest-modified first
            // here and passes an empty orderby; any other string goes to GetPagedAsync unchanged.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                orderby = queryModel.Sort;
            }
            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderby);
        }

        public virtual async Task<IEnumerable<Entities.StockQuantPackage>> ListAllAsync(Guid applicationId, StockQuantPackageQueryModel queryModel)
        {
            // Applies no paging, so every row matching the filters is returned.
            var viewModels = await BuildQuery(applicationId, queryModel).ToListAsync();
            return viewModels;
        }

        public virtual async Task<Entities.StockQuantPackage> FindAsync(Guid applicationId, Guid id)
        {
            return await _dbContext.StockQuantPackages.FirstOrDefaultAsync(x => x.Id == id && x.ApplicationId == applicationId);
        }

        public virtual async Task<Entities.StockQuantPackage> FindByCodeAsync(Guid applicationId, string code)
        {
            // The code match is scoped to the application, so the same code may exist under other
            // applications.
            return await _dbContext.StockQuantPackages.FirstOrDefaultAsync(x => x.Code == code && x.ApplicationId == applicationId);
        }

        public virtual async Task<IEnumerable<Entities.StockQuantPackage>> SaveAsync(Guid applicationId, IEnumerable<Entities.StockQuantPackage> stockQuantPackages, Guid actorId)
        {
            // This overload always requests cache invalidation.
            return await SaveAsync(applicationId, stockQuantPackages, true, actorId);
        }

        public virtual async Task<IEnumerable<Entities.StockQuantPackage>> SaveAsync(Guid applicationId, IEnumerable<Entities.StockQuantPackage> stockQuantPackages, bool refreshCache, Guid actorId)
        {
            var updated = new List<Entities.StockQuantPackage>();
            foreach (var model in stockQuantPackages)
            {
                // The check queries the database, which does not yet hold models added earlier in
                // this loop. A throw here leaves earlier models of the batch staged in the context
                // but uncommitted.
                var isCodeExist = await IsCodeExist(applicationId, model.Code, model.Id);
                if (isCodeExist)
                {
                    throw new ArgumentException("StockQuantPackageCodeExist");
                }
                Entities.StockQuantPackage entity = null;

                var createNew = false;
                // An empty id skips the lookup. A non-empty id that is not found in this
                // application also creates a new row, but that row keeps the given id.
                if (model.Id != Guid.Empty)
                {
                    entity = await FindAsync(applicationId, model.Id);
                }

                if (entity == null)
                {
                    entity = new Entities.StockQuantPackage();
                    entity.Id = model.Id != Guid.Empty
                        ? model.Id
                        : Guid.NewGuid();
                    createNew = true;
                    // Only new entities get creation tracking; UpdateTracking runs for both new
                    // and loaded entities.
                    entity.CreateTracking(actorId);
                }

                entity.ApplicationId = applicationId;
                entity.LastModifiedOnDate = DateTime.Now;
                entity.LastModifiedByUserId = actorId;

                entity.Name = model.Name;
                entity.Code = model.Code;

                entity.PackgingId = model.PackgingId;
                entity.Weight = model.Weight;
                entity.ShippingWeight = model.ShippingWeight;
                entity.LocationId = model.LocationId;
                entity.MetadataContentObjs = model.MetadataContentObjs;
                entity.LabelsObjs = model.LabelsObjs;
                // A null CompanyId keeps the stored value, while Guid.Empty clears it; for
                // example, a stored company X with Empty in the model gives null, and with null it
                // stays X.
                if (model.CompanyId.HasValue)
                {
                    entity.CompanyId = model.CompanyId.Value != Guid.Empty
                        ? model.CompanyId.Value
                        : null;
                }
                entity.UpdateTracking(actorId);

                if (createNew)
                {
                    _dbContext.StockQuantPackages.Add(entity);
                }
                else
                {
                    _dbContext.StockQuantPackages.Update(entity);
                }
                updated.Add(entity);
            }

            // The whole batch is committed in one call, so if the commit fails, none of the models
            // are saved.
            await _dbContext.SaveChangesAsync();

            // When false is passed, the cache key stays as it was after the commit.
            if (refreshCache)
            {
                InvalidCache(applicationId);
            }
            return updated;
        }

        public virtual async Task<Entities.StockQuantPackage> SaveAsync(Guid applicationId, Entities.StockQuantPackage StockQuantPackage, Guid actorId)
        {
            // Returns the entity the batch save loaded or built, not the argument, whose fields
            // the batch save leaves unchanged.
            return (await SaveAsync(applicationId, new Entities.StockQuantPackage[] { StockQuantPackage }, actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<Entities.StockQuantPackage>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Ids with no match in this application are skipped, so the result holds only the rows
            // actually removed.
            var packages = await _dbContext.StockQuantPackages
                .Where(x => x.ApplicationId == applicationId && deleteIds.Contains(x.Id))
                .ToListAsync();

            _dbContext.StockQuantPackages.RemoveRange(packages);
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);
            return packages;
        }

        public virtual void InvalidCache(Guid applicationId)
        {
            var key = BuildCacheKey(applicationId);
            _cacheService.Remove(key);
        }

        private string BuildCacheKey(Guid applicationId)
        {
            // For application id g the key is "StockQuantPackage-all-g".
            return $"{CachePrefix}all-{applicationId}";
        }

        private IQueryable<Entities.StockQuantPackage> BuildQuery(Guid applicationId, StockQuantPackageQueryModel queryModel)
        {
            var query = _dbContext.StockQuantPackages
                .Where(x => x.ApplicationId == applicationId);
            // Keeps rows where the term appears as a substring of Code, Name or MetadataContent.
            if (queryModel.FullTextSearch != null && !String.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                var ts = queryModel.FullTextSearch;
                query = query.Where(q => q.Code.Contains(ts) || q.Name.Contains(ts) || q.MetadataContent.Contains(ts));
            }
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // PredicateBuilder.New starts an empty predicate, and each term is ORed in; for
                // example, ["A1","box"] keeps rows containing either term in any of the three
                // fields.
                var whereExpression = PredicateBuilder.New<Entities.StockQuantPackage>();
                foreach (var ts in queryModel.ListTextSearch)
                {
                    whereExpression = whereExpression.Or(q => q.Code.Contains(ts) || q.Name.Contains(ts) || q.MetadataContent.Contains(ts));
                }
                // When both are given, this is combined with the FullTextSearch condition by AND.
                query = query.Where(whereExpression);
            }

            // Null filters are skipped, and each filter that is set narrows the rows by equality.
            if (queryModel.LocationId != null)
            {
                query = query.Where(x => x.LocationId == queryModel.LocationId);
            }

            if (queryModel.PackgingId != null)
            {
                query = query.Where(x => x.PackgingId == queryModel.PackgingId);
            }

            if (queryModel.CompanyId != null)
            {
                query = query.Where(x => x.CompanyId == queryModel.CompanyId);
            }

            return query;
        }

        /// <summary>
        /// Returns true when a row in the application already holds the code. For a null or empty
        /// id, any holder counts; otherwise only a holder with a different id counts. For example,
        /// resaving package P with its own code returns false.
        /// </summary>
        private async Task<bool> IsCodeExist(Guid applicationId, string code, Guid? id)
        {
            var target = await FindByCodeAsync(applicationId, code);
            if (target == null)
            {
                return false;
            }
            if (!id.HasValue || id.Value == Guid.Empty)
            {
                return true;
            }
            return target.Id != id.Value;
        }

    }
}
