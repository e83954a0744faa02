/*
 * Declares lookup and save operations on StockOnHand entities, which can be found either by their
 * own id or by the pair of a string item id and a location id.
 */
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business.Stock.StockOnHand
{
    public interface IStockOnHandRepository
    {
        #region List
        Task<List<Entities.StockOnHand>> GetFilterAsync(Guid applicationId, StockOnHandQueryModel model);
        Task<Entities.StockOnHand> FindAsync(Guid applicationId, string itemId, Guid locationId);
        #endregion List

        #region Create - Update
        Task<Entities.StockOnHand> FindAsync(Guid applicationId, Guid id);
        Task<Entities.StockOnHand> SaveAsync(Guid applicationId, Entities.StockOnHand stockOnHand, Guid actorId);
        #endregion Create - Update
    }
}
