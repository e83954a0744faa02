/*
 * Stores product packagings per application in the database and serves reads from a cached full
 * list of each application's rows. GetAllAsync, FindAsync and FindByCodeAsync all go through
 * ListAllAsync, which loads the list once per cache key, and then filter it in memory. SaveAsync
 * and DeleteManyAsync write through the DbContext and then remove the cache key, so the next read
 * reloads. BuildQuery turns the query model into a compiled predicate that runs against that
 * in-memory list.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    public class ProductPackagingRepository : IProductPackagingRepository
    {
        private const string CachePrefix = "ProductPackaging-";
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;
        private readonly ILogger _logger;
        public ProductPackagingRepository(WarehouseDbContext dataContext
            , ICacheService cacheService
            , ILogger<ProductPackagingRepository> logger)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
            _logger = logger;
        }

        /// <summary>
        /// Fills missing paging values (20 per page, page 1) into the passed model, so the caller's
        /// query object changes. An empty sort, or exactly "-LastModifiedOnDate", is replaced by
        /// "+Name".
        /// </summary>
        public virtual async Task<Pagination<ProductPackaging>> GetAllAsync(Guid applicationId, ProductPackagingQueryModel query)
        {
            var source = await ListAllAsync(applicationId);

            query.PageSize = query.PageSize ?? 20;
            query.CurrentPage = query.CurrentPage ?? 1;

            var predicate = BuildQuery(applicationId, query);

            var result = source.Where(predicate);
            var sortString = string.Empty;
            if (string.IsNullOrWhiteSpace(query.Sort) || query.Sort.Equals("-LastModifiedOnDate"))
                sortString = "+Name";
            else
                sortString = QueryUtils.FormatSortInput(query.Sort);
            return result.GetPaged(query.CurrentPage ?? 1, query.PageSize ?? 20, sortString);
        }


        /// <summary>
        /// The factory runs only when the key is missing. Rows load without tracking, so entities
        /// returned here are not tracked by the context.
        /// </summary>
        public virtual async Task<IEnumerable<ProductPackaging>> ListAllAsync(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dbContext.ProductPackagings.Where(s => s.ApplicationId.Equals(applicationId))
                    .AsNoTracking()
                    .ToListAsync();
            });
        }


        public virtual async Task<ProductPackaging> FindAsync(Guid applicationId, Guid id)
        {
            var data = await ListAllAsync(applicationId);
            return data.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Exact match on Barcode with default string equality, so case matters. The first hit
        /// wins.
        /// </summary>
        public virtual async Task<ProductPackaging> FindByCodeAsync(Guid applicationId, string code)
        {
            var data = await ListAllAsync(applicationId);
            return data.FirstOrDefault(x => x.Barcode == code);
        }


        public virtual async Task<IEnumerable<ProductPackaging>> SaveAsync(Guid applicationId, IEnumerable<ProductPackaging> productPackagings, Guid actorId)
        {
            return await SaveAsync(applicationId, productPackagings, true, actorId);
        }
        /// <summary>
        /// Passing refreshCache as false leaves the cached list stale until InvalidCache is called.
        /// </summary>
        public virtual async Task<IEnumerable<ProductPackaging>> SaveAsync(Guid applicationId, IEnumerable<ProductPackaging> productPackagings, bool refreshCache, Guid actorId)
        {
            var updated = new List<ProductPackaging>();

            foreach (var model in productPackagings)
            {
                // The check reads the cached list, which holds saved rows only, not models earlier
                // in this batch. A thrown exception stops the loop before SaveChangesAsync, so
                // nothing from the batch is written.
                if (model.Barcode != null && await IsCodeExist(applicationId, model.Barcode, model.Id))
                {
                    throw new ArgumentException("ProductPackagingBarCodeExist");
                }
                ProductPackaging entity = null;
                var createNew = false;
                // A new row is created when the Id is empty or is not in the application's list. A
                // supplied Id that is not found is kept as the new row's key.
                if (model.Id != Guid.Empty)
                {
                    entity = await FindAsync(applicationId, model.Id);
                }
                if (entity == null)
                {
                    createNew = true;
                    entity = new ProductPackaging();
                    {
                        entity.ApplicationId = applicationId;
                        entity.Id = model.Id == Guid.Empty ? Guid.NewGuid() : model.Id;
                        entity.CreateTracking(actorId);
                        entity.UpdateTracking(actorId);
                    };
                }

                // Only these fields are copied from the model. Others, such as LabelsJson, keep
                // their stored value on updates.
                entity.Name = model.Name;
                entity.Sequence = model.Sequence;
                entity.ProductId = model.ProductId;
                entity.Qty = model.Qty;
                entity.Barcode = model.Barcode;
                entity.Height = model.Height;
                entity.Width = model.Width;
                entity.Length = model.Length;
                entity.MaxWeight = model.MaxWeight;
                entity.ShipperPackageCode = model.ShipperPackageCode;
                entity.PackageCarrierType = model.PackageCarrierType;
                entity.UpdateTracking(actorId);

                if (createNew)
                {
                    _dbContext.ProductPackagings.Add(entity);
                }
                else
                {
                    // The entity came from the untracked list, so Update attaches it and marks it
                    // modified.
                    _dbContext.ProductPackagings.Update(entity);
                }
                updated.Add(entity);
            }

            // A single SaveChangesAsync writes the whole batch.
            await _dbContext.SaveChangesAsync();
            if (refreshCache)
            {
                this.InvalidCache(applicationId);
            }

            return updated;
        }

        /// <summary>
        /// Wraps the entity in a one-item batch, which also refreshes the cache, and returns the
        /// saved entity.
        /// </summary>
        public virtual async Task<ProductPackaging> SaveAsync(Guid applicationId, ProductPackaging ProductPackaging, Guid actorId)
        {
            return (await SaveAsync(applicationId, new[] { ProductPackaging }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Reads the rows straight from the database rather than the cache. Ids that are not found
        /// are ignored, and the removed entities are returned.
        /// </summary>
        public virtual async Task<IEnumerable<ProductPackaging>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            var source = await ListAllAsync(applicationId);
            var exists = await _dbContext.ProductPackagings.Where(x => x.ApplicationId == applicationId && deleteIds.Contains(x.Id)).ToListAsync();

            _dbContext.ProductPackagings.RemoveRange(exists);
            await _dbContext.SaveChangesAsync();
            this.InvalidCache(applicationId);
            return exists;
        }


        /// <summary>
        /// Removes the application's cached list, so the next read reloads it from the database.
        /// </summary>
        public void InvalidCache(Guid applicationId)
        {
            var cacheKeyOfList = this.BuildCacheKey(applicationId);
            _cacheService.Remove(cacheKeyOfList);
        }

        private string BuildCacheKey(Guid applicationId)
        {
            // For example, "ProductPackaging-all-" followed by the application id.
            return $"{CachePrefix}all-{applicationId}";
        }
        /// <summary>
        /// Starts from True and ANDs in each criterion that is set. Text and label lists start from
        /// False and OR their items, so any one match is enough. Compile turns the expression into
        /// a delegate for the in-memory list.
        /// </summary>
        private Func<ProductPackaging, bool> BuildQuery(Guid applicationId, ProductPackagingQueryModel query)
        {
            var predicate = PredicateBuilder.True<ProductPackaging>();
            predicate = predicate.And(s => s.ApplicationId == applicationId);

            if (query.Id.HasValue)
                predicate = predicate.And(s => s.Id == query.Id);

            // A non-null but empty ListId matches nothing.
            if (query.ListId != null)
                predicate = predicate.And(s => query.ListId.Contains(s.Id));


            if (query.ListTextSearch != null && query.ListTextSearch.Any())
            {
                var predicateTextSearch = PredicateBuilder.False<ProductPackaging>();

                foreach (var textSearch in query.ListTextSearch)
                {
                    // Case-insensitive substring match on Name; null names never match.
                    predicateTextSearch = predicateTextSearch.Or(x => (x.Name != null && x.Name.Contains(textSearch, StringComparison.OrdinalIgnoreCase)));
                }

                predicate = predicate.And(predicateTextSearch);
            }
            if (!string.IsNullOrEmpty(query.FullTextSearch))
            {
                var textSearch = query.FullTextSearch;
                predicate = predicate.And(x => (x.Name != null && x.Name.Contains(textSearch, StringComparison.OrdinalIgnoreCase)));
            }

            if (query.Labels != null && query.Labels.Any())
            {
                var predicateLabel = PredicateBuilder.False<ProductPackaging>();

                foreach (var label in query.Labels)
                {
                    // Substring test on the raw LabelsJson text with default ordinal comparison,
                    // so case matters and a label can match inside a longer one.
                    predicateLabel = predicateLabel.Or(x => (x.LabelsJson != null && x.LabelsJson.Contains(label)));
                }

                predicate = predicate.And(predicateLabel);
            }

            return predicate.Compile();
        }
        /// <summary>
        /// True when another row holds this barcode. A null or empty id counts as new, so any
        /// existing row conflicts. Returning false for the row's own id lets an entity keep its
        /// barcode on update.
        /// </summary>
        private async Task<bool> IsCodeExist(Guid applicationId, string code, Guid? id)
        {
            var entity = await this.FindByCodeAsync(applicationId, code);
            if (entity == null)
            {
                return false;
            }
            if (!id.HasValue || id == Guid.Empty)
            {
                return true;
            }
            return entity.Id != id;
        }
    }
}
