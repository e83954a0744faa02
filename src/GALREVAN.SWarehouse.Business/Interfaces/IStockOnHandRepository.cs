/*
 * Declares stock-on-hand persistence: a filtered list, lookup by its own id or by a string item id
 * plus location, and a save.
 */
namespace GALREVAN.SWarehouse.Business.Interfaces
{
    using GALREVAN.SWarehouse.Entities;

    public interface IStockOnHandRepository
    {
        Task<List<StockOnHand>> GetFilterAsync(Guid applicationId, StockOnHandQueryModel model);
        Task<StockOnHand> FindAsync(Guid applicationId, string itemId, Guid locationId);
        Task<StockOnHand> FindAsync(Guid applicationId, Guid id);
        Task<StockOnHand> SaveAsync(Guid applicationId, StockOnHand stockOnHand, Guid actorId);
    }
}
