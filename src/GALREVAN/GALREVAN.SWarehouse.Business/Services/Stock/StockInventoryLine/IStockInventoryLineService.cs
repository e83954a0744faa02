/*
 * Declares the service view of stock inventory lines, mirroring the filter, lookup, save and patch
 * methods of IStockInventoryLineRepository but returning StockInventoryLineResponseModel instead
 * of entities. Like that repository, it lives in the Business namespace.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    public interface IStockInventoryLineService
    {
        Task<Pagination<StockInventoryLineResponseModel>> GetFilterAsync(Guid applicationId, StockInventoryLineQueryModel queryModel);
        Task<IEnumerable<StockInventoryLineResponseModel>> ListByInventoryIdAsync(Guid applicationId, Guid inventoryId);
        Task<StockInventoryLineResponseModel> FindAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Input is still the StockInventory and StockInventoryLine entities; only the result is
        /// mapped to response models.
        /// </summary>
        Task<IEnumerable<StockInventoryLineResponseModel>> SaveAsync(Guid applicationId, StockInventory stockInventory, IEnumerable<StockInventoryLine> stockInventoryLines, Guid actorId);
        Task<StockInventoryLineResponseModel> PatchUpdateAsync(Guid applicationId, StockInventoryLinePatchUpdateModel stockInventoryLine, Guid actorId);
        Task<IEnumerable<StockInventoryLineResponseModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockInventoryLinePatchUpdateModel> stockInventoryLines, Guid actorId);
    }
}
