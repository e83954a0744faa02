/*
 * Defines mapping between warehouses and branches. One member reads the WarehouseMapBranch rows
 * for a warehouse id. Another saves a set of WarehouseMapBranchModel entries under that id.
 * MapStoreWarehouse takes a warehouse code and a branch code and returns a string.
 */
using GALREVAN.SWarehouse.Business.Models;
using GALREVAN.SWarehouse.Entities;
using Warehouse = GALREVAN.SWarehouse.Entities.Warehouse;

namespace GALREVAN.SWarehouse.Business.Services
{
    public interface IWarehouseMapBranchService
    {
        const string Message_WasehouseNotFound = "WarehouseMapBranchNotFound";
        Task<IEnumerable<WarehouseMapBranch>> GetListMappingByWarehouseAsync(Guid applicationId, Guid warehouseId);
        Task<IEnumerable<WarehouseMapBranch>> SaveAsync(Guid applicationId, Guid warehouseId, IEnumerable<WarehouseMapBranchModel> warehouseMapBranches, Guid actorId);
        Task<string> MapStoreWarehouse(Guid applicationId, string warehouseCode, string branchCode);
    }
}
