/*
 * Defines the service contract for stock pickings. It largely mirrors IStockPickingRepository but
 * returns StockPickingViewModel objects and has no ListAllAsync. It adds a FindAsync overload
 * taking isGetDetail. It also adds an UpdateState overload with isCreateStockQuantInDestLocation,
 * which shares its name with a flag on IStockQuantService.SaveQuantityStockQuant. GetFilterAsync
 * alone receives the full RequestUser rather than an actor id.
 */
using GALREVAN.Framework.Business;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    public interface IStockPickingService
    {
        /// <summary>
        /// Pagination is reached through the enclosing GALREVAN namespace as Framework.Common
        /// because that namespace is not imported in this file.
        /// </summary>
        Task<Framework.Common.Pagination<StockPickingViewModel>> GetFilterAsync(Guid applicationId, StockPickingQueryModel model, RequestUser actor);
        Task<StockPickingViewModel> FindAsync(Guid applicationId, Guid Id);
        Task<StockPickingViewModel> FindAsync(Guid applicationId, Guid id, bool isGetDetail);
        Task<StockPickingViewModel> FindAsync(Guid applicationId, string origin);
        Task<StockPickingViewModel> FindByNameAsync(Guid applicationId, string name);
        Task<StockPickingViewModel> SaveAsync(Guid applicationId, StockPickingRequestModel stockPicking, Guid actorId);
        Task<IEnumerable<StockPickingViewModel>> SaveAsync(Guid applicationId, IEnumerable<StockPickingRequestModel> stockPickings, Guid actorId);
        Task<StockPickingViewModel> PatchUpdateAsync(Guid applicationId, Business.Stock.StockPicking.Models.StockPickingPatchRequestModel model, Guid actorId);
        Task<IEnumerable<StockPickingViewModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<Business.Stock.StockPicking.Models.StockPickingPatchRequestModel> models, Guid actorId);
        Task<IEnumerable<StockPickingViewModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<Business.Stock.StockPicking.Models.StockPickingPatchRequestModel> models, Guid actorId, bool ignoreIfNotExist);
        Task<bool> LockStockPicking(Guid applicationId, string origin);
        Task<IEnumerable<StockPickingViewModel>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, Guid actorId);
        /// <summary>
        /// The flag is placed before actorId, matching the stock move service overloads.
        /// </summary>
        Task<IEnumerable<StockPickingViewModel>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, bool isCreateStockQuantInDestLocation, Guid actorId);
        Task<StockPickingViewModel> DeleteAsync(Guid applicationId, Guid id);
        Task<List<StockPickingViewModel>> DeleteManyAsync(Guid applicationId, DeleteStockPickingRequestModel model);
    }
}
