using System;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.WarehouseMapBranch
{
    /// <summary>
    /// WarehouseMapBranchService Interface defines the method.
    /// </summary>
    public partial interface IWarehouseMapBranchService
    {
        /// <summary>
        /// Map store
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="warehouseCode"></param>
        /// <param name="branchCode"></param>
        /// <returns></returns>
        Task<string> MapStoreWarehouse(Guid applicationId, string warehouseCode,string branchCode);
    }
}
