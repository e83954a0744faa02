/*
 * Manages stock inventory documents and their lines. Reads, saves and deletes go straight to the
 * repositories. The main logic is the state change: when inventories are set to Done, each
 * inventory line becomes a stock move holding a single move line. The lines are then patched as
 * done, the move-line service is asked to finish the moves for that inventory, and all generated
 * moves are saved inside one database transaction. The header state is written before that
 * transaction begins, so a failure rolls the transaction back, resets the headers to Draft and
 * rethrows.
 */
using AutoMapper;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Cache.Integrations.DistributedCache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Enums;
using GALREVAN.SWarehouse.Business.Enums;
using GALREVAN.SWarehouse.Business.Implementations;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.SWarehouse.Business.IntegrationEvents.Events;
using GALREVAN.SWarehouse.Business.Models;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using GALREVAN.SWarehouse.Business.Services.Stock.StockInventory.Models;
using GALREVAN.SWarehouse.Business.Services.Stock.StockQuant.Models;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.DB.StoreProcedures.List;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace GALREVAN.SWarehouse.Business.Implementations
{
    public class StockInventoryService : IStockInventoryService
    {
        private readonly IStockInventoryRepository _stockInventoryRepository;
        private readonly IStockInventoryLineRepository _stockInventoryLineRepository;
        private readonly IStockMoveRepository _stockMoveRepository;
        private readonly IStockMoveLineService _stockMoveLineService;
        /// <summary>
        /// Used only to open the transaction around the Done processing in UpdateState.
        /// </summary>
        private readonly WarehouseDbContext _dbContext;
        public StockInventoryService(IStockInventoryRepository stockInventoryRepository,
            IStockInventoryLineRepository stockInventoryLineRepository,
            IStockMoveRepository stockMoveRepository,
            IStockMoveLineService stockMoveLineService,
            WarehouseDbContext dbContext)
        {
            _stockInventoryRepository = stockInventoryRepository;
            _stockInventoryLineRepository = stockInventoryLineRepository;
            _stockMoveRepository = stockMoveRepository;
            _stockMoveLineService = stockMoveLineService;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Passes the whole list query, scoped by applicationId, to the repository.
        /// </summary>
        public virtual async Task<IEnumerable<StockInventory>> ListAllAsync(Guid applicationId, StockInventoryQueryModel queryModel)
        {
            return await _stockInventoryRepository.ListAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Same query model as ListAllAsync, but the repository returns one page wrapped in
        /// Pagination.
        /// </summary>
        public virtual async Task<Pagination<StockInventory>> GetFilterAsync(Guid applicationId, StockInventoryQueryModel queryModel)
        {
            return await _stockInventoryRepository.GetFilterAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Loads the header and its lines in two repository calls, maps the header to the response
        /// model and then attaches the lines.
        /// </summary>
        public virtual async Task<StockInventoryResponseModel> FindAsync(Guid applicationId, Guid id)
        {
            var model = await _stockInventoryRepository.FindAsync(applicationId, id);

            var lines = await _stockInventoryLineRepository.ListByInventoryIdAsync(applicationId, id);

            var returnedModel = AutoMapperUtils.AutoMap<StockInventory, StockInventoryResponseModel>(model);
            returnedModel.StockInventoryLines = lines.ToList();
            return returnedModel;
        }

        /// <summary>
        /// The header is saved first, and its lines are saved against the entity the repository
        /// returns rather than the incoming mapped one.
        /// </summary>
        public virtual async Task<StockInventoryResponseModel> SaveAsync(Guid applicationId, StockInventoryRequestModel model, Guid actorId)
        {
            var stockInventory = AutoMapperUtils.AutoMap<StockInventoryRequestModel, StockInventory>(model);

            var updated = await _stockInventoryRepository.SaveAsync(applicationId, stockInventory, actorId);

            var updatedLines = await _stockInventoryLineRepository.SaveAsync(applicationId, updated, model.StockInventoryLines, actorId);

            var returnedModel = AutoMapperUtils.AutoMap<StockInventory, StockInventoryResponseModel>(updated);
            returnedModel.StockInventoryLines = updatedLines.ToList();
            return returnedModel;
        }

        /// <summary>
        /// Updates the header state for all ids first. Only the Done state goes on to generate
        /// stock moves; any other state just returns the repository result.
        /// </summary>
        public virtual async Task<IEnumerable<StockInventory>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, bool isCreateStockQuantInDestLocation, Guid actorId)
        {
            IEnumerable<StockInventory> updated = await _stockInventoryRepository.UpdateState(applicationId, ids, stateObj, actorId);
            if (stateObj == StockStateEnum.Done)
            {
                // The line patches, the move-line state changes and the final move save all run
                // inside this transaction, which is committed only after every id has been
                // processed.
                using var transaction = _dbContext.Database.BeginTransaction();
                try
                {
                    var listSm = new List<StockMoveRequestModel>();
                    foreach (var id in ids)
                    {
                        var stockInventoryLines = await _stockInventoryLineRepository.ListByInventoryIdAsync(applicationId, id);
                        foreach (var line in stockInventoryLines)
                        {
                            // These changes are made on the loaded objects for building the moves
                            // below; the database is updated by PatchUpdateAsync after the loop.
                            line.IsDone = true;
                            line.QuantityDone = line.ProductQuantity;
                            // Ids are computed from strings built from the inventory id, line id
                            // and object id. The move-line string also contains the move id, which
                            // ties each move line to its one parent move.
                            var stockmoveId = GuidUtils.GenerateGuidFromString($"STOCKMOVE-{id}-{line.Id}-{line.ObjectId}");
                            var stockmovelineId = GuidUtils.GenerateGuidFromString($"STOCKMOVELINE-{id}-{line.Id}-{line.ObjectId}-{stockmoveId}");

                            // The move line copies the object, unit, locations and reference from
                            // the inventory line, and is marked done with the full counted
                            // quantity.
                            var stockMoveLine = new StockMoveLineRequestModel
                            {
                                Id = stockmovelineId,
                                ObjectType = line.ObjectType,
                                ObjectId = line.ObjectId,
                                ObjectName = line.ObjectName,
                                ObjectCode = line.ObjectCode,
                                Unit = line.Unit,
                                UnitId = line.UnitId,
                                LocationSrcId = line.LocationSrcId,
                                LocationSrcName = line.LocationSrcName,
                                LocationDestId = line.LocationDestId,
                                LocationDestName = line.LocationDestName,
                                MoveId = stockmoveId,
                                Reference = line.Reference,
                                ProductQty = line.ProductQuantity,
                                Note = line.Description,
                                StateObj = stateObj,
                                IsDone = true,
                                QtyDone = line.ProductQuantity
                            };
                            // The line's ObjectId is a string. A blank value becomes Guid.Empty,
                            // while a non-empty value that is not a Guid makes Guid.Parse throw,
                            // which ends in the rollback below.
                            var stockMove = new StockMoveRequestModel
                            {
                                Id = stockmoveId,
                                Name = line.ObjectName,
                                ObjectType = line.ObjectType,
                                ObjectCode = line.ObjectCode,
                                ObjectId = !string.IsNullOrWhiteSpace(line.ObjectId) ? Guid.Parse(line.ObjectId) : Guid.Empty,
                                ObjectName = line.ObjectName,
                                UnitId = line.UnitId,
                                Unit = line.Unit,
                                LocationSrcId = line.LocationSrcId,
                                LocationSrcName = line.LocationSrcName,
                                LocationDestId = line.LocationDestId,
                                LocationDestName = line.LocationDestName,
                                Reference = line.Reference,
                                ProductQty = line.ProductQuantity,
                                Description = line.Description,
                                Movelines = new List<StockMoveLineRequestModel>
                            {
                                stockMoveLine
                            },
                                StateObj = stateObj,
                                IsDone = true,
                                QtyDone = line.ProductQuantity
                            };
                            // Moves are collected across every inventory id and saved once, after
                            // the loop.
                            listSm.Add(stockMove);
                        }
                        // Sends only Id, IsDone and QuantityDone for the lines of this inventory,
                        // with QuantityDone set equal to ProductQuantity.
                        await _stockInventoryLineRepository.PatchUpdateAsync(applicationId, stockInventoryLines.Select(x => new StockInventoryLinePatchUpdateModel
                        {
                            Id = x.Id,
                            IsDone = true,
                            QuantityDone = x.ProductQuantity
                        }), actorId);

                        // Uses the inventory id as PickingId and passes
                        // isCreateStockQuantInDestLocation through unchanged. This call is made
                        // before the moves for this batch are saved at the end.
                        var updateStockMoveLine = await _stockMoveLineService.UpdateState(applicationId, new StockMoveLineUpdateStateRequestModel
                        {
                            PickingId = id
                        }, StockStateEnum.Done, isCreateStockQuantInDestLocation, actorId);
                    }
                    // A single save covers the moves for all ids, each move carrying one move
                    // line; commit follows only if it succeeds.
                    var responses = await _stockMoveRepository.SaveAsync(applicationId, listSm, actorId);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The header states were written before the transaction began, so after the
                    // rollback they are set back to Draft separately, whatever state they had
                    // before. The bare throw keeps the original exception and stack trace.
                    transaction.Rollback();
                    updated = await _stockInventoryRepository.UpdateState(applicationId, ids, StockStateEnum.Draft, actorId);
                    throw;
                }
            }
            // Returns the headers from the first state update when Done processing succeeds or
            // when the state was not Done.
            return updated;
        }

        /// <summary>
        /// Delegates a single delete to the repository.
        /// </summary>
        public virtual async Task<StockInventory> DeleteAsync(Guid applicationId, Guid id)
        {
            return await _stockInventoryRepository.DeleteAsync(applicationId, id);
        }

        /// <summary>
        /// Delegates a bulk delete to the repository, with the ids taken from the request model.
        /// </summary>
        public virtual async Task<List<StockInventory>> DeleteManyAsync(Guid applicationId, DeleteStockInventoryRequestModel req)
        {
            return await _stockInventoryRepository.DeleteManyAsync(applicationId, req);
        }
    }
}
