/*
 * Declares the storage contract for StockWarehouse entities: paged listing, save, lookup by id or
 * by string code, and deletion of one or many.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Stock.StockWarehouse.Models;

namespace GALREVAN.SWarehouse.Business.Stock.StockWarehouse
{
    public interface IStockWarehouseRepository
    {
        #region Properties
        // list
        public const string Message_NotFound = "StockWarehouseNotFound";
        #endregion

        #region List
        Task<Pagination<Entities.StockWarehouse>> GetAllAsync(Guid applicationId, StockWarehouseQueryModel model);
        #endregion List

        #region Create - Update
        Task<Entities.StockWarehouse> SaveAsync(Guid applicationId, Entities.StockWarehouse model, Guid actorId);
        #endregion Create - Update

        #region Find
        Task<Entities.StockWarehouse> FindAsync(Guid applicationId, Guid Id);
        Task<Entities.StockWarehouse> FindByCodeAsync(Guid applicationId, string code);
        #endregion Find

        #region Delete
        Task<Entities.StockWarehouse> DeleteAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Returns only a bool, not entities, so unlike DeleteAsync and the other repositories'
        /// DeleteManyAsync, callers cannot tell from the result which warehouses were deleted.
        /// </summary>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        #endregion Delete

    }
}
