/*
 * Stores and queries stock inventory vouchers through EF Core, with every row scoped to an
 * application id. Reads use untracked queries, either by key, by name and voucher type, or through
 * BuildQuery, which stacks optional filters from a query model; GetFilterAsync then pages and
 * sorts that query. SaveAsync replaces a whole record after checking that its name is unique
 * within its voucher type. PatchUpdateAsync copies only the fields set in each patch model, and
 * UpdateState builds such patches. After each save the written entities are detached, so the
 * shared context holds no tracked copy that would clash with the next untracked load and Update.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventory
{
    public class StockInventoryRepository : IStockInventoryRepository
    {
        /// <summary>
        /// Shared by every method; write paths detach their entities after saving so that no
        /// tracked instances are carried between calls.
        /// </summary>
        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;
        private const string CacheStockInventoryPrefix = "StockInventory-";
        private const string CacheStockInventoryLinePrefix = "StockInventoryLine-";
        /// <summary>
        /// Substring that BuildQuery looks for in MetadataContent when filtering by assignee.
        /// </summary>
        private const string AssigneeFieldNameMetadata = "AssigneeId";
        public StockInventoryRepository(WarehouseDbContext dataContext, ICacheService cacheService)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
        }

        public virtual async Task<IEnumerable<Entities.StockInventory>> ListAllAsync(Guid applicationId, StockInventoryQueryModel queryModel)
        {
            // Overwrites paging on the caller's model in place, so the caller sees page 1 and size
            // 9999 afterwards; the list is materialized straight from BuildQuery, with no sort
            // applied here.
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 9999;
            var dataQueryResult = BuildQuery(applicationId, queryModel);
            return await dataQueryResult.ToListAsync();
        }
        public virtual async Task<Pagination<Entities.StockInventory>> GetFilterAsync(Guid applicationId, StockInventoryQueryModel queryModel)
        {
            var dataQueryResult = BuildQuery(applicationId, queryModel);
            string orderString = QueryUtils.FormatSortInput(queryModel.Sort);
            // Missing paging values fall back to page 1 and 20 rows; the model's sort text is
            // normalized by QueryUtils.FormatSortInput before ordering.
            return await dataQueryResult.GetPagedOrderAsync(queryModel.CurrentPage ?? 1, queryModel.PageSize ?? 20, orderString);
        }
        public virtual async Task<Entities.StockInventory> FindAsync(Guid applicationId, Guid id)
        {
            // Returns null when the id does not exist or belongs to another application; SaveAsync
            // and the patch path use that null to choose insert over update.
            return await _dbContext.StockInventories.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
        }
        public virtual async Task<Entities.StockInventory> FindByNameAsync(Guid applicationId, string name)
        {
            return await _dbContext.StockInventories.AsNoTracking().FirstOrDefaultAsync(x => x.Name == name && x.ApplicationId == applicationId);
        }
        public virtual async Task<Entities.StockInventory> FindByNameAndVoucherTypeAsync(Guid applicationId, string name, string voucherType)
        {
            return await _dbContext.StockInventories.AsNoTracking().FirstOrDefaultAsync(x => x.Name == name && x.VoucherType == voucherType && x.ApplicationId == applicationId);
        }
        public virtual async Task<Entities.StockInventory> SaveAsync(Guid applicationId, Entities.StockInventory model, Guid actorId)
        {
            // The name must be unique per application and voucher type, not counting the record
            // being saved; a clash throws before anything is written.
            var isExisted = await IsNameExist(applicationId, model.Name, model.VoucherType, model.Id);
            if (isExisted)
            {
                throw new ArgumentException("InventoryNameExist");
            }
            var entity = await FindAsync(applicationId, model.Id);
            if (entity == null)
            {
                // A model whose Id is set but not found is still inserted under a fresh Guid; that
                // new id is written back to the model, which is what the caller receives.
                entity = model.AutoMap<Entities.StockInventory, Entities.StockInventory>();
                entity.Id = Guid.NewGuid();
                entity.ApplicationId = applicationId;
                entity.CreatedByUserId = actorId;
                entity.CreatedOnDate = DateTime.Now;
                entity.LastModifiedOnDate = DateTime.Now;
                _dbContext.StockInventories.Add(entity);
                model.Id = entity.Id;
            }
            else
            {
                // The stored creation fields are copied onto the model before mapping, so a
                // whole-record replace keeps them whatever the caller sent.
                model.CreatedByUserId = entity.CreatedByUserId;
                model.CreatedOnDate = entity.CreatedOnDate;
                entity = model.AutoMap<Entities.StockInventory, Entities.StockInventory>();
                entity.LastModifiedOnDate = DateTime.Now;
                entity.LastModifiedByUserId = actorId;
                entity.ApplicationId = applicationId;
                // FindAsync loaded without tracking, so attaching this newly mapped instance with
                // Update does not collide with a tracked copy of the same key; every column is
                // marked modified.
                _dbContext.StockInventories.Update(entity);
            }
            await _dbContext.SaveChangesAsync().ConfigureAwait(false);
            // Detaching clears this key from the context, so a later load-and-Update in the same
            // context does not meet a second tracked instance.
            _dbContext.Entry(entity).State = EntityState.Detached;
            // Returns the model, not the mapped entity; on insert, Id is the only value filled in
            // on it here.
            return model;
        }
        public async Task<Entities.StockInventory> PatchUpdateAsync(Guid applicationId, StockInventoryPatchUpdateModel stockInventory, Guid actorId)
        {
            // Runs the batch path with one item and returns the single row it produces.
            var models = await PatchUpdateAsync(applicationId, new[] { stockInventory }, actorId);
            return models.FirstOrDefault();
        }
        public async Task<IEnumerable<Entities.StockInventory>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockInventoryPatchUpdateModel> stockInventories, Guid actorId)
        {
            List<Entities.StockInventory> updated = new List<Entities.StockInventory>();
            foreach (var stockInventory in stockInventories)
            {
                // result marks a patch whose id is not found in this application, so the row is
                // inserted instead of updated.
                var result = false;
                Entities.StockInventory orginal = null;
                orginal = await FindAsync(applicationId, stockInventory.Id);
                if (orginal == null)
                {
                    result = true;
                    orginal = new Entities.StockInventory();
                    orginal.ApplicationId = applicationId;
                    // An empty Guid is replaced by a new one; a non-empty id that was not found
                    // becomes the new row's key as given.
                    orginal.Id = (stockInventory.Id != Guid.Empty) ? stockInventory.Id : Guid.NewGuid();
                }
                // Each field is copied only when the patch carries a value: null or empty strings
                // and null nullables leave the stored value as it is, so a patch cannot clear a
                // field. Unlike SaveAsync, no name uniqueness check runs.
                if (!string.IsNullOrEmpty(stockInventory.Name))
                {
                    orginal.Name = stockInventory.Name;
                }
                if (!string.IsNullOrEmpty(stockInventory.Origin))
                {
                    orginal.Origin = stockInventory.Origin;
                }
                if (!string.IsNullOrEmpty(stockInventory.Reference))
                {
                    orginal.Reference = stockInventory.Reference;
                }
                if (stockInventory.ReferenceId.HasValue)
                {
                    orginal.ReferenceId = stockInventory.ReferenceId;
                }
                if (stockInventory.VoucherDate.HasValue)
                {
                    orginal.VoucherDate = stockInventory.VoucherDate;
                }
                if (stockInventory.RelatedObjectId.HasValue)
                {
                    orginal.RelatedObjectId = stockInventory.RelatedObjectId;
                }
                if (stockInventory.LocationSrcId.HasValue)
                {
                    orginal.LocationSrcId = stockInventory.LocationSrcId;
                }
                if (stockInventory.LocationDestId.HasValue)
                {
                    orginal.LocationDestId = stockInventory.LocationDestId;
                }
                if (stockInventory.AccountingObjectId.HasValue)
                {
                    orginal.AccountingObjectId = stockInventory.AccountingObjectId;
                }
                if (stockInventory.StateObj.HasValue)
                {
                    orginal.StateObj = stockInventory.StateObj.Value;
                }
                if (stockInventory.IsDone.HasValue)
                {
                    orginal.IsDone = stockInventory.IsDone.Value;
                }
                if (stockInventory.Order.HasValue)
                {
                    orginal.Order = stockInventory.Order.Value;
                }
                // The metadata object is replaced as a whole when given, not merged with the
                // stored one.
                if (stockInventory.MetadataContentObjs != null)
                {
                    orginal.MetadataContentObjs = stockInventory.MetadataContentObjs;
                }
                if (!string.IsNullOrEmpty(stockInventory.VoucherType))
                {
                    orginal.VoucherType = stockInventory.VoucherType;
                }
                if (!string.IsNullOrEmpty(stockInventory.Description))
                {
                    orginal.Description = stockInventory.Description;
                }
                if (!string.IsNullOrEmpty(stockInventory.RelatedObjectType))
                {
                    orginal.RelatedObjectType = stockInventory.RelatedObjectType;
                }
                if (!string.IsNullOrEmpty(stockInventory.RelatedObjectName))
                {
                    orginal.RelatedObjectName = stockInventory.RelatedObjectName;
                }
                if (!string.IsNullOrEmpty(stockInventory.LocationSrcName))
                {
                    orginal.LocationSrcName = stockInventory.LocationSrcName;
                }
                if (!string.IsNullOrEmpty(stockInventory.LocationDestName))
                {
                    orginal.LocationDestName = stockInventory.LocationDestName;
                }
                if (!string.IsNullOrEmpty(stockInventory.AccoungtingObjectName))
                {
                    orginal.AccoungtingObjectName = stockInventory.AccoungtingObjectName;
                }
                if (!string.IsNullOrEmpty(stockInventory.WorkflowState))
                {
                    orginal.WorkflowState = stockInventory.WorkflowState;
                }
                if (!string.IsNullOrEmpty(stockInventory.WorkflowStatus))
                {
                    orginal.WorkflowStatus = stockInventory.WorkflowStatus;
                }
                // Modification tracking runs for every row, and creation tracking only for
                // inserted ones.
                orginal.UpdateTracking(actorId);
                if (result)
                {
                    orginal.CreateTracking(actorId);
                    _dbContext.StockInventories.Add(orginal);
                }
                else
                {
                    // Update marks all columns modified, writing the merged values held by the
                    // untracked copy.
                    _dbContext.StockInventories.Update(orginal);
                }
                updated.Add(orginal);
            }
            // One SaveChanges covers the whole batch. An id listed twice puts two instances with
            // the same key into the context, which EF Core refuses when the second one is
            // attached.
            await _dbContext.SaveChangesAsync().ConfigureAwait(false);
            foreach (var stockInventory in updated)
            {
                // Detached for the same reason as in SaveAsync.
                _dbContext.Entry(stockInventory).State = EntityState.Detached;
            }
            return updated;
        }

        public virtual async Task<IEnumerable<Entities.StockInventory>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, Guid actorId)
        {
            // Each id becomes a patch that sets only the state and IsDone. IsDone is true for
            // Confirmed and false for any other state, so moving a voucher back to Created clears
            // it. Ids that are not found go through the insert branch of the patch path and become
            // new rows carrying just these fields.
            return await PatchUpdateAsync(applicationId, ids.Select(x => new StockInventoryPatchUpdateModel
            {
                Id = x,
                StateObj = stateObj,
                IsDone = stateObj == StockStateEnum.Confirmed
            }), actorId);
        }
        public virtual async Task<Entities.StockInventory> DeleteAsync(Guid applicationId, Guid id)
        {
            var response = await FindAsync(applicationId, id);
            if (response == null)
            {
                throw new Exception("StockInventoryNotFound");
            }
            // Only vouchers still in the Created state can be removed here; any other state
            // throws.
            if (response.StateObj != StockStateEnum.Created)
            {
                throw new Exception("InventoryStateNotUndefined");
            }
            // Remove attaches the untracked entity and marks it deleted.
            _dbContext.StockInventories.Remove(response);
            await _dbContext.SaveChangesAsync().ConfigureAwait(false);
            return response;
        }
        public virtual async Task<List<Entities.StockInventory>> DeleteManyAsync(Guid applicationId, DeleteStockInventoryRequestModel req)
        {
            List<Entities.StockInventory> response = new List<Entities.StockInventory>();
            // All ids are checked before anything is removed, so one missing or Confirmed voucher
            // throws and nothing in the request is deleted. This path blocks only Confirmed, so
            // states that DeleteAsync refuses can be deleted here.
            if (req.DeleteIds != null && req.DeleteIds.Length > 0)
            {
                foreach (var delId in req.DeleteIds)
                {
                    var stockInventory = await FindAsync(applicationId, delId);
                    if (stockInventory == null)
                    {
                        throw new ArgumentException("StockInventoryNotFound");
                    }
                    if (stockInventory.StateObj == StockStateEnum.Confirmed)
                    {
                        throw new Exception("StockPickingApproved");
                    }
                    response.Add(stockInventory);
                }
            }
            if (req.Origin != null)
            {
                // Only the first voucher with that Origin is taken, and this query is tracked,
                // unlike FindAsync.
                var resq = await _dbContext.StockInventories.FirstOrDefaultAsync(x =>
                                   x.ApplicationId == applicationId &&
                                   x.Origin == req.Origin);
                if (resq != null)
                {
                    if (resq.StateObj == StockStateEnum.Confirmed)
                    {
                        throw new Exception("StockPickingApproved");
                    }
                    response.Add(resq);
                }
            }
            // With no ids and no matching origin the range is empty, and an empty list is
            // returned.
            _dbContext.StockInventories.RemoveRange(response);
            await _dbContext.SaveChangesAsync().ConfigureAwait(false);
            return response;
        }

        public virtual async Task<bool> IsNameExist(Guid applicationId, string name, string voucherType, Guid? id)
        {
            // Example: a row with id A already has this name and voucher type. Passing id A gives
            // false, because the record is saving itself; id B gives true; a null or empty id
            // gives true, since a new record would duplicate the name.
            var existed = await FindByNameAndVoucherTypeAsync(applicationId, name, voucherType);
            if (existed == null)
            {
                return false;
            }
            if (id == null || id == Guid.Empty)
            {
                return true;
            }
            return existed.Id != id;
        }

        private string BuildCacheStockInventoryKey(Guid applicationId)
        {
            // The key is the prefix followed by the Guid's default text form.
            return $"{CacheStockInventoryPrefix}{applicationId}";
        }

        private string BuildCacheStockInventoryLineKey(Guid id)
        {
            return $"{CacheStockInventoryLinePrefix}{id}";
        }
        private IQueryable<Entities.StockInventory> BuildQuery(Guid applicationId, StockInventoryQueryModel model)
        {
            // The filters below are ANDed onto this application-scoped, untracked query, and each
            // one applies only when its model value is present.
            var query = _dbContext.StockInventories.AsNoTracking().Where(s => s.ApplicationId.Equals(applicationId));
            if (model.ListUserId != null && model.ListUserId.Any())
            {
                // One OR branch per user id: a row matches when its raw MetadataContent text
                // contains both the assignee field name and the id string anywhere. This is a
                // substring test, not a parse of the metadata.
                var expression = LinqKit.PredicateBuilder.New<Entities.StockInventory>();
                model.ListUserId.ForEach(id =>
                {
                    expression = expression.Or(x => x.MetadataContent != null && x.MetadataContent.Contains(AssigneeFieldNameMetadata) && x.MetadataContent.Contains(id.ToString()));
                });
                query = query.Where(expression);
            }
            if (!string.IsNullOrWhiteSpace(model.Name))
            {
                query = query.Where(x => x.Name.ToLower().Contains(model.Name.ToLower()));
            }
            if (!string.IsNullOrWhiteSpace(model.BusinessType))
            {
                // BusinessType is matched against Name, using the same case-insensitive contains
                // as the name filter.
                query = query.Where(x => x.Name.ToLower().Contains(model.BusinessType.ToLower()));
            }
            if (model.LocationSrcId.HasValue)
            {
                query = query.Where(x => x.LocationSrcId == model.LocationSrcId.Value);
            }
            if (model.LocationDestId.HasValue)
            {
                query = query.Where(x => x.LocationDestId == model.LocationDestId.Value);
            }
            if (model.FromDate.HasValue)
            {
                // The From and To bounds are inclusive, and rows without a VoucherDate are
                // excluded whenever any date filter is set.
                query = query.Where(x => x.VoucherDate.HasValue && DateTime.Compare(x.VoucherDate.Value, model.FromDate.Value) >= 0);
            }
            if (model.ToDate.HasValue)
            {
                query = query.Where(x => x.VoucherDate.HasValue && DateTime.Compare(x.VoucherDate.Value, model.ToDate.Value) <= 0);
            }
            if (model.VoucherDate.HasValue)
            {
                // Exact match, with the time part included.
                query = query.Where(x => x.VoucherDate.HasValue && DateTime.Compare(x.VoucherDate.Value, model.VoucherDate.Value) == 0);
            }
            if (!string.IsNullOrWhiteSpace(model.VoucherType))
            {
                query = query.Where(s => s.VoucherType == model.VoucherType);
            }
            if ((model.ListId != null) && model.ListId.Any())
            {
                query = query.Where(s => model.ListId.Contains(s.Id));
            }
            if (model.StateObj.HasValue)
            {
                // The enum value's name is compared case-insensitively with the State text column,
                // so Confirmed matches the state text confirmed.
                query = query.Where(s => s.State.ToLower() == model.StateObj.ToString().ToLower());
            }
            if (model.ObjectId.HasValue)
            {
                query = query.Where(s => s.RelatedObjectId == model.ObjectId.Value);
            }
            if (model.ListTextSearch != null && model.ListTextSearch.Any())
            {
                // Terms are ORed: a row matches if any term appears, case-insensitively, in any of
                // the four text columns.
                var expFilter = LinqKit.PredicateBuilder.New<Entities.StockInventory>();
                foreach (var ts in model.ListTextSearch)
                {
                    expFilter = expFilter.Or(x => (x.AccoungtingObjectName.ToLower().Contains(ts.ToLower())
                                                || x.Name.ToLower().Contains(ts.ToLower())
                                                || x.Origin.ToLower().Contains(ts.ToLower())
                                                || x.Description.ToLower().Contains(ts.ToLower())));
                }
                query = query.Where(expFilter);
            }

            if (!string.IsNullOrEmpty(model.FullTextSearch))
            {
                // The single search term is ANDed with the list search above and checks the same
                // four columns.
                query = query.Where(x => (x.AccoungtingObjectName.ToLower().Contains(model.FullTextSearch.ToLower())
                                                || x.Name.ToLower().Contains(model.FullTextSearch.ToLower())
                                                || x.Origin.ToLower().Contains(model.FullTextSearch.ToLower())
                                                || x.Description.ToLower().Contains(model.FullTextSearch.ToLower())));
            }
            if (model.ACLObjectIds != null && model.ACLObjectIds.Any())
            {
                // A row is kept when its ACL contains any one of the given object ids.
                var expAclObject = LinqKit.PredicateBuilder.New<Entities.StockInventory>();
                foreach (var aclObjectId in model.ACLObjectIds)
                {
                    expAclObject = expAclObject.Or(q => q.ACL.Contains(aclObjectId));
                }
                query = query.Where(expAclObject);
            }
            return query;
        }
    }
}
