/*
 * Stores and queries stock inventory lines through the warehouse database context, with most reads
 * scoped to an application id. ListAllAsync and GetFilterAsync share BuildStockInventoryLineQuery,
 * which starts from an untracked query and adds each optional filter only when its input is
 * present. SaveAsync replaces every line of one inventory with a new set, while PatchUpdateAsync
 * inserts or updates lines one model at a time and merges only the fields that were supplied. The
 * delete methods first collect the lines of each inventory and then remove them all in a single
 * save. The cache helpers build keys from a fixed prefix plus a line id.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business;

public class StockInventoryLineRepository : IStockInventoryLineRepository
{
    /// <summary>
    /// Start of every cache key; for a given id the key is this prefix followed directly by the
    /// id's default string form.
    /// </summary>
    private const string CachePrefix = "StockInventoryLine-";
    private readonly WarehouseDbContext _dbContext;
    private readonly ICacheService _cacheService;

    /// <summary>
    /// Reads the mapped table name from the EF Core model on each access, so the raw metadata SQL
    /// follows the configured mapping instead of a fixed name.
    /// </summary>
    private string StockInventoryLineTableName => _dbContext.Model.FindEntityType(typeof(StockInventoryLine)).GetTableName();

    public StockInventoryLineRepository(
        WarehouseDbContext dbContext,
        ICacheService cacheService)
    {
        _dbContext = dbContext;
        _cacheService = cacheService;
    }

    /// <summary>
    /// Returns every matching line in one list, with no paging and no sort order applied.
    /// </summary>
    public virtual async Task<List<StockInventoryLine>> ListAllAsync(Guid applicationId, StockInventoryLineQueryModel queryModel)
    {
        var query = BuildStockInventoryLineQuery(applicationId, queryModel);

        var result = await query.ToListAsync();

        return result;
    }
    
    public virtual async Task<Pagination<StockInventoryLine>> GetFilterAsync(Guid applicationId, StockInventoryLineQueryModel queryModel)
    {
        var query = BuildStockInventoryLineQuery(applicationId, queryModel);

        // Turns the caller's sort input into the string form that GetPagedOrderAsync expects.
        string sortQueryString = Framework.Business.QueryUtils.FormatSortInput(queryModel.Sort);

        // Missing paging values fall back to page 1 and size 20; for example, CurrentPage null and
        // PageSize 50 gives the first 50 rows after sorting.
        var pagination = await query.GetPagedOrderAsync(queryModel.CurrentPage ?? 1, queryModel.PageSize ?? 20, sortQueryString);

        return pagination;
    }

    /// <summary>
    /// Lines belong to an inventory through ReferenceId. The query is untracked, so changing the
    /// results has no effect until they are attached again.
    /// </summary>
    public virtual async Task<IEnumerable<StockInventoryLine>> ListByInventoryIdAsync(Guid applicationId, Guid inventoryId)
    {
        var result = await _dbContext.StockInventoryLines
            .Where(s => s.ApplicationId.Equals(applicationId) && s.ReferenceId == inventoryId)
            .AsNoTracking()
            .ToListAsync();

        return result;
    }

    /// <summary>
    /// Returns null when no line has this id within the application. The result is untracked, which
    /// is why PatchUpdateAsync must call Update before saving.
    /// </summary>
    public async Task<StockInventoryLine> FindAsync(Guid applicationId, Guid id)
    {
        var result = await _dbContext.StockInventoryLines
            .Where(s => s.ApplicationId.Equals(applicationId) && s.Id.Equals(id))
            .AsNoTracking()
            .FirstOrDefaultAsync();

        return result;
    }

    /// <summary>
    /// Replaces all lines of an inventory wholesale. When the input is null or empty, nothing is
    /// deleted and the input is returned unchanged. The lookup of existing lines filters by
    /// ReferenceId only.
    /// </summary>
    public async Task<IEnumerable<StockInventoryLine>> SaveAsync(Guid applicationId, StockInventory stockInventory, IEnumerable<StockInventoryLine> stockInventoryLines, Guid actorId)
    {
        if (stockInventoryLines != null && stockInventoryLines.Any())
        {
            var existedStockInventoryLines = await _dbContext.StockInventoryLines
                                                        .Where(s => s.ReferenceId == stockInventory.Id)
                                                        .ToListAsync();

            // The old lines are removed and saved in their own SaveChangesAsync call before any
            // new line is added.
            _dbContext.StockInventoryLines.RemoveRange(existedStockInventoryLines);
            await _dbContext.SaveChangesAsync();

            foreach (StockInventoryLine stockInventoryLine in stockInventoryLines)
            {
                // Every incoming line gets a new id, so any id the caller set is discarded. The
                // reference and location fields are copied from the inventory header, so each line
                // mirrors the header's name and locations.
                stockInventoryLine.Id = Guid.NewGuid();
                stockInventoryLine.ReferenceId = stockInventory.Id;
                stockInventoryLine.Reference = stockInventory.Name;
                stockInventoryLine.LocationSrcId = stockInventory.LocationSrcId;
                stockInventoryLine.LocationSrcName = stockInventory.LocationSrcName;
                stockInventoryLine.LocationDestId = stockInventory.LocationDestId;
                stockInventoryLine.LocationDestName = stockInventory.LocationDestName;
                stockInventoryLine.ApplicationId = applicationId;
                // A new line is stamped with both creation and update tracking for the same actor.
                stockInventoryLine.CreateTracking(actorId);
                stockInventoryLine.UpdateTracking(actorId);
            }
            _dbContext.StockInventoryLines.AddRange(stockInventoryLines);
            await _dbContext.SaveChangesAsync();
        }

        // Returns the caller's own objects, which by now carry the generated ids, header fields
        // and tracking.
        return stockInventoryLines;
    }

    /// <summary>
    /// Wraps the single model in an array and uses the batch overload; the result is the one line
    /// that was inserted or updated.
    /// </summary>
    public async Task<StockInventoryLine> PatchUpdateAsync(Guid applicationId, Models.StockInventoryLine.StockInventoryLinePatchUpdateModel stockInventoryLine, Guid actorId)
    {
        var stockInventoryLines = await PatchUpdateAsync(applicationId, new Models.StockInventoryLine.StockInventoryLinePatchUpdateModel[] { stockInventoryLine }, actorId);
        return stockInventoryLines.FirstOrDefault();
    }

    /// <summary>
    /// Works as an upsert for each model. String fields are applied only when they are non-null and
    /// non-empty, so a patch cannot set a string to empty. Nullable fields are applied only when
    /// they have a value. This costs one FindAsync query per model.
    /// </summary>
    public async Task<IEnumerable<StockInventoryLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<Models.StockInventoryLine.StockInventoryLinePatchUpdateModel> stockInventoryLines, Guid actorId)
    {
        var updated = new List<StockInventoryLine>();

        foreach (var stockInventoryLine in stockInventoryLines)
        {
            bool createNew = false;
            StockInventoryLine entity = null;
            entity = await FindAsync(applicationId, stockInventoryLine.Id);
            if (entity == null)
            {
                createNew = true;
                entity = new StockInventoryLine { ApplicationId = applicationId };
                // A new line keeps the caller's id unless it is Guid.Empty; a patch with
                // Guid.Empty creates a row under a freshly generated id.
                entity.Id = stockInventoryLine.Id != Guid.Empty ? stockInventoryLine.Id : Guid.NewGuid();
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.Reference))
            {
                entity.Reference = stockInventoryLine.Reference;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.ObjectType))
            {
                entity.ObjectType = stockInventoryLine.ObjectType;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.ObjectId))
            {
                entity.ObjectId = stockInventoryLine.ObjectId;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.ObjectCode))
            {
                entity.ObjectCode = stockInventoryLine.ObjectCode;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.ObjectName))
            {
                entity.ObjectName = stockInventoryLine.ObjectName;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.Unit))
            {
                entity.Unit = stockInventoryLine.Unit;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.Description))
            {
                entity.Description = stockInventoryLine.Description;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.PackageName))
            {
                entity.PackageName = stockInventoryLine.PackageName;
            }

            if (stockInventoryLine.ReferenceId != null)
            {
                entity.ReferenceId = stockInventoryLine.ReferenceId.Value;
            }

            if (stockInventoryLine.ProductQuantity != null)
            {
                entity.ProductQuantity = stockInventoryLine.ProductQuantity.Value;
            }

            if (stockInventoryLine.ProductUnitQuantity != null)
            {
                entity.ProductUnitQuantity = stockInventoryLine.ProductUnitQuantity.Value;
            }

            if (stockInventoryLine.LocationSrcId != null)
            {
                entity.LocationSrcId = stockInventoryLine.LocationSrcId;
            }

            if (stockInventoryLine.LocationDestId != null)
            {
                entity.LocationDestId = stockInventoryLine.LocationDestId;
            }

            if (stockInventoryLine.QuantityDone != null)
            {
                entity.QuantityDone = stockInventoryLine.QuantityDone.Value;
            }

            if (stockInventoryLine.TheoreticalQuantity != null)
            {
                entity.TheoreticalQuantity = stockInventoryLine.TheoreticalQuantity.Value;
            }

            if (stockInventoryLine.IsDone != null)
            {
                entity.IsDone = stockInventoryLine.IsDone.Value;
            }

            if (stockInventoryLine.Order != null)
            {
                entity.Order = stockInventoryLine.Order.Value;
            }

            if (stockInventoryLine.MetadataContentObjs != null)
            {
                entity.MetadataContentObjs = stockInventoryLine.MetadataContentObjs;
            }

            if (stockInventoryLine.PackageId != null)
            {
                entity.PackageId = stockInventoryLine.PackageId;
            }

            if (stockInventoryLine.LotId != null)
            {
                entity.LotId = stockInventoryLine.LotId;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.LotName))
            {
                entity.LotName = stockInventoryLine.LotName;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.LocationSrcName))
            {
                entity.LocationSrcName = stockInventoryLine.LocationSrcName;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.LocationDestName))
            {
                entity.LocationDestName = stockInventoryLine.LocationDestName;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.WorkflowState))
            {
                entity.WorkflowState = stockInventoryLine.WorkflowState;
            }

            if (!string.IsNullOrEmpty(stockInventoryLine.WorkflowStatus))
            {
                entity.WorkflowStatus = stockInventoryLine.WorkflowStatus;
            }

            //Update tracking fields
            entity.UpdateTracking(actorId);

            // Only new lines get creation tracking and Add; existing detached lines are attached
            // by Update, which marks them as modified.
            if (createNew)
            {
                entity.CreateTracking(actorId);
                _dbContext.StockInventoryLines.Add(entity);
            }
            else
            {
                _dbContext.StockInventoryLines.Update(entity);
            }

            updated.Add(entity);
        }

        // All inserts and updates in the batch are written together by this one save, after the
        // loop ends.
        await _dbContext.SaveChangesAsync();

        return updated;
    }

    /// <summary>
    /// Single-inventory form of DeleteManyByStockInventoryAsync.
    /// </summary>
    public virtual async Task<IEnumerable<StockInventoryLine>> DeleteByStockInventoryAsync(Guid applicationId, Guid stockInventoryId)
    {
        var result = await DeleteManyByStockInventoryAsync(applicationId, new Guid[] { stockInventoryId });

        return result;
    }

    /// <summary>
    /// Runs one ListByInventoryIdAsync query per inventory id, then removes every collected line in
    /// one save and returns the removed entities. An empty id list removes nothing.
    /// </summary>
    public virtual async Task<IEnumerable<StockInventoryLine>> DeleteManyByStockInventoryAsync(Guid applicationId, IEnumerable<Guid> stockInventoryIds)
    {
        var stockInventoryLines = new List<StockInventoryLine>();

        foreach (var inventoryId in stockInventoryIds)
        {
            var inventoryLines = await ListByInventoryIdAsync(applicationId, inventoryId);
            stockInventoryLines.AddRange(inventoryLines);
        }

        // The collected lines are untracked; RemoveRange attaches them and marks them deleted, so
        // no reload is needed.
        _dbContext.StockInventoryLines.RemoveRange(stockInventoryLines);

        await _dbContext.SaveChangesAsync();

        return stockInventoryLines;
    }

    /// <summary>
    /// Drops the cached entry for one line, using the same key format as BuildCacheKey.
    /// </summary>
    private void InvalidCache(Guid id)
    {
        var key = BuildCacheKey(id);

        _cacheService.Remove(key);
    }

    private string BuildCacheKey(Guid id)
    {
        return $"{CachePrefix}{id}";
    }

    /// <summary>
    /// All filters combine with AND, and each is skipped when its input is null or empty; with an
    /// empty query model, every line of the application is returned.
    /// </summary>
    private IQueryable<StockInventoryLine> BuildStockInventoryLineQuery(Guid applicationId, StockInventoryLineQueryModel queryModel)
    {
        var query = _dbContext.StockInventoryLines.Where(s => s.ApplicationId.Equals(applicationId))
           .AsNoTracking();

        //Query by Ids
        if (queryModel.ListId != null && queryModel.ListId.Any())
        {
            // Restricts the results to the given line ids; EF Core turns Contains on a list into
            // an IN condition.
            query = query.Where(s => queryModel.ListId.Contains(s.Id));
        }

        //Text Search
        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            // Terms are joined with OR, and each term is matched case-insensitively against
            // ObjectName, Reference or Description. For example, the terms "bolt" and "nut" both
            // match a line whose description is "Hex Nut".
            var predicateBuilder = LinqKit.PredicateBuilder.New<StockInventoryLine>();

            foreach (var ts in queryModel.ListTextSearch)
            {
                predicateBuilder = predicateBuilder.Or(x =>
                x.ObjectName.ToLower().Contains(ts.ToLower()) ||
                x.Reference.ToLower().Contains(ts.ToLower()) ||
                x.Description.ToLower().Contains(ts.ToLower()));
            }

            query = query.Where(predicateBuilder);
        }

        //Full-text search
        if (!string.IsNullOrEmpty(queryModel.FullTextSearch))
        {
            // A single search term checked against the same three columns; it is ANDed with the
            // term list above when both are given.
            query = query.Where(x =>
                x.ObjectName.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                x.Reference.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                x.Description.ToLower().Contains(queryModel.FullTextSearch.ToLower()));
        }

        //Filter StockInventoryLines by references
        if (queryModel.ReferenceId != null && queryModel.ReferenceId.Any())
        {
            // Keeps only the lines whose ReferenceId, the owning inventory, is among the given
            // ids.
            query = query.Where(x => queryModel.ReferenceId.Contains(x.ReferenceId));
        }

        //Query metadatacontent
        if (queryModel.MetaDataQueries != null && queryModel.MetaDataQueries.Any())
        {
            // BuildMetadataQuery adds its parameters to keyValues and returns a SQL condition on
            // the metadata content; all values then reach the raw SQL as parameters.
            var keyValues = new Dictionary<string, object>();
            string queryMetadataStr = queryModel.BuildMetadataQuery<StockInventoryLine>(keyValues);
            string sqlStr = $"SELECT * FROM \"{StockInventoryLineTableName}\" WHERE \"ApplicationId\"=CAST(@ApplicationId AS uuid) ";
            // TryAdd leaves an existing @ApplicationId entry in place instead of throwing or
            // replacing it.
            keyValues.TryAdd("@ApplicationId", applicationId.ToString());

            if (!string.IsNullOrEmpty(queryMetadataStr))
            {
                // When the built condition is empty, only the application filter applies and the
                // metadata step does not narrow the results.
                sqlStr += $"AND \"MetadataContent\" IS NOT NULL AND {queryMetadataStr}";
            }

            // Not run here: the raw SELECT is composed into the final query as a subquery of ids,
            // so the whole filter runs in a single database round trip.
            var metadataIds = _dbContext.StockInventoryLines.FromSqlRaw(sqlStr, keyValues.ConvertToSqlParameters()).Select(x => x.Id);
            query = query.Where(x => metadataIds.Contains(x.Id));
        }

        return query;
    }
}
