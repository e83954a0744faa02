using GALREVAN.SWarehouse.Business.Models;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.PickingOrder
{
    /// <summary>
    /// Every member is scoped by applicationId, and every write also takes actorId. ConfirmPicking
    /// here takes the state before the id, while IPickingOrderService.ConfirmPicking takes the id
    /// before the state. Because a Guid and a StockStateEnum cannot stand in for each other,
    /// passing them in the wrong order fails to compile rather than mixing them up.
    /// EditStockTransfer takes a StockPickingModel, not an EditPickingOrderModel, yet returns the
    /// same EditPickingOrderResponse as EditPickingOrder.
    /// </summary>
    public interface IPickingOrderRepository
    {
        /// <summary>
        /// Create a picking order
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<CreateStockResponseModel> CreatePickingOrder(Guid applicationId, StockPickingModel model, Guid actorId);

        /// <summary>
        /// Get last picking order by origin
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        Task<StockModel> GetLastPickingOrder(Guid applicationId, string origin);

        /// <summary>
        /// Find picking presentation order
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<StockModel> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Edit picking order
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<EditPickingOrderResponse> EditPickingOrder(Guid applicationId, EditPickingOrderModel model, Guid actorId);

        /// <summary>
        /// Create stock transfer from a picking order
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<CreateStockResponseModel> CreateStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId);

        /// <summary>
        /// Edit stock transfer
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<EditPickingOrderResponse> EditStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId);

        /// <summary>
        /// 	Confirm picking
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stateObj"></param>
        /// <param name="id"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<EditPickingOrderResponse> ConfirmPicking(Guid applicationId, StockStateEnum stateObj, Guid id, Guid actorId);
    }
}
