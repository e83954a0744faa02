/*
 * Declares the service layer over stock pickings, which returns StockPickingViewModel instances
 * rather than entities. Its find, save, patch, lock, state and delete signatures follow those of
 * IStockPickingRepository. It adds an actor-aware filter, a FindAsync that takes a detail flag and
 * an UpdateState overload that carries isCreateStockQuantInDestLocation. The repository's
 * ListAllAsync has no counterpart here.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Business.Stock.StockPicking.Models;
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business.Stock.StockPicking
{
    public interface IStockPickingService
    {

        #region List
        /// <summary>
        /// Unlike the repository's GetFilterAsync, this also takes the requesting RequestUser, so
        /// the outcome can depend on who asks as well as on the query model.
        /// </summary>
        Task<Pagination<StockPickingViewModel>> GetFilterAsync(Guid applicationId, StockPickingQueryModel model, RequestUser actor);
        #endregion List

        #region Find
        Task<StockPickingViewModel> FindAsync(Guid applicationId, Guid Id);
        /// <summary>
        /// Same lookup as the overload above, with an isGetDetail flag that the caller sets
        /// explicitly.
        /// </summary>
        Task<StockPickingViewModel> FindAsync(Guid applicationId, Guid id, bool isGetDetail);
        Task<StockPickingViewModel> FindAsync(Guid applicationId, string origin);
        Task<StockPickingViewModel> FindByNameAsync(Guid applicationId, string name);
        #endregion Find

        #region Create - Update
        Task<StockPickingViewModel> SaveAsync(Guid applicationId, StockPickingRequestModel stockPicking, Guid actorId);
        Task<IEnumerable<StockPickingViewModel>> SaveAsync(Guid applicationId, IEnumerable<StockPickingRequestModel> stockPickings, Guid actorId);
        Task<StockPickingViewModel> PatchUpdateAsync(Guid applicationId, StockPickingPatchRequestModel model, Guid actorId);
        Task<IEnumerable<StockPickingViewModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockPickingPatchRequestModel> models, Guid actorId);
        Task<IEnumerable<StockPickingViewModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockPickingPatchRequestModel> models, Guid actorId, bool ignoreIfNotExist);
        Task<bool> LockStockPicking(Guid applicationId, string origin);
        Task<IEnumerable<StockPickingViewModel>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, Guid actorId);
        /// <summary>
        /// Adds isCreateStockQuantInDestLocation to the overload above; the repository's
        /// UpdateState has no such parameter, so the flag is supplied at the service level.
        /// </summary>
        Task<IEnumerable<StockPickingViewModel>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, bool isCreateStockQuantInDestLocation, Guid actorId);
        #endregion Create - Update

        #region Delete
        Task<StockPickingViewModel> DeleteAsync(Guid applicationId, Guid id);
        Task<List<StockPickingViewModel>> DeleteManyAsync(Guid applicationId, DeleteStockPickingRequestModel model);
        #endregion Delete
    }
}
