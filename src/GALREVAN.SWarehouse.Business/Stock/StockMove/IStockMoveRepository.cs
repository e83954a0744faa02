using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockMove
{
    /// <summary>
    /// FindAsync(applicationId, id) and FindAsync(applicationId, objectId, locationSrcId,
    /// locationDestId) differ by arity. In the latter both locations are nullable, whereas
    /// FindVoucherNotComplete requires a destination location. SaveAsync and PatchUpdateAsync take
    /// request models rather than entities and return entities. Only the last PatchUpdateAsync
    /// overload takes ignoreIfNotExist, placed after actorId.
    /// </summary>
    public interface IStockMoveRepository
    {
        /// <summary>
        /// Interface constants are compiled into callers as literals, so a changed value only
        /// reaches other assemblies once they are rebuilt.
        /// </summary>
        public const string Message_NotFound = "StockMoveNotFound";
        public const string Message_DuplicateObjectStockMove = "DuplicateObjectStockMove";
        /// <summary>
        /// Same text as IStockInventoryRepository.Message_Error, but declared separately, so the
        /// two do not change together.
        /// </summary>
        public const string Message_Error = "Có lỗi xảy ra";

        /// <summary>
        /// List all stock move 
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockMove>> ListAllAsync(Guid applicationId, StockMoveQueryModel queryModel);

        /// <summary>
        /// Lấy danh sách StockMove
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<Pagination<Entities.StockMove>> GetFilterAsync(
            Guid applicationId,
            StockMoveQueryModel queryModel);

        /// <summary>
        /// Find stock move by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Entities.StockMove> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Find stock move by object and locations
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="objectId"></param>
        /// <param name="locationSrcId"></param>
        /// <param name="locationDestId"></param>
        /// <returns></returns>
        Task<Entities.StockMove> FindAsync(Guid applicationId, Guid objectId, Guid? locationSrcId, Guid? locationDestId);

        /// <summary>
        ///  Find voucher not complete (of object)
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="objectId"></param>
        /// <param name="locationSrcId"></param>
        /// <param name="locationDestId"></param>
        /// <returns></returns>
        Task<Entities.StockMove> FindVoucherNotComplete(Guid applicationId, Guid objectId, Guid? locationSrcId,
            Guid locationDestId);

        /// <summary>
        /// Save StockMove
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockMove> SaveAsync(Guid applicationId, StockMoveRequestModel model, Guid actorId);

        /// <summary>
        /// Save
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stockMoves"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockMove>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> stockMoves,
            Guid actorId);

        /// <summary>
        /// Update stockmove
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockMove> PatchUpdateAsync(Guid applicationId, StockMovePatchRequestModel model, Guid actorId);

        /// <summary>
        /// Update stockmove
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="models"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockMove>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMovePatchRequestModel> models, Guid actorId);

        /// <summary>
        /// Update stockmove
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="models"></param>
        /// <param name="actorId"></param>
        /// <param name="ignoreIfNotExist"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockMove>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMovePatchRequestModel> models, Guid actorId,
            bool ignoreIfNotExist);
        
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
        /// Delete by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Entities.StockMove> DeleteAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Delete by id list
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockMove>> DeleteManyAsync(Guid applicationId, DeleteStockMoveRequestModel request);
    }
}
