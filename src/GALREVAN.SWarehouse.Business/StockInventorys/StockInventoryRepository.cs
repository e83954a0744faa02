/*
 * Reads, saves, patches, changes the state of and deletes stock inventory vouchers through the EF
 * Core context, with every operation limited to one application id. Both list methods build their
 * filters in BuildQuery; ListAllAsync returns every match and GetFilterAsync returns one sorted
 * page. SaveAsync replaces a whole record after IsNameExist checks that name plus voucher type is
 * unique, while PatchUpdateAsync copies only the fields supplied and UpdateState goes through it.
 * Lookups run without tracking, and saved entities are detached afterwards so the shared context
 * holds no stale instances. Both delete paths refuse any voucher whose state is Approved.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Models;
using GALREVAN.Framework.Cache;
using LinqKit;

namespace GALREVAN.SWarehouse.Business;

public class StockInventoryRepository : IStockInventoryRepository
{
    /// <summary>
    /// Key prefixes for BuildCacheStockInventoryKey and BuildCacheStockInventoryLineKey, which
    /// append an application id or a line id to them.
    /// </summary>
    private const string CacheStockInventoryPrefix = "StockInventory-";
    private const string CacheStockInventoryLinePrefix = "StockInventoryLine-";
    /// <summary>
    /// Metadata key text that BuildQuery looks for inside MetadataContent when filtering by
    /// assignee.
    /// </summary>
    private const string AssigneeFieldNameMetadata = "AssigneeId";

    private readonly WarehouseDbContext _dbContext;
    private readonly ICacheService _cacheService;

    #region Constructor
    public StockInventoryRepository(
        WarehouseDbContext dataContext,
        ICacheService cacheService
     )
    {
        _dbContext = dataContext;
        _cacheService = cacheService;
    }
    #endregion

    #region Querying

    public virtual async Task<IEnumerable<Entities.StockInventory>> ListAllAsync(
        Guid applicationId,
        StockInventoryQueryModel queryModel)
    {
        // BuildQuery never reads paging values, so the list holds every match; these two
        // assignments only change the caller's model, which keeps them afterwards.
        queryModel.CurrentPage = 1;
        queryModel.PageSize = 9999;
        return await BuildQuery(applicationId, queryModel).ToListAsync();
    }

    public virtual async Task<Pagination<Entities.StockInventory>> GetFilterAsync(
        Guid applicationId,
        StockInventoryQueryModel queryModel)
    {
        var queryable = BuildQuery(applicationId, queryModel);
        string order = QueryUtils.FormatSortInput(queryModel.Sort);

        // Missing paging values fall back to page 1 with 20 rows.
        return await queryable.GetPagedOrderAsync(
            queryModel.CurrentPage ?? 1,
            queryModel.PageSize ?? 20, order);
    }


    /// <summary>
    /// Read without tracking, so the result can be replaced by a newly mapped instance with the
    /// same key in SaveAsync and PatchUpdateAsync; a tracked copy would conflict with the Update
    /// call there.
    /// </summary>
    public virtual async Task<Entities.StockInventory?> FindAsync(Guid applicationId, Guid id)
    {
        return await _dbContext.StockInventories.AsNoTracking()
            .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
    }

    /// <summary>
    /// Returns the first match by name only, whatever the voucher type.
    /// </summary>
    public virtual async Task<Entities.StockInventory?> FindByNameAsync(Guid applicationId, string name)
    {
        return await _dbContext.StockInventories.AsNoTracking()
            .FirstOrDefaultAsync(x => x.Name == name && x.ApplicationId == applicationId);
    }
    public virtual async Task<Entities.StockInventory?> FindByNameAndVoucherTypeAsync(Guid applicationId, string name, string voucherType)
    {
        return await _dbContext.StockInventories.AsNoTracking()
            .FirstOrDefaultAsync(x => x.Name == name && x.VoucherType == voucherType && x.ApplicationId == applicationId);
    }

    #endregion

    #region Saving
    /// <summary>
    /// Returns the caller's model rather than the saved entity; on create only its Id is changed,
    /// so that is how the caller learns the new key.
    /// </summary>
    public virtual async Task<Entities.StockInventory> SaveAsync(Guid applicationId, Entities.StockInventory model, Guid actorId)
    {
        // The uniqueness check runs before any change, so a clash throws with nothing written.
        if (await IsNameExist(applicationId, model.Name, model.VoucherType, model.Id))
        {
            throw new ArgumentException("InventoryNameExist");
        }

        Entities.StockInventory? exist = await this.FindAsync(applicationId, model.Id);
        if (exist == null)
        {
            // Creation ignores model.Id: a model whose Id is set but not found in this application
            // still gets a new Guid.
            exist = model.AutoMap<Entities.StockInventory, Entities.StockInventory>();
            exist.Id = Guid.NewGuid();
            exist.ApplicationId = applicationId;
            exist.CreatedByUserId = actorId;
            exist.CreatedOnDate = DateTime.Now;
            exist.LastModifiedOnDate = DateTime.Now;
            _dbContext.StockInventories.Add(exist);
            model.Id = exist.Id;
        }
        else
        {
            // The stored creation audit values are copied onto the model before mapping so the
            // full update does not overwrite them with whatever the caller sent.
            model.CreatedByUserId = exist.CreatedByUserId;
            model.CreatedOnDate = exist.CreatedOnDate;
            exist = model.AutoMap<Entities.StockInventory, Entities.StockInventory>();
            exist.LastModifiedOnDate = DateTime.Now;
            exist.LastModifiedByUserId = actorId;
            exist.ApplicationId = applicationId;
            // Update marks every property as modified, so each field of the model is written,
            // including nulls.
            _dbContext.StockInventories.Update(exist);
        }
        await _dbContext.SaveChangesAsync();
        // Detaches the saved instance so later lookups or updates of the same Id on this context
        // do not meet an already tracked copy.
        _dbContext.Entry(exist).State = EntityState.Detached;

        return model;
    }

    public async Task<Entities.StockInventory?> PatchUpdateAsync(Guid applicationId,
        StockInventoryPatchUpdateModel stockInventory,
        Guid actorId)
    {
        return (await PatchUpdateAsync(applicationId, new List<StockInventoryPatchUpdateModel> { stockInventory }, actorId)).FirstOrDefault();
    }

    /// <summary>
    /// Applies partial updates to a batch and writes them all in one SaveChangesAsync call at the
    /// end. An Id that is not found creates a new voucher, which keeps the given Id unless it is
    /// Guid.Empty. If the same Id appears twice in one batch, the context is asked to track two
    /// instances with one key, which EF Core rejects.
    /// </summary>
    public async Task<IEnumerable<Entities.StockInventory>> PatchUpdateAsync(Guid applicationId,
        IEnumerable<StockInventoryPatchUpdateModel> stockInventories,
       Guid actorId)
    {
        List<Entities.StockInventory> updated = new List<Entities.StockInventory>();
        foreach (var stockInventory in stockInventories)
        {
            bool createNew = false;
            Entities.StockInventory? exist = null;
            exist = await this.FindAsync(applicationId, stockInventory.Id);
            if (exist == null)
            {
                createNew = true;
                exist = new Entities.StockInventory();
                exist.ApplicationId = applicationId;
                exist.Id = stockInventory.Id == Guid.Empty ? Guid.NewGuid() : stockInventory.Id;
            }

            // String fields are copied only when non-empty, and nullable fields only when
            // non-null, so a patch can never clear a field back to empty or null.
            if (!string.IsNullOrEmpty(stockInventory.Name))
            {
                exist.Name = stockInventory.Name;
            }

            if (!string.IsNullOrEmpty(stockInventory.Origin))
            {
                exist.Origin = stockInventory.Origin;
            }

            if (!string.IsNullOrEmpty(stockInventory.Reference))
            {
                exist.Reference = stockInventory.Reference;
            }

            if (stockInventory.ReferenceId != null)
            {
                exist.ReferenceId = stockInventory.ReferenceId;
            }


            if (stockInventory.VoucherDate != null)
            {
                exist.VoucherDate = stockInventory.VoucherDate;
            }

            if (stockInventory.RelatedObjectId != null)
            {
                exist.RelatedObjectId = stockInventory.RelatedObjectId;
            }

            if (stockInventory.LocationSrcId != null)
            {
                exist.LocationSrcId = stockInventory.LocationSrcId;
            }

            if (stockInventory.LocationDestId != null)
            {
                exist.LocationDestId = stockInventory.LocationDestId;
            }

            if (stockInventory.AccountingObjectId != null)
            {
                exist.AccountingObjectId = stockInventory.AccountingObjectId;
            }

            if (stockInventory.StateObj != null)
            {
                // The patch model's StateObj and IsDone are nullable; they are cast only after the
                // null check.
                exist.StateObj = (StockStateEnum)stockInventory.StateObj;
            }

            if (stockInventory.IsDone != null)
            {
                exist.IsDone = (bool)stockInventory.IsDone;
            }

            if (stockInventory.Order != null)
            {
                exist.Order = stockInventory.Order;
            }

            if (stockInventory.MetadataContentObjs != null)
            {
                exist.MetadataContentObjs = stockInventory.MetadataContentObjs;
            }

            if (!string.IsNullOrEmpty(stockInventory.VoucherType))
            {
                exist.VoucherType = stockInventory.VoucherType;
            }

            if (!string.IsNullOrEmpty(stockInventory.Description))
            {
                exist.Description = stockInventory.Description;
            }

            if (!string.IsNullOrEmpty(stockInventory.RelatedObjectType))
            {
                exist.RelatedObjectType = stockInventory.RelatedObjectType;
            }

            if (!string.IsNullOrEmpty(stockInventory.RelatedObjectName))
            {
                exist.RelatedObjectName = stockInventory.RelatedObjectName;
            }

            if (!string.IsNullOrEmpty(stockInventory.LocationSrcName))
            {
                exist.LocationSrcName = stockInventory.LocationSrcName;
            }

            if (!string.IsNullOrEmpty(stockInventory.LocationDestName))
            {
                exist.LocationDestName = stockInventory.LocationDestName;
            }
            
            if (!string.IsNullOrEmpty(stockInventory.AccoungtingObjectName))
            {
                exist.AccoungtingObjectName = stockInventory.AccoungtingObjectName;
            }

            if (!string.IsNullOrEmpty(stockInventory.WorkflowState))
            {
                exist.WorkflowState = stockInventory.WorkflowState;
            }

            if (!string.IsNullOrEmpty(stockInventory.WorkflowStatus))
            {
                exist.WorkflowStatus = stockInventory.WorkflowStatus;
            }

            // Update tracking runs for every item; creation tracking is added only for new ones.
            exist.UpdateTracking(actorId);

            if (createNew)
            {
                exist.CreateTracking(actorId);
                _dbContext.StockInventories.Add(exist);
            }
            else
            {
                _dbContext.StockInventories.Update(exist);
            }

            updated.Add(exist);
        }
        await _dbContext.SaveChangesAsync();

        // Detaches each instance after the save for the same reason as in SaveAsync.
        foreach (var stock in updated)
        {
            _dbContext.Entry(stock).State = EntityState.Detached;
        }

        return updated;
    }


    /// <summary>
    /// Sets one state on every id through the batch patch. IsDone is written each time, true only
    /// for Approved, so moving a voucher to any other state clears it. Ids that do not exist are
    /// created as new vouchers carrying only this state.
    /// </summary>
    public virtual async Task<IEnumerable<Entities.StockInventory>> UpdateState(
                              Guid applicationId,
                              IEnumerable<Guid> ids,
                              StockStateEnum stateObj,
                              Guid actorId)
    {
        var updated = await PatchUpdateAsync(
            applicationId,
            ids.Select(x => new StockInventoryPatchUpdateModel()
            {
                Id = x,
                StateObj = stateObj,
                IsDone = stateObj == StockStateEnum.Approved
            }),
            actorId);

        return updated;
    }
    #endregion

    #region Deleting
    public virtual async Task<Entities.StockInventory> DeleteAsync(Guid applicationId, Guid id)
    {
        // The untracked result is attached by Remove and marked Deleted; a missing or approved
        // voucher throws before anything is removed.
        Entities.StockInventory? stockInventory = await FindAsync(applicationId, id);
        if (stockInventory == null)
        {
            throw new Exception("StockInventoryNotFound");
        }

        if (stockInventory.StateObj == StockStateEnum.Approved)
        {
            throw new Exception("Có lỗi xảy ra");
        }

        _dbContext.StockInventories.Remove(stockInventory);
        await _dbContext.SaveChangesAsync();

        return stockInventory;
    }

    /// <summary>
    /// Collects the vouchers named by DeleteIds and the first voucher whose Origin matches, then
    /// removes them together. Every check runs before RemoveRange, so one missing or approved
    /// voucher throws and nothing is deleted. With no ids and no Origin the list stays empty and an
    /// empty list is returned.
    /// </summary>
    public virtual async Task<List<Entities.StockInventory>> DeleteManyAsync(Guid applicationId, Services.Stock.StockInventory.Models.DeleteStockInventoryRequestModel req)
    {
        List<Entities.StockInventory> response = new List<Entities.StockInventory>();
        if (req.DeleteIds != null && req.DeleteIds.Length > 0)
        {
            foreach (var id in req.DeleteIds)
            {
                Entities.StockInventory? stockInventory = await FindAsync(applicationId, id);

                if (stockInventory == null)
                {
                    throw new ArgumentException("StockInventoryNotFound");
                }

                if (stockInventory.StateObj == StockStateEnum.Approved)
                {
                    throw new Exception("StockPickingApproved");
                }
                response.Add(stockInventory);
            }
        }

        if (req.Origin != null)
        {
            // Only the first voucher with this Origin is taken, and a missing one is silently
            // skipped, unlike missing ids, which throw.
            Entities.StockInventory? stockInventories = await _dbContext
            .StockInventories.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Origin == req.Origin);
            if (stockInventories != null)
            {
                if (stockInventories.StateObj == StockStateEnum.Approved)
                {
                    throw new Exception("StockPickingApproved");
                }
                response.Add(stockInventories);
            }
        }


        _dbContext.StockInventories.RemoveRange(response);
        await _dbContext.SaveChangesAsync();

        return response;
    }
    #endregion

    #region Validations
    /// <summary>
    /// Example: saving a new voucher (Id null or empty) named "A" of type "T" when one already
    /// exists returns true; updating that same voucher with its own Id returns false, because the
    /// match is itself.
    /// </summary>
    public virtual async Task<bool> IsNameExist(Guid applicationId, string name, String voucherType, Guid? id)
    {
        var exists = await FindByNameAndVoucherTypeAsync(applicationId, name, voucherType);

        if (exists == null)
        {
            return false;
        }
        if (id == null || id == Guid.Empty)
        {
            return true;
        }
        return exists.Id != id;
    }

    #endregion

    #region Private methods
    private string BuildCacheStockInventoryKey(Guid applicationId)
    {
        return $"{CacheStockInventoryPrefix}{applicationId}";
    }

    private string BuildCacheStockInventoryLineKey(Guid id)
    {
        return $"{CacheStockInventoryLinePrefix}{id}";
    }
    /// <summary>
    /// Builds an untracked query for one application and adds a Where clause for each filter
    /// present, so all given filters must hold together. Inside the assignee, text-list and ACL
    /// filters, the values are combined with Or.
    /// </summary>
    private IQueryable<Entities.StockInventory> BuildQuery(Guid applicationId, StockInventoryQueryModel model)
    {
        IQueryable<Entities.StockInventory> queryable =
            _dbContext.StockInventories.AsNoTracking().Where(s => s.ApplicationId.Equals(applicationId));

        if (model.ListUserId != null && model.ListUserId.Any())
        {
            // PredicateBuilder.New starts with no condition, so each Or adds one user; the list
            // was checked to be non-empty, so at least one term exists.
            var starterPredicatesByUserId = PredicateBuilder.New<Entities.StockInventory>();
            model.ListUserId.ForEach(id =>
            {
                // A plain substring test on the stored metadata text: a voucher matches when the
                // key text and the user id both appear anywhere in it, not only as a key-value
                // pair.
                starterPredicatesByUserId = starterPredicatesByUserId.Or(
                    x =>
                    x.MetadataContent != null &&
                    x.MetadataContent.Contains(AssigneeFieldNameMetadata) &&
                    x.MetadataContent.Contains(id.ToString())
                 );
            });

            queryable = queryable.Where(starterPredicatesByUserId);
        }

        if (!string.IsNullOrWhiteSpace(model.Name))
        {
            queryable = queryable.Where(x => x.Name.ToLower().Contains(model.Name.ToLower()));
        }
        if (!string.IsNullOrWhiteSpace(model.BusinessType))
        {
            // BusinessType is matched against Name, in the same case-insensitive way as the name
            // filter.
            queryable = queryable.Where(x => x.Name.ToLower().Contains(model.BusinessType.ToLower()));
        }
        if (model.LocationSrcId != null)
        {
            queryable = queryable.Where(x => x.LocationSrcId == model.LocationSrcId.Value);
        }
        if (model.LocationDestId != null)
        {
            queryable = queryable.Where(x => x.LocationDestId == model.LocationDestId.Value);
        }
        if (model.FromDate != null)
        {
            // Both date bounds are inclusive and compare the full DateTime, and vouchers with no
            // VoucherDate are dropped. Example: ToDate of the 31st at 00:00 excludes a voucher
            // dated the 31st at 10:00.
            queryable = queryable.Where(x => x.VoucherDate.HasValue && DateTime.Compare(x.VoucherDate.Value, model.FromDate.Value) >= 0);
        }
        if (model.ToDate != null)
        {
            queryable = queryable.Where(x => x.VoucherDate.HasValue && DateTime.Compare(x.VoucherDate.Value, model.ToDate.Value) <= 0);
        }
        if (model.VoucherDate != null)
        {
            // Exact equality, time of day included.
            queryable = queryable.Where(x => x.VoucherDate.HasValue && DateTime.Compare(x.VoucherDate.Value, model.VoucherDate.Value) == 0);
        }
        if (!string.IsNullOrWhiteSpace(model.VoucherType))
        {
            queryable = queryable.Where(s => s.VoucherType == model.VoucherType);
        }
        if (model.ListId != null && model.ListId.Any())
        {
            queryable = queryable.Where(s => model.ListId.Contains(s.Id));
        }
        if (model.StateObj != null)
        {
            // Compares the State text column with the enum name, both lowercased, so "Approved"
            // matches "approved".
            queryable = queryable.Where(s => s.State.ToLower() == model.StateObj.ToString().ToLower());
        }
        if (model.ObjectId != null)
        {
            queryable = queryable.Where(s => s.RelatedObjectId == model.ObjectId.Value);
        }
        if (model.ListTextSearch != null && model.ListTextSearch.Any())
        {
            var xPredicates = PredicateBuilder.New<Entities.StockInventory>();
            foreach (string ts in model.ListTextSearch)
            {
                // A voucher matches when any one search term occurs in any of the four text
                // fields.
                xPredicates = xPredicates.Or(x =>
                    x.AccoungtingObjectName.ToLower().Contains(ts.ToLower()) ||
                    x.Name.ToLower().Contains(ts.ToLower()) ||
                    x.Origin.ToLower().Contains(ts.ToLower()) ||
                    x.Description.ToLower().Contains(ts.ToLower())
                );
            }

            queryable = queryable.Where(xPredicates);
        }

        if (!string.IsNullOrEmpty(model.FullTextSearch))
        {
            // Uses the same four fields as the list search but as a further condition, so with
            // both present a voucher must satisfy each.
            queryable = queryable.Where(x =>
                x.AccoungtingObjectName.ToLower().Contains(model.FullTextSearch.ToLower()) ||
                x.Name.ToLower().Contains(model.FullTextSearch.ToLower()) ||
                x.Origin.ToLower().Contains(model.FullTextSearch.ToLower()) ||
                x.Description.ToLower().Contains(model.FullTextSearch.ToLower())
            );
        }
        if (model.ACLObjectIds != null && model.ACLObjectIds.Any())
        {
            var byQuery = PredicateBuilder.New<Entities.StockInventory>();
            foreach (string aclObjectId in model.ACLObjectIds)
            {
                // Substring test on the ACL text: a voucher matches when any one of the given
                // object ids occurs in it.
                byQuery = byQuery.Or(q => q.ACL.Contains(aclObjectId));
            }

            queryable = queryable.Where(byQuery);
        }

        return queryable;
    }
    #endregion
}
