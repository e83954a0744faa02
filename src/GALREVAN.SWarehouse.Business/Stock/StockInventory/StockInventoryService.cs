/*
 * Manages stock inventories and their lines through repositories. FindAsync and SaveAsync work on
 * the header and its lines one after the other. UpdateState first writes the new state to every
 * given inventory. When the state is Done, it builds one stock move with a single move line for
 * each inventory line. It then patches the inventory lines, moves the move lines to the new state
 * and saves all the moves. These steps run in a database transaction opened on the shared context.
 * On any failure the transaction is rolled back, the inventories are set back to Draft and the
 * exception is rethrown.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockInventoryLine;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventory;

public class StockInventoryService(
    IStockInventoryRepository stockInventoryRepository,
    IStockInventoryLineRepository stockInventoryLineRepository,
    IStockMoveRepository stockMoveRepository,
    IStockMoveLineService stockMoveLineService,
    WarehouseDbContext dbContext)
    : IStockInventoryService
{
    private readonly IStockInventoryRepository _stockInventoryRepository = stockInventoryRepository;
    private readonly IStockInventoryLineRepository _stockInventoryLineRepository = stockInventoryLineRepository;
    private readonly IStockMoveRepository _stockMoveRepository = stockMoveRepository;
    private readonly IStockMoveLineService _stockMoveLineService = stockMoveLineService;
    /// <summary>
    /// Used only to open the transaction in UpdateState.
    /// </summary>
    private readonly WarehouseDbContext _dbContext = dbContext;

    public virtual async Task<IEnumerable<Entities.StockInventory>> ListAllAsync(Guid applicationId,
        StockInventoryQueryModel queryModel)
    {
        return await _stockInventoryRepository.ListAllAsync(applicationId, queryModel);
    }

    public virtual async Task<Pagination<Entities.StockInventory>> GetFilterAsync(Guid applicationId,
        StockInventoryQueryModel queryModel)
    {
        return await _stockInventoryRepository.GetFilterAsync(applicationId, queryModel);
    }

    public virtual async Task<StockInventoryResponseModel> FindAsync(Guid applicationId, Guid id)
    {
        // The header and its lines come from separate repository calls, and the lines are attached
        // after mapping.
        var stockInventory = await _stockInventoryRepository.FindAsync(applicationId, id);
        var stockInventoryLines = await _stockInventoryLineRepository.ListByInventoryIdAsync(applicationId, id);
        var res = AutoMapperUtils.AutoMap<Entities.StockInventory, StockInventoryResponseModel>(stockInventory);
        res.StockInventoryLines = stockInventoryLines.ToList();
        return res;
    }

    public virtual async Task<StockInventoryResponseModel> SaveAsync(Guid applicationId,
        StockInventoryRequestModel model, Guid actorId)
    {
        var stockInventory = AutoMapperUtils.AutoMap<StockInventoryRequestModel, Entities.StockInventory>(model);
        
        //save
        var updated = await _stockInventoryRepository.SaveAsync(applicationId, stockInventory, actorId);
        
        //save lines
        var updatedLines =
            await _stockInventoryLineRepository.SaveAsync(applicationId, updated, model.StockInventoryLines, actorId);
        
        var res = AutoMapperUtils.AutoMap<Entities.StockInventory, StockInventoryResponseModel>(updated);
        res.StockInventoryLines = updatedLines.ToList();
        return res;
    }

    public virtual async Task<IEnumerable<Entities.StockInventory>> UpdateState(Guid applicationId,
        IEnumerable<Guid> ids, StockStateEnum stateObj, bool isCreateStockQuantInDestLocation, Guid actorId)
    {
        // This state write happens before the transaction is opened. Because of that, the catch
        // block below has to reset the inventories to Draft itself.
        var updated =
            await _stockInventoryRepository.UpdateState(applicationId, ids, stateObj, actorId);

        // For any state other than Done the try block does nothing but commit an empty
        // transaction.
        using var transaction = _dbContext.Database.BeginTransaction();
        try
        {
            if (stateObj == StockStateEnum.Done)
            {
                // Collects the moves for all inventories in `ids`. They are saved together in one
                // call after the loop.
                var listSm = new List<StockMoveRequestModel>();

                foreach (var id in ids)
                {
                    var stockInventoryLines =
                        await _stockInventoryLineRepository.ListByInventoryIdAsync(applicationId, id);

                    foreach (var line in stockInventoryLines)
                    {
                        // These changes affect only the in-memory objects. The stored lines get
                        // the same IsDone and QuantityDone values from PatchUpdateAsync below.
                        line.IsDone = true;
                        line.QuantityDone = line.ProductQuantity;
                        
                        // The move key is built from the inventory id, line id and ObjectId. The
                        // move-line key also includes the move id, so the two strings always
                        // differ.
                        var smId = GuidUtils.GenerateGuidFromString($"STOCKMOVE-{id}-{line.Id}-{line.ObjectId}");
                        var smlId = GuidUtils.GenerateGuidFromString($"STOCKMOVELINE-{id}-{line.Id}-{line.ObjectId}-{smId}");

                        // PickingId = id ties the move line to its inventory. The filter and the
                        // state update below use it to find this inventory's lines.
                        var smLine = new StockMoveLineRequestModel
                        {
                            Id = smlId,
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
                            MoveId = smId,
                            PickingId = id,
                            Reference = line.Reference,
                            ProductQty = line.ProductQuantity,
                            Note = line.Description,
                            StateObj = stateObj,
                            IsDone = true,
                            QtyDone = line.ProductQuantity
                        };

                        // A blank ObjectId becomes Guid.Empty. Non-empty text that is not a Guid
                        // makes Guid.Parse throw a FormatException, which rolls everything back
                        // and resets the state to Draft.
                        var sm = new StockMoveRequestModel
                        {
                            Id = smId,
                            Name = line.ObjectName,
                            ObjectType = line.ObjectType,
                            ObjectCode = line.ObjectCode,
                            ObjectId = !string.IsNullOrWhiteSpace(line.ObjectId) 
                                ? Guid.Parse(line.ObjectId) 
                                : Guid.Empty,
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
                            Movelines = new List<StockMoveLineRequestModel> { smLine },
                            StateObj = stateObj,
                            IsDone = true,
                            QtyDone = line.ProductQuantity
                        };

                        listSm.Add(sm);
                    }

                    // Update stock inventory lines
                    await _stockInventoryLineRepository.PatchUpdateAsync(applicationId, 
                        stockInventoryLines.Select(x => new StockInventoryLinePatchUpdateModel 
                        { 
                            Id = x.Id, 
                            IsDone = true, 
                            QuantityDone = x.ProductQuantity 
                        }), 
                        actorId);

                    // listSm also holds moves from inventories handled in earlier iterations. The
                    // PickingId filter keeps only this inventory's move lines, so earlier lines
                    // are not patched again.
                    await _stockMoveLineService.PatchUpdateAsync(applicationId, listSm.SelectMany(x => x.Movelines).Where(x => x.PickingId == id), actorId, false);
                    // Update stock move lines
                    await _stockMoveLineService.UpdateState(applicationId,
                        new StockMoveLineUpdateStateRequestModel { PickingId = id },
                        stateObj, isCreateStockQuantInDestLocation, actorId);
                }

                // Save stock moves
                await _stockMoveRepository.SaveAsync(applicationId, listSm, actorId);
            }
            // Commits only after every inventory's lines and move lines and the combined move save
            // have all succeeded.
            transaction.Commit();
        }
        catch (Exception)
        {
            // Rolls back the patches and move saves. The Draft reset that follows runs outside the
            // transaction.
            transaction.Rollback();
            // Rollback to draft state if something fails
            updated = await _stockInventoryRepository.UpdateState(applicationId, ids, StockStateEnum.Draft, actorId);
            // A bare throw keeps the original exception type and stack trace.
            throw;
        }

        // Returns the entities from the first state update. On success these are not reloaded
        // after the line and move changes.
        return updated;
    }

    public virtual async Task<Entities.StockInventory> DeleteAsync(Guid applicationId, Guid id)
    {
        // The header is deleted first, and the Id of the returned entity is used to remove its
        // lines.
        var res = await _stockInventoryRepository.DeleteAsync(applicationId, id);
        await _stockInventoryLineRepository.DeleteByStockInventoryAsync(applicationId, res.Id);
        return res;
    }

    public virtual async Task<List<Entities.StockInventory>> DeleteManyAsync(Guid applicationId,
        DeleteStockInventoryRequestModel req)
    {
        var result = await _stockInventoryRepository.DeleteManyAsync(applicationId, req);
        // Lines are removed only for the inventories the repository reports as deleted.
        await _stockInventoryLineRepository.DeleteManyByStockInventoryAsync(applicationId, result.Select(x => x.Id));
        return result;
    }
}
