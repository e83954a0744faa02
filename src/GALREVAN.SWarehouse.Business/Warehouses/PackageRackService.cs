/*
 * Maintains the rows that link packages to a rack attribute within one application, using
 * WarehouseDbContext directly. SaveAsync replaces links wholesale by deleting conflicting rows and
 * inserting new ones in one commit, while DeleteManyAsync removes selected links.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities.OldWarehouses;

namespace GALREVAN.SWarehouse.Business.Warehouses
{
    public class PackageRackService : IPackageRackService
    {
        private const string CachePrefix = "packageRack-";

        private readonly WarehouseDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PackageRackService(WarehouseDbContext dataContext,
            ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<PackageRack> GetByRackAttributeIdAsync(Guid applicationId, Guid rackAttributeId)
        {
            // Returns null when no row matches; if several match, whichever row the query returns
            // first is used.
            return await _dataContext.PackageRacks.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.RackAttributeId == rackAttributeId);
        }

        public async Task<bool> SaveAsync(Guid userId, Guid applicationId,
            List<Guid> packageIds, PackageRack packageRack)
        {
            // Loads every row for this rack attribute plus every row of any listed package. For
            // example, if package P sits on rack A and is saved to rack B, the P–A row and all B
            // rows are removed, leaving P linked only to B.
            var lstPackageRack = await _dataContext.PackageRacks
                .Where(x => x.ApplicationId == applicationId
                    && (x.RackAttributeId == packageRack.RackAttributeId || packageIds.Contains(x.PackageId))).ToListAsync();
            _dataContext.PackageRacks.RemoveRange(lstPackageRack);

            foreach (var id in packageIds)
            {
                var storePackageRaskrack = new PackageRack();
                // Copies the template's non-null properties onto a fresh instance, and the lines
                // below then overwrite its key, package, application and audit fields.
                storePackageRaskrack = AutoMapperUtils.GetIgnoreNullMapper<PackageRack, PackageRack>().Map(packageRack, storePackageRaskrack);

                storePackageRaskrack.PackageRackId = Guid.NewGuid();
                storePackageRaskrack.PackageId = id;
                storePackageRaskrack.ApplicationId = applicationId;
                storePackageRaskrack.CreatedByUserId = userId;
                storePackageRaskrack.CreatedOnDate = DateTime.Now;
                storePackageRaskrack.LastModifiedOnDate = DateTime.Now;

                await _dataContext.PackageRacks.AddAsync(storePackageRaskrack);
            }

            // Removals and inserts are committed in one SaveChangesAsync, and true is returned
            // whenever no exception is thrown.
            await _dataContext.SaveChangesAsync();
            return true;
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid rackAttributeId, Guid[] packageIds)
        {
            // An empty packageIds array matches nothing, so no rows are removed and the method
            // still returns true.
            var entites = _dataContext.PackageRacks.Where(x => x.ApplicationId == applicationId && packageIds.Contains(x.PackageId) && x.RackAttributeId == rackAttributeId);
            _dataContext.PackageRacks.RemoveRange(entites);
            await _dataContext.SaveChangesAsync();
            return true;
        }
    }
}
