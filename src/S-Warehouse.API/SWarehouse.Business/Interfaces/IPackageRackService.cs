using SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SWarehouse.Business.Interfaces
{
    /// <summary>
    /// The save uses the user id and adds a list of package ids to one PackageRack. The delete is
    /// scoped by rackAttributeId, so only those packages on that attribute are targeted.
    /// </summary>
    public interface IPackageRackService
    {
        /// <summary>
        /// Get item
        /// </summary>
        /// <param name="rackAttributeId"></param>
        /// <returns></returns>
        Task<PackageRack> GetByRackAttributeIdAsync(Guid applicationId, Guid rackAttributeId);
        /// <summary>
        /// Save item
        /// </summary>
        /// <param name="packageRack"></param>
        /// <returns></returns>
        Task<bool> SaveAsync(Guid userId, Guid applicationId, List<Guid> packageIds, PackageRack packageRack);
        /// <summary>
        /// Delete many
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="rackAttributeId"></param>
        /// <param name="packageIds"></param>
        /// <returns></returns>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid rackAttributeId, Guid[] packageIds);
    }
}
