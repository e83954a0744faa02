/*
 * Declares the persistence contract for picking orders and stock transfers: create, read the
 * latest for an origin, find by id, edit, and confirm a state change. Every call takes the
 * application id first, and the writes also take the acting user's id.
 */
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    public interface IPickingOrderRepository
    {
        Task<CreateStockResponseModel> CreatePickingOrder(Guid applicationId, StockPickingModel model, Guid actorId);
        Task<StockModel> GetLastPickingOrder(Guid applicationId, string origin);
        Task<StockModel> FindAsync(Guid applicationId, Guid id);
        Task<EditPickingOrderResponse> EditPickingOrder(Guid applicationId, EditPickingOrderModel model, Guid actorId);
        Task<CreateStockResponseModel> CreateStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId);
        Task<EditPickingOrderResponse> EditStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId);
        /// <summary>
        /// Takes the target state before the picking id, the reverse of
        /// IPickingOrderService.ConfirmPicking, so arguments must be reordered when forwarding.
        /// </summary>
        Task<EditPickingOrderResponse> ConfirmPicking(Guid applicationId, StockStateEnum stateObj, Guid id, Guid actorId);
    }
}
