/*
 * Creates, deletes and reads a stock picking together with its moves and move lines by
 * coordinating the three injected services. CreateStock saves the picking first, then stamps the
 * picking's Id and Name onto every move and move line before saving them, so the picking must
 * exist before its children. DeleteStock and GetLastStock both link children to a picking through
 * the picking's Name, which they use as a reference.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Framework.Services;
using GALREVAN.SWarehouse.Business;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    public class StockService : IStockService
    {

        private IStockPickingService _StockPickingSerivice;
        private IStockMoveLineService _StockMoveLineService;
        private IStockMoveService _StockMoveService;

        public StockService(IStockPickingService stockPickingService,
            IStockMoveLineService stockMoveLineService,
            IStockMoveService stockMoveService
            )
        {
            _StockMoveLineService = stockMoveLineService;
            _StockMoveService = stockMoveService;
            _StockPickingSerivice = stockPickingService;
        }

        public virtual async Task<CreateStockResponseModel> CreateStock(Guid applicationId, StockModel model, Guid actorId)
        {
            // The returned picking supplies the Id and Name that link the moves and lines below,
            // which is why it is saved before them.
            var stockpicking = await _StockPickingSerivice.SaveAsync(applicationId, model.StockPicking, actorId);
            foreach(var x in model.StockMove)
            {
                x.PickingId = stockpicking.Id;
                x.PickingNo = stockpicking.Name;
                await _StockMoveService.SaveAsync(applicationId, x, actorId);
            }

            foreach(var moveline in model.StockMoveLines)
            {
                moveline.Reference = stockpicking.Name;
                moveline.PickingId = stockpicking.Id;
                // Links the line to the first move for the same product. If no move has a
                // ProductId equal to the line's ItemId, MoveId is left null. If two moves share
                // one product, every matching line goes to the first.
                moveline.MoveId = model.StockMove.FirstOrDefault(s => s.ProductId == moveline.ItemId)?.Id;
                await _StockMoveLineService.SaveAsync(applicationId, moveline, actorId);
            }
            return new CreateStockResponseModel()
            {
                StockPickingId = stockpicking.Id
            };
           
        }

        public virtual async Task<bool> DeleteStock(Guid applicationId, DeleteStockPickingRequestModel model)
        {
            StockPickingQueryModel stockPickingQueryModel = AutoMapperUtils.AutoMap<DeleteStockPickingRequestModel, StockPickingQueryModel>(model);
            Pagination<StockPickingViewModel> stockPickings = await _StockPickingSerivice.GetFilterAsync(applicationId, stockPickingQueryModel);
            // Moves and lines are removed by matching their Reference to each picking's Name,
            // before the pickings themselves are deleted. Only pickings in the returned page's
            // Content are visited.
            foreach (StockPickingViewModel stockPicking in stockPickings.Content)
            {
                await _StockMoveService.DeleteManyAsync(applicationId, new DeleteStockMoveRequestModel { Reference = stockPicking.Name});
                await _StockMoveLineService.DeleteManyAsync(applicationId, new DeleteStockMoveLineRequestModel { Reference = stockPicking.Name });
            }
            await _StockPickingSerivice.DeleteManyAsync(applicationId, model);
            return true;
        }

        public virtual async Task<PickingOrderModel> GetLastStock(Guid applicationId, string origin)
        {
            StockPickingViewModel stockPicking = await _StockPickingSerivice.FindAsync(applicationId, origin);
            // Move lines are found by using the picking's Name as the reference name, not by the
            // picking's Id.
            Pagination<StockMoveLineViewModel> response = await _StockMoveLineService.GetFilterAsync(applicationId, new StockMoveLineQueryModel { ReferenceName = stockPicking.Name });
            PickingOrderModel pickingOrderModel = new PickingOrderModel()
            {
                StockPicking = stockPicking,
                StockMoveLines = response.Content.ToList()
            };
            return pickingOrderModel;
        }

    }
}
