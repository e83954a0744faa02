/*
 * Manages stock inventories whose stock moves are supplied with the request. A move is linked to
 * its inventory by Reference (the inventory Name) and ReferenceType (its VoucherType). SaveAsync
 * rejects duplicate move objects and saves the header and lines. It then deletes every move that
 * matches the reference and saves the supplied moves in their place. UpdateState writes the new
 * state and, for Done, pushes it to the matching moves and move lines without a transaction. A
 * failure resets the state to Draft and rethrows the error as an ArgumentException. Deletes also
 * remove lines by inventory id and moves by reference.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockInventoryLine;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventory;

public class StockInventoryServiceV2(
    IStockInventoryRepository stockInventoryRepository,
    IStockInventoryLineRepository stockInventoryLineRepository,
    IStockMoveService stockMoveService,
    IStockMoveLineService stockMoveLineService)
    : IStockInventoryServiceV2
{
    private readonly IStockInventoryRepository _stockInventoryRepository = stockInventoryRepository;
    private readonly IStockInventoryLineRepository _stockInventoryLineRepository = stockInventoryLineRepository;
    private readonly IStockMoveService _stockMoveService = stockMoveService;
    private readonly IStockMoveLineService _stockMoveLineService = stockMoveLineService;

    public virtual async Task<IEnumerable<Entities.StockInventory>> ListAllAsync(Guid applicationId,
        StockInventoryQueryModel queryModel)
    {
        return await _stockInventoryRepository.ListAllAsync(applicationId, queryModel);
    }

    public virtual async Task<Pagination<StockInventoryResponseModelV2>> GetFilterAsync(Guid applicationId,
        StockInventoryQueryModel queryModel, RequestUser actor)
    {
        var stockInventories = await _stockInventoryRepository.GetFilterAsync(applicationId, queryModel);
        // Stays an empty list when lines are not requested, so every item then gets an empty
        // StockInventoryLines list and never null.
        var stockInventoryLines = new List<Entities.StockInventoryLine>();
        if (queryModel.GetStockInventoryLines)
        {
            // One query fetches the lines for all inventories on the current page. They are then
            // split per inventory by ReferenceId in the loop below.
            stockInventoryLines = await _stockInventoryLineRepository.ListAllAsync(applicationId,
                new StockInventoryLineQueryModel
                {
                    ReferenceId = stockInventories.Content.Select(x => x.Id)
                });
        }
        
        var res = new List<StockInventoryResponseModelV2>();

        foreach (var stockInventory in stockInventories.Content)
        {
            var item = AutoMapperUtils.AutoMap<Entities.StockInventory, StockInventoryResponseModelV2>(stockInventory);
            item.StockInventoryLines = stockInventoryLines.Where(x => x.ReferenceId == stockInventory.Id).ToList();

            res.Add(item);
        }

        // Copies the paging figures unchanged from the repository result, and only Content is
        // replaced with the mapped models.
        return new Pagination<StockInventoryResponseModelV2>
        {
            TotalPages = stockInventories.TotalPages,
            TotalRecords = stockInventories.TotalRecords,
            CurrentPage = stockInventories.CurrentPage,
            PageSize = stockInventories.PageSize,
            NumberOfRecords = stockInventories.NumberOfRecords,
            Content = res
        };
    }

    public virtual async Task<StockInventoryResponseModelV2> FindAsync(Guid applicationId, Guid id)
    {
        // Defaults to loading lines and stock moves.
        return await FindAsync(applicationId, id, true);
    }

    public virtual async Task<StockInventoryResponseModelV2> FindAsync(Guid applicationId, Guid id, bool isGetAllDetails)
    {
        var stockInventory = await _stockInventoryRepository.FindAsync(applicationId, id);
        var res = AutoMapperUtils.AutoMap<Entities.StockInventory, StockInventoryResponseModelV2>(stockInventory);
        if (isGetAllDetails)
        {
            var stockInventoryLines = await _stockInventoryLineRepository.ListByInventoryIdAsync(applicationId, id);
            // Moves are matched by Reference (the inventory name) only, without ReferenceType.
            var stockMove = await _stockMoveService.ListAllAsync(applicationId, new StockMoveQueryModel
            {
                Reference = stockInventory.Name,
                IsGetAllDetails = true
            });
            res.StockInventoryLines = stockInventoryLines.ToList();
            res.StockMoves = stockMove.ToList();
        }
        
        return res;
    }

    public virtual async Task<StockInventoryResponseModelV2> SaveAsync(Guid applicationId,
        StockInventoryRequestModelV2 model, Guid actorId)
    {
        var stockInventory = AutoMapperUtils.AutoMap<StockInventoryRequestModelV2, Entities.StockInventory>(model);

        // Checks before any write. Two moves with the same ObjectId and ObjectCode throw. The same
        // ObjectId with a different ObjectCode passes.
        if (model.StockMoves != null && model.StockMoves.GroupBy(x => new { x.ObjectId, x.ObjectCode })
                .Where(x => x.Count() > 1).Any())
        {
            throw new ArgumentException("DuplicateObjectStockMove");
        }

        //save
        var updated = await _stockInventoryRepository.SaveAsync(applicationId, stockInventory, actorId);

        var res = AutoMapperUtils.AutoMap<Entities.StockInventory, StockInventoryResponseModelV2>(updated);

        //save lines
        var updatedLines =
            await _stockInventoryLineRepository.SaveAsync(applicationId, updated, model.StockInventoryLines, actorId);

        res.StockInventoryLines = updatedLines.ToList();

        // PageSize int.MaxValue brings back every matching move in a single page, so all of them
        // can be deleted. The match uses Name and VoucherType from the saved header.
        var stockMoves = await _stockMoveService.GetFilterAsync(applicationId, new StockMoveQueryModel
        {
            Reference = res.Name,
            ReferenceType = res.VoucherType,
            PageSize = int.MaxValue
        });

        if (stockMoves.Content.Any())
        {
            var listDeleteIds = new List<Guid>();

            foreach (var item in stockMoves.Content)
            {
                listDeleteIds.Add(item.Id);
            }

            // Existing moves are replaced wholesale rather than merged. If model.StockMoves is
            // null, the old moves are still deleted and none are recreated.
            await _stockMoveService.DeleteManyAsync(applicationId, new DeleteStockMoveRequestModel
            {
                DeleteIds = listDeleteIds.ToArray()
            });
        }

        if (model.StockMoves != null)
        {
            foreach (var stockMove in model.StockMoves)
            {
                if (stockMove.Id == Guid.Empty)
                {
                    // Only moves without an id get one derived from the inventory id, ObjectId and
                    // voucher type.
                    stockMove.Id = GuidUtils.GenerateGuidFromString($"STOCKMOVE-{res.Id}-{stockMove.ObjectId}-{stockInventory.VoucherType}");
                }

                // Reference, ReferenceType and Date are taken from the request-mapped entity, so
                // the saved moves match the lookup used for the deletion above.
                stockMove.Reference = stockInventory.Name;
                stockMove.ReferenceType = stockInventory.VoucherType;
                stockMove.Date = stockInventory.VoucherDate;
            }

            //save stock moves
            var stockMovesRes = await _stockMoveService.SaveAsync(applicationId, model.StockMoves, true, actorId);
            res.StockMoves = stockMovesRes.ToList();
        }

        return res;
    }

    public virtual async Task<IEnumerable<Entities.StockInventory>> UpdateState(Guid applicationId,
        IEnumerable<Guid> ids, StockStateEnum stateObj, bool isCreateStockQuantInDestLocation, Guid actorId)
    {
        // The state is written before the moves are touched. The catch block undoes it by
        // resetting the inventories to Draft.
        var stockInventories =
            await _stockInventoryRepository.UpdateState(applicationId, ids, stateObj, actorId);

        try
        {
            if (stateObj == StockStateEnum.Done)
            {
                //update state
                var stockInventorieModel = await ListAllAsync(applicationId, new StockInventoryQueryModel
                {
                    ListId = ids
                });
                if (stockInventorieModel != null && stockInventorieModel.Any())
                {
                    foreach (var stockInventory in stockInventorieModel)
                    {
                        // Moves are always updated with false for the last flag. Only the
                        // move-line update below receives the caller's
                        // isCreateStockQuantInDestLocation.
                        await _stockMoveService.UpdateState(applicationId,
                            new StockMoveUpdateStateRequestModel
                            {
                                Reference = stockInventory.Name,
                                ReferenceType = stockInventory.VoucherType
                            },
                            stateObj, false, actorId);

                        await _stockMoveLineService.UpdateState(applicationId,
                            new StockMoveLineUpdateStateRequestModel
                            {
                                Reference = stockInventory.Name,
                                ReferenceType = stockInventory.VoucherType
                            },
                            stateObj, isCreateStockQuantInDestLocation, actorId);
                    }
                    
                    // Reached only for Done when at least one inventory was found. Every other
                    // path falls through to the return at the end.
                    return stockInventories;
                }
            }
        }
        catch (Exception ex)
        {
            // The reset to Draft covers every id, including inventories whose moves were already
            // updated. Those moves and move lines are not reverted here.
            stockInventories = await _stockInventoryRepository.UpdateState(applicationId, ids, StockStateEnum.Draft,
                actorId);
            // Only the message is kept. The original exception type and stack trace are lost to
            // callers.
            throw new ArgumentException(ex.Message);
        }
        
        return stockInventories;
    }

    public virtual async Task<Entities.StockInventory> DeleteAsync(Guid applicationId, Guid id)
    {
        // The header is deleted first, and its returned Name and VoucherType are then needed to
        // find its moves.
        var res = await _stockInventoryRepository.DeleteAsync(applicationId, id);
        await _stockInventoryLineRepository.DeleteByStockInventoryAsync(applicationId, res.Id);
        await _stockMoveService.DeleteManyAsync(applicationId, new DeleteStockMoveRequestModel
        {
            Reference = res.Name,
            ReferenceType = res.VoucherType
        });
        return res;
    }

    public virtual async Task<List<Entities.StockInventory>> DeleteManyAsync(Guid applicationId,
        DeleteStockInventoryRequestModel req)
    {
        var result = await _stockInventoryRepository.DeleteManyAsync(applicationId, req);
        await _stockInventoryLineRepository.DeleteManyByStockInventoryAsync(applicationId, result.Select(x => x.Id));

        // Issues one move deletion per deleted inventory, because moves are matched by each
        // inventory's own reference pair.
        foreach (var item in result)
        {
            await _stockMoveService.DeleteManyAsync(applicationId, new DeleteStockMoveRequestModel
            {
                Reference = item.Name,
                ReferenceType = item.VoucherType
            });
        }

        return result;
    }
}
