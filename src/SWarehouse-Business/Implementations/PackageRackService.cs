/*
 * Reads, replaces and deletes the links between packages and a rack attribute through the EF Core
 * DataContext. SaveAsync first deletes every link that belongs to the given rack attribute and
 * every link that holds any of the given packages. It then builds one new link per package id from
 * a template and commits the removals and additions with a single SaveChangesAsync.
 * DeleteManyAsync removes selected links for one application and attribute, and
 * GetByRackAttributeIdAsync reads one matching link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Services;
using SWarehouse.Business.Interfaces;
using SWarehouse.DB;
using SWarehouse.Entities;

namespace SWarehouse.Business.Implementations
{
    public class PackageRackService : IPackageRackService
    {
        private const string CachePrefix = "packageRack-";
        private readonly DataContext _dataContext;
        private readonly ICacheService _cacheService;

        public PackageRackService(DataContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<PackageRack> GetByRackAttributeIdAsync(Guid applicationId, Guid rackAttributeId)
        {
            // This returns null when no link matches, and with several links on the attribute,
            // which one comes first is not fixed because no order is applied.
            return await _dataContext.PackageRacks.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.RackAttributeId == rackAttributeId);
        }

        public async Task<bool> SaveAsync(Guid userId, Guid applicationId, List<Guid> packageIds, PackageRack packageRack)
        {
            // Clearing the packages' old links as well means each package ends up linked only to
            // this attribute; for example, package P moved from attribute A to B loses its A link.
            var list = await _dataContext.PackageRacks.Where(x => x.RackAttributeId == packageRack.RackAttributeId || packageIds.Contains(x.PackageId)).ToListAsync();
            _dataContext.PackageRacks.RemoveRange(list);

            foreach (var item in packageIds)
            {
                var packageRackItem = new PackageRack();

                // A new entity is made for each id because EF tracks each instance as a single
                // row, so reusing packageRack would add only one link.
                packageRackItem = AutoMapperUtils.GetIgnoreNullMapper<PackageRack, PackageRack>().Map(packageRack, packageRackItem);

                // The new key, package id, application and audit stamps overwrite whatever the
                // template carried, and the timestamps use local time.
                packageRackItem.PackageRackId = Guid.NewGuid();
                packageRackItem.PackageId = item;
                packageRackItem.ApplicationId = applicationId;
                packageRackItem.CreatedByUserId = userId;
                packageRackItem.CreatedOnDate = DateTime.Now;
                packageRackItem.LastModifiedOnDate = DateTime.Now;

                await _dataContext.PackageRacks.AddAsync(packageRackItem);
            }

            // One save commits the deletions and additions together, so an empty packageIds still
            // deletes all of the attribute's existing links.
            await _dataContext.SaveChangesAsync();

            // The method always returns true, and database failures surface as exceptions from the
            // save instead.
            return true;
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid rackAttributeId, Guid[] packageIds)
        {
            // The query runs only when RemoveRange enumerates it, and an empty packageIds array
            // matches no rows, so nothing is deleted.
            var packageRacks = _dataContext.PackageRacks.Where(x => x.ApplicationId == applicationId && packageIds.Contains(x.PackageId) && x.RackAttributeId == rackAttributeId);
            _dataContext.PackageRacks.RemoveRange(packageRacks);
            await _dataContext.SaveChangesAsync();
            return true;
        }
    }
}
