using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Stock.StockWarehouse.Models;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockWarehouse
{
    /// <summary>
    /// The IStockWarehouseService Interface defines the method.
    /// </summary>
    public interface IStockWarehouseService
    {
        /// <summary>
        /// The message value when not found record.
        /// </summary>
        public const string Message_NotFound = "StockWarehouseNotFound";

        /// <summary>
        /// Async method for get filter.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="model">The StockWarehouseQueryModel</param>
        Task<Pagination<Entities.StockWarehouse>> GetFilterAsync(Guid applicationId, StockWarehouseQueryModel model);

        /// <summary>
        /// Async method for create new
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockWarehouse> CreateAsync(Guid applicationId, Entities.StockWarehouse model, Guid actorId);

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockWarehouse> UpdateAsync(Guid applicationId, Entities.StockWarehouse model, Guid actorId);

        /// <summary>
        /// Find
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<Entities.StockWarehouse> FindAsync(Guid applicationId, Guid Id);

        /// <summary>
        /// Find by Code
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<Entities.StockWarehouse> FindByCodeAsync(Guid applicationId, string code);

        /// <summary>
        /// Async method for delete.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="id">The stock warehouse identifier.</param>
        Task<Entities.StockWarehouse> DeleteAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Async method for delete many
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);

        /// <summary>
        /// The async method_is code available.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="code">The code.</param>
        /// <param name="id">The identifier.</param>
        Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? id);
    }
}
