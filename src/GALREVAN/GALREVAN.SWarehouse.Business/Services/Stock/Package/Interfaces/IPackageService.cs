/*
 * Declares package operations: lookup by id or by a contained record, locations of records and of
 * packages, save, paged filtering into view models, batch delete and a code check.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    public interface IPackageService
    {
        public const string Message_PackageNotFound = "PackageNotFound";
        Task<Package> GetAsync(Guid applicationId, Guid id);
        Task<List<RecordLocationViewModel>> GetRecordLocationAsync(Guid applicationId, Guid[] recordIds);
        Task<Package> CheckItemExistAsync(Guid applicationId, Guid recordId);
        Task<PackageViewModel> GetLocationAsync(Guid applicationId, Guid id);
        /// <summary>
        /// userId comes before applicationId, the reverse of the other members' leading parameter.
        /// </summary>
        Task<Package> SaveAsync(Guid userId, Guid applicationId, Package package);
        Task<Pagination<PackageViewModel>> GetFilterAsync(Guid applicationId, PackageQueryModel queryModel);
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        /// <summary>
        /// The only synchronous member here, so callers use its result directly instead of awaiting
        /// it.
        /// </summary>
        bool CheckCodeExist(Guid applicationId, string packageCode);
    }
}
