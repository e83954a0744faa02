using GALREVAN.Framework.Common.Responses;
using SWarehouse.Business.ViewModels;
using SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SWarehouse.Business.Interfaces
{
    /// <summary>
    /// WarehouseService.GetFilterAsync calls GetFilterAsync here with only WarehouseId set, so it
    /// lists racks for a single warehouse. CreateAsync and UpdateAsync take the rack and its
    /// attribute list together. UpdateAsync also takes a separate id and warehouseIdOld.
    /// GetAttributeByRackIdAsync picks one attribute by level and number.
    /// </summary>
    public interface IWarehouseRackService
    {
        /// <summary>
        /// Referenced by the constant name as spelled. The value it carries is
        /// "WarehouseRackNotFound".
        /// </summary>
        const string Message_WasehouseRackNotFound = "WarehouseRackNotFound";
        /// <summary>
        /// Get list attribute by warehouse rack id
        /// </summary>
        /// <param name="rackId"></param>
        /// <returns></returns>
        Task<List<WarehouseRackAttribute>> GetListAttributesByRackIdAsync(Guid applicationId, Guid rackId);

        /// <summary>
        /// Get attribute id by warehouse rack id
        /// </summary>
        /// <param name="rackId"></param>
        /// <param name="level"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        Task<WarehouseRackAttribute> GetAttributeByRackIdAsync(Guid applicationId, Guid rackId, int level, int number);
        /// <summary>
        /// Create warehouse location
        /// </summary>
        /// <param name="warehouseRack"></param>
        /// <returns></returns>
        Task<WarehouseRack> CreateAsync(Guid userId, Guid applicationId, WarehouseRack warehouseRack, List<WarehouseRackAttribute> warehouseRackAttributes);
        /// <summary>
        /// Update quantity attribute max min rack 
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <param name="warehouseRack"></param>
        /// <param name="warehouseRackAttributes"></param>
        /// <returns></returns>
        Task<WarehouseRack> UpdateAsync(Guid userId, Guid applicationId, Guid id, Guid warehouseIdOld, WarehouseRack warehouseRack, List<WarehouseRackAttribute> warehouseRackAttributes);
        /// <summary>
        /// Get filter
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<Pagination<WarehouseRackViewModel>> GetFilterAsync(Guid applicationId, WarehouseRackQueryModel queryModel);
        /// <summary>
        /// Get
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<WarehouseRack> GetAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Delete many
        /// </summary>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
