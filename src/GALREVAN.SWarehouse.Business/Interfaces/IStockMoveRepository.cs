/*
 * Declares the data-access contract for stock moves. It covers listing, paged filtering and
 * lookups by id or by object plus source and destination locations. It also covers single and
 * batch saves and patches, state changes and single or batch deletes. Every member takes an
 * applicationId first, and each one that writes also takes the caller's actorId. The string
 * constants live on the interface, so implementers and callers share them through the interface
 * name.
 */
namespace GALREVAN.SWarehouse.Business.Interfaces
{
    using GALREVAN.Framework.Common;
    using GALREVAN.SWarehouse.Business.Models;
    using GALREVAN.SWarehouse.Entities;
    using GALREVAN.SWarehouse.Entities.Enums;
    using GALREVAN.SWarehouse.Models.StockMove;

    public interface IStockMoveRepository
    {
        //Info
        const string Message_NotFound = "StockMoveNotFound";
        const string Message_DuplicateObjectStockMove = "DuplicateObjectStockMove";
        /// <summary>
        /// Unlike the two key-style constants above, this value is a sentence of Vietnamese display
        /// text rather than an identifier.
        /// </summary>
        const string Message_Error = "Có lỗi xảy ra";

        Task<IEnumerable<StockMove>> ListAllAsync(Guid applicationId, StockMoveQueryModel queryModel);
        Task<Pagination<StockMove>> GetFilterAsync(Guid applicationId, StockMoveQueryModel queryModel);
        Task<StockMove> FindAsync(Guid applicationId, Guid id);
        Task<StockMove> FindAsync(Guid applicationId, Guid objectId, Guid? locationSrcId, Guid? locationDestId);
        /// <summary>
        /// FindVoucherNotComplete requires a destination location, while the FindAsync overload
        /// above accepts null for either location.
        /// </summary>
        Task<StockMove> FindVoucherNotComplete(Guid applicationId, Guid objectId, Guid? locationSrcId, Guid locationDestId);
        Task<StockMove> SaveAsync(Guid applicationId, StockMoveRequestModel model, Guid actorId);
        Task<IEnumerable<StockMove>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> stockMoves, Guid actorId);
        Task<StockMove> PatchUpdateAsync(Guid applicationId, StockMovePatchRequestModel model, Guid actorId);
        Task<IEnumerable<StockMove>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMovePatchRequestModel> models, Guid actorId);
        /// <summary>
        /// Only this batch overload exposes ignoreIfNotExist, and it sits after actorId.
        /// </summary>
        Task<IEnumerable<StockMove>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMovePatchRequestModel> models, Guid actorId, bool ignoreIfNotExist);
        /// <summary>
        /// The target state is passed separately from the request model, and a collection comes
        /// back even though the request is a single model.
        /// </summary>
        Task<IEnumerable<StockMove>> UpdateState(Guid applicationId, StockMoveUpdateStateRequestModel model, StockStateEnum stateObj, Guid actorId);
        Task<StockMove> DeleteAsync(Guid applicationId, Guid id);
        Task<IEnumerable<StockMove>> DeleteManyAsync(Guid applicationId, DeleteStockMoveRequestModel request);
    }
}
