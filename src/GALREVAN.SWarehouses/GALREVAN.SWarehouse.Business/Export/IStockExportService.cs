/*
 * Declares four asynchronous exports of stock inventory plans, each returning an in-memory file.
 * The Plan methods export a list chosen by a query model, and the Plans methods export one plan
 * picked by id, each as Excel or Word.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.SWarehouse.Business.Models.StockInventory;

namespace GALREVAN.SWarehouse.Business.Export
{
    public interface IStockExportService 
    {
        Task<MemoryStream> GetStockInventoryPlanExcel(Guid applicationId,
            StockInventoryQueryModel queryModel, RequestUser actor);
        Task<MemoryStream> GetStockInventoryPlanWord(Guid applicationId,
            StockInventoryQueryModel queryModel, RequestUser actor);
        Task<MemoryStream> GetStockInventoriesPlanExcel(Guid applicationId,
            Guid id, RequestUser actor);
        Task<MemoryStream> GetStockInventoriesPlanWord(Guid applicationId,
            Guid id, RequestUser actor);
    }
}
