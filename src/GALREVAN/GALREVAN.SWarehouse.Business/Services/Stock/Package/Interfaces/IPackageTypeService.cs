/*
 * Declares package type management: paged filtering into view models, lookup by id, save, single
 * and batch delete, and a synchronous code check.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    public interface IPackageTypeService
    {
        public const string Message_PackageTypeNotFound = "PackageTypeNotFound";
        Task<Pagination<PackageTypeViewModel>> GetFilterAsync(Guid applicationId, PackageTypeQueryModel queryModel);
        Task<PackageType> GetAsync(Guid applicationId, Guid id);
        Task<PackageType> SaveAsync(Guid userId, Guid applicationId, PackageType packageType);
        Task<PackageType> DeleteAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Single delete returns a PackageType, while batch delete returns only a bool.
        /// </summary>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        bool CheckCodeExist(Guid applicationId, string packageTypeCode);
    }
}
