/*
 * Defines the warehouse service contract, returning WarehouseViewModel objects for reads, saves
 * and deletes. It also covers user-to-warehouse assignment. GetAllWarehouseByAnUser takes a user
 * id. AddWarehousesToAnUser and UpdateWarehousesOfAnUser each take a warehouse id list and the
 * actor. All three return a Pagination page of warehouses.
 */
namespace GALREVAN.SWarehouse.Business.Interfaces
{
    using GALREVAN.Framework.Common;
    using GALREVAN.SWarehouse.Entities;
    using GALREVAN.SWarehouse.Models;

    public interface IWarehouseService
    {
        const string Message_WasehouseNotFound = "WarehouseNotFound";
        Task<Pagination<WarehouseViewModel>> GetAllAsync(Guid applicationId, WarehouseQueryModel queryModel);
        Task<WarehouseViewModel> GetAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Unlike the repository's nullable code lookup, this GetAsync by code is declared
        /// non-nullable.
        /// </summary>
        Task<WarehouseViewModel> GetAsync(Guid applicationId, string code);
        Task<WarehouseViewModel> SaveAsync(Guid applicationId, Warehouse warehouse, Guid actorId);
        Task<WarehouseViewModel> DeleteAsync(Guid applicationId, Guid id);
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        Task<bool> IsCodeExist(Guid applicationId, string warehouseCode, Guid? warehouseId);
        Task<Pagination<WarehouseViewModel>> GetAllWarehouseByAnUser(Guid applicationId, Guid userId);
        Task<Pagination<WarehouseViewModel>> AddWarehousesToAnUser(Guid applicationId, Guid userId, List<Guid> warehouseIds, Guid actorId);
        Task<Pagination<WarehouseViewModel>> UpdateWarehousesOfAnUser(Guid applicationId, Guid userId, List<Guid> warehouseIds, Guid actorId);
    }
}
