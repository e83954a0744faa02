using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Models.OldWarehouse;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Warehouses
{
    /// <summary>
    /// WarehouseService Interface defines the method.
    /// </summary>
    public partial interface IWarehouseService
    {
        /// <summary>
        /// Get all warehouses by an user
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="userId">The user id</param>
        Task<Pagination<WarehouseViewModel>> GetAllWarehouseByAnUser(Guid applicationId, Guid userId);

        /// <summary>
        /// Add warehouses for an user
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="userId">The user id</param>
        /// <param name="warehouseIds">The list of the warehouse id</param>
        /// <param name="actorId">The actor id</param>
        Task<Pagination<WarehouseViewModel>> AddWarehousesToAnUser(Guid applicationId, Guid userId, List<Guid> warehouseIds,Guid actorId);


        /// <summary>
        /// Update warehouses for an user
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="userId">The user id</param>
        /// <param name="warehouseIds">The list of the warehouse id</param>
        /// <param name="actorId">The actor id</param>
        Task<Pagination<WarehouseViewModel>> UpdateWarehousesOfAnUser(Guid applicationId, Guid userId, List<Guid> warehouseIds,Guid actorId);
    }
}
