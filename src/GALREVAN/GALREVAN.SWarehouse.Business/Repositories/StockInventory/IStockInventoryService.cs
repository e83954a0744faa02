/*
 * Declares the business-level contract for stock inventories, using the same query and delete
 * models as IStockInventoryRepository. Lookups and saves return StockInventoryResponseModel, and
 * saves take a request model, where the repository uses the raw entity.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Services.Stock.StockInventory.Models;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using StockInventoryEntity = GALREVAN.SWarehouse.Entities.StockInventory;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    public interface IStockInventoryService
    {
        Task<IEnumerable<StockInventoryEntity>> ListAllAsync(Guid applicationId, StockInventoryQueryModel queryModel);
        Task<Pagination<StockInventoryEntity>> GetFilterAsync(Guid applicationId, StockInventoryQueryModel model);
        Task<StockInventoryResponseModel> FindAsync(Guid applicationId, Guid id);
        Task<StockInventoryResponseModel> SaveAsync(Guid applicationId, StockInventoryRequestModel model, Guid actorId);
        /// <summary>
        /// Adds the isCreateStockQuantInDestLocation switch that the repository's UpdateState
        /// lacks, so that choice is made at this layer and cannot be passed through that call.
        /// </summary>
        Task<IEnumerable<StockInventoryEntity>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, bool isCreateStockQuantInDestLocation, Guid actorId);
        Task<StockInventoryEntity> DeleteAsync(Guid applicationId, Guid id);
        Task<List<StockInventoryEntity>> DeleteManyAsync(Guid applicationId, DeleteStockInventoryRequestModel req);
    }
}
