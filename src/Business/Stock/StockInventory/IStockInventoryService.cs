using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventory
{
    /// <summary>
    /// FindAsync and SaveAsync return StockInventoryResponseModel instead of the entity; the list,
    /// state and delete members return entities. UpdateState adds isCreateStockQuantInDestLocation,
    /// which the repository UpdateState does not accept, so the service has to act on that flag
    /// itself. Name lookup, IsNameExist and PatchUpdateAsync are declared only on the repository.
    /// </summary>
    public interface IStockInventoryService
    {
        /// <summary>
        /// List all stock inventory with queryModel
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockInventory>> ListAllAsync(Guid applicationId, StockInventoryQueryModel queryModel);

        /// <summary>
        /// Lấy danh sách stock inventory
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Pagination<Entities.StockInventory>> GetFilterAsync(
            Guid applicationId,
            StockInventoryQueryModel model);

        /// <summary>
        /// Find stock inventory by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<StockInventoryResponseModel> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Save 
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<StockInventoryResponseModel> SaveAsync(Guid applicationId, StockInventoryRequestModel model, Guid actorId);

        /// <summary>
        /// Update state
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="ids"></param>
        /// <param name="stateObj"></param>
        /// <param name="isCreateStockQuantInDestLocation"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockInventory>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj,
            bool isCreateStockQuantInDestLocation, Guid actorId);

        /// <summary>
        /// Delete 
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Entities.StockInventory> DeleteAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Delete Many StockInventory
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="req"></param>
        /// <returns></returns>
        Task<List<Entities.StockInventory>> DeleteManyAsync(Guid applicationId, DeleteStockInventoryRequestModel req);
    }
}
