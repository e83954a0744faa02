/*
 * Keeps packaging records for each application, serving reads from one per-application list and
 * writing through the EF Core context. Every read path (paged query, find by id, find by barcode
 * and the barcode check) starts from ListAllAsync, which loads the application's rows untracked
 * and gets them through the cache service under one key. Filtering, sorting and paging then run in
 * memory on that list. Writes commit with SaveChangesAsync and then remove that key so the next
 * read reloads from the database; the batch save skips the removal when refreshCache is false.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock;

namespace GALREVAN.SWarehouse.Business.Stock.ProductPackaging
{
    public class ProductPackagingRepository : IProductPackagingRepository
    {
        /// <summary>
        /// BuildCacheKey appends "all-" and the application id to this prefix, giving one key per
        /// application, such as "ProductPackaging-all-" followed by the id.
        /// </summary>
        private const string CachePrefix = "ProductPackaging-"; // define prefix for this Entity  
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;
        private readonly ILogger _logger;
        public ProductPackagingRepository(WarehouseDbContext dataContext,
            ICacheService cacheService,
            ILogger<ProductPackagingRepository> logger)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
            _logger = logger;
        }

        /// <summary>
        /// Writes the defaults back into the caller's query object: PageSize 20 and CurrentPage 1
        /// when they are unset. A missing sort, or "-LastModifiedOnDate", becomes "+Name"; any
        /// other sort text goes through QueryUtils.FormatSortInput.
        /// </summary>
        public virtual async Task<Pagination<Entities.ProductPackaging>> GetAllAsync(Guid applicationId, ProductPackagingQueryModel query)
        {
            var ProductPackagings = await ListAllAsync(applicationId);

            ///////// by PaginationRequest /////////      
            query.PageSize = query.PageSize ?? 20;
            query.CurrentPage = query.CurrentPage ?? 1;
            ///////// /////////////////// /////////////////////// /////////////       

            var queryFunc = BuildQuery(applicationId, query);
            // The compiled delegate runs over the in-memory list, so the case-insensitive Contains
            // calls in BuildQuery are evaluated by .NET rather than translated to SQL.
            var queryResult = ProductPackagings.Where(queryFunc); // compiled query func

            string sort = string.Empty;
            if (string.IsNullOrWhiteSpace(query.Sort) ||
                query.Sort.Equals("-LastModifiedOnDate"))
            {
                sort = "+Name";
            }
            else 
            { 
                sort = QueryUtils.FormatSortInput(query.Sort); 
            }

            return queryResult.GetPaged(query.CurrentPage ?? 1, query.PageSize ?? 20, sort);
        }

        /// <summary>
        /// AsNoTracking means the cached entities are not attached to the context; SaveAsync later
        /// attaches them with Update.
        /// </summary>
        public virtual async Task<IEnumerable<Entities.ProductPackaging>> ListAllAsync(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);
            var queryResult = await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                var result = await _dbContext.ProductPackagings
                    .Where(s => s.ApplicationId.Equals(applicationId))
                    .AsNoTracking()
                    .ToListAsync();
                return result;
            });
            return queryResult;
        }

        public virtual async Task<Entities.ProductPackaging> FindAsync(Guid applicationId, Guid id)
        {
            var entities = await ListAllAsync(applicationId);
            // Returns null when the id is not in the cached list.
            var result = entities.FirstOrDefault(x => x.Id == id);
            return result;
        }

        public virtual async Task<Entities.ProductPackaging> FindByCodeAsync(Guid applicationId, string code)
        {
            var entities = await ListAllAsync(applicationId);
            // Compares Barcode with ordinal, case-sensitive string equality. SaveAsync calls this
            // only with a non-null code.
            var result = entities.FirstOrDefault(x => x.Barcode == code);
            return result;
        }

        public virtual async Task<IEnumerable<Entities.ProductPackaging>> SaveAsync(Guid applicationId, IEnumerable<Entities.ProductPackaging> productPackagings, Guid actorId)
        {
            return await SaveAsync(applicationId, productPackagings, true, actorId);
        }

        /// <summary>
        /// Upserts each item in turn: barcode check, lookup, create or load, copy fields, then Add
        /// or Update. Nothing is committed until the single SaveChangesAsync after the loop, so an
        /// exception from the barcode check leaves the whole batch uncommitted by this method. The
        /// exception message "ProductPackagingBarCodeExist" is a key, not readable text.
        /// </summary>
        public virtual async Task<IEnumerable<Entities.ProductPackaging>> SaveAsync(Guid applicationId, IEnumerable<Entities.ProductPackaging> productPackagings, bool refreshCache, Guid actorId)
        {
            var updated = new List<Entities.ProductPackaging>();

            foreach (var model in productPackagings)
            {
                if (model.Barcode != null && await IsCodeExist(applicationId, model.Barcode, model.Id))
                {
                    throw new ArgumentException("ProductPackagingBarCodeExist");
                }

                Entities.ProductPackaging entity = null;
                var createNew = false;
                // A Guid.Empty id always means a new row. A non-empty id that is not found is also
                // created, and it keeps that id.
                if (model.Id != Guid.Empty)
                {
                    entity = await FindAsync(applicationId, model.Id);
                }
                if (entity is null)
                {
                    createNew = true;
                    entity = new Entities.ProductPackaging
                    {
                        ApplicationId = applicationId,
                        Id = model.Id == Guid.Empty ? Guid.NewGuid() : model.Id
                    };
                    entity.CreateTracking(actorId);
                    entity.UpdateTracking(actorId);
                }

                // For an existing row only these fields come from the model; ApplicationId and Id
                // stay as loaded.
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
                    // Update attaches the untracked entity from the cached list and marks it
                    // modified, so the save writes it back.
                    _dbContext.ProductPackagings.Update(entity);
                }

                updated.Add(entity);
            }

            await _dbContext.SaveChangesAsync();
            if (refreshCache)
            {
                // The key is removed only after the commit succeeds, so the next ListAllAsync
                // reloads from the database.
                InvalidCache(applicationId);
            }

            return updated;
        }

        /// <summary>
        /// Wraps the item in a one-element batch with refreshCache true and returns that item after
        /// saving.
        /// </summary>
        public virtual async Task<Entities.ProductPackaging> SaveAsync(Guid applicationId, Entities.ProductPackaging ProductPackaging, Guid actorId)
        {
            var result = await SaveAsync(applicationId, new[] { ProductPackaging }, actorId);
            return result.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<Entities.ProductPackaging>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            await ListAllAsync(applicationId);
            // Deletion queries the database directly, limited to this application. Ids with no
            // matching row are ignored, and the removed entities are returned.
            var exists = await _dbContext.ProductPackagings.Where(x => x.ApplicationId == applicationId && deleteIds.Contains(x.Id)).ToListAsync();

            _dbContext.ProductPackagings.RemoveRange(exists);
            await _dbContext.SaveChangesAsync();
            InvalidCache(applicationId);

            return exists;
        }

        /// <summary>
        /// Public so callers that saved with refreshCache false can drop the cached list
        /// themselves.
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

        ///////////-- Private funcs --///////////
        private Func<Entities.ProductPackaging, bool> BuildQuery(Guid applicationId, ProductPackagingQueryModel query)
        {
            // AND chains start from an always-true predicate; the OR groups below start from
            // always-false, so each search term adds one alternative.
            var queryFunc = PredicateBuilder.True<Entities.ProductPackaging>();
            
            // ApplicationId
            queryFunc = queryFunc.And(s => s.ApplicationId == applicationId);           

            // Id
            if (query.Id.HasValue)
            {
                queryFunc = queryFunc.And(s => s.Id == query.Id);
            }

            // /// ListId
            if (query.ListId != null)
            {
                // Applies whenever ListId is non-null, so an empty ListId matches no rows.
                queryFunc = queryFunc.And(s => query.ListId.Contains(s.Id));
            }

            // /// ListTextSearch
            if (query.ListTextSearch != null && query.ListTextSearch.Any())
            {
                var orFilter = PredicateBuilder.False<Entities.ProductPackaging>();
                foreach (var textSearch in query.ListTextSearch)
                {
                    // Each lambda captures its own textSearch value, because a C# foreach variable
                    // is fresh on each pass. For example, ["box", "crate"] keeps rows whose Name
                    // contains either word, ignoring case.
                    orFilter = orFilter.Or(x => x.Name != null && x.Name.Contains(textSearch, StringComparison.OrdinalIgnoreCase));
                }
                queryFunc = queryFunc.And(orFilter);
            }

            // /// FullTextSearch
            if (!string.IsNullOrEmpty(query.FullTextSearch))
            {
                var textSearch = query.FullTextSearch;
                // Combined with AND, so when both are set a row must match the list search and
                // this text.
                queryFunc = queryFunc.And(x => x.Name != null && x.Name.Contains(textSearch, StringComparison.OrdinalIgnoreCase));
            }

            // /// Labels
            if (query.Labels != null && query.Labels.Any())
            {
                var orFilter = PredicateBuilder.False<Entities.ProductPackaging>();

                foreach (var label in query.Labels)
                {
                    // A case-sensitive substring test on the raw JSON text; rows that carry any of
                    // the labels pass.
                    orFilter = orFilter.Or(x => x.LabelsJson != null && x.LabelsJson.Contains(label));
                }
                queryFunc = queryFunc.And(orFilter);
            }            

            // Compiled to a delegate because it only ever filters the in-memory list.
            return queryFunc.Compile();
        }

        /// <summary>
        /// Returns true when another row already holds the code. For example, if row A holds "123",
        /// then saving A again with "123" returns false, while saving row B or a new row (id empty)
        /// with "123" returns true.
        /// </summary>
        private async Task<bool> IsCodeExist(Guid applicationId, string code, Guid? id)
        {
            var result = await FindByCodeAsync(applicationId, code);
            if (result is null)
            {
                return false;
            }
            if (id.HasValue && id != Guid.Empty)
            {
                return result.Id != id.GetValueOrDefault();
            }
            return true;
        }
    }
}
