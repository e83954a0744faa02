/*
 * Declares the service contract for StockMoveLine: listing lines, building quantity tracing views
 * per object, patching lines and changing their state. The PatchUpdateAsync overloads match the
 * repository's. State changes take a StockMoveLineUpdateStateRequestModel instead of entities.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;

namespace GALREVAN.SWarehouse.Business.Stock.StockMoveLine
{
    public interface IStockMoveLineService
    {
        #region List
        Task<IEnumerable<Entities.StockMoveLine>> ListAllAsync(Guid applicationId, StockMoveLineQueryModel queryModel);
        Task<IEnumerable<TracingQuantByObjectDetailsModel>> GetTracingQuantByObject(Guid applicationId, Guid objectId);
        /// <summary>
        /// Paged across many objects chosen by the query model, where GetTracingQuantByObject takes
        /// one object id and returns unpaged details.
        /// </summary>
        Task<Pagination<TracingQuantByObjectModel>> GetTracingQuantOfListObject(Guid applicationId, StockMoveLineQueryModel model);
        #endregion List

        #region Create - Update
        Task<Entities.StockMoveLine> PatchUpdateAsync(Guid applicationId, StockMoveLineRequestModel model, Guid actorId);
        Task<IEnumerable<Entities.StockMoveLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMoveLineRequestModel> models, Guid actorId);
        Task<IEnumerable<Entities.StockMoveLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMoveLineRequestModel> models, Guid actorId, bool ignoreIfNotExist);
        Task<IEnumerable<Entities.StockMoveLine>> UpdateState(Guid applicationId, StockMoveLineUpdateStateRequestModel model, Entities.Enums.StockStateEnum stateObj, Guid actorId);
        /// <summary>
        /// Identical to the overload above except for isCreateStockQuantInDestLocation, the same
        /// flag that IStockQuantService.SaveQuantityStockQuant and IStockPickingService.UpdateState
        /// expose.
        /// </summary>
        Task<IEnumerable<Entities.StockMoveLine>> UpdateState(Guid applicationId, StockMoveLineUpdateStateRequestModel model, Entities.Enums.StockStateEnum stateObj, bool isCreateStockQuantInDestLocation, Guid actorId);
        #endregion Create - Update

    }
}
