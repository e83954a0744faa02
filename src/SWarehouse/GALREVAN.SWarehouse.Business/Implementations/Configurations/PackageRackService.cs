/*
 * Keeps the links between packages and rack attributes for each application in the PackageRacks
 * table through the injected WarehouseDbContext. SaveAsync replaces the links for one rack
 * attribute with one new row per given package, built from a template entity. DeleteManyAsync
 * removes chosen package links from a rack attribute. Each write is committed with a single
 * SaveChangesAsync.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
namespace GALREVAN.SWarehouse.Business.Implementations
{
    public class PackageRackService : Interfaces.IPackageRackService
    {
        private const string CachePrefix = "packageRack-";
        private readonly WarehouseDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PackageRackService(WarehouseDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<PackageRack> GetByRackAttributeIdAsync(Guid applicationId, Guid rackAttributeId)
        {
            return await _dataContext.PackageRacks.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.RackAttributeId == rackAttributeId);
        }
        public async Task<bool> SaveAsync(Guid userId, Guid applicationId, List<Guid> packageIds, PackageRack packageRack)
        {
            // Removes every row in the application that uses this rack attribute or any listed
            // package. Afterwards the rack holds exactly the listed packages, and each of them is
            // linked to this rack alone. Example: rack R held C, and A sat on R2; saving [A, B] to
            // R leaves R with A and B only. An empty list clears R and adds nothing.
            var deletes = await _dataContext.PackageRacks.Where(x => x.ApplicationId == applicationId
                                                                     && (x.RackAttributeId == packageRack.RackAttributeId || packageIds.Contains(x.PackageId))).ToListAsync();
            _dataContext.PackageRacks.RemoveRange(deletes);
            foreach (var id in packageIds)
            {
                var entity = new PackageRack();
                // The template is mapped onto a fresh entity, then the id, package, application
                // and audit fields below are overwritten so each row is distinct.
                entity = AutoMapperUtils.GetIgnoreNullMapper<PackageRack, PackageRack>().Map(packageRack, entity);
                entity.PackageRackId = Guid.NewGuid();
                entity.PackageId = id;
                entity.ApplicationId = applicationId;
                entity.CreatedByUserId = userId;
                entity.CreatedOnDate = DateTime.Now;
                entity.LastModifiedOnDate = DateTime.Now;
                await _dataContext.PackageRacks.AddAsync(entity);
            }
            // Removals and inserts are committed together, and the method returns true whenever no
            // exception is thrown.
            await _dataContext.SaveChangesAsync();
            return true;
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid rackAttributeId, Guid[] packageIds)
        {
            // A row is removed only if it matches the application, one of the packages and this
            // rack attribute.
            var deletes = _dataContext.PackageRacks.Where(x => x.ApplicationId == applicationId
                                                                && packageIds.Contains(x.PackageId)
                                                                && x.RackAttributeId == rackAttributeId);
            _dataContext.PackageRacks.RemoveRange(deletes);
            await _dataContext.SaveChangesAsync();
            return true;
        }
    }
}
