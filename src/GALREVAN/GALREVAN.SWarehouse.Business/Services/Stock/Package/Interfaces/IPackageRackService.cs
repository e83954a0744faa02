/*
 * Declares how packages are tied to a rack, keyed by rack attribute id: fetch the rack link,
 * attach a list of packages to it, and detach selected packages.
 */
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    public interface IPackageRackService
    {
        Task<PackageRack> GetByRackAttributeIdAsync(Guid applicationId, Guid rackAttributeId);
        /// <summary>
        /// Takes the user id before the application id, unlike the other two methods.
        /// </summary>
        Task<bool> SaveAsync(Guid userId, Guid applicationId, List<Guid> packageIds, PackageRack packageRack);
        Task<bool> DeleteManyAsync(Guid applicationId, Guid rackAttributeId, Guid[] packageIds);
    }
}
