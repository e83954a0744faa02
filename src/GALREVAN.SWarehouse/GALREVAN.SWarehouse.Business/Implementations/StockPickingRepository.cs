/*
 * Stores and queries warehouse stock picking records through an EF Core context, and every query
 * filters by an application id. Reads either list all records, filter and page them, or look up
 * one record by id, origin or name. Writes come in two forms: a full save, which copies every
 * listed field from the request, and a patch, which applies only the values that were supplied.
 * Each batch method gathers its changes on the tracked context and commits them with one
 * SaveChangesAsync at the end, so an exception thrown partway through leaves nothing from that
 * call saved. New records without a name get one from a sequence service keyed by voucher type,
 * and locking by origin then removes a per-application cache entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.BaseService.Business.Sequence.Models;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockPicking.Models;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System.Collections;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LinqKit;

namespace GALREVAN.SWarehouse.Business.Stock.StockPicking
{
    using StockPicking = global::GALREVAN.SWarehouse.Entities.StockPicking;

    public class StockPickingRepository : IStockPickingRepository
    {
        /// <summary>
        /// Prefix of the cache key built by BuildCacheKey; the full key has the form
        /// "StockPicking-all-{applicationId}".
        /// </summary>
        private const string CachePrefix = "StockPicking-";

        /// <summary>
        /// Marker text that GetFilterAsync looks for inside the raw MetadataContent string when it
        /// filters by assigned user.
        /// </summary>
        private const string AssigneeFieldNameMetadata = "AssigneeId";

        /// <summary>
        /// Shared tracked context. The Find methods return tracked entities, and the save, patch,
        /// lock and delete methods change them and commit through this same context.
        /// </summary>
        private readonly WarehouseDbContext _dbContext;
        private readonly IStockMoveRepository _stockMoveRepository;
        private readonly IStockMoveLineRepository _stockMoveLineRepository;
        /// <summary>
        /// Supplies the next number for a voucher-type sequence code.
        /// GetNameFromSequenceByVoucherType uses it to name new pickings.
        /// </summary>
        private readonly ISequenceService _iSequenceService;
        /// <summary>
        /// Used only to remove the per-application key in InvalidCache.
        /// </summary>
        private readonly ICacheService _cacheService;
        public StockPickingRepository(WarehouseDbContext dataContext, IStockMoveRepository stockMoveRepository, IStockMoveLineRepository stockMoveLineRepository,

        ISequenceService iSequenceService, ICacheService cacheService)
        {
            _dbContext = dataContext;
            _stockMoveRepository = stockMoveRepository;
            _stockMoveLineRepository = stockMoveLineRepository;
            _iSequenceService = iSequenceService;
            _cacheService = cacheService;
        }


        
        #region CRUD
        /// <summary>
        /// Returns every picking of the application without tracking, so changing the returned
        /// entities has no effect unless they are attached again.
        /// </summary>
        public virtual async Task<IEnumerable<StockPicking>> ListAllAsync(Guid applicationId)
        {
            return await _dbContext.StockPickings
                .Where(s => s.ApplicationId.Equals(applicationId))
                .AsNoTracking()
                .ToListAsync();
        }

        /// <summary>
        /// Builds one IQueryable step by step; each filter that is present adds a Where, so all
        /// supplied criteria must hold together. Null or blank criteria add nothing. A model with
        /// no criteria therefore pages through all of the application's pickings.
        /// </summary>
        public virtual async Task<Pagination<StockPicking>> GetFilterAsync(Guid applicationId, StockPickingQueryModel model)
        {
            var query = _dbContext.StockPickings.Where(s => s.ApplicationId.Equals(applicationId))
                                                .AsNoTracking();

            if (!string.IsNullOrWhiteSpace(model.Name))
            {
                query = query.Where(x => x.Name.ToLower().Contains(model.Name.ToLower()));
            }

            if (!string.IsNullOrWhiteSpace(model.BusinessType))
            {
                query = query.Where(x => x.Name.ToLower().Contains(model.BusinessType.ToLower()));
            }

            // For a list of user ids, a record matches if its metadata text contains the assignee
            // marker and the string form of any one of the ids. This is a substring test on the
            // serialized text, not a lookup of a parsed field.
            if (model.ListUserId != null && model.ListUserId.Any())
            {
                // The predicates are joined with Or, so one matching user is enough. The whole
                // Or-group is then joined to the query with And.
                var predicate = PredicateBuilder.New<StockPicking>();

                model.ListUserId.ForEach(id =>
                {
                    predicate = predicate.Or(x => x.MetadataContent != null && x.MetadataContent.Contains(AssigneeFieldNameMetadata) && x.MetadataContent.Contains(id.ToString()));
                });
                query = query.Where(predicate);
            }

            if (model.LocationSrcId != null)
            {
                query = query.Where(x => x.LocationSrcId == model.LocationSrcId.Value);
            }

            if (model.LocationDestId != null)
            {
                query = query.Where(x => x.LocationDestId == model.LocationDestId.Value);
            }

            // The date bounds compare the full DateTime and are inclusive. Records with no
            // DateDone are excluded whenever any date filter is set. For example, a ToDate of
            // midnight on the 31st excludes a DateDone at 10:00 that same day.
            if (model.FromDate != null)
            {
                query = query.Where(x => x.DateDone.HasValue && DateTime.Compare(x.DateDone.Value, model.FromDate.Value) >= 0);
            }

            if (model.ToDate != null)
            {
                query = query.Where(x => x.DateDone.HasValue && DateTime.Compare(x.DateDone.Value, model.ToDate.Value) <= 0);
            }

            // The exact-date filter needs DateDone to equal the given value to the tick, not just
            // fall on the same day.
            if (model.DateDone != null)
            {
                query = query.Where(x => x.DateDone.HasValue && DateTime.Compare(x.DateDone.Value, model.DateDone.Value) == 0);
            }

            if (!string.IsNullOrWhiteSpace(model.Name))
            {
                query = query.Where(x => x.Name.ToLower().Contains(model.Name.ToLower()));
            }

            if (!string.IsNullOrWhiteSpace(model.VoucherType))
            {
                query = query.Where(s => s.VoucherType == model.VoucherType);
            }

            // Translated to an SQL IN over the given ids. An empty but non-null list gives no
            // rows.
            if (model.ListId != null)
            {
                query = query.Where(s => model.ListId.Contains(s.Id));
            }

            // Matches the stored State string against the enum name in lower case. For example,
            // StockStateEnum.Posted matches a State of "posted".
            if (model.StateObj != null)
            {
                query = query.Where(s => s.State == model.StateObj.ToString().ToLower());
            }

            #region search by any of the given texts
            // Each search term may appear, ignoring case, in the accounting object name, name,
            // origin or description. A record passes if any term matches any of these four fields.
            if (model.ListTextSearch != null && model.ListTextSearch.Any())
            {
                var predicate = PredicateBuilder.New<StockPicking>();

                foreach (var ts in model.ListTextSearch)
                {
                    predicate = predicate.Or(x => x.AccoungtingObjectName.ToLower().Contains(ts.ToLower())
                         || x.Name.ToLower().Contains(ts.ToLower())
                        || x.Origin.ToLower().Contains(ts.ToLower())
                        || x.Description.ToLower().Contains(ts.ToLower()));
                }
                query = query.Where(predicate);
            }
            #endregion

            // The single full-text term is joined with And to the term list above, so a record
            // must satisfy both when both are given.
            if (!string.IsNullOrEmpty(model.FullTextSearch))
            {
                query = query.Where(x => x.AccoungtingObjectName.ToLower().Contains(model.FullTextSearch.ToLower())
                                     || x.Name.ToLower().Contains(model.FullTextSearch.ToLower())
                                     || x.Origin.ToLower().Contains(model.FullTextSearch.ToLower())
                                    || x.Description.ToLower().Contains(model.FullTextSearch.ToLower())
                                    );
            }

            #region check permission for user
            // Restricts results to records whose ACL contains at least one of the caller's ACL
            // object ids. With no ids, no permission filter is applied.
            if (model.ACLObjectIds != null && model.ACLObjectIds.Any())
            {
                var predicateAclObjectId = PredicateBuilder.New<StockPicking>();

                foreach (var aclObjectId in model.ACLObjectIds)
                {
                    predicateAclObjectId = predicateAclObjectId.Or(q => q.ACL.Contains(aclObjectId));
                }
                query = query.Where(predicateAclObjectId);
            }
            #endregion

            // When the page or size is missing, the defaults are page 1 and page size 20. The sort
            // text is normalized before it is passed to the paging helper, which applies ordering,
            // skip and take.
            string sortBy = model.Sort.FormatSortInput();
            return await query.GetPagedOrderAsync(model.CurrentPage ?? 1, model.PageSize ?? 20, sortBy);
        }

        /// <summary>
        /// Returns a tracked entity, or null. SaveAsync, PatchUpdateAsync and DeleteAsync change or
        /// remove what this returns.
        /// </summary>
        public virtual async Task<StockPicking> FindAsync(Guid applicationId, Guid id)
        {
            return await _dbContext.StockPickings.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
        }

        /// <summary>
        /// Several pickings can share an origin, as LockStockPicking shows. FirstOrDefaultAsync
        /// without ordering returns one of them, and which one is not defined.
        /// </summary>
        public virtual async Task<StockPicking> FindAsync(Guid applicationId, string origin)
        {
            return await _dbContext.StockPickings.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Origin == origin);
        }

        /// <summary>
        /// Used by IsNameExist for the uniqueness check on names. Returns a tracked entity or null.
        /// </summary>
        public virtual async Task<StockPicking> FindByNameAsync(Guid applicationId, string name)
        {
            return await _dbContext.StockPickings.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Name == name);
        }

        /// <summary>
        /// Wraps the single item in a list and runs the batch save, then returns its only result.
        /// </summary>
        public virtual async Task<StockPicking> SaveAsync(Guid applicationId, StockPickingRequestModel stockPicking, Guid actorId)
        {
            return (await SaveAsync(applicationId, new List<StockPickingRequestModel> { stockPicking }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Full save. For each request, a record found by id has every listed field overwritten,
        /// and null values in the request overwrite too. A record not found is created. All
        /// additions and updates are committed together after the loop.
        /// </summary>
        public virtual async Task<IEnumerable<StockPicking>> SaveAsync(Guid applicationId, IEnumerable<StockPickingRequestModel> stockPickings, Guid actorId)
        {
            List<StockPicking> updated = new List<StockPicking>();
            foreach (var stockPicking in stockPickings)
            {
                // The name check runs before the lookup. It throws if another record already has
                // this name; a record whose id equals the request id is not counted as a clash.
                if (await IsNameExist(applicationId, stockPicking.Name, stockPicking.Id))
                {
                    throw new ArgumentException("StockPickingNameExist");
                }

                    var exist = await FindAsync(applicationId, stockPicking.Id);
            if (exist == null)
            {
                // Creates the entity by mapping from the request. The id, application and tracking
                // fields are then set explicitly so that mapped values cannot stand for them.
                exist = stockPicking.AutoMap<StockPickingRequestModel, StockPicking>();

                // A new picking without a name takes the next value of the sequence that matches
                // its voucher type.
                if (string.IsNullOrEmpty(exist.Name))
                {
                    exist.Name = await GetNameFromSequenceByVoucherType(applicationId, exist.VoucherType);
                }

                    // Keeps the caller's id when one was sent, so a client can create a record
                    // under an id it chose; otherwise a fresh one is generated.
                    exist.Id = stockPicking.Id != Guid.Empty ? stockPicking.Id : Guid.NewGuid();
                    exist.ApplicationId = applicationId;

                    // Create and update tracking are both stamped with the actor, so a new record
                    // starts with matching created and updated info.
                    exist.CreateTracking(actorId);
                    exist.UpdateTracking(actorId);

                    _dbContext.StockPickings.Add(exist);
                    updated.Add(exist);
                }
                else
                {
                    // The update path copies the fields below one by one. Fields that are not
                    // listed, such as ReferenceId and the metadata, keep their stored values.
                    exist.Name = stockPicking.Name;
                    exist.Origin = stockPicking.Origin;
                    exist.VoucherType = stockPicking.VoucherType;

                    exist.Description = stockPicking.Description;
                    exist.MoveType = stockPicking.MoveType;
                    exist.State = stockPicking.State;
                    exist.StateObj = stockPicking.StateObj;
                    exist.Order = stockPicking.Order;
                    exist.EffectiveDate = stockPicking.EffectiveDate;
                    exist.DateDone = stockPicking.DateDone;

                    exist.LocationSrcId = stockPicking.LocationSrcId;
                    exist.LocationSrcName = stockPicking.LocationSrcName;
                    exist.LocationDestId = stockPicking.LocationDestId;
                    exist.LocationDestName = stockPicking.LocationDestName;

                    exist.AccountingObjectId = stockPicking.AccountingObjectId;
                    exist.AccoungtingObjectName = stockPicking.AccoungtingObjectName;
                    exist.CompanyId = stockPicking.CompanyId;
                    exist.CompanyName = stockPicking.CompanyName;
                    exist.IsLocked = stockPicking.IsLocked;
                    exist.ImmediateTransfer = stockPicking.ImmediateTransfer;
                    exist.Printed = stockPicking.Printed;
                    exist.GroupId = stockPicking.GroupId;
                    exist.CarrierPrice = stockPicking.CarrierPrice;
                    exist.CarrierId = stockPicking.CarrierId;
                    exist.CarrierName = stockPicking.CarrierName;
                    exist.CarrierId = stockPicking.CarrierId;
                    exist.Volume = stockPicking.Volume;
                    exist.Weight = stockPicking.Weight;
                    exist.Reference = stockPicking.Reference;
                    exist.TotalAmount = stockPicking.TotalAmount;
                    exist.TotalPicking = stockPicking.TotalPicking;
                    exist.WorkflowState = stockPicking.WorkflowState;
                    exist.WorkflowStatus = stockPicking.WorkflowStatus;
                    exist.IntergratedMessage = stockPicking.IntergratedMessage;
                    exist.IntegratedStatus = stockPicking.IntegratedStatus;
                    exist.WorkflowState = stockPicking.WorkflowState;

                    // Copies the request's ACL object onto the entity. GetFilterAsync filters
                    // permissions on the ACL property.
                    exist.ACLObject = stockPicking.ACLObject;

                    // Only update tracking is changed, so the original creator and creation time
                    // are kept.
                    exist.UpdateTracking(actorId);
                    exist.ApplicationId = applicationId;
                    _dbContext.StockPickings.Update(exist);
                    updated.Add(exist);
                }
            }

            // Single commit for the whole batch. If a later item threw earlier in the loop, this
            // line is not reached.
            await _dbContext.SaveChangesAsync();

            return updated;
        }

        /// <summary>
        /// Wraps one patch in a list. Missing ids are skipped, so the result is null when the
        /// record does not exist.
        /// </summary>
        public virtual async Task<StockPicking> PatchUpdateAsync(Guid applicationId, StockPickingPatchRequestModel model, Guid actorId)
        {
            return (await PatchUpdateAsync(applicationId, new List<StockPickingPatchRequestModel> { model }, actorId)).FirstOrDefault();
        }
        /// <summary>
        /// Batch patch that skips ids not found instead of creating records.
        /// </summary>
        public virtual async Task<IEnumerable<StockPicking>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockPickingPatchRequestModel> models, Guid actorId)
        {
            return await PatchUpdateAsync(applicationId, models, actorId, true);
        }
        /// <summary>
        /// Patch semantics: only non-null values and non-blank strings are written, so a patch
        /// cannot clear a field to null or empty. When ignoreIfNotExist is false, unknown or empty
        /// ids create new records. The returned list holds only the records that were touched.
        /// </summary>
        public virtual async Task<IEnumerable<StockPicking>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockPickingPatchRequestModel> models, Guid actorId, bool ignoreIfNotExist)
        {
            List<StockPicking> updated = new List<StockPicking>();
            foreach (var model in models)
            {
                StockPicking exist = null;
                bool createNew = false;
                if (model.Id == Guid.Empty)
                {
                    // Auto generate key.
                    if (ignoreIfNotExist)
                    {
                        // With ignoreIfNotExist, a model without an id is dropped silently and
                        // does not appear in the result.
                        continue;
                    }
                    else
                    {
                        // The generated id is written back onto the caller's model as well as onto
                        // the new entity.
                        model.Id = Guid.NewGuid();
                        createNew = true;

                        exist = model.AutoMap<StockPickingPatchRequestModel, StockPicking>();
                    }
                }
                else
                {
                    exist = await FindAsync(applicationId, model.Id);
                    if (exist == null)
                    {
                        if (ignoreIfNotExist)
                        {
                            continue;
                        }
                        createNew = true;

                        // A new record is first mapped from the patch. The conditional assignments
                        // below then apply the same supplied values again over that mapped entity.
                        exist = model.AutoMap<StockPickingPatchRequestModel, StockPicking>();
                    }
                }

                // The application id is always forced to the given application, for new and
                // existing records alike.
                exist.ApplicationId = applicationId;

                // Update info
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    exist.Name = model.Name;
                }
                    

                if (!string.IsNullOrWhiteSpace(model.Origin))
                {
                    exist.Origin = model.Origin;
                }
                    

                if (!string.IsNullOrWhiteSpace(model.VoucherType))
                {
                    exist.VoucherType = model.VoucherType;
                }
                    

                if (!string.IsNullOrWhiteSpace(model.Description))
                {
                    exist.Description = model.Description;
                }
                    

                if (!string.IsNullOrWhiteSpace(model.MoveType))
                {
                    exist.MoveType = model.MoveType;
                }
                

                // Only StateObj is patched. The State string that GetFilterAsync matches on is not
                // assigned anywhere in this method.
                if (model.StateObj.HasValue)
                {
                    exist.StateObj = model.StateObj.Value;
                }
                
                if (model.Order.HasValue)
                {
                    exist.Order = model.Order;
                }
                

                if (model.EffectiveDate.HasValue)
                {
                    exist.EffectiveDate = model.EffectiveDate;
                }
                    

                if (model.DateDone.HasValue)
                {
                    exist.DateDone = model.DateDone.Value;
                }

                if (model.LocationSrcId.HasValue)
                {
                    exist.LocationSrcId = model.LocationSrcId.Value;
                }

                if (!string.IsNullOrWhiteSpace(model.LocationSrcName))
                {
                    exist.LocationSrcName = model.LocationSrcName;
                }

                if (model.LocationDestId.HasValue)
                {
                    exist.LocationDestId = model.LocationDestId.Value;
                }

                if (!string.IsNullOrWhiteSpace(model.LocationDestName))
                {
                    exist.LocationDestName = model.LocationDestName;
                }

                if (model.AccountingObjectId.HasValue)
                {
                    exist.AccountingObjectId = model.AccountingObjectId.Value;
                }

                if (!string.IsNullOrWhiteSpace(model.AccoungtingObjectName))
                {
                    exist.AccoungtingObjectName = model.AccoungtingObjectName;
                }

                if (model.CompanyId.HasValue)
                {
                    exist.CompanyId = model.CompanyId.Value;
                }

                if (!string.IsNullOrWhiteSpace(model.CompanyName))
                {
                    exist.CompanyName = model.CompanyName;
                }

                if (model.IsLocked.HasValue)
                {
                    exist.IsLocked = model.IsLocked.Value;
                }

                if (model.ImmediateTransfer.HasValue)
                {
                    exist.ImmediateTransfer = model.ImmediateTransfer.Value;
                }

                if (model.Printed.HasValue)
                {
                    exist.Printed = model.Printed.Value;
                }

                if (model.GroupId.HasValue)
                {
                    exist.GroupId = model.GroupId.Value;
                }
                if (model.CarrierPrice.HasValue)
                {
                    exist.CarrierPrice = model.CarrierPrice.Value;
                }
                if (model.CarrierId.HasValue)
                {
                    exist.CarrierId = model.CarrierId.Value;
                }

                if (!string.IsNullOrWhiteSpace(model.CarrierName))
                {
                    exist.CarrierName = model.CarrierName;
                }
                if (model.Volume.HasValue)
                {
                    exist.Volume = model.Volume.Value;
                }
                if (model.Weight.HasValue)
                {
                    exist.Weight = model.Weight.Value;
                }

                if (!string.IsNullOrWhiteSpace(model.Reference))
                {
                    exist.Reference = model.Reference;
                }

                if (model.ReferenceId.HasValue)
                {
                    exist.ReferenceId = model.ReferenceId.Value;
                }

                if (model.TotalAmount.HasValue)
                {
                    exist.TotalAmount = model.TotalAmount.Value;
                }

                if (model.TotalPicking.HasValue)
                {
                    exist.TotalPicking = model.TotalPicking.Value;
                }

                if (!string.IsNullOrWhiteSpace(model.WorkflowState))
                {
                    exist.WorkflowState = model.WorkflowState;
                }

                if (!string.IsNullOrWhiteSpace(model.WorkflowStatus))
                {
                    exist.WorkflowStatus = model.WorkflowStatus;
                }

                if (!string.IsNullOrWhiteSpace(model.IntegratedStatus))
                {
                    exist.IntegratedStatus = model.IntegratedStatus;
                }

                if (!string.IsNullOrWhiteSpace(model.IntergratedMessage))
                {
                    exist.IntergratedMessage = model.IntergratedMessage;
                }

                // Metadata is replaced as a whole object when supplied. This is the only write
                // path here for the metadata that the assignee filter reads.
                if (model.MetadataContentObjs != null)
                {
                    exist.MetadataContentObjs = model.MetadataContentObjs;
                }

                // The entity is added to the result before it is attached, so the returned
                // instances are the same objects that get saved.
                updated.Add(exist);
                if (createNew)
                {
                    exist.CreateTracking(actorId);
                    exist.UpdateTracking(actorId);

                    _dbContext.StockPickings.Add(exist);
                }
                else
                {
                    exist.UpdateTracking(actorId);
                    _dbContext.StockPickings.Update(exist);
                }
            }

            // One commit for all patched and created records in the batch.
            await _dbContext.SaveChangesAsync();

            return updated;
        }

        /// <summary>
        /// Locks every non-final picking with this origin and marks it Posted. Pickings whose
        /// WorkflowStatus is "Final" are left unchanged. Returns true even when nothing matched.
        /// </summary>
        public virtual async Task<bool> LockStockPicking(Guid applicationId, string origin)
        {
            // Loads the matches synchronously with ToList inside the async method. They are
            // tracked, so the property changes below are detected.
            var stockPickings = _dbContext.StockPickings.Where(s => s.ApplicationId == applicationId && s.Origin == origin && s.WorkflowStatus != "Final").ToList();

            foreach (var stockPicking in stockPickings)
            {
                stockPicking.IsLocked = true;
                stockPicking.StateObj = StockStateEnum.Posted;
            }

            _dbContext.StockPickings.UpdateRange(stockPickings);

            await _dbContext.SaveChangesAsync();

            // After the commit, the cached per-application entry is removed so later readers of
            // that key do not get the state from before the lock.
            InvalidCache(applicationId);

            return true;
        }

        /// <summary>
        /// Sets StateObj on many records through the patch path with ignoreIfNotExist true. Unknown
        /// ids are skipped without error, and only existing records come back.
        /// </summary>
        public virtual async Task<IEnumerable<StockPicking>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, Guid actorId)
        {

            return await PatchUpdateAsync(applicationId, ids.Select(x => new StockPickingPatchRequestModel
            {
                Id = x,
                StateObj = stateObj

            }), actorId);
        }

        /// <summary>
        /// Throws if the record is missing in this application. A found record is removed and
        /// committed right away, with no check of its state.
        /// </summary>
        public virtual async Task<StockPicking> DeleteAsync(Guid applicationId, Guid id)
        {
            var stock = await FindAsync(applicationId, id);

            if (stock == null)
            {
                throw new Exception("StockPickingNotFound");
            }
            _dbContext.Remove(stock);
            await _dbContext.SaveChangesAsync();
            return stock;
        }

        /// <summary>
        /// Deletes by id list and/or by origin in one commit. A missing or Approved record throws,
        /// and because the commit is at the end, nothing from this call is saved in that case.
        /// </summary>
        public virtual async Task<List<StockPicking>> DeleteManyAsync(Guid applicationId, DeleteStockPickingRequestModel req)
        {
            var response = new List<StockPicking>();

            // A null or empty id array skips this part, so a request with only Origin still works.
            if (req.DeleteIds != null && req.DeleteIds.Length != 0)
            {
                foreach (var id in req.DeleteIds)
                {
                    var stock = await FindAsync(applicationId, id);

                    if (stock == null)
                    {
                        throw new ArgumentException("StockPickingNotFound");
                    }

                    // Approved pickings may not be deleted, and one such record blocks the whole
                    // request.
                    if (stock.StateObj == StockStateEnum.Approved)
                    {
                        throw new Exception("StockPickingApproved");
                    }

                    response.Add(stock);
                    _dbContext.StockPickings.Remove(stock);

                }
            }

            // Deletes a single picking found by origin. When several share the origin, only the
            // one FindAsync returns is removed.
            if (req.Origin != null)
            {
                var stockPicking = await FindAsync(applicationId, req.Origin);

                if (stockPicking == null)
                {
                    throw new ArgumentException("StockPickingNotFound");
                }

                if (stockPicking.StateObj == StockStateEnum.Approved)
                {
                    throw new Exception("StockPickingApproved");
                }
                response.Add(stockPicking);


                _dbContext.StockPickings.Remove(stockPicking);
            }

            await _dbContext.SaveChangesAsync();
            return response;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Public despite its region name. It removes the cache key that LockStockPicking clears
        /// after it commits.
        /// </summary>
        public void InvalidCache(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);

            _cacheService.Remove(cacheKey);
        }

        /// <summary>
        /// For example, application id X gives the key "StockPicking-all-X".
        /// </summary>
        private string BuildCacheKey(Guid applicationId)
        {
            return $"{CachePrefix}all-{applicationId}";
        }

        #endregion

        /// <summary>
        /// Maps each voucher type to a sequence code and asks the sequence service for the next
        /// value. The checks are separate ifs, but the values do not overlap, so at most one
        /// applies. Returns an empty name when the service gives back null.
        /// </summary>
        public virtual async Task<string> GetNameFromSequenceByVoucherType(Guid appId, string voucherType)
        {
            var code = string.Empty;

            // SALE and PURCHASE map to the delivery and receive sequences, and the two REVERSE
            // types to their own reverse sequences. Any other voucher type leaves the code unset.
            if (voucherType == "SALE")
            {
                code = "sale.order.delivery";
            }
            if (voucherType == "PURCHASE")
            {
                code = "purchase.order.receive";
            }

            if (voucherType == "PURCHASE_REVERSE")
            {
                code = "purchase.order.reverse";
            }

            if (voucherType == "SALE_REVERSE")
            {
                code = "sale.order.reverse";
            }

            var models = await _iSequenceService.GetNextSequenceByCode(appId, code);
            return models != null ? models.Value : "";
        }

        /// <summary>
        /// Returns true only when the name belongs to a different record. If no record has the
        /// name, it returns false. If a record with Id A has the name, then id A gives false, id B
        /// gives true, and a null or empty id gives true, because a new record may not take a name
        /// that is in use.
        /// </summary>
        public virtual async Task<bool> IsNameExist(Guid applicationId, string name, Guid? id)
        {
            var exist = await FindByNameAsync(applicationId, name);
            if (exist == null)
            {
                return false;
            }
            return id == null || id == Guid.Empty || exist.Id != id.GetValueOrDefault();
        }


        private Func<StockPicking, bool> BuildQuery(Guid applicationId, StockPickingQueryModel q)
        {
            Expression<Func<StockPicking, bool>> pre = PredicateBuilder.True<StockPicking>();
            pre = pre.And(s => s.ApplicationId == applicationId);
            if (q.VoucherType != null)
            {
                pre = pre.And(s => s.VoucherType == q.VoucherType);
            }

            if (q.ListId != null)
            {
                pre = pre.And(s => q.ListId.Contains(s.Id));
            }

            if (q.StateObj != null)
            {
                pre = pre.And(s => s.StateObj == q.StateObj);
            }

            #region search by any of the given texts
            if (q.ListTextSearch != null && q.ListTextSearch.Any())
            {
                var predicate = PredicateBuilder.False<StockPicking>();

                foreach (var ts in q.ListTextSearch)
                {
                    predicate = predicate.Or(x => x.AccoungtingObjectName.ToLower().Contains(ts.ToLower())
                         || x.Name.ToLower().Contains(ts.ToLower())
                        || x.Origin.ToLower().Contains(ts.ToLower())
                        || x.Description.ToLower().Contains(ts.ToLower()));
                }
                pre = pre.And(predicate);
            }

            if (!string.IsNullOrEmpty(q.FullTextSearch))
            {
                pre = pre.And(x => x.AccoungtingObjectName.ToLower().Contains(q.FullTextSearch.ToLower())
                                     || x.Name.ToLower().Contains(q.FullTextSearch.ToLower())
                                     || x.Origin.ToLower().Contains(q.FullTextSearch.ToLower())
                                    || x.Description.ToLower().Contains(q.FullTextSearch.ToLower())
                                    );
            }

            return pre.Compile();
            #endregion
        }
    }
}
