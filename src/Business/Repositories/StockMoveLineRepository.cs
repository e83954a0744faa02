/*
 * Reads and writes stock move lines through an Entity Framework context, and every query is
 * limited to one application id. BuildQuery turns a query model into chained Where clauses and
 * feeds the list, paged and delete paths. GetListTreeInLocation instead loads done lines and
 * groups them per lot and object in memory to get the net quantity held at one location.
 * PatchUpdateAsync is the write path: it creates or loads each line, copies the request fields
 * that are set, saves once for the batch, then detaches what it saved. The single-item overload
 * and UpdateState both run through it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.DB;
using System.Linq.Expressions;
using LinqKit;

namespace GALREVAN.SWarehouse.Business;

/// <summary>
/// Most reads use AsNoTracking and writes detach their entities after saving, so the entities
/// returned here are not followed by the context.
/// </summary>
public class StockMoveLineRepository : IStockMoveLineRepository
{
    /// <summary>
    /// Joined by BuildCacheKey into keys of the form "StockMoveLine-all-{applicationId}".
    /// </summary>
    private const string CachePrefix = "StockMoveLine-";
    private readonly WarehouseDbContext _dbContext;
    private readonly ICacheService _cacheService;
    private readonly ILogger _logger;

    public StockMoveLineRepository(
        WarehouseDbContext warehouseDbContext,
        ICacheService cacheService,
        ILogger<StockMoveLineRepository> logger
    )
    {
        _dbContext = warehouseDbContext;
        _cacheService = cacheService;
        _logger = logger;
    }


    #region ICoreDbRepositoryBase<StockMoveLine> members

    /// <summary>
    /// Returns every line of the application, with no filter or ordering and without tracking.
    /// </summary>
    public virtual async Task<IEnumerable<StockMoveLine>> ListAllAsync(Guid applicationId)
    {
        return await _dbContext.StockMoveLines
                               .Where(s => s.ApplicationId.Equals(applicationId)).AsNoTracking()
                               .ToListAsync();
    }

    /// <summary>
    /// BuildQuery may append queryModel.MoveId to queryModel.MoveIds, so the model passed in can
    /// change during this call.
    /// </summary>
    public virtual async Task<IEnumerable<StockMoveLine>> ListAllAsync(Guid applicationId, StockMoveLineQueryModel queryModel)
    {
        try
        {
            var q = BuildQuery(applicationId, queryModel);
            return await q.ToListAsync();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    public virtual async Task<Framework.Common.Pagination<StockMoveLine>> GetAllAsync(Guid applicationId,
                                                                                      StockMoveLineQueryModel
                                                                                          queryModel)
    {
        // The defaults of 20 rows and page 1 are written back into the caller's model, not only
        // used locally.
        queryModel.PageSize = queryModel.PageSize ?? 20;
        queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
        var sourceQuery = BuildQuery(applicationId, queryModel);
        string sort = string.Empty;
        // An empty sort or exactly "-LastModifiedOnDate" becomes "+Name", and any other value goes
        // through QueryUtils.FormatSortInput. For example, a null Sort sorts by Name ascending.
        if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate") )
        {
            sort = "+Name";
        }
        else
        {
            sort = QueryUtils.FormatSortInput(queryModel.Sort);
        }

        // Both paging values are already set above, so the fallbacks here are only reached if the
        // model's setters do not keep them.
        return await sourceQuery.GetPagedAsync(queryModel.CurrentPage ?? 1, queryModel.PageSize ?? 20,
            sort);
    }

    /// <summary>
    /// Only lines in the Done state count. The location filter matches lines that enter or leave
    /// the location, so both sides of the net quantity below are loaded.
    /// </summary>
    public virtual async Task<IEnumerable<LotDetailModel>> GetListTreeInLocation(Guid applicationId, StockMoveLineQueryModel model)
    {
        var sourceQuery = _dbContext.StockMoveLines.Where(sml => sml.ApplicationId == applicationId && sml.StateObj == StockStateEnum.Done);
        if (model.LocationDestId.HasValue)
        {
            sourceQuery = sourceQuery.Where(s => s.LocationDestId == model.LocationDestId || s.LocationSrcId == model.LocationDestId);
        }
        if(model.ObjectId != null){
            sourceQuery = sourceQuery.Where(s => s.ObjectId == model.ObjectId);
        }

        // Each lot id is ORed in, so a line matches if its LotId equals any listed id. The foreach
        // variable is fresh on each pass, so each Or keeps its own id.
        if(model.LotIds != null && model.LotIds.Count >0){
            var predicateOr = LinqKit.PredicateBuilder.New<StockMoveLine>();
            foreach(var lotId in model.LotIds)
            {
                predicateOr = predicateOr.Or(x => x.LotId == lotId);
            }
            sourceQuery = sourceQuery.Where(predicateOr); // add to the original query
        }
        // Lines entering the location are sorted first, and the grouping runs in memory after
        // ToList, which keeps that order inside each group. The FirstOrDefault picks for Id,
        // LocationDestId, LocationDestName, LotName, UnitId and Unit therefore come from an
        // incoming line whenever the group has one.
        var ls = sourceQuery.OrderByDescending(s => s.LocationDestId == model.LocationDestId).ToList().GroupBy(s => new {
            LotId = s.LotId,
            ObjectCode = s.ObjectCode,
            ObjectId = s.ObjectId,
            ObjectType = s.ObjectType,
        }).Select(s => {
            // ProductQty is quantity in minus quantity out. For example, done lines of 10 and 4
            // into the location and 3 out of it give 10 + 4 - 3 = 11. LastModifiedOnDate and
            // PickingId come from the group's earliest line, and MetadataContentObjs from its
            // earliest incoming line.
            var res = new StockMoveLine {
                Id = s.Select(x => x.Id).FirstOrDefault(),
                ObjectId = s.Key.ObjectId,
                ObjectType = s.Key.ObjectType,
                LotId = s.Key.LotId,
                LocationDestId = s.Select(x => x.LocationDestId).FirstOrDefault(),
                LocationDestName = s.Select(x => x.LocationDestName).FirstOrDefault(),
                LotName = s.Select(x => x.LotName).FirstOrDefault(),
                UnitId   = s.Select(x => x.UnitId).FirstOrDefault(),
                Unit = s.Select(x => x.Unit).FirstOrDefault(),
                ObjectCode = s.Key.ObjectCode,
                ProductQty = s.Where(m => m.LocationDestId == model.LocationDestId).Sum(x => x.QtyDone) - s.Where(m => m.LocationSrcId == model.LocationDestId).Sum(x => x.QtyDone),
                LastModifiedOnDate = s.OrderBy(x => x.LastModifiedOnDate).Select(x => x.LastModifiedOnDate).FirstOrDefault(),
                PickingId = s.OrderBy(x => x.LastModifiedOnDate).Select(x=> x.PickingId).FirstOrDefault(),
                MetadataContentObjs = s.Where(x => x.LocationDestId == model.LocationDestId)
                                        .OrderBy(x => x.LastModifiedOnDate).Select(x=> x.MetadataContentObjs).FirstOrDefault()
            };
            // The Where after this lambda keeps a group only if its first line enters the
            // location. Because incoming lines sort first, that means the group has at least one
            // incoming line, and a lot that only ever left the location is dropped.
            return res;
        }).Where(s => s.LocationDestId == model.LocationDestId).ToList();
            var result = new List<LotDetailModel>();
            foreach (var item in ls)
            {
                
                // Find returns a lot the context already tracks without querying; otherwise it
                // queries once for each group.
                var stockProductionLot = this._dbContext.StockProductionLots.Find(item.LotId);
                // LotName, IsMark and Description come from the lot record rather than the move
                // line. When no lot is found, the names are null and IsMark is false.
                var lotDetailItem = new LotDetailModel {
                        Id = item.Id,
                        ObjectId= item.ObjectId,
                        ObjectType=item.ObjectType,
                        LotId=item.LotId,
                        LocationDestId = item.LocationDestId,
                        LocationDestName = item.LocationDestName,
                        LotName = stockProductionLot?.Name,
                        UnitId = item.UnitId,
                        Unit = item.Unit,
                        ObjectCode = item.ObjectCode,
                        ProductQty = item.ProductQty,
                        IsMark =  stockProductionLot?.IsMark ?? false,
                        Description = stockProductionLot?.Description,
                        PickingId = item.PickingId,
                        MetadataContentObjs = item.MetadataContentObjs,
                    };
                result.Add(lotDetailItem);
            }
            return result;
        }

    /// <summary>
    /// Returns null when the id is absent or belongs to another application.
    /// </summary>
    public virtual async Task<StockMoveLine> FindAsync(Guid applicationId, Guid id)
    {
        return await _dbContext.StockMoveLines.AsNoTracking()
                               .FirstOrDefaultAsync(s => s.ApplicationId == applicationId && s.Id == id);
    }

    /// <summary>
    /// Wraps the model in a one-element batch. The result is null when that model was skipped
    /// because its non-empty Id was not found.
    /// </summary>
    public virtual async Task<StockMoveLine> PatchUpdateAsync(Guid applicationId, StockMoveLineRequestModel model,
                                                              Guid actorId)
    {
        return (await PatchUpdateAsync(applicationId, new[] { model }, actorId)).FirstOrDefault();
    }

    /// <summary>
    /// Passes true, so a non-empty Id that no longer exists is skipped instead of created.
    /// </summary>
    public virtual async Task<IEnumerable<StockMoveLine>> PatchUpdateAsync(Guid applicationId,
                                                                           IEnumerable<StockMoveLineRequestModel> models,
                                                                           Guid actorId)
    {
        return await PatchUpdateAsync(applicationId, models, actorId, true);
    }

    /// <summary>
    /// Saves every model in one batch and returns the entities it added or updated, in input order
    /// and detached. Skipped models do not appear in the result.
    /// </summary>
    public virtual async Task<IEnumerable<StockMoveLine>> PatchUpdateAsync(Guid applicationId,
                                                                           IEnumerable<StockMoveLineRequestModel> models
                                                                               , Guid actorId, bool ignoreIfNotExist)
    {
        var updated = new List<StockMoveLine>();
        foreach (var model in models)
        {
            StockMoveLine entity = null;
            bool createNew = false;
            if (model.Id == Guid.Empty)
            {
                // a line without Id is new, whatever ignoreIfNotExist says (it skips only unknown Ids)
                {
                    // Only this branch sets MoveId. The field copies below never touch it, so an
                    // existing line keeps its move.
                    entity = new StockMoveLine();
                    entity.Id = Guid.NewGuid();
                    entity.MoveId = model.MoveId;
                    createNew = true;
                }
            }
            else
            {
                // FindAsync returns an untracked entity, so the later Update attaches it and marks
                // all of its properties as modified, not only the patched ones.
                entity = await FindAsync(applicationId, model.Id);
                if (entity == null)
                {
                    if (ignoreIfNotExist)
                    {
                        continue; // move to next item
                    }
                    createNew = true;
                    // An unknown Id that is not ignored is created from a full mapping of the
                    // request; the field copies below then run over it as well.
                    entity = AutoMapperUtils.AutoMap<StockMoveLineRequestModel, StockMoveLine>(model);
                }
            }

            // ApplicationId is always overwritten, so a line is always saved under the application
            // it was requested for.
            entity.ApplicationId = applicationId;
            // Reference, ReferenceType and Note change only when the new value is not blank, so a
            // patch cannot clear them. The other fields below change whenever they are non-null,
            // so an empty string can still be written to a field such as PackageName.
            if (!string.IsNullOrWhiteSpace(model.Reference))
            {
                entity.Reference = model.Reference;
            }
            if (!string.IsNullOrWhiteSpace(model.ReferenceType))
            {
                entity.ReferenceType = model.ReferenceType;
            }
            if (!string.IsNullOrWhiteSpace(model.Note))
            {
                entity.Note = model.Note;
            }
            // The value is cast to the enum without any range check.
            if (model.StateObj != null)
            {
                entity.StateObj = (StockStateEnum)model.StateObj;
            }
            if (model.ProductQty != null)
            {
                entity.ProductQty = model.ProductQty;
            }
             if (model.QuantityConvert != null)
            {
                entity.QuantityConvert = model.QuantityConvert;
            }
            if (model.QtyDone != null)
            {
                entity.QtyDone = model.QtyDone;
            }
            if (model.LotProducedQty != null)
            {
                entity.LotProducedQty = model.LotProducedQty;
            }
            // IsDone and IsMark are nullable in the request, and null keeps the stored flag.
            if (model.IsDone != null)
            {
                entity.IsDone = model.IsDone.Value;
            }
            if (model.IsMark != null)
            {
                entity.IsMark = model.IsMark.Value;
            }
            if (model.MetadataContentObjs != null)
            {
                entity.MetadataContentObjs = model.MetadataContentObjs;
            }
            if (model.PackageId != null)
            {
                entity.PackageId = model.PackageId;
            }
            if (model.PackageName != null)
            {
                entity.PackageName = model.PackageName;
            }
            if (model.LotId != null)
            {
                entity.LotId = model.LotId;
            }
            if (model.LotName != null)
            {
                entity.LotName = model.LotName;
            }
            if (model.LocationDestId != null)
            {
                entity.LocationDestId = model.LocationDestId;
            }
            if (model.LocationDestName != null)
            {
                entity.LocationDestName = model.LocationDestName;
            }
            if (model.LocationSrcId != null)
            {
                entity.LocationSrcId = model.LocationSrcId;
            }
            if (model.LocationSrcName != null)
            {
                entity.LocationSrcName = model.LocationSrcName;
            }
            if (model.Unit != null)
            {
                entity.Unit = model.Unit;
            }
            if (model.UnitId != null)
            {
                entity.UnitId = model.UnitId;
            }
            if (model.ObjectId != null)
            {
                entity.ObjectId = model.ObjectId;
            }
            if (model.ObjectName != null)
            {
                entity.ObjectName = model.ObjectName;
            }
            if (model.ObjectType != null)
            {
                entity.ObjectType = model.ObjectType;
            }
            if (model.ObjectId != null)
            {
                entity.ObjectId = model.ObjectId;
            }
            if (model.ObjectCode != null)
            {
                entity.ObjectCode = model.ObjectCode;
            }
            if (model.PickingId != null)
            {
                entity.PickingId = model.PickingId;
            }
            if(model.PackageLevelId != null)
            {
                entity.PackageLevelId = model.PackageLevelId;
            }
            // Added before tracking runs; the same instance is what gets saved and later detached.
            updated.Add(entity);
            if (createNew)
            {
                // A new line gets both create and update tracking, so its modified stamp is set
                // from the first save.
                entity.CreateTracking(actorId);
                entity.UpdateTracking(actorId);
                _dbContext.StockMoveLines.Add(entity);
            }
            else
            {
                entity.UpdateTracking(actorId);
                _dbContext.StockMoveLines.Update(entity);
            }
        }

        // A single SaveChangesAsync writes the whole batch after the loop.
        await _dbContext.SaveChangesAsync();
        // Detaching lets a later Update in the same context attach another instance with one of
        // these keys; EF rejects attaching a second instance while one with the same key is still
        // tracked.
        foreach (var item in updated)
        {
            _dbContext.Entry(item).State = EntityState.Detached;
        }
        return updated;
    }
    /// <summary>
    /// Each line is reduced to a patch of Id, state, IsDone and QtyDone. Done sets QtyDone to the
    /// line's ProductQty, for example 5 becomes 5; any other state resets it to 0. Lines whose Id
    /// is unknown are skipped, and a line with an empty Id would be created as new.
    /// </summary>
    public virtual async Task<IEnumerable<StockMoveLine>> UpdateState(Guid applicationId,
                                                                           IEnumerable<StockMoveLine> models
                                                                               ,StockStateEnum stateObj, Guid actorId)
    {
        return await PatchUpdateAsync(applicationId, models.Select(x => new StockMoveLineRequestModel {
            Id = x.Id,
            StateObj = stateObj,
            IsDone = stateObj == StockStateEnum.Done,
             QtyDone = stateObj != StockStateEnum.Done ? 0 : x.ProductQty,
        }), actorId);
    }


    /// <summary>
    /// The ids become a ListId filter. An empty list matches no rows and deletes nothing.
    /// </summary>
    public virtual async Task<IEnumerable<StockMoveLine>> DeleteManyAsync(Guid applicationId, List<Guid> ids)
    {
        return await DeleteManyAsync(applicationId, new StockMoveLineQueryModel
        {
            ListId = ids
        });
    }

    public virtual async Task<IEnumerable<StockMoveLine>> DeleteManyAsync(Guid applicationId,
                                                                          StockMoveLineQueryModel queryModel)
    {
        // The rows are loaded untracked through BuildQuery. RemoveRange then attaches them as
        // deleted, and the removed entities are returned.
        var needUpdate =await this.ListAllAsync(applicationId, queryModel);
       
        _dbContext.RemoveRange(needUpdate);
        await _dbContext.SaveChangesAsync();
        return needUpdate;
    }

    #endregion

    #region InvalidCache

    /// <summary>
    /// Removes the cache entry for the application's full list. For example, it removes
    /// "StockMoveLine-all-" followed by the application id.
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

    #endregion

    #region Intergration query

    /// <summary>
    /// Each filter that is set is ANDed onto the application filter. A model with nothing set
    /// returns every line of the application, untracked.
    /// </summary>
    private IQueryable<StockMoveLine> BuildQuery(Guid applicationId, StockMoveLineQueryModel queryModel)
    {
        var query = _dbContext.StockMoveLines.AsNoTracking().Where(x => x.ApplicationId == applicationId);
        if (queryModel.Id != null)
        {
            query = query.Where(s => s.Id == queryModel.Id);
        }

        if (queryModel.ListId != null)
        {
            // Contains on the id list matches any listed id. A non-null empty list matches
            // nothing.
            query = query.Where(s => queryModel.ListId.Contains(s.Id));
        }
        if (queryModel.ListObjectId != null)
        {
            query = query.Where(s => s.ObjectId != null && queryModel.ListObjectId.Contains(s.ObjectId));
        }

        // Starting from False, each term is ORed in, so a line matches if any term appears in its
        // Reference or ObjectName. Both sides go through RemoveVietnameseSign before comparing.
        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            Expression<Func<StockMoveLine, bool>> predicate = Framework.Common.Extensions.PredicateBuilder.False<StockMoveLine>();

            foreach (var textSearch in queryModel.ListTextSearch)
            {
                predicate = Framework.Common.Extensions.PredicateBuilder.Or(predicate, x => (x.Reference != null && Framework.Common.Utils.RemoveVietnameseSign(x.Reference)
                                                                          .Contains(
                                                                              Framework.Common.Utils.RemoveVietnameseSign(textSearch))) ||
                                             (x.ObjectName != null && Framework.Common.Utils.RemoveVietnameseSign(x.ObjectName)
                                                                          .Contains(
                                                                              Framework.Common.Utils.RemoveVietnameseSign(textSearch))));
            }

            query = query.Where(predicate);
        }

        // This single term is ANDed with the ListTextSearch group, so a line has to match both
        // when both are given.
        if (!string.IsNullOrEmpty(queryModel.FullTextSearch))
        {
            var searchText = queryModel.FullTextSearch;
            query = query.Where(x => (x.Reference != null && Framework.Common.Utils.RemoveVietnameseSign(x.Reference)
                                                                  .Contains(
                                                                      Framework.Common.Utils.RemoveVietnameseSign(searchText))) ||
                                     (x.ObjectName != null && Framework.Common.Utils.RemoveVietnameseSign(x.ObjectName)
                                                                  .Contains(
                                                                      Framework.Common.Utils.RemoveVietnameseSign(searchText))));
        }

        // An empty ObjectId string is treated as no filter.
        if (!string.IsNullOrEmpty(queryModel.ObjectId))
        {
            query = query.Where(s => s.ObjectId == queryModel.ObjectId);
        }
        if (queryModel.PickingId != null)
        {
            query = query.Where(s => s.PickingId == queryModel.PickingId);
        }
        // MoveId is merged into MoveIds on the caller's model, so after this call the model's
        // MoveIds still holds that id.
        if(queryModel.MoveId != null)
        {
            if(queryModel.MoveIds == null)
            {
                queryModel.MoveIds = new List<Guid?>();
            }
            queryModel.MoveIds.Add(queryModel.MoveId);
        }
        if(queryModel.MoveIds != null && queryModel.MoveIds.Any())
        {
            query = query.Where(s => queryModel.MoveIds.Contains(s.MoveId));
        }
        if (queryModel.LocationSrcId != null)
        {
            query = query.Where(s => s.LocationSrcId == queryModel.LocationSrcId);
        }
        if (queryModel.LocationDestId != null)
        {
            query = query.Where(s => s.LocationDestId == queryModel.LocationDestId);
        }
        if (queryModel.ObjectCode != null)
        {
            query = query.Where(s => s.ObjectCode == queryModel.ObjectCode);
        }
        // The string State column is compared with the enum's name, so a Done filter matches State
        // equal to "Done".
        if (queryModel.StateObj != null)
        {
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
        // The same OR over lot ids as in GetListTreeInLocation, ANDed onto the filters above.
        if (queryModel.LotIds != null && queryModel.LotIds.Count > 0)
        {
            var predicateOr = LinqKit.PredicateBuilder.New<StockMoveLine>();
            foreach(var lotId in queryModel.LotIds)
            {
                predicateOr = predicateOr.Or(x => x.LotId == lotId);
            }
            query = query.Where(predicateOr); // add to the original query
        }
        return query;
    }

    #endregion
}
