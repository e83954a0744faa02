using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockMove
{
    using StockMove = global::GALREVAN.SWarehouse.Entities.StockMove;

    /// <summary>
    /// Stock moves (the product lines of a picking or inventory voucher). Written for this repository: the class was
    /// missing; it follows its interface, its callers (StockMoveService, the inventory services) and the sibling repositories.
    /// </summary>
    public class StockMoveRepository : IStockMoveRepository
    {
        /// <summary>
        /// Scoped per repository; entities this class saves or changes are detached after saving,
        /// so the context holds none of them between calls.
        /// </summary>
        private readonly WarehouseDbContext _dbContext;

        public StockMoveRepository(WarehouseDbContext dataContext)
        {
            _dbContext = dataContext;
        }

        #region List

        public virtual async Task<IEnumerable<StockMove>> ListAllAsync(Guid applicationId, StockMoveQueryModel queryModel)
        {
            return await BuildQuery(applicationId, queryModel).ToListAsync();
        }

        public virtual async Task<Pagination<StockMove>> GetFilterAsync(Guid applicationId, StockMoveQueryModel queryModel)
        {
            // The defaults (page 1, 20 rows) are written back onto the caller's model, not only
            // used locally.
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
            queryModel.PageSize = queryModel.PageSize ?? 20;
            // An empty or whitespace sort falls back to newest modification first; any other value
            // goes through FormatSortInput.
            var sort = string.IsNullOrWhiteSpace(queryModel.Sort) ? "-LastModifiedOnDate" : QueryUtils.FormatSortInput(queryModel.Sort);
            return await BuildQuery(applicationId, queryModel)
                .GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sort);
        }

        #endregion List

        #region Find

        public virtual async Task<StockMove> FindAsync(Guid applicationId, Guid id)
        {
            // No tracking, so SaveAsync and PatchUpdateAsync can attach their own instance with
            // the same Id through Update without a tracking conflict.
            return await _dbContext.StockMoves.AsNoTracking()
                .FirstOrDefaultAsync(s => s.ApplicationId == applicationId && s.Id == id);
        }

        public virtual async Task<StockMove> FindAsync(Guid applicationId, Guid objectId, Guid? locationSrcId, Guid? locationDestId)
        {
            // ObjectId is stored as text, so the stored value must use the default Guid.ToString
            // format for this comparison to match.
            var id = objectId.ToString();
            // A null location matches only moves with no location on that side; when several moves
            // match, the last modified wins.
            return await _dbContext.StockMoves.AsNoTracking()
                .Where(s => s.ApplicationId == applicationId && s.ObjectId == id
                            && s.LocationSrcId == locationSrcId && s.LocationDestId == locationDestId)
                .OrderByDescending(s => s.LastModifiedOnDate)
                .FirstOrDefaultAsync();
        }

        public virtual async Task<StockMove> FindVoucherNotComplete(Guid applicationId, Guid objectId, Guid? locationSrcId, Guid locationDestId)
        {
            var id = objectId.ToString();
            // Any state other than Done counts as not complete; the destination here is always a
            // set location.
            return await _dbContext.StockMoves.AsNoTracking()
                .Where(s => s.ApplicationId == applicationId && s.ObjectId == id
                            && s.LocationSrcId == locationSrcId && s.LocationDestId == locationDestId
                            && s.StateObj != StockStateEnum.Done)
                .OrderByDescending(s => s.LastModifiedOnDate)
                .FirstOrDefaultAsync();
        }

        #endregion Find

        #region Save

        public virtual async Task<StockMove> SaveAsync(Guid applicationId, StockMoveRequestModel model, Guid actorId)
        {
            return (await SaveAsync(applicationId, new[] { model }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Upserts by Id (a new move gets model.Id, or a new Id written back into model.Id); the lines (Movelines) are not
        /// saved here. Two moves of one voucher (picking or reference) for the same object and code are refused.
        /// </summary>
        public virtual async Task<IEnumerable<StockMove>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> stockMoves, Guid actorId)
        {
            // Materialised once because the list is read by the duplicate check and again by the
            // save loop; the check runs first, so one duplicate refuses the whole batch with
            // nothing added.
            var models = stockMoves.ToList();
            await CheckDuplicateObject(applicationId, models);

            var updated = new List<StockMove>();
            foreach (var model in models)
            {
                // Guid.Empty means new; a non-empty Id that is not found is also created, keeping
                // that Id.
                var exist = model.Id == Guid.Empty ? null : await FindAsync(applicationId, model.Id);
                // Unlike PatchUpdateAsync, every mapped member comes from the model, null or not.
                var entity = AutoMapperUtils.AutoMap<StockMoveRequestModel, StockMove>(model);
                // Forced to the caller's application, whatever the model carries.
                entity.ApplicationId = applicationId;
                if (exist == null)
                {
                    entity.Id = model.Id == Guid.Empty ? Guid.NewGuid() : model.Id;
                    // Written back so the caller sees the Id that was given to the new move.
                    model.Id = entity.Id;
                    entity.CreateTracking(actorId);
                    entity.UpdateTracking(actorId);
                    _dbContext.StockMoves.Add(entity);
                }
                else
                {
                    // The mapped entity has no creation audit, so it is taken from the stored row;
                    // without this Update would overwrite it.
                    entity.CreatedByUserId = exist.CreatedByUserId;
                    entity.CreatedOnDate = exist.CreatedOnDate;
                    entity.UpdateTracking(actorId);
                    _dbContext.StockMoves.Update(entity);
                }
                updated.Add(entity);
            }

            // One SaveChanges for the whole batch, so with a relational provider either every move
            // is saved or none.
            await _dbContext.SaveChangesAsync();
            // Detached so a later call on the same context can attach another instance with these
            // Ids.
            Detach(updated);
            return updated;
        }

        public virtual async Task<StockMove> PatchUpdateAsync(Guid applicationId, StockMovePatchRequestModel model, Guid actorId)
        {
            return (await PatchUpdateAsync(applicationId, new[] { model }, actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<StockMove>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMovePatchRequestModel> models, Guid actorId)
        {
            return await PatchUpdateAsync(applicationId, models, actorId, true);
        }

        /// <summary>
        /// Writes the members given (not null) onto each move; a move that does not exist is skipped when
        /// ignoreIfNotExist, else created.
        /// </summary>
        public virtual async Task<IEnumerable<StockMove>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMovePatchRequestModel> models, Guid actorId,
            bool ignoreIfNotExist)
        {
            var mapper = AutoMapperUtils.GetIgnoreNullMapper<StockMovePatchRequestModel, StockMove>();
            var updated = new List<StockMove>();
            foreach (var model in models)
            {
                // Loaded without tracking and then attached through Update below.
                var entity = model.Id == Guid.Empty ? null : await FindAsync(applicationId, model.Id);
                var createNew = entity == null;
                if (createNew)
                {
                    // A skipped model is absent from the result, so the result can be shorter than
                    // the input.
                    if (ignoreIfNotExist)
                    {
                        continue;
                    }
                    // A new move gets only the members the patch model sets.
                    entity = new StockMove();
                }

                mapper.Map(model, entity);
                entity.ApplicationId = applicationId;
                if (createNew)
                {
                    // Unlike SaveAsync, the new Id is not written back to the model; read it from
                    // the returned entity. There is also no duplicate-object check here.
                    entity.Id = model.Id == Guid.Empty ? Guid.NewGuid() : model.Id;
                    entity.CreateTracking(actorId);
                    entity.UpdateTracking(actorId);
                    _dbContext.StockMoves.Add(entity);
                }
                else
                {
                    // The creation audit stays, because the entity was loaded from the store
                    // before mapping.
                    entity.UpdateTracking(actorId);
                    _dbContext.StockMoves.Update(entity);
                }
                updated.Add(entity);
            }

            await _dbContext.SaveChangesAsync();
            Detach(updated);
            return updated;
        }

        /// <summary>
        /// Sets the state of the moves of a picking and/or reference (none given: no move); Done also marks them done
        /// with their whole quantity.
        /// </summary>
        public virtual async Task<IEnumerable<StockMove>> UpdateState(Guid applicationId, StockMoveUpdateStateRequestModel model, StockStateEnum stateObj,
            Guid actorId)
        {
            // Without this guard the query below would change every move of the application.
            if (model.PickingId == null && string.IsNullOrEmpty(model.Reference) && string.IsNullOrEmpty(model.ReferenceType))
            {
                return new List<StockMove>();
            }

            // Tracked query, so the changes in the loop are saved by SaveChanges; the criteria
            // given are combined with AND.
            var query = _dbContext.StockMoves.Where(s => s.ApplicationId == applicationId);
            if (model.PickingId != null)
            {
                query = query.Where(s => s.PickingId == model.PickingId);
            }
            if (!string.IsNullOrEmpty(model.Reference))
            {
                query = query.Where(s => s.Reference == model.Reference);
            }
            if (!string.IsNullOrEmpty(model.ReferenceType))
            {
                query = query.Where(s => s.ReferenceType == model.ReferenceType);
            }

            var moves = await query.ToListAsync();
            foreach (var move in moves)
            {
                move.StateObj = stateObj;
                // Any state other than Done sets IsDone to false, and QtyDone is then left as it
                // was.
                move.IsDone = stateObj == StockStateEnum.Done;
                if (stateObj == StockStateEnum.Done)
                {
                    // The done quantity becomes the full planned quantity: ProductQty 12 with an
                    // earlier partial QtyDone 5 gives QtyDone 12.
                    move.QtyDone = move.ProductQty;
                }
                move.UpdateTracking(actorId);
            }

            await _dbContext.SaveChangesAsync();
            Detach(moves);
            return moves;
        }

        #endregion Save

        #region Delete

        public virtual async Task<StockMove> DeleteAsync(Guid applicationId, Guid id)
        {
            // Tracked, because Remove needs an attached entity; an unknown Id throws
            // ArgumentException with the not-found code.
            var exist = await _dbContext.StockMoves.FirstOrDefaultAsync(s => s.ApplicationId == applicationId && s.Id == id);
            if (exist == null)
            {
                throw new ArgumentException(IStockMoveRepository.Message_NotFound);
            }

            _dbContext.StockMoves.Remove(exist);
            await _dbContext.SaveChangesAsync();
            return exist;
        }

        /// <summary>
        /// Deletes the moves matching every criterion given (ids, reference, picking, production); none given: no move.
        /// </summary>
        public virtual async Task<IEnumerable<StockMove>> DeleteManyAsync(Guid applicationId, DeleteStockMoveRequestModel request)
        {
            // ReferenceType alone is not a criterion: with only it set, nothing is deleted.
            if (request.DeleteIds == null && string.IsNullOrEmpty(request.Reference) && request.PickingId == null && request.ProductionId == null)
            {
                return new List<StockMove>();
            }

            var query = _dbContext.StockMoves.Where(s => s.ApplicationId == applicationId);
            if (request.DeleteIds != null)
            {
                // An empty, non-null id list passes the guard but matches no move.
                query = query.Where(s => request.DeleteIds.Contains(s.Id));
            }
            if (!string.IsNullOrEmpty(request.Reference))
            {
                query = query.Where(s => s.Reference == request.Reference);
            }
            if (!string.IsNullOrEmpty(request.ReferenceType))
            {
                query = query.Where(s => s.ReferenceType == request.ReferenceType);
            }
            if (request.PickingId != null)
            {
                query = query.Where(s => s.PickingId == request.PickingId);
            }
            if (request.ProductionId != null)
            {
                query = query.Where(s => s.ProductionId == request.ProductionId);
            }

            // Loaded first so the deleted rows can be returned.
            var exists = await query.ToListAsync();
            _dbContext.StockMoves.RemoveRange(exists);
            await _dbContext.SaveChangesAsync();
            return exists;
        }

        #endregion Delete

        #region Query

        private IQueryable<StockMove> BuildQuery(Guid applicationId, StockMoveQueryModel queryModel)
        {
            // Read only, and every filter below is combined with AND.
            var query = _dbContext.StockMoves.AsNoTracking().Where(s => s.ApplicationId == applicationId);
            if (queryModel.Id != null)
            {
                query = query.Where(s => s.Id == queryModel.Id);
            }
            if (queryModel.ListId != null)
            {
                // An empty, non-null list matches no move.
                query = query.Where(s => queryModel.ListId.Contains(s.Id));
            }
            // The texts are combined with OR, starting from false; an empty list is skipped
            // because false alone would match nothing.
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                var predicate = PredicateBuilder.False<StockMove>();
                foreach (var text in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(TextFilter(text));
                }
                query = query.Where(predicate);
            }
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                query = query.Where(TextFilter(queryModel.FullTextSearch));
            }
            if (queryModel.ObjectId != null)
            {
                var objectId = queryModel.ObjectId.ToString();
                query = query.Where(s => s.ObjectId == objectId);
            }
            if (queryModel.PickingId != null)
            {
                query = query.Where(s => s.PickingId == queryModel.PickingId);
            }
            if (queryModel.PickingIds != null)
            {
                // Moves without a picking never match this filter.
                query = query.Where(s => s.PickingId != null && queryModel.PickingIds.Contains(s.PickingId.Value));
            }
            if (!string.IsNullOrEmpty(queryModel.Origin))
            {
                query = query.Where(s => s.Origin == queryModel.Origin);
            }
            if (queryModel.LocationSrcId != null)
            {
                query = query.Where(s => s.LocationSrcId == queryModel.LocationSrcId);
            }
            if (queryModel.LocationDestId != null)
            {
                query = query.Where(s => s.LocationDestId == queryModel.LocationDestId);
            }
            if (!string.IsNullOrEmpty(queryModel.Reference))
            {
                query = query.Where(s => s.Reference == queryModel.Reference);
            }
            if (!string.IsNullOrEmpty(queryModel.ReferenceType))
            {
                query = query.Where(s => s.ReferenceType == queryModel.ReferenceType);
            }
            if (queryModel.AccountingObjectId != null)
            {
                query = query.Where(s => s.AccountingObjectId == queryModel.AccountingObjectId);
            }
            if (queryModel.ProductionId != null)
            {
                query = query.Where(s => s.ProductionId == queryModel.ProductionId);
            }
            if (queryModel.StateObj != null)
            {
                query = query.Where(s => s.StateObj == queryModel.StateObj);
            }
            // Unpaged lists always use this order: Order, then creation time.
            return query.OrderBy(s => s.Order).ThenBy(s => s.CreatedOnDate);
        }

        private static System.Linq.Expressions.Expression<Func<StockMove, bool>> TextFilter(string text)
        {
            // Matches when any of Name, Reference, ObjectName or ObjectCode contains the text
            // after both sides have Vietnamese diacritics removed; null columns are skipped.
            return s => (s.Name != null && Framework.Common.Utils.RemoveVietnameseSign(s.Name).Contains(Framework.Common.Utils.RemoveVietnameseSign(text)))
                        || (s.Reference != null && Framework.Common.Utils.RemoveVietnameseSign(s.Reference).Contains(Framework.Common.Utils.RemoveVietnameseSign(text)))
                        || (s.ObjectName != null && Framework.Common.Utils.RemoveVietnameseSign(s.ObjectName).Contains(Framework.Common.Utils.RemoveVietnameseSign(text)))
                        || (s.ObjectCode != null && Framework.Common.Utils.RemoveVietnameseSign(s.ObjectCode).Contains(Framework.Common.Utils.RemoveVietnameseSign(text)));
        }

        /// <summary>
        /// Refuses two moves of one voucher (same picking, reference and reference type) for the same object and code,
        /// within the batch or against the voucher's moves already saved.
        /// </summary>
        private async Task CheckDuplicateObject(Guid applicationId, List<StockMoveRequestModel> models)
        {
            // Only models with an object and either a picking or a reference are checked; all
            // others are never refused.
            var keyed = models.Where(m => m.ObjectId != null && (m.PickingId != null || !string.IsNullOrEmpty(m.Reference))).ToList();
            // ObjectCode is part of the key, so the same object with another code is allowed; null
            // members compare equal within the batch.
            if (keyed.GroupBy(m => new { m.PickingId, m.Reference, m.ReferenceType, m.ObjectId, m.ObjectCode }).Any(g => g.Count() > 1))
            {
                throw new ArgumentException(IStockMoveRepository.Message_DuplicateObjectStockMove);
            }

            // The batch's own Ids are excluded, so a move being updated does not count against
            // itself.
            var ids = models.Select(m => m.Id).ToList();
            foreach (var m in keyed)
            {
                var objectId = m.ObjectId.ToString();
                // One query per checked model; a null picking, reference or type matches only
                // stored moves where that value is also null.
                var exists = await _dbContext.StockMoves.AsNoTracking().AnyAsync(s => s.ApplicationId == applicationId
                    && !ids.Contains(s.Id) && s.ObjectId == objectId && s.ObjectCode == m.ObjectCode
                    && s.PickingId == m.PickingId && s.Reference == m.Reference && s.ReferenceType == m.ReferenceType);
                if (exists)
                {
                    throw new ArgumentException(IStockMoveRepository.Message_DuplicateObjectStockMove);
                }
            }
        }

        private void Detach(IEnumerable<StockMove> entities)
        {
            foreach (var entity in entities)
            {
                _dbContext.Entry(entity).State = EntityState.Detached;
            }
        }

        #endregion Query
    }
}
