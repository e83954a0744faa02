/*
 * Declares storage operations for stock inventory entities, together with public message
 * constants. Besides listing, paging, lookup by id or by name, and delete, it offers a name check
 * that also takes a voucher type, a bulk state change over a set of ids, and partial updates
 * through a patch model. The StockInventoryEntity alias refers to the Entities.StockInventory
 * type.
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
    public interface IStockInventoryRepository
    {
        public const string Message_InventoryNotFound = "StockInventoryNotFound";
        public const string Message_InventoryNameExist = "InventoryNameExist";
        /// <summary>
        /// Unlike the two key-style constants above, holds literal display text rather than a
        /// lookup key.
        /// </summary>
        public const string Message_Error = "Có lỗi xảy ra";

        Task<IEnumerable<StockInventoryEntity>> ListAllAsync(Guid applicationId, StockInventoryQueryModel queryModel);
        Task<Pagination<StockInventoryEntity>> GetFilterAsync(Guid applicationId, StockInventoryQueryModel model);
        Task<StockInventoryEntity> FindAsync(Guid applicationId, Guid id);
        Task<StockInventoryEntity> FindByNameAsync(Guid applicationId, string name);
        Task<StockInventoryEntity> FindByNameAndVoucherTypeAsync(Guid applicationId, string name, string voucherType);
        Task<StockInventoryEntity> SaveAsync(Guid applicationId, StockInventoryEntity model, Guid actorId);
        Task<StockInventoryEntity> PatchUpdateAsync(Guid applicationId, StockInventoryPatchUpdateModel model, Guid actorId);
        /// <summary>
        /// Applies one target state to the whole id set and returns a sequence of entities; it
        /// takes no stock quant flag, unlike IStockInventoryService.UpdateState.
        /// </summary>
        Task<IEnumerable<StockInventoryEntity>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum stateObj, Guid actorId);
        Task<StockInventoryEntity> DeleteAsync(Guid applicationId, Guid id);
        Task<List<StockInventoryEntity>> DeleteManyAsync(Guid applicationId, DeleteStockInventoryRequestModel req);
        /// <summary>
        /// Checks a name together with a voucher type; the nullable id lets a caller run the check
        /// without naming an existing inventory.
        /// </summary>
        Task<bool> IsNameExist(Guid applicationId, string name, string voucherType, Guid? id);
    }
}
