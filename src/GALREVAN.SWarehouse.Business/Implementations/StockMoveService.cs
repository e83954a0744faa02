/*
 * Coordinates stock moves with their stock move lines through two repositories. Moves are read,
 * saved, state-changed and deleted through the move repository. For each affected move, the
 * matching lines are then fetched, patched, state-changed or deleted through the line repository,
 * with the move's Id as the link. Entities from the move repository are mapped to StockMoveModel
 * with AutoMapperUtils, and line results are attached to the model's Movelines. Overloads without
 * a flag forward to the flagged versions with the flag set to true, so lines are included by
 * default. Inventory adjustments are built as moves that are already done and go through the same
 * save path.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Business.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.SWarehouse.Business.Services;

namespace GALREVAN.SWarehouse.Business.Implementations
{
    public  class StockMoveService: IStockMoveService
    {
        private IStockMoveRepository _stockMoveRepository;
        private readonly IStockMoveLineRepository _stockMoveLineRepository;

        public StockMoveService(IStockMoveRepository StockMoveRepository,
            IStockMoveLineRepository stockMoveLineRepository)
        {
            _stockMoveRepository = StockMoveRepository;
            _stockMoveLineRepository = stockMoveLineRepository;
        }

        /// <summary>
        /// Lines are loaded only when IsGetAllDetails is set and true; a null or false value
        /// returns the moves without Movelines. Each move gets its own line query, in the order the
        /// repository returns the moves.
        /// </summary>
        public virtual async Task<IEnumerable<StockMoveModel>> ListAllAsync(Guid applicationId, StockMoveQueryModel queryModel)
        {
            var result = new List<StockMoveModel>();
            var data = await _stockMoveRepository.ListAllAsync(applicationId, queryModel);
           
            foreach (var x in data)
            {
                var model = AutoMapperUtils.AutoMap<StockMove, StockMoveModel>(x);
                if (queryModel.IsGetAllDetails.HasValue)
                {
                    if (queryModel.IsGetAllDetails.Value == true)
                    {
                        model.Movelines = (await _stockMoveLineRepository.ListAllAsync(applicationId, new StockMoveLineQueryModel { MoveId = model.Id })).ToList();
                    }
                }
                result.Add(model);
            }
            return result;
        }

        /// <summary>
        /// The paging counters are copied unchanged from the repository result and only the page
        /// content is mapped, so the totals describe the entity query rather than the mapped list.
        /// </summary>
        public virtual async Task<Pagination<StockMoveModel>> GetFilterAsync(Guid applicationId, StockMoveQueryModel queryModel)
        {
            var data = await _stockMoveRepository.GetFilterAsync(applicationId, queryModel);
            var lstModel = new List<StockMoveModel>();
            var pagination = new Pagination<StockMoveModel>()
            {
                TotalPages = data.TotalPages,
                TotalRecords = data.TotalRecords,
                CurrentPage = data.CurrentPage,
                PageSize = data.PageSize,
                NumberOfRecords = data.NumberOfRecords
            };

            foreach (var item in data.Content)
            {
                var model = AutoMapperUtils.AutoMap<StockMove, StockMoveModel>(item);
                lstModel.Add(model);
            }

            pagination.Content = lstModel;
            return pagination;
        }

        /// <summary>
        /// Defaults to loading the move's lines as well.
        /// </summary>
        public virtual Task<StockMoveModel> FindAsync(Guid applicationId, Guid Id)
        {
            return  FindAsync(applicationId, Id, true);
        }
        public virtual async Task<StockMoveModel> FindAsync(Guid applicationId, Guid Id, bool isGetStockMoveLine)
        {
            var result = AutoMapperUtils.AutoMap<StockMove, StockMoveModel>(await _stockMoveRepository.FindAsync(applicationId, Id));
            if (isGetStockMoveLine)
            {
                // Lines are looked up by the mapped model's Id, which comes from the stored move.
                result.Movelines = (await _stockMoveLineRepository.ListAllAsync(applicationId, new StockMoveLineQueryModel { MoveId = result.Id })).ToList();
            }
            return result;
        }
        public virtual async Task<StockMoveModel> SaveAsync(Guid applicationId, StockMoveRequestModel model, Guid actorId)
        {
            // Wraps the single request in an array and returns the first saved move, or null if
            // the repository returns none.
            return (await SaveAsync(applicationId, new[] { model }, true, actorId)).FirstOrDefault();
        }
        public virtual async Task<IEnumerable<StockMoveModel>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> model, Guid actorId)
        {
            return await SaveAsync(applicationId, model, true, actorId);
        }
        /// <summary>
        /// Saves all moves in one repository call, then looks up the request with the same Id for
        /// each saved move. Only requests that match and carry Movelines get their lines written,
        /// so a saved move with no matching request comes back without Movelines.
        /// </summary>
        public virtual async Task<IEnumerable<StockMoveModel>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> model, bool isRecreateStockMoveLine, Guid actorId)
        {
            var result = new List<StockMoveModel>();
            var data = await _stockMoveRepository.SaveAsync(applicationId, model, actorId);
            foreach (var updated in data)
            {
                var updatedmodel = AutoMapperUtils.AutoMap<StockMove, StockMoveModel>(updated);
                var reqmodel = model.FirstOrDefault(x => x.Id == updated.Id);
                if (reqmodel != null && reqmodel.Movelines != null)
                {
                    // update Move id for stock move lines
                    foreach (var p in reqmodel.Movelines)
                    {
                        // Each line is stamped with its parent move's Id, Reference and
                        // ReferenceType from the request before the patch, overwriting whatever
                        // the caller put on the lines.
                        p.MoveId = reqmodel.Id;
                        p.Reference = reqmodel.Reference;
                        p.ReferenceType = reqmodel.ReferenceType;
                    }
                    // The request lines are patched as one batch, and the returned lines become
                    // the result's Movelines.
                    updatedmodel.Movelines = (await _stockMoveLineRepository.PatchUpdateAsync(applicationId, reqmodel.Movelines, actorId)).ToList();
                }
                result.Add(updatedmodel);
            }
            return result;
        }

        public virtual Task<IEnumerable<StockMove>> UpdateState(Guid applicationId, StockMoveUpdateStateRequestModel model,StockStateEnum stateObj, Guid actorId)
        {
            // Defaults to changing the state of the moves' lines too.
            return UpdateState(applicationId, model, stateObj, true, actorId);
        }

        public virtual async Task<IEnumerable<StockMove>> UpdateState(Guid applicationId, StockMoveUpdateStateRequestModel model, StockStateEnum stateObj, bool isUpdateStateStockMoveLine, Guid actorId)
        {
            // The moves returned here are the ones whose state changed, and their Ids decide which
            // lines are updated next.
            IEnumerable<StockMove> trueResult = await _stockMoveRepository.UpdateState(applicationId, model, stateObj, actorId);
            if (isUpdateStateStockMoveLine)
            {
                // Lines are selected by the request's PickingId, Reference and ReferenceType
                // together with the Ids of the updated moves. IsDistinctObject is true only when
                // the target state is Done and false for every other state.
                var movelines = await _stockMoveLineRepository.ListAllAsync(applicationId,
                   new StockMoveLineQueryModel()
                   {
                       PickingId = model.PickingId,
                       MoveIds = trueResult.Select(x => (Guid?)x.Id).ToList(),
                       Reference = model.Reference,
                       ReferenceType = model.ReferenceType,
                       IsDistinctObject = stateObj == StockStateEnum.Done
                   });
               await _stockMoveLineRepository.UpdateState(applicationId, movelines, stateObj,actorId);
            }
            return trueResult;
        }

        /// <summary>
        /// Turns each requested adjustment into a move that is already Done. Sequence is fixed at
        /// 1, Origin takes the item's Reference, and Order counts up from zero in input order, so
        /// three items get Order 0, 1 and 2.
        /// </summary>
        public virtual async Task<IEnumerable<StockMoveModel>> CreateInventoryAdjustment(Guid applicationId, CreateInventoryAdjustmentModel model, Guid actorId)
        {
            var reqStockMoveCreate = new List<StockMoveRequestModel>();
            var order = 0;
            foreach (var item in model.StockMoves)
            {
                var stockmoveobj = new StockMoveRequestModel()
                {
                    Sequence = 1,
                    Name = item.Name,
                    Origin = item.Reference,
                    Movelines = item.Movelines,
                    IsDone = true,
                    ToRefund = false,
                    StateObj = StockStateEnum.Done,
                    Scrapped = false,
                    Additional = false,
                    Date = DateTime.Now,
                    Order = order,
                    ProcureMethod = "Make to stock"
                };

                // A move with no lines gets one Done line whose LotProducedQty is the item's
                // QtyDone, so every adjustment move reaches SaveAsync with at least one line.
                if (item.Movelines == null || item.Movelines.Count == 0)
                {
                    var lineobj = new StockMoveLineRequestModel()
                    {
                        StateObj = StockStateEnum.Done,
                        LotProducedQty = item.QtyDone,
                    };
                    stockmoveobj.Movelines = new List<StockMoveLineRequestModel>() {lineobj };
                }
                order++;

                reqStockMoveCreate.Add(stockmoveobj);
            }
            // Goes through the list overload, which saves the moves and then patches their lines.
            return await SaveAsync(applicationId, reqStockMoveCreate, actorId);
        }

        /// <summary>
        /// Deletes the move first, then deletes every line whose MoveId is the deleted move's Id
        /// and returns those lines on the result.
        /// </summary>
        public virtual async Task<StockMoveModel> DeleteAsync(Guid applicationId, Guid id)
        {
            var data = await _stockMoveRepository.DeleteAsync(applicationId, id);
            var result =  AutoMapperUtils.AutoMap<StockMove, StockMoveModel>(data);
            var movelines = await _stockMoveLineRepository.DeleteManyAsync(applicationId, new StockMoveLineQueryModel { MoveId = result.Id });
            result.Movelines = movelines.ToList();
            return result;
        }

        /// <summary>
        /// For each move the repository reports as deleted, that move's lines are deleted and
        /// attached to its model, one move at a time.
        /// </summary>
        public virtual async Task<IEnumerable<StockMoveModel>> DeleteManyAsync(Guid applicationId, DeleteStockMoveRequestModel request)
        {
            var data = await _stockMoveRepository.DeleteManyAsync(applicationId, request);
            var result =new List<StockMoveModel>();
            foreach (var item in data)
            {
                var itemmodel = AutoMapperUtils.AutoMap<StockMove, StockMoveModel>(item);
                var movelines = await _stockMoveLineRepository.DeleteManyAsync(applicationId,new StockMoveLineQueryModel {MoveId = itemmodel.Id });
                itemmodel.Movelines = movelines.ToList();
                result.Add(itemmodel);
            }
            return result;
        }

        #region Private methods
        private async Task<IEnumerable<StockMoveLine>> CreateStockMoveLine(Guid applicationId, StockMoveRequestModel stockMove, Guid actorId)
        {
            var stockMoveLine = stockMove.Movelines.Select(x => new StockMoveLineRequestModel
            {
                Id = x.Id,
                PickingId = x.PickingId,
                MoveId = stockMove.Id,
                ObjectId = x.ObjectId,
                ObjectCode = x.ObjectCode,
                ObjectName = x.ObjectName,
                ObjectType = x.ObjectType,
                LocationSrcId = x.LocationSrcId,
                LocationSrcName = x.LocationSrcName,
                LocationDestId = x.LocationDestId,
                LocationDestName = x.LocationDestName,
                Reference = x.Reference,
                ReferenceType = x.ReferenceType,
                StateObj = x.StateObj,
                ProductQty = x.ProductQty,
                QtyDone = x.QtyDone,
                IsDone = x.IsDone,
                IsMark = x.IsMark,
                LotProducedQty = x.LotProducedQty,
                QuantityConvert = x.QuantityConvert,
                Note = x.Note,
                MetadataContentObjs = x.MetadataContentObjs,
                PackageId = x.PackageId,
                PackageLevelId = x.PackageLevelId,
                Unit = x.Unit,
                UnitId = x.UnitId
            });

            var newstockLine = await _stockMoveLineRepository.PatchUpdateAsync(applicationId, stockMoveLine, actorId,false);
            return newstockLine;
        }
        #endregion
    }
}
