/*
 * Declares storage operations for StockProductionLot entities: filtering into an unpaged sequence,
 * saving an entity with an actor id, finding by id, and deleting one or many.
 */
using GALREVAN.SWarehouse.Business.Stock.StockProductionLot.Models;
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business.Stock.StockProductionLot
{
    public interface IStockProductionLotRepository
    {
        public const string Message_NotFound = "StockProductionLotNotFound";

        #region List
        Task<IEnumerable<Entities.StockProductionLot>> GetFilterAsync(Guid applicationId, StockProductionLotQueryModel model);
        #endregion List

        #region Create - Update
        Task<Entities.StockProductionLot> SaveAsync(Guid applicationId, Entities.StockProductionLot model, Guid actorId);
        #endregion Create - Update

        #region Find
        Task<Entities.StockProductionLot> FindAsync(Guid applicationId, Guid Id);
        #endregion Find

        #region Delete
        Task<Entities.StockProductionLot> DeleteAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Takes the ids as an array and returns a sequence of entities, where DeleteAsync handles
        /// a single id and returns one.
        /// </summary>
        Task<IEnumerable<Entities.StockProductionLot>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        #endregion Delete
    }
}
