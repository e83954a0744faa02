using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventoryLine
{
    /// <summary>
    /// Results are StockInventoryLineResponseModel, not entities. This interface has no
    /// ListAllAsync and no delete members; deleting lines by inventory is declared on
    /// IStockInventoryLineRepository.
    /// </summary>
    public interface IStockInventoryLineService
    {
        /// <summary>
        /// Lấy danh sách StockInventoryLine
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<Pagination<StockInventoryLineResponseModel>> GetFilterAsync(
            Guid applicationId,
            StockInventoryLineQueryModel queryModel);

        /// <summary>
        /// List by Inventory Id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="inventoryId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockInventoryLineResponseModel>> ListByInventoryIdAsync(Guid applicationId, Guid inventoryId);

        /// <summary>
        /// Find stock inventory line by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<StockInventoryLineResponseModel> FindAsync(Guid applicationId, Guid id);
        
        /// <summary>
        ///  Save stock inventory lines
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stockInventory"></param>
        /// <param name="stockInventoryLines"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockInventoryLineResponseModel>> SaveAsync(Guid applicationId, Entities.StockInventory stockInventory, IEnumerable<Entities.StockInventoryLine> stockInventoryLines, Guid actorId);

        /// <summary>
        /// Update thông tin dòng phiếu kiểm kê
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stockInventoryLine"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<StockInventoryLineResponseModel> PatchUpdateAsync(Guid applicationId, StockInventoryLinePatchUpdateModel stockInventoryLine,
            Guid actorId);  
        
        /// <summary>
        /// Update thông tin dòng phiếu kiểm kê
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stockInventoryLines"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockInventoryLineResponseModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockInventoryLinePatchUpdateModel> stockInventoryLines,
            Guid actorId);
    }
}
