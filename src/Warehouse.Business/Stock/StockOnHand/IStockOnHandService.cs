/*
 * Declares a StockOnHand lookup keyed by a Guid item id, and an EditOwner operation that takes a
 * new owner string and an actor id and returns the entity.
 */
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business.Stock.StockOnHand
{
    public interface IStockOnHandService
    {
        #region List
        Task<Entities.StockOnHand> FindAsync(Guid applicationId, Guid itemId);
        #endregion List

        #region Create - Update
        Task<Entities.StockOnHand> EditOwner(Guid applicationId, Guid id, string owner, Guid actorId);
        #endregion Create - Update
    }
}
