using GALREVAN.Framework.Common.Responses;
using SWarehouse.Business.ViewModels;
using SWarehouse.Entities;
using System;
using System.Threading.Tasks;

namespace SWarehouse.Business.Interfaces
{
    /// <summary>
    /// GetFilterAsync returns view models with rack names and ids attached, not the repository's
    /// entities. The implementation fills in page size 20 and page 1 when they are absent.
    /// </summary>
    public interface IWarehouseService
    {
        /// <summary>
        /// Separate from the repository's constant of the same name, though both hold
        /// "WarehouseNotFound".
        /// </summary>
        const string Message_WasehouseNotFound = "WarehouseNotFound";

        /// <summary>
        /// Get filters
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<Pagination<WarehouseViewModel>> GetFilterAsync(Guid applicationId, WarehouseQueryModel queryModel);
        /// <summary>
        /// Get
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Warehouse> GetAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Get
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<Warehouse> GetAsync(Guid applicationId, string code);
        /// <summary>
        /// Save item
        /// </summary>
        /// <param name="warehouse"></param>
        /// <returns></returns>
        Task<Warehouse> SaveAsync(Guid applicationId, Warehouse warehouse, Guid actorId);
        /// <summary>
        /// Delete 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Warehouse> DeleteAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Delete many
        /// </summary>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        /// <summary>
        /// Check warehouse code exist
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <returns></returns>
        Task<bool> CheckCodeExist(Guid applicationId, string warehouseCode);
    }
}
