using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Warehouses
{
    /// <summary>
    /// WarehouseRackService Interface defines the method.
    /// </summary>
    public partial interface IWarehouseRackService
    {
        /// <summary>
        /// The message value when not found record.
        /// </summary>
        public const string Message_WasehouseRackNotFound = "WarehouseRackNotFound";

        /// <summary>
        /// Async method get with attributes by rack id.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="rackId">The warehouse rack identifier.</param>
        /// <returns></returns>
        Task<List<WarehouseRackAttribute>> GetListAttributesByRackIdAsync(Guid applicationId, Guid rackId);

        /// <summary>
        /// Get attribute by rackId and level, number
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="rackId"></param>
        /// <param name="level"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        Task<WarehouseRackAttribute> GetAttributeByRackIdAsync(Guid applicationId, Guid rackId, int level, int number);

        /// <summary>
        /// Create new warehouse rack
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="warehouseRack"></param>
        /// <param name="warehouseRackAttributes"></param>
        /// <returns></returns>
        Task<WarehouseRack> CreateAsync(Guid userId, Guid applicationId, WarehouseRack warehouseRack, List<WarehouseRackAttribute> warehouseRackAttributes);

        /// <summary>
        /// Get filters Async
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<Pagination<GALREVAN.SWarehouse.Models.OldWarehouse.WarehouseRackViewModel>> GetFilterAsync(Guid applicationId, GALREVAN.SWarehouse.Models.OldWarehouse.WarehouseRackQueryModel queryModel);

        /// <summary>
        /// Update Async
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <param name="warehouseIdOld"></param>
        /// <param name="warehouseRack"></param>
        /// <param name="warehouseRackAttributes"></param>
        /// <returns></returns>
        Task<WarehouseRack> UpdateAsync(Guid userId, Guid applicationId, Guid id, Guid warehouseIdOld, WarehouseRack warehouseRack, List<WarehouseRackAttribute> warehouseRackAttributes);

        /// <summary>
        /// Get async
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<WarehouseRack> GetAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Async method for delete many.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="deleteIds">The delete ids.</param>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);

    }
}
