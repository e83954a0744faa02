/*
 * Declares data access for the lines of a stock inventory: listing, paged filtering, lookup by
 * parent inventory or by id, bulk save under a parent inventory, partial updates singly or in
 * batches, and deletion by one or many parent inventories. It lives in the Business namespace, not
 * Business.Interfaces like the inventory repository, so consumers need that using.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    public interface IStockInventoryLineRepository
    {
        Task<List<StockInventoryLine>> ListAllAsync(Guid applicationId, StockInventoryLineQueryModel queryModel);
        Task<Pagination<StockInventoryLine>> GetFilterAsync(Guid applicationId, StockInventoryLineQueryModel queryModel);
        Task<IEnumerable<StockInventoryLine>> ListByInventoryIdAsync(Guid applicationId, Guid inventoryId);
        Task<StockInventoryLine> FindAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Receives the parent StockInventory entity itself alongside the lines rather than only
        /// its id.
        /// </summary>
        Task<IEnumerable<StockInventoryLine>> SaveAsync(Guid applicationId, StockInventory stockInventory, IEnumerable<StockInventoryLine> stockInventoryLines, Guid actorId);
        Task<StockInventoryLine> PatchUpdateAsync(Guid applicationId, StockInventoryLinePatchUpdateModel stockInventoryLine, Guid actorId);
        Task<IEnumerable<StockInventoryLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockInventoryLinePatchUpdateModel> stockInventoryLines, Guid actorId);
        Task<IEnumerable<StockInventoryLine>> DeleteByStockInventoryAsync(Guid applicationId, Guid stockInventoryId);
        /// <summary>
        /// Despite its singular parameter name, takes a sequence of parent inventory ids, unlike
        /// DeleteByStockInventoryAsync, which takes one.
        /// </summary>
        Task<IEnumerable<StockInventoryLine>> DeleteManyByStockInventoryAsync(Guid applicationId, IEnumerable<Guid> stockInventoryId);
    }
}
