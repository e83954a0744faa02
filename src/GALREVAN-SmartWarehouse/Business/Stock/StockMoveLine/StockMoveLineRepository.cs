/*
 * Reads and writes stock move lines in WarehouseDbContext, always scoped by application id.
 * Filtered reads go through BuildQuery, which ANDs the optional filters of a
 * StockMoveLineQueryModel, and listing, paging and bulk deletion all reuse it. Writes funnel into
 * the batch PatchUpdateAsync, which creates or patches each line, saves once for the whole batch
 * and then detaches the results; the single-item overload and UpdateState both call it.
 * GetListTreeInLocation computes per-lot balances at a location from completed lines and adds
 * details from the lot records. The cache service is used only to remove one per-application key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Business.Models;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockMoveLine;

public class StockMoveLineRepository : IStockMoveLineRepository
{
    /// <summary>
    /// Prefix of the per-application cache key built by BuildCacheKey.
    /// </summary>
    private const string CachePrefix = "StockMoveLine-";

    private readonly WarehouseDbContext _dbContext;
    private readonly ICacheService _cacheService;
    private readonly ILogger _logger;


    public StockMoveLineRepository(WarehouseDbContext warehouseDbContext, ICacheService cacheService, ILogger<StockMoveLineRepository> logger)
    {
        _dbContext = warehouseDbContext;
        _cacheService = cacheService;
        _logger = logger;
    }
    
    public virtual async Task<IEnumerable<Entities.StockMoveLine>> ListAllAsync(Guid applicationId)
    {
        // Returns every line of the application, untracked, with no other filter.
        return await _dbContext.StockMoveLines.Where(s => s.ApplicationId.Equals(applicationId)).AsNoTracking().ToListAsync();
    }

    public virtual async Task<IEnumerable<Entities.StockMoveLine>> ListAllAsync(Guid applicationId, StockMoveLineQueryModel queryModel)
    {
        try
        {
            return await BuildQuery(applicationId, queryModel).ToListAsync();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    public virtual async Task<Pagination<Entities.StockMoveLine>> GetAllAsync(Guid applicationId, StockMoveLineQueryModel queryModel)
    {
        // Defaults (20 per page, page 1) are written back into the caller's query model, so the
        // caller sees them after the call.
        queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
        queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;

        var query = BuildQuery(applicationId, queryModel);

        var Sort = string.Empty;

        // Kiểm tra các trường được sắp xếp
        if (string.IsNullOrWhiteSpace(queryModel.Sort)
            || queryModel.Sort.Equals("-LastModifiedOnDate"))
        {
            Sort = "+Name";
        }
        else
        {
            Sort = QueryUtils.FormatSortInput(queryModel.Sort);
        }

        return await query.GetPagedAsync(queryModel.CurrentPage.GetValueOrDefault(1), queryModel.PageSize.GetValueOrDefault(20), Sort);
    }

    public virtual async Task<IEnumerable<LotDetailModel>> GetListTreeInLocation(Guid applicationId, StockMoveLineQueryModel model)
    {

        // Only lines in the Done state count toward the balances computed below.
        var query = _dbContext.StockMoveLines.Where(sml => sml.ApplicationId == applicationId && sml.StateObj == StockStateEnum.Done);

        // A line matches the location if it either arrives there or leaves from it, because both
        // directions feed the balance.
        if (model.LocationDestId != null)
        {
            query = query.Where(s => s.LocationDestId == model.LocationDestId || s.LocationSrcId == model.LocationDestId);
        }
        if (model.ObjectId != null)
        {
            query = query.Where(s => s.ObjectId == model.ObjectId);
        }
        if (model.LotIds != null && model.LotIds.Count > 0)
        {
            // The selected lot ids are ORed together, so a line matches if it belongs to any one
            // of them.
            var predicate = LinqKit.PredicateBuilder.New<Entities.StockMoveLine>();

            foreach (var item in model.LotIds)
            {
                predicate = predicate.Or(x => x.LotId == item);
            }
            query = query.Where(predicate);
        }

        // Sorting puts lines that arrive at the location first, so each group's FirstOrDefault
        // picks an incoming line when one exists. After ToList the grouping runs in memory.
        // ProductQty is incoming QtyDone minus outgoing QtyDone, e.g. arrivals of 10 and 5 and a
        // departure of 4 give 11. The date and PickingId come from the earliest-modified line, and
        // the metadata from the earliest incoming line. The final Where keeps only groups whose
        // first line arrives here, which drops lots that only left the location.
        var data = query.OrderByDescending(s => s.LocationDestId == model.LocationDestId).ToList().GroupBy(s => new { s.LotId, s.ObjectCode, s.ObjectId, s.ObjectType }).Select(s => new Entities.StockMoveLine
        {
            Id = s.Select(x => x.Id).FirstOrDefault(),
            ObjectId = s.Key.ObjectId,
            ObjectType = s.Key.ObjectType,
            LotId = s.Key.LotId,
            LocationDestId = s.Select(x => x.LocationDestId).FirstOrDefault(),
            LocationDestName = s.Select(x => x.LocationDestName).FirstOrDefault(),
            LotName = s.Select(x => x.LotName).FirstOrDefault(),
            UnitId = s.Select(x => x.UnitId).FirstOrDefault(),
            Unit = s.Select(x => x.Unit).FirstOrDefault(),
            ObjectCode = s.Key.ObjectCode,
            ProductQty = s.Where(m => m.LocationDestId == model.LocationDestId).Sum(x => x.QtyDone) - s.Where(m => m.LocationSrcId == model.LocationDestId).Sum(x => x.QtyDone),
            LastModifiedOnDate = s.OrderBy(x => x.LastModifiedOnDate).Select(x=> x.LastModifiedOnDate).FirstOrDefault(),
            PickingId = s.OrderBy(x => x.LastModifiedOnDate).Select(x=> x.PickingId).FirstOrDefault(),
            MetadataContentObjs = s.Where(x => x.LocationDestId == model.LocationDestId).OrderBy(x => x.LastModifiedOnDate).Select(x => x.MetadataContentObjs).FirstOrDefault()

        }).Where(s => s.LocationDestId == model.LocationDestId).ToList();

        var result = new List<LotDetailModel>();

        foreach (var item in data)
        {
            // Looks up the lot for every grouped row; LotName, IsMark and Description come from
            // this record rather than from the move line, and fall back to null or false when no
            // lot is found.
            var lot = _dbContext.StockProductionLots.Find(item.LotId);
            var subItem = new LotDetailModel
            {
                Id = item.Id,
                ObjectId = item.ObjectId,
                ObjectType = item.ObjectType,
                LotId = item.LotId,
                LocationDestId = item.LocationDestId,
                LocationDestName = item.LocationDestName,
                LotName = lot?.Name,
                UnitId = item.UnitId,
                Unit = item.Unit,
                ObjectCode = item.ObjectCode,
                ProductQty = item.ProductQty,
                IsMark = lot?.IsMark ?? false,
                Description = lot?.Description,
                PickingId = item.PickingId,
                MetadataContentObjs = item.MetadataContentObjs
            };
            result.Add(subItem);
        }

        return result;
    }

   

    public virtual async Task<Entities.StockMoveLine?> FindAsync(Guid applicationId, Guid id)
    {
        // The entity is returned untracked, which PatchUpdateAsync relies on when it later
        // attaches it with Update.
        return await _dbContext.StockMoveLines
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.ApplicationId == applicationId && s.Id == id);
    }

    public virtual async Task<Entities.StockMoveLine?> PatchUpdateAsync(Guid applicationId, StockMoveLineRequestModel model, Guid actorId)
    {
        // Goes through the batch overload with ignoreIfNotExist true, so an unknown Id yields null
        // instead of a new line.
        return (await this.PatchUpdateAsync(applicationId, [model], actorId)).FirstOrDefault();
    }

    public virtual async Task<IEnumerable<Entities.StockMoveLine>?> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMoveLineRequestModel> models, Guid actorId)
    {
        return await this.PatchUpdateAsync(applicationId, models, actorId, true);
    }

    /// <summary>
    /// Applies each request model as a patch and persists the whole batch with a single
    /// SaveChangesAsync; lines skipped because their Id is unknown are not in the returned list.
    /// </summary>
    public virtual async Task<IEnumerable<Entities.StockMoveLine>?> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMoveLineRequestModel> models, Guid actorId, bool ignoreIfNotExist)
    {
        List<Entities.StockMoveLine> updated = new();

        foreach (var model in models)
        {
            Entities.StockMoveLine? item = null;

            bool createNew = false;
            if (model.Id == Guid.Empty)
            {
                // a line without Id is new, whatever ignoreIfNotExist says (it skips only unknown Ids)
                {
                    item = new Entities.StockMoveLine();
                    item.Id = Guid.NewGuid();
                    item.MoveId = model.MoveId;

                    createNew = true;
                }
            }
            else
            {
                // A line with an Id is looked up within the same application, so an Id that
                // belongs to another application counts as not found.
                item = await this.FindAsync(applicationId, model.Id);

                if (item is null)
                {
                    if (ignoreIfNotExist) continue;

                    createNew = true;
                    // With ignoreIfNotExist false an unknown Id becomes a new line built from the
                    // whole request model, and the patch steps below then apply on top of it.
                    item = model.AutoMap<StockMoveLineRequestModel, Entities.StockMoveLine>();
                }
            }
            
            // Each value below overwrites the line only when the request supplies it, so null
            // means "leave unchanged" and no field can be cleared through this method. Reference,
            // ReferenceType and Note also ignore blank strings, while the other string fields
            // accept empty strings.
            item.ApplicationId = applicationId;

            if (!string.IsNullOrWhiteSpace(model.Reference))
                item.Reference = model.Reference;
            
            if (!string.IsNullOrWhiteSpace(model.ReferenceType))
                item.ReferenceType = model.ReferenceType;

            if (!string.IsNullOrWhiteSpace(model.Note))
                item.Note = model.Note;

            if (model.StateObj.HasValue)
                item.StateObj = model.StateObj.Value;

            if (model.ProductQty.HasValue)
                item.ProductQty = model.ProductQty;

            if (model.QuantityConvert.HasValue)
                item.QuantityConvert = model.QuantityConvert;

            if (model.QtyDone.HasValue)
                item.QtyDone = model.QtyDone;

            if (model.LotProducedQty.HasValue)
                item.LotProducedQty = model.LotProducedQty;

            if (model.IsDone.HasValue)
                item.IsDone = model.IsDone.Value;

            if (model.IsMark.HasValue)
                item.IsMark = model.IsMark.Value;

            if (model.MetadataContentObjs != null)
                item.MetadataContentObjs = model.MetadataContentObjs;

            if (model.PackageId.HasValue)
                item.PackageId = model.PackageId;
            if (model.PackageName is not null)
                item.PackageName = model.PackageName;
            
            if (model.LotId.HasValue)
                item.LotId = model.LotId;
            if (model.LotName is not null)
                item.LotName = model.LotName;

            if (model.LocationDestId.HasValue)
                item.LocationDestId = model.LocationDestId;
            if (model.LocationDestName is not null)
                item.LocationDestName = model.LocationDestName;

            if (model.LocationSrcId.HasValue)
                item.LocationSrcId = model.LocationSrcId;
            if (model.LocationSrcName is not null)
                item.LocationSrcName = model.LocationSrcName;
            if (model.Unit is not null)
                item.Unit = model.Unit;
            if (model.UnitId.HasValue)
                item.UnitId = model.UnitId;

            if (model.ObjectId is not null)
                item.ObjectId = model.ObjectId;
            if (model.ObjectName is not null)
                item.ObjectName = model.ObjectName;
            if (model.ObjectType is not null)
                item.ObjectType = model.ObjectType;

            if (model.ObjectId is not null)
                item.ObjectId = model.ObjectId;
            if (model.ObjectCode is not null)
                item.ObjectCode = model.ObjectCode;

            if (model.PickingId.HasValue)
                item.PickingId = model.PickingId;
            if (model.PackageLevelId.HasValue)
                item.PackageLevelId = model.PackageLevelId;

            // The item is collected before it is handed to the context so that it can be detached
            // after the save.
            updated.Add(item);
            
            // tạo mới
            if (createNew)
            {
                // New lines get both creation and modification tracking by the same actor.
                item.CreateTracking(actorId);
                item.UpdateTracking(actorId);
                _dbContext.StockMoveLines.Add(item);
            } else
            // cập nhật
            {
                item.UpdateTracking(actorId);
                // Update attaches the untracked entity loaded by FindAsync and marks it as
                // modified, so it is written as a whole.
                _dbContext.StockMoveLines.Update(item);
            }
        }

        // One save for every line in the batch.
        await _dbContext.SaveChangesAsync();

        // Detaching stops the context from keeping these instances, so a later FindAsync and
        // Update for the same Id in this context does not meet an already-tracked copy.
        foreach (var item in updated)
        {
            _dbContext.Entry(item).State = EntityState.Detached;
        }

        return updated;
    }

    // cập nhật trạng thái
    public virtual async Task<IEnumerable<Entities.StockMoveLine>?> UpdateState(Guid applicationId, IEnumerable<Entities.StockMoveLine> models, StockStateEnum stateObj, Guid actorId)
    {
        // Done sets QtyDone to the planned ProductQty and IsDone to true; every other state sets
        // QtyDone to 0 and IsDone to false, because both values are always supplied and so always
        // overwrite. Unknown Ids are skipped, while a model whose Id is Guid.Empty would be
        // created as a new line.
        return await this.PatchUpdateAsync(applicationId, models.Select(x => new StockMoveLineRequestModel { Id = x.Id, StateObj = stateObj, QtyDone = stateObj == StockStateEnum.Done ? x.ProductQty : 0, IsDone = stateObj == StockStateEnum.Done }), actorId);
    }
    
    public virtual async Task<IEnumerable<Entities.StockMoveLine>?> DeleteManyAsync(Guid applicationId, List<Guid> ids)
    {
        // An empty id list still sets ListId, so the query matches nothing and nothing is deleted.
        return await this.DeleteManyAsync(applicationId, new StockMoveLineQueryModel { ListId = ids });
    }

    public virtual async Task<IEnumerable<Entities.StockMoveLine>?> DeleteManyAsync(Guid applicationId, StockMoveLineQueryModel queryModel)
    {
        // The lines are loaded untracked; RemoveRange attaches them as deleted, and the same
        // instances are returned after the save.
        var items = await this.ListAllAsync(applicationId, queryModel);
        _dbContext.RemoveRange(items);

        await _dbContext.SaveChangesAsync();
        return items;
    }

    /// <summary>
    /// Xóa cache theo phân hệ
    /// </summary>
    /// <param name="applicationId"></param>
    public void InvalidCache(Guid applicationId)
    {
        // Removes only the key "StockMoveLine-all-{applicationId}"; other applications' keys are
        // untouched.
        string key = this.BuildCacheKey(applicationId);
        _cacheService.Remove(key);
    }

    private string BuildCacheKey(Guid applicationId)
    {
        return $"{CachePrefix}all-{applicationId}";
    }

    private IQueryable<Entities.StockMoveLine> BuildQuery(Guid applicationId, StockMoveLineQueryModel queryModel)
    {
        // Every filter below is added with Where and so combined with AND; a null or empty
        // criterion adds no filter.
        var query = _dbContext.StockMoveLines
                   .AsNoTracking()
                   .Where(x => x.ApplicationId == applicationId);

        if (queryModel.Id != null)
        {
            query = query.Where(s => s.Id == queryModel.Id);
        }
        if (queryModel.ListId != null)
        {
            // A non-null but empty ListId matches no rows.
            query = query.Where(s => queryModel.ListId.Contains(s.Id));
        }
        if (queryModel.ListObjectId != null)
        {
            query = query.Where(s => s.ObjectId != null && queryModel.ListObjectId.Contains(s.ObjectId));
        }

        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            // Starting from False and ORing each term means a line matches if any search term
            // appears in its Reference or ObjectName, after both sides pass through
            // Utils.RemoveVietnameseSign.
            var filter = PredicateBuilder.False<Entities.StockMoveLine>();
            foreach (var textSearch in queryModel.ListTextSearch)
            {
                filter = filter.Or(x => x.Reference != null && Utils.RemoveVietnameseSign(x.Reference)
                              .Contains(Utils.RemoveVietnameseSign(textSearch))
                              || x.ObjectName != null && Utils.RemoveVietnameseSign(x.ObjectName)
                              .Contains(Utils.RemoveVietnameseSign(textSearch)));
            }
            query = query.Where(filter);
        }

        if (!string.IsNullOrEmpty(queryModel.FullTextSearch))
        {
            var textSearch = queryModel.FullTextSearch;
            // The single full-text term uses the same Reference or ObjectName match and is ANDed
            // with the term list above.
            query = query.Where(x => x.Reference != null && Utils.RemoveVietnameseSign(x.Reference)
                              .Contains(Utils.RemoveVietnameseSign(textSearch))
                              || x.ObjectName != null && Utils.RemoveVietnameseSign(x.ObjectName)
                              .Contains(Utils.RemoveVietnameseSign(textSearch)));
        }


        if (!string.IsNullOrEmpty(queryModel.ObjectId))
        {
            query = query.Where(s => s.ObjectId == queryModel.ObjectId);
        }

        if (queryModel.PickingId.HasValue)
        {
            query = query.Where(s => s.PickingId == queryModel.PickingId);
        }

        if (queryModel.MoveId.HasValue)
        {
            // A single MoveId is appended to MoveIds, so it is ORed with any listed ids; this
            // changes the caller's query model, and reusing the model adds the same id again.
            if (queryModel.MoveIds == null)
            {
                queryModel.MoveIds = new List<Guid?>();
            }
            queryModel.MoveIds.Add(queryModel.MoveId);
        }

        if (queryModel.MoveIds != null && queryModel.MoveIds.Any())
        {
            query = query.Where(s => queryModel.MoveIds.Contains(s.MoveId));
        }

        if (queryModel.LocationSrcId.HasValue)
        {
            query = query.Where(s => s.LocationSrcId == queryModel.LocationSrcId);
        }

        if (queryModel.LocationDestId.HasValue)
        {
            query = query.Where(s => s.LocationDestId == queryModel.LocationDestId);
        }

        if (queryModel.ObjectCode != null)
        {
            query = query.Where(s => s.ObjectCode == queryModel.ObjectCode);
        }

        if (queryModel.StateObj.HasValue)
        {
            // The enum filter is matched against the State text column through the enum's name,
            // not against StateObj.
            query = query.Where(s => s.State == queryModel.StateObj.ToString());
        }

        if (queryModel.ReferenceType != null)
        {
            query = query.Where(s => s.ReferenceType == queryModel.ReferenceType);
        }

        if (queryModel.Reference != null)
        {
            query = query.Where(s => s.Reference == queryModel.Reference);
        }

        if (queryModel.LotIds != null && queryModel.LotIds.Count > 0)
        {
            // Same OR-of-lot-ids predicate as in GetListTreeInLocation.
            var predicate = LinqKit.PredicateBuilder.New<Entities.StockMoveLine>();
            foreach (var item in queryModel.LotIds)
            {
                predicate = predicate.Or(x => x.LotId == item);
            }
            query = query.Where(predicate);
        }
        return query;
    }
}
