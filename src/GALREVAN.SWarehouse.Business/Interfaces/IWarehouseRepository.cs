/*
 * Declares warehouse persistence: a paged filter, lookups by Guid id or string code, save, single
 * and batch delete, and a code check with an optional warehouse id.
 */
namespace GALREVAN.SWarehouse.Business.Interfaces
{
    using GALREVAN.Framework.Common;
    using GALREVAN.SWarehouse.Entities;
    using GALREVAN.SWarehouse.Models;

    public interface IWarehouseRepository
    {
        const string Message_WasehouseNotFound = "WarehouseNotFound";
        Task<Pagination<Warehouse>> GetAllAsync(Guid applicationId, WarehouseQueryModel queryModel);
        Task<Warehouse> FindAsync(Guid applicationId, Guid id);
        /// <summary>
        /// The code lookup is declared nullable, while the id lookup is not.
        /// </summary>
        Task<Warehouse?> FindAsync(Guid applicationId, string code);
        Task<Warehouse> SaveAsync(Guid applicationId, Warehouse warehouse, Guid actorId);
        Task<Warehouse> DeleteAsync(Guid applicationId, Guid id);
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        Task<bool> IsCodeExist(Guid applicationId, string warehouseCode, Guid? warehouseId);
    }
}
