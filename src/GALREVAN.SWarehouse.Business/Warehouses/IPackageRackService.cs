using GALREVAN.Framework.Business;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Warehouses
{
    /// <summary>
    /// PackageRackService Interface defines the method.
    /// </summary>
    public partial interface IPackageRackService
    {
        /// <summary>
        /// Async method get by rack attribute.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="rackAttributeId">Rack Attribute Identifier.</param>
        /// <returns></returns>
        Task<PackageRack> GetByRackAttributeIdAsync(Guid applicationId, Guid rackAttributeId);

        /// <summary>
        /// The async method_save.
        /// </summary>
        /// <param name="applicationId">The applicationId</param>
        /// <param name="packageIds">The package identifiers.</param>
        /// <param name="packageRack">The package rack.</param>
        /// <param name="userId">The user identifier.</param>
        Task<bool> SaveAsync(Guid userId, Guid applicationId, List<Guid> packageIds, PackageRack packageRack);

        /// <summary>
        /// Async method_delete many package rack.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="rackAttributeId">Rack Attribute Identifier.</param>
        /// <param name="packageIds">The package ids.</param>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid rackAttributeId, Guid[] packageIds);
    }
}
