using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    /// <summary>
    /// Exposes stock-on-hand lookup by a Guid item id and EditOwner, which sets the owner string
    /// for one record.
    /// </summary>
    public interface IStockOnHandService
    {
        Task<StockOnHand> FindAsync(Guid applicationId, Guid itemId);
        Task<StockOnHand> EditOwner(Guid applicationId, Guid id, string owner, Guid actorId);
    }
}
