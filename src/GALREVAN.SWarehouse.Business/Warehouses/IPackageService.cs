using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using GALREVAN.SWarehouse.Models.OldWarehouse;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Warehouses
{
    /// <summary>
    /// PackageService Interface defines the method.
    /// </summary>
    public partial interface IPackageService
    {
        /// <summary>
        /// The message value when not found record.
        /// </summary>
        public const string Message_PackageNotFound = "PackageNotFound";

        /// <summary>
        /// Async method get by id.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        Task<Package> GetAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Async method Get record location
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="recordIds">The recordIds.</param>
        /// <returns></returns>
        Task<List<RecordLocationViewModel>> GetRecordLocationAsync(Guid applicationId, Guid[] recordIds);

        /// <summary>
        /// Check item exist in package or not
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="recordId"></param>
        /// <returns></returns>
        Task<Package> CheckItemExistAsync(Guid applicationId, Guid recordId);

        /// <summary>
        /// GetLocationAsync
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<PackageViewModel> GetLocationAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Async method for save data.
        /// </summary>
        /// <param name="userId">The application identifier.</param>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="package">The entity.</param>
        Task<Package> SaveAsync(Guid userId, Guid applicationId, Package package);

        /// <summary>
        /// Async method for get filter.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="queryModel">The query model.</param>
        Task<Pagination<PackageViewModel>> GetFilterAsync(Guid applicationId, PackageQueryModel queryModel);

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
        /// <param name="packageCode"></param>
        /// <returns></returns>
        bool CheckCodeExist(Guid applicationId, string packageCode);
    }
}
