/*
 * Declares persistence for production lots: filtering, save, lookup and single or batch delete.
 * GetFilterAsync returns a plain collection instead of a Pagination page. DeleteManyAsync takes a
 * raw id array.
 */
namespace GALREVAN.SWarehouse.Business.Interfaces
{
    using GALREVAN.Framework.Common;
    using GALREVAN.SWarehouse.Entities;

    public interface IStockProductionLotRepository
    {
        const string Message_NotFound = "StockProductionLotNotFound";

        Task<IEnumerable<StockProductionLot>> GetFilterAsync(Guid applicationId, StockProductionLotQueryModel model);
        Task<StockProductionLot> SaveAsync(Guid applicationId, StockProductionLot model, Guid actorId);
        Task<StockProductionLot> FindAsync(Guid applicationId, Guid Id);
        Task<StockProductionLot> DeleteAsync(Guid applicationId, Guid id);
        Task<IEnumerable<StockProductionLot>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);

    }
}
