/*
 * Declares operations on stock move lines: listing, tracing quantities for one object and across a
 * paged list of objects, patch updates and state changes. The longer patch and state overloads add
 * the ignoreIfNotExist and isCreateStockQuantInDestLocation switches, which the shorter forms
 * leave to the implementation.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    public interface IStockMoveLineService
    {
        Task<IEnumerable<StockMoveLine>> ListAllAsync(Guid applicationId, StockMoveLineQueryModel queryModel);
        Task<IEnumerable<TracingQuantByObjectDetailsModel>> GetTracingQuantByObject(Guid applicationId, Guid objectId);
        Task<Pagination<TracingQuantByObjectModel>> GetTracingQuantOfListObject(Guid applicationId, StockMoveLineQueryModel model);
        Task<StockMoveLine> PatchUpdateAsync(Guid applicationId, StockMoveLineRequestModel model, Guid actorId);
        Task<IEnumerable<StockMoveLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMoveLineRequestModel> models, Guid actorId);
        /// <summary>
        /// ignoreIfNotExist lets a caller choose how request models without a matching line are
        /// treated.
        /// </summary>
        Task<IEnumerable<StockMoveLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMoveLineRequestModel> models, Guid actorId, bool ignoreIfNotExist);
        Task<IEnumerable<StockMoveLine>> UpdateState(Guid applicationId, StockMoveLineUpdateStateRequestModel model, StockStateEnum stateObj, Guid actorId);
        /// <summary>
        /// isCreateStockQuantInDestLocation is the same switch that
        /// IStockInventoryService.UpdateState takes, while the lines to change come from the
        /// request model.
        /// </summary>
        Task<IEnumerable<StockMoveLine>> UpdateState(Guid applicationId, StockMoveLineUpdateStateRequestModel model, StockStateEnum stateObj, bool isCreateStockQuantInDestLocation, Guid actorId);
    }
}
