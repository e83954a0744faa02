/*
 * Defines the warehouse rack service contract: creation and update of a rack with its
 * WarehouseRackAttribute list, paged filtering into WarehouseRackViewModel, lookup, batch delete,
 * and attribute reads by rack. CreateAsync and UpdateAsync take userId before applicationId, the
 * reverse of the other members, so positional Guid arguments must follow this order.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    public interface IWarehouseRackService
    {
        const string Message_WasehouseRackNotFound = "WarehouseRackNotFound";
        Task<List<WarehouseRackAttribute>> GetListAttributesByRackIdAsync(Guid applicationId, Guid rackId);
        Task<WarehouseRackAttribute?> GetAttributeByRackIdAsync(Guid applicationId, Guid rackId, int level, int number);
        Task<WarehouseRack> CreateAsync(Guid userId, Guid applicationId, WarehouseRack warehouseRack, List<WarehouseRackAttribute> warehouseRackAttributes);
        Task<Pagination<WarehouseRackViewModel>> GetFilterAsync(Guid applicationId, WarehouseRackQueryModel queryModel);
        /// <summary>
        /// UpdateAsync takes the rack id and warehouseIdOld as separate Guids ahead of the new rack
        /// entity.
        /// </summary>
        Task<WarehouseRack> UpdateAsync(Guid userId, Guid applicationId,Guid id,Guid warehouseIdOld, WarehouseRack warehouseRack, List<WarehouseRackAttribute> warehouseRackAttributes);
        Task<WarehouseRack?> GetAsync(Guid applicationId, Guid id);
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
