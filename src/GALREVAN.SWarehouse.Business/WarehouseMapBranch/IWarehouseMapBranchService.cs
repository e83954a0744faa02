using GALREVAN.Framework.Business;
using GALREVAN.SWarehouse.Business.WarehouseMapBranch.Models;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.WarehouseMapBranch
{
    /// <summary>
    /// WarehouseMapBranchService Interface defines the method.
    /// </summary>
    public partial interface IWarehouseMapBranchService
    {
        /// <summary>
        /// The message value when not found record.
        /// </summary>
        public const string Message_WasehouseNotFound = "WarehouseMapBranchNotFound";

        /// <summary>
        /// GetListMappingByWarehouse
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="warehouseId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.OldWarehouses.WarehouseMapBranch>> GetListMappingByWarehouseAsync(Guid applicationId, Guid warehouseId);

        /// <summary>
        /// Async method for save data.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="warehouseId"></param>
        /// <param name="warehouseMapBranches"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.OldWarehouses.WarehouseMapBranch>> SaveAsync(Guid applicationId, Guid warehouseId,
            IEnumerable<WarehouseMapBranchModel> warehouseMapBranches, Guid actorId);
    }
}
