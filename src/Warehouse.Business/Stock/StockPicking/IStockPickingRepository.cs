/*
 * Declares the contract for storing StockPicking entities: paged filtering, lookups by id, origin
 * or name, single and batch saves and patches, a lock keyed by origin, state changes and deletes.
 * The string constants are message keys that implementations and callers can reach through the
 * interface name. Batch methods mirror the single ones, and the patch family again adds an
 * ignoreIfNotExist overload.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Business.Stock.StockPicking.Models;
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business.Stock.StockPicking
{
    public interface IStockPickingRepository
    {
        public const string Message_NotFound = "StockPickingNotFound";
        /// <summary>
        /// The key text is StockPickingApproved rather than the constant's name, so any code that
        /// matches on the message must compare against this value.
        /// </summary>
        public const string Message_CantDelete = "StockPickingApproved";
        public const string Message_StockPickingNameExist = "StockPickingNameExist";

        #region List
        Task<IEnumerable<Entities.StockPicking>> ListAllAsync(Guid applicationId);
        Task<GALREVAN.Framework.Common.Pagination<Entities.StockPicking>> GetFilterAsync(Guid applicationId, StockPickingQueryModel model);
        #endregion List

        #region Find
        Task<Entities.StockPicking> FindAsync(Guid applicationId, Guid Id);
        Task<Entities.StockPicking> FindAsync(Guid applicationId, string origin);
        Task<Entities.StockPicking> FindByNameAsync(Guid applicationId, string name);
        #endregion Find

        #region Create - Update
        Task<Entities.StockPicking> SaveAsync(Guid applicationId, StockPickingRequestModel stockPicking, Guid actorId);
        Task<IEnumerable<Entities.StockPicking>> SaveAsync(Guid applicationId, IEnumerable<StockPickingRequestModel> stockPickings, Guid actorId);
        Task<Entities.StockPicking> PatchUpdateAsync(Guid applicationId, StockPickingPatchRequestModel model, Guid actorId);
        Task<IEnumerable<Entities.StockPicking>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockPickingPatchRequestModel> models, Guid actorId);
        Task<IEnumerable<Entities.StockPicking>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockPickingPatchRequestModel> models, Guid actorId, bool ignoreIfNotExist);
        /// <summary>
        /// Keyed by origin rather than id, like the FindAsync overload that takes an origin string;
        /// the bool result is the only outcome it reports.
        /// </summary>
        Task<bool> LockStockPicking(Guid applicationId, string origin);
        Task<IEnumerable<Entities.StockPicking>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, Guid actorId);
        #endregion Create - Update

        #region Delete
        Task<Entities.StockPicking> DeleteAsync(Guid applicationId, Guid id);
        Task<List<Entities.StockPicking>> DeleteManyAsync(Guid applicationId, DeleteStockPickingRequestModel req);
        #endregion Delete
    }
}
