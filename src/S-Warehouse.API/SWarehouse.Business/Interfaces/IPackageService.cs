using GALREVAN.Framework.Common.Responses;
using SWarehouse.Business.Enums;
using SWarehouse.Business.ViewModels;
using SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SWarehouse.Business.Interfaces
{
    /// <summary>
    /// SaveAsync takes userId before applicationId, unlike the rest. CheckItemExistAsync returns
    /// the Package itself rather than a bool. CheckCodeExist is synchronous, while every other
    /// member returns a Task.
    /// </summary>
    public interface IPackageService
    {
        /// <summary>
        /// A constant inside an interface needs C# 8 or later. It is reached through the type name,
        /// as IPackageService.Message_PackageNotFound, not through an instance.
        /// </summary>
        const string Message_PackageNotFound = "PackageNotFound";
        /// <summary>
        /// Get
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Package> GetAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Get recordLocation
        /// </summary>
        /// <param name="recordIds"></param>
        /// <returns></returns>
        Task<List<RecordLocationViewModel>> GetRecordLocationAsync(Guid applicationId, Guid[] recordIds);
        /// <summary>
        /// Check recordId exist
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        Task<Package> CheckItemExistAsync(Guid applicationId, Guid recordId);
        /// <summary>
        /// Get location
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<PackageViewModel> GetLocationAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Save item
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        Task<Package> SaveAsync(Guid userId, Guid applicationId, Package package);
        /// <summary>
        /// Get filter
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        Task<Pagination<PackageViewModel>> GetFilterAsync(Guid applicationId, PackageQueryModel queryModel);
        /// <summary>
        /// Delete many
        /// </summary>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        /// <summary>
        /// Check code exist
        /// </summary>
        /// <param name="packageCode"></param>
        /// <returns></returns>
        bool CheckCodeExist(Guid applicationId, string packageCode);
    }
}
