/*
 * Defines the service-level contract for stock moves. It returns StockMoveModel objects for reads,
 * saves and deletes, but both UpdateState overloads return StockMove entities. The longer
 * overloads add booleans that let callers choose whether move lines are recreated on batch save or
 * have their states updated on a state change. The shorter overloads leave that choice out.
 * CreateInventoryAdjustment takes an adjustment request and returns the resulting moves as models.
 */
using GALREVAN.SWarehouse.Business.Models;
using GALREVAN.SWarehouse.Business.Services;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    using GALREVAN.Framework.Common;
    using GALREVAN.SWarehouse.Models.StockMove;

    public interface IStockMoveService
    {
        Task<IEnumerable<StockMoveModel>> ListAllAsync(Guid applicationId, StockMoveQueryModel queryModel);
        Task<Pagination<StockMoveModel>> GetFilterAsync(Guid applicationId, StockMoveQueryModel model);
        Task<StockMoveModel> FindAsync(Guid applicationId, Guid Id);
        Task<StockMoveModel> SaveAsync(Guid applicationId, StockMoveRequestModel model, Guid actorId);
        Task<IEnumerable<StockMoveModel>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> model, Guid actorId);
        /// <summary>
        /// The flag sits before actorId here, the reverse of the repository's ignoreIfNotExist
        /// position, so positional calls must follow this order.
        /// </summary>
        Task<IEnumerable<StockMoveModel>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> model, bool isRecreateStockMoveLine, Guid actorId);
        Task<IEnumerable<StockMove>> UpdateState(Guid applicationId, StockMoveUpdateStateRequestModel model, StockStateEnum stateObj, Guid actorId);
        Task<IEnumerable<StockMove>> UpdateState(Guid applicationId, StockMoveUpdateStateRequestModel model, StockStateEnum stateObj, bool isUpdateStateStockMoveLine, Guid actorId);
        Task<IEnumerable<StockMoveModel>> CreateInventoryAdjustment(Guid applicationId, CreateInventoryAdjustmentModel model, Guid actorId);
        Task<StockMoveModel> DeleteAsync(Guid applicationId, Guid id);
        Task<IEnumerable<StockMoveModel>> DeleteManyAsync(Guid applicationId, DeleteStockMoveRequestModel request);
    }
}
