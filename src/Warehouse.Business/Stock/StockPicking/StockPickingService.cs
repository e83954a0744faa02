/*
 * Serves stock pickings to callers by pairing the picking repository with the stock-move and
 * move-line services. Reads map each picking entity to a view model and, when asked, attach its
 * moves fetched by PickingId. Writes to the header go straight to the repository. A state change
 * updates the pickings, then each picking's moves, then its move lines, inside one database
 * transaction. Deletion removes a picking and then the moves that carry its id.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockPicking.Models;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockPicking;

/// <summary>
/// Stock pickings (vouchers) with their moves: the repository keeps the header, the move and move-line services
/// follow its state (Done posts the stock quants) and its deletion.
/// </summary>
public class StockPickingService : IStockPickingService
{
    private readonly IStockPickingRepository _stockPickingRepository;
    private readonly IStockMoveService _stockMoveService;
    private readonly IStockMoveLineService _stockMoveLineService;
    /// <summary>
    /// Used only for the transaction in UpdateState, which covers the repository and services only
    /// as far as they write through this same context.
    /// </summary>
    private readonly WarehouseDbContext _dbContext;

    public StockPickingService(
        IStockPickingRepository stockPickingRepository,
        IStockMoveService stockMoveService,
        IStockMoveLineService stockMoveLineService,
        WarehouseDbContext dbContext)
    {
        _stockPickingRepository = stockPickingRepository;
        _stockMoveService = stockMoveService;
        _stockMoveLineService = stockMoveLineService;
        _dbContext = dbContext;
    }

    #region List
    public virtual async Task<Pagination<StockPickingViewModel>> GetFilterAsync(Guid applicationId,
        StockPickingQueryModel model, RequestUser actor)
    {
        var stockPickings = await _stockPickingRepository.GetFilterAsync(applicationId, model);
        var stockMoves = new List<StockMoveModel>();
        // One query fetches the moves of every picking on the page; an empty page, or
        // GetStockMoves false, skips it.
        if (model.GetStockMoves && stockPickings.Content.Any())
        {
            stockMoves = (await _stockMoveService.ListAllAsync(applicationId, new StockMoveQueryModel
            {
                PickingIds = stockPickings.Content.Select(x => x.Id).ToList()
            })).ToList();
        }

        var res = new List<StockPickingViewModel>();
        foreach (var stockPicking in stockPickings.Content)
        {
            var item = Map(stockPicking);
            if (model.GetStockMoves)
            {
                // Moves are matched to pickings in memory by PickingId; for example, pickings P1
                // and P2 with moves m1(P1), m2(P1) and m3(P2) give P1 two moves and P2 one.
                item.StockMoves = stockMoves.Where(x => x.PickingId == stockPicking.Id).ToList();
            }

            res.Add(item);
        }

        // The paging figures are copied unchanged from the repository's result; only Content is
        // replaced by the mapped items.
        return new Pagination<StockPickingViewModel>
        {
            TotalPages = stockPickings.TotalPages,
            TotalRecords = stockPickings.TotalRecords,
            CurrentPage = stockPickings.CurrentPage,
            PageSize = stockPickings.PageSize,
            NumberOfRecords = stockPickings.NumberOfRecords,
            Content = res
        };
    }
    #endregion List

    #region Find
    public virtual async Task<StockPickingViewModel> FindAsync(Guid applicationId, Guid Id)
    {
        // The single-id lookup loads the moves with all their details by default.
        return await FindAsync(applicationId, Id, true);
    }

    public virtual async Task<StockPickingViewModel> FindAsync(Guid applicationId, Guid id, bool isGetDetail)
    {
        var stockPicking = await _stockPickingRepository.FindAsync(applicationId, id);
        var res = Map(stockPicking);
        // When the mapped picking is null, the move query is skipped and null is returned.
        if (res != null && isGetDetail)
        {
            res.StockMoves = (await _stockMoveService.ListAllAsync(applicationId, new StockMoveQueryModel
            {
                PickingId = id,
                IsGetAllDetails = true
            })).ToList();
        }

        return res;
    }

    public virtual async Task<StockPickingViewModel> FindAsync(Guid applicationId, string origin)
    {
        // Lookups by origin and by name return the header only, with no moves attached.
        return Map(await _stockPickingRepository.FindAsync(applicationId, origin));
    }

    public virtual async Task<StockPickingViewModel> FindByNameAsync(Guid applicationId, string name)
    {
        return Map(await _stockPickingRepository.FindByNameAsync(applicationId, name));
    }
    #endregion Find

    #region Create - Update
    public virtual async Task<StockPickingViewModel> SaveAsync(Guid applicationId, StockPickingRequestModel stockPicking,
        Guid actorId)
    {
        // Saves the picking header only; nothing here saves its moves.
        return Map(await _stockPickingRepository.SaveAsync(applicationId, stockPicking, actorId));
    }

    public virtual async Task<IEnumerable<StockPickingViewModel>> SaveAsync(Guid applicationId,
        IEnumerable<StockPickingRequestModel> stockPickings, Guid actorId)
    {
        return (await _stockPickingRepository.SaveAsync(applicationId, stockPickings, actorId)).Select(Map).ToList();
    }

    public virtual async Task<StockPickingViewModel> PatchUpdateAsync(Guid applicationId,
        StockPickingPatchRequestModel model, Guid actorId)
    {
        return Map(await _stockPickingRepository.PatchUpdateAsync(applicationId, model, actorId));
    }

    public virtual async Task<IEnumerable<StockPickingViewModel>> PatchUpdateAsync(Guid applicationId,
        IEnumerable<StockPickingPatchRequestModel> models, Guid actorId)
    {
        return (await _stockPickingRepository.PatchUpdateAsync(applicationId, models, actorId)).Select(Map).ToList();
    }

    public virtual async Task<IEnumerable<StockPickingViewModel>> PatchUpdateAsync(Guid applicationId,
        IEnumerable<StockPickingPatchRequestModel> models, Guid actorId, bool ignoreIfNotExist)
    {
        // ignoreIfNotExist is passed to the repository, which decides what happens to ids it
        // cannot find.
        return (await _stockPickingRepository.PatchUpdateAsync(applicationId, models, actorId, ignoreIfNotExist))
            .Select(Map).ToList();
    }

    public virtual async Task<bool> LockStockPicking(Guid applicationId, string origin)
    {
        return await _stockPickingRepository.LockStockPicking(applicationId, origin);
    }

    public virtual async Task<IEnumerable<StockPickingViewModel>> UpdateState(Guid applicationId, IEnumerable<Guid> ids,
        StockStateEnum stateObj, Guid actorId)
    {
        // Passes isCreateStockQuantInDestLocation as false to the move-line step.
        return await UpdateState(applicationId, ids, stateObj, false, actorId);
    }

    public virtual async Task<IEnumerable<StockPickingViewModel>> UpdateState(Guid applicationId, IEnumerable<Guid> ids,
        StockStateEnum stateObj, bool isCreateStockQuantInDestLocation, Guid actorId)
    {
        // The transaction opens before the header update so that pickings, moves and move lines
        // commit or roll back as one. For example, if the second of two pickings fails in the
        // move-line step, the first picking's changes are undone too.
        using var transaction = _dbContext.Database.BeginTransaction();
        // This call is outside the try, so if it throws, the using block disposes the uncommitted
        // transaction, which rolls it back without the wrapping below.
        var stockPickings = await _stockPickingRepository.UpdateState(applicationId, ids, stateObj, actorId);

        try
        {
            foreach (var stockPicking in stockPickings)
            {
                // Moves are updated first and always with false. Only the move-line step gets the
                // caller's flag, since done move lines are what post quantities to the stock
                // quants.
                await _stockMoveService.UpdateState(applicationId,
                    new StockMoveUpdateStateRequestModel { PickingId = stockPicking.Id },
                    stateObj, false, actorId);

                await _stockMoveLineService.UpdateState(applicationId,
                    new StockMoveLineUpdateStateRequestModel { PickingId = stockPicking.Id },
                    stateObj, isCreateStockQuantInDestLocation, actorId);
            }
        }
        catch (Exception ex)
        {
            transaction.Rollback();
            // Callers get an ArgumentException that carries only the original message, whatever
            // the original exception type was.
            throw new ArgumentException(ex.Message);
        }

        // The commit comes only after every picking has been processed, so nothing is kept unless
        // all of them succeed.
        transaction.Commit();
        return stockPickings.Select(Map).ToList();
    }
    #endregion Create - Update

    #region Delete
    public virtual async Task<StockPickingViewModel> DeleteAsync(Guid applicationId, Guid id)
    {
        // The header is deleted first, and then its moves are deleted by the id of the returned
        // picking; these two steps run without a transaction of their own.
        var res = Map(await _stockPickingRepository.DeleteAsync(applicationId, id));
        res.StockMoves = (await _stockMoveService.DeleteManyAsync(applicationId, new DeleteStockMoveRequestModel
        {
            PickingId = res.Id
        })).ToList();
        return res;
    }

    public virtual async Task<List<StockPickingViewModel>> DeleteManyAsync(Guid applicationId,
        DeleteStockPickingRequestModel model)
    {
        var result = new List<StockPickingViewModel>();
        // Each picking returned by the repository gets its own move deletion, and the results keep
        // the repository's order.
        foreach (var stockPicking in await _stockPickingRepository.DeleteManyAsync(applicationId, model))
        {
            var item = Map(stockPicking);
            item.StockMoves = (await _stockMoveService.DeleteManyAsync(applicationId, new DeleteStockMoveRequestModel
            {
                PickingId = stockPicking.Id
            })).ToList();
            result.Add(item);
        }

        return result;
    }
    #endregion Delete

    private static StockPickingViewModel Map(Entities.StockPicking stockPicking)
    {
        // Copies members by name; the entity has no StockMoves, so the callers above fill the view
        // model's list themselves.
        return AutoMapperUtils.AutoMap<Entities.StockPicking, StockPickingViewModel>(stockPicking);
    }
}
