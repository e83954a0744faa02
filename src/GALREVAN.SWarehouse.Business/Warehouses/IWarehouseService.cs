using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using GALREVAN.SWarehouse.Models.OldWarehouse;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Warehouses
{
    /// <summary>
    /// WarehouseService Interface defines the method.
    /// </summary>
    public partial interface IWarehouseService
    {
        /// <summary>
        /// The message value when not found record.
        /// </summary>
        public const string Message_WasehouseNotFound = "WarehouseNotFound";

        /// <summary>
        /// Async method for get all.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="queryModel">The query model.</param>
        Task<Pagination<WarehouseViewModel>> GetAllAsync(Guid applicationId, WarehouseQueryModel queryModel);

        /// <summary>
        /// Async method get by id.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        Task<WarehouseViewModel> GetAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Async method get by code.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        Task<WarehouseViewModel> GetAsync(Guid applicationId, string code);

        /// <summary>
        /// Async method for save data.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="warehouse">The warehouse.</param>
        /// <param name="actorId">The resource identifier.</param>
        Task<WarehouseViewModel> SaveAsync(Guid applicationId, Warehouse warehouse, Guid actorId);

        /// <summary>
        /// Async method for delete.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="id">The identifier.</param>
        Task<WarehouseViewModel> DeleteAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Async method for delete many.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="deleteIds">The delete ids.</param>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);

        /// <summary>
        /// The async method_is code available.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="warehouseCode">The code.</param>
        /// <param name="warehouseId">The identifier.</param>
        /// <returns></returns>
        Task<bool> IsCodeExist(Guid applicationId, string warehouseCode, Guid? warehouseId);
    }
}
