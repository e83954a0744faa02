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
    /// PackageTypeService Interface defines the method.
    /// </summary>
    public partial interface IPackageTypeService
    {
        /// <summary>
        /// The message value when not found record.
        /// </summary>
        public const string Message_PackageTypeNotFound = "PackageTypeNotFound";

        /// <summary>
        /// Async method for get filter.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="queryModel">The query model.</param>
        Task<Pagination<PackageTypeViewModel>> GetFilterAsync(Guid applicationId, PackageTypeQueryModel queryModel);

        /// <summary>
        /// Async method get by id.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        Task<PackageType> GetAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Async method for save data.
        /// </summary>
        /// <param name="userId">The application identifier.</param>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="packageType">The entity.</param>
        Task<PackageType> SaveAsync(Guid userId, Guid applicationId, PackageType packageType);

        /// <summary>
        /// Async method for delete.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="id"></param>
        Task<PackageType> DeleteAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Async method for delete many.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="deleteIds">The delete ids.</param>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);

        /// <summary>
        /// Method check code exist.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="packageTypeCode"></param>
        /// <returns></returns>
        bool CheckCodeExist(Guid applicationId, string packageTypeCode);
    }
}
