using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockMove
{
    /// <summary>
    /// Results are StockMoveModel, except UpdateState, which returns entities as the repository
    /// does. isRecreateStockMoveLine on SaveAsync and isUpdateStateStockMoveLine on UpdateState
    /// exist only here, not on IStockMoveRepository, so what they control is done by the service.
    /// CreateInventoryAdjustment returns a collection, so one adjustment request can yield several
    /// moves.
    /// </summary>
    public interface IStockMoveService
    {
        /// <summary>
        /// Lấy danh sách StockMove
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<IEnumerable<StockMoveModel>> ListAllAsync(Guid applicationId, StockMoveQueryModel queryModel);

        /// <summary>
        /// Lấy danh sách StockMove
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Pagination<StockMoveModel>> GetFilterAsync(Guid applicationId, StockMoveQueryModel model);

        /// <summary>
        /// Find stock move by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<StockMoveModel> FindAsync(Guid applicationId, Guid Id);

        /// <summary>
        /// Save StockMove
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<StockMoveModel> SaveAsync(Guid applicationId, StockMoveRequestModel model, Guid actorId);

        /// <summary>
        /// Save list
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockMoveModel>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> model, Guid actorId);
        
        /// <summary>
        /// Save list
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="isRecreateStockMoveLine"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockMoveModel>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> model, bool isRecreateStockMoveLine, Guid actorId);

        /// <summary>
        /// Update state
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="stateObj"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockMove>> UpdateState(Guid applicationId, StockMoveUpdateStateRequestModel model, StockStateEnum stateObj,
            Guid actorId);

        /// <summary>
        /// Update state
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="stateObj"></param>
        /// <param name="isUpdateStateStockMoveLine"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockMove>> UpdateState(Guid applicationId, StockMoveUpdateStateRequestModel model, StockStateEnum stateObj, bool isUpdateStateStockMoveLine,
            Guid actorId);

        /// <summary>
        /// Create inventory adjustment
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockMoveModel>> CreateInventoryAdjustment(Guid applicationId, CreateInventoryAdjustmentModel model, Guid actorId);

        /// <summary>
        /// Delete by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<StockMoveModel> DeleteAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Delete many
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<IEnumerable<StockMoveModel>> DeleteManyAsync(Guid applicationId, DeleteStockMoveRequestModel request);
    }
}
