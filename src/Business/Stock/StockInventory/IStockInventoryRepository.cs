using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventory
{
    /// <summary>
    /// ListAllAsync and GetFilterAsync take the same StockInventoryQueryModel; the first returns
    /// everything unpaged and the second a Pagination. UpdateState has no
    /// isCreateStockQuantInDestLocation flag, unlike the service UpdateState, so anything that flag
    /// controls is done outside this interface. IsNameExist takes a nullable id, so it can be
    /// called with no id at all. DeleteManyAsync returns a List while the single-item DeleteAsync
    /// returns one entity.
    /// </summary>
    public interface IStockInventoryRepository
    {
        /// <summary>
        /// Interface constants are compiled into callers as literals, so a changed value only
        /// reaches other assemblies once they are rebuilt.
        /// </summary>
        public const string Message_InventoryNotFound = "StockInventoryNotFound";
        public const string Message_InventoryNameExist = "InventoryNameExist";
        /// <summary>
        /// Unlike its siblings, this value is a sentence, not an identifier.
        /// IStockMoveRepository.Message_Error holds the same text as a separate constant, so
        /// editing one leaves the other unchanged.
        /// </summary>
        public const string Message_Error = "Có lỗi xảy ra";
        public const string Message_DeleteError = "InventoryStateNotUndefined";

        /// <summary>
        /// List all stock inventory with queryModel
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockInventory>> ListAllAsync(Guid applicationId, StockInventoryQueryModel queryModel);
        /// <summary>
        /// Get filter stock inventory
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Pagination<Entities.StockInventory>> GetFilterAsync(
            Guid applicationId,
            StockInventoryQueryModel model);

        /// <summary>
        /// Find StockInventory by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Entities.StockInventory> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Find StockInventory by name
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        Task<Entities.StockInventory> FindByNameAsync(Guid applicationId, string name);

        /// <summary>
        /// Find StockInventory by name and voucherType
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="name"></param>
        /// <param name="voucherType"></param>
        /// <returns></returns>
        Task<Entities.StockInventory> FindByNameAndVoucherTypeAsync(Guid applicationId, string name, string voucherType);

        /// <summary>
        /// Save StockInventory
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockInventory> SaveAsync(Guid applicationId, Entities.StockInventory model, Guid actorId);

        /// <summary>
        /// Patch update StockInventory 
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockInventory> PatchUpdateAsync(Guid applicationId, StockInventoryPatchUpdateModel model, Guid actorId);

        /// <summary>
        /// Update state
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="ids"></param>
        /// <param name="stateObj"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockInventory>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj,
            Guid actorId);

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

        /// <summary>
        /// Check name existed or not
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="name"></param>
        /// <param name="voucherType"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> IsNameExist(Guid applicationId, string name, string voucherType, Guid? id);
    }
}
