/*
 * Declares the data-access contract for stock pickings. It covers listing, paged filtering and
 * lookups by id, origin or name. It also covers single and batch saves and patches, a lock by
 * origin, state changes over a set of ids, and deletes. Patch requests use
 * StockPickingPatchRequestModel, qualified through Business.Stock.StockPicking.Models instead of
 * an imported namespace.
 */
namespace GALREVAN.SWarehouse.Business.Interfaces
{
    using GALREVAN.Framework.Common;
    using GALREVAN.SWarehouse.Entities;
    using GALREVAN.SWarehouse.Entities.Enums;


    public interface IStockPickingRepository
    {
        //Info
        const string Message_NotFound = "StockPickingNotFound";
        const string Message_CantDelete = "StockPickingApproved";
        const string Message_StockPickingNameExist = "StockPickingNameExist";
        Task<IEnumerable<StockPicking>> ListAllAsync(Guid applicationId);
        Task<Pagination<StockPicking>> GetFilterAsync(Guid applicationId, StockPickingQueryModel model);
        Task<StockPicking> FindAsync(Guid applicationId, Guid Id);
        Task<StockPicking> FindAsync(Guid applicationId, string origin);
        /// <summary>
        /// Origin and name are both strings, so FindByNameAsync needs a separate name; another
        /// FindAsync overload on a single string could not be told apart from the one above.
        /// </summary>
        Task<StockPicking> FindByNameAsync(Guid applicationId, string name);
        Task<StockPicking> SaveAsync(Guid applicationId, StockPickingRequestModel stockPicking, Guid actorId);
        Task<IEnumerable<StockPicking>> SaveAsync(Guid applicationId, IEnumerable<StockPickingRequestModel> stockPickings, Guid actorId);
        Task<StockPicking> PatchUpdateAsync(Guid applicationId, Business.Stock.StockPicking.Models.StockPickingPatchRequestModel model, Guid actorId);
        Task<IEnumerable<StockPicking>> PatchUpdateAsync(Guid applicationId, IEnumerable<Business.Stock.StockPicking.Models.StockPickingPatchRequestModel> models, Guid actorId);
        Task<IEnumerable<StockPicking>> PatchUpdateAsync(Guid applicationId, IEnumerable<Business.Stock.StockPicking.Models.StockPickingPatchRequestModel> models, Guid actorId, bool ignoreIfNotExist);
        /// <summary>
        /// The lock is keyed by origin rather than id, and the result is a bool instead of the
        /// picking.
        /// </summary>
        Task<bool> LockStockPicking(Guid applicationId, string origin);
        /// <summary>
        /// Unlike the stock move UpdateState, this one takes a plain id list and the target state,
        /// with no request model.
        /// </summary>
        Task<IEnumerable<StockPicking>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, Guid actorId);
        Task<StockPicking> DeleteAsync(Guid applicationId, Guid id);
        Task<List<StockPicking>> DeleteManyAsync(Guid applicationId, DeleteStockPickingRequestModel req);
    }
}
