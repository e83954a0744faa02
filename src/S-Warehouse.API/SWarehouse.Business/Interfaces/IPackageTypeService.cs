using GALREVAN.Framework.Common.Responses;
using SWarehouse.Business.ViewModels;
using SWarehouse.Entities;
using System;
using System.Threading.Tasks;

namespace SWarehouse.Business.Interfaces
{
    /// <summary>
    /// SaveAsync takes userId first, then applicationId. CheckCodeExist is synchronous here, while
    /// the warehouse services return Task&lt;bool&gt; for the same check.
    /// </summary>
    public interface IPackageTypeService
    {
        /// <summary>
        /// Reached as IPackageTypeService.Message_PackageTypeNotFound. The value is a key string,
        /// not display text.
        /// </summary>
        const string Message_PackageTypeNotFound = "PackageTypeNotFound";
        /// <summary>
        /// Get filter
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<Pagination<PackageTypeViewModel>> GetFilterAsync(Guid applicationId, PackageTypeQueryModel queryModel);
        /// <summary>
        /// Get
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<PackageType> GetAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Save item
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="applicationId"></param>
        /// <param name="packageType"></param>
        /// <returns></returns>
        Task<PackageType> SaveAsync(Guid userId, Guid applicationId, PackageType packageType);
        /// <summary>
        /// Delete 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<PackageType> DeleteAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Delete many
        /// </summary>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        /// <summary>
        /// Check code exist
        /// </summary>
        /// <param name="packageTypeCode"></param>
        /// <returns></returns>
        bool CheckCodeExist(Guid applicationId, string packageTypeCode);
    }
}
