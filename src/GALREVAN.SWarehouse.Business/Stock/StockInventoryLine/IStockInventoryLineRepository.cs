using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventoryLine
{
    /// <summary>
    /// SaveAsync takes the parent StockInventory entity together with the lines to save. The single
    /// and list PatchUpdateAsync overloads differ only by one model versus IEnumerable.
    /// DeleteByStockInventoryAsync takes one inventory id. DeleteManyByStockInventoryAsync takes a
    /// collection of inventory ids even though its parameter name is singular. Both delete methods
    /// return line entities.
    /// </summary>
    public interface IStockInventoryLineRepository
    {
        /// <summary>
        /// List all stock inventory line 
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<List<Entities.StockInventoryLine>> ListAllAsync(Guid applicationId, StockInventoryLineQueryModel queryModel);

        /// <summary>
        /// Lấy danh sách StockInventoryLine
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<Pagination<Entities.StockInventoryLine>> GetFilterAsync(
            Guid applicationId,
            StockInventoryLineQueryModel queryModel);

        /// <summary>
        /// List by inventory Id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="inventoryId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockInventoryLine>> ListByInventoryIdAsync(Guid applicationId, Guid inventoryId);

        /// <summary>
        /// Find stock inventory line by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Entities.StockInventoryLine> FindAsync(Guid applicationId, Guid id);
        
        /// <summary>
        /// Save stock inventory lines
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stockInventory"></param>
        /// <param name="stockInventoryLines"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockInventoryLine>> SaveAsync(Guid applicationId, Entities.StockInventory stockInventory, IEnumerable<Entities.StockInventoryLine> stockInventoryLines, Guid actorId);

        /// <summary>
        /// Update 
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stockInventoryLine"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockInventoryLine> PatchUpdateAsync(Guid applicationId, StockInventoryLinePatchUpdateModel stockInventoryLine,
            Guid actorId);

        /// <summary>
        /// Update list
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stockInventoryLines"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockInventoryLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockInventoryLinePatchUpdateModel> stockInventoryLines,
            Guid actorId);
        
        /// <summary>
        /// Delete by stock inventory
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stockInventoryId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockInventoryLine>> DeleteByStockInventoryAsync(Guid applicationId, Guid stockInventoryId);
        
        /// <summary>
        /// Delete many by stock inventory
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stockInventoryId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockInventoryLine>> DeleteManyByStockInventoryAsync(Guid applicationId, IEnumerable<Guid> stockInventoryId);
    }
}
