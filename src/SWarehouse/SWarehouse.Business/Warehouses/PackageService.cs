/*
 * Manages warehouse packages for one application at a time: reads with caching, location lookups,
 * filtered paging, saving and deleting. Records inside a package are found by a case-insensitive
 * text match against ItemList, while ItemObjects supplies the record ids that are compared and
 * edited. A package's rack placement comes from the first matching PackageRacks row. Any save
 * first moves the package's records out of every other package in the same application. Every
 * write clears three cache keys for each touched package.
 */
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities.Models;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using GALREVAN.SWarehouse.Models.OldWarehouse;

using System.Linq.Expressions;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SWarehouse.Business.Warehouses;

public class PackageService : IPackageService
{
    /// <summary>
    /// Starts every cache key, so keys read "package-{applicationId}-{id}", "package-{id}" and
    /// "package-*".
    /// </summary>
    private const string CachePrefix = "package-";
    private readonly WarehouseDbContext _dataContext;
    private readonly ICacheService _cacheService;

    public PackageService(WarehouseDbContext dataContext, ICacheService cacheService)
    {
        _dataContext = dataContext;
        _cacheService = cacheService;
    }

    public async Task<Package> GetAsync(Guid applicationId, Guid id)
    {

        // Cached under the application-scoped key; SaveAsync and DeleteManyAsync clear that key on
        // change.
        return await _cacheService.GetOrCreate(BuildCacheKey(applicationId, id), async () =>
        {
            var response = await _dataContext.Packages
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PackageId == id);

            return response;
        });
    }

    public async Task<Package?> CheckItemExistAsync(Guid applicationId, Guid recordId)
    {

        // Lowercases both sides and tests containment, so a record id that appears anywhere in the
        // ItemList text is a match; the first such package is returned, or null.
        var response = await _dataContext.Packages.Where(x=>x.ApplicationId==applicationId)
            .Where(p => p.ItemList.ToLower().Contains(recordId.ToString().ToLower())).FirstOrDefaultAsync();

        return response;

    }

    /// <summary>
    /// Returns one entry per requested id, in input order, with null where no package holds that
    /// record.
    /// </summary>
    public async Task<List<RecordLocationViewModel>> GetRecordLocationAsync(Guid applicationId, Guid[] recordIds)
    {
        var entities = new List<RecordLocationViewModel?>();
        var packages = _dataContext.Packages.Where(p => p.ApplicationId == applicationId);
        var packageRacks = _dataContext.PackageRacks.Where(p=>p.ApplicationId==applicationId);

        // Each id adds an OR clause, giving one database query for all ids.
        var predicate = PredicateBuilder.New<Package>();
        foreach (Guid recordId in recordIds) 
        {
            predicate = predicate.Or(p => p.ItemList.ToLower().Contains(recordId.ToString().ToLower()));
        }

        // RecordId is filled in per requested id in the loop below. Rack code is taken from the
        // package's first rack row, or null if it has none.
        var result = await packages.Where(predicate).Select(p => new RecordLocationViewModel
        {
            RecordId = new Guid(),
            PackageCode = p.Code,
            PackageName = p.Name,
            RackAttributeName = packageRacks.Where(q => q.PackageId == p.PackageId).Select(q=>q.WarehouseRackAttribute.Code).FirstOrDefault(),
            ItemObjects = p.ItemObjects,

        }).ToListAsync();

        foreach (Guid item in recordIds)
        {
            // A mapped copy is taken so that two requested ids found in the same package each get
            // their own object and RecordId. For example, ids A and B both in package P yield two
            // entries with P's code, one with RecordId A and one with B.
            var entity =AutoMapperUtils.AutoMap<RecordLocationViewModel, RecordLocationViewModel>(result.Where(x=>x.ItemObjects.Any(y=>y.RecordId == item)).FirstOrDefault());

            if (entity != null)
            {
                entity.RecordId = item;
            }

            entities.Add(entity);
            
        }
        
        return entities;
    }

    public async Task<PackageViewModel> GetLocationAsync(Guid applicationId, Guid id)
    {
        // A left join from the package to its rack rows: a package with no rack still yields one
        // row with item null, so Number and Level fall back to 0 through the nullable casts.
        var query = _dataContext.Packages
            .Where(p => p.ApplicationId == applicationId && p.PackageId == id).GroupJoin(_dataContext.PackageRacks,
                p => p.PackageId, q => q.PackageId, (p, gr) => new { p, gr = gr.DefaultIfEmpty() }).SelectMany(
                h => h.gr, (h, item) => new PackageViewModel
                {
                    PackageId = h.p.PackageId,
                    Description = h.p.Description,
                    Type = h.p.PackageType.Name,
                    Name = h.p.Name,
                    Code = h.p.Code,
                    WarehouseCode = item.WarehouseRackAttribute.WarehouseRack.WarehouseTbl.Code,
                    RackAttributeId = item.WarehouseRackAttribute.RackAttributeId,
                    RackAttributeName = item.WarehouseRackAttribute.Code,
                    RackName = item.WarehouseRackAttribute.WarehouseRack.Name,
                    Number = (int?)item.WarehouseRackAttribute.Number ?? 0,
                    Level = (int?)item.WarehouseRackAttribute.Level ?? 0
                });

        // Null when the package is not in this application; the first row is used if it sits on
        // several racks.
        var package = await query.FirstOrDefaultAsync();
        return package;
    }

    public async Task<Pagination<PackageViewModel>> GetFilterAsync(Guid applicationId, PackageQueryModel queryModel)
    {
        // Defaults of 20 rows and page 1 are written back into the query model.
        queryModel.PageSize = queryModel.PageSize ?? 20;
        queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
        queryModel.Sort = FormatSortInput(queryModel.Sort);

        var predicate = _dataContext.Packages.Where(q => q.ApplicationId == applicationId);

        var packageRacks = _dataContext.PackageRacks.Where(q => q.ApplicationId ==applicationId);

        var query = predicate.Select(x => new PackageViewModel
        {
            Code = x.Code,
            Name = x.Name,
            Type = x.PackageType.Name,
            PackageId = x.PackageId,
            Status = x.Status,
            IsMounted = packageRacks.Where(q => q.PackageId == x.PackageId).FirstOrDefault() != null ? true : false,
            RackAttributeName = packageRacks.Where(q => q.PackageId == x.PackageId).Select(q=>q.WarehouseRackAttribute.Code).FirstOrDefault(),
            RackId = packageRacks.Where(q => q.PackageId == x.PackageId).Select(q=>q.RackId).FirstOrDefault(),
            RackAttributeId = packageRacks.Where(q => q.PackageId == x.PackageId).Select(q=>q.WarehouseRackAttribute.RackAttributeId).FirstOrDefault(),
            LastModifiedOnDate = x.LastModifiedOnDate,
            ItemObjects = x.ItemObjects,
            
        });

        if (queryModel.Status != null)
        {
            query = query.Where(x => x.Status == queryModel.Status.Value);
        }

        if (queryModel.RackAttributeId != null)
        {
            query = query.Where(x => x.RackAttributeId != null && x.RackAttributeId == queryModel.RackAttributeId);
        }
        
        if (queryModel.RackId.HasValue)
        {
            query = query.Where(x => x.RackId != null && x.RackId == queryModel.RackId);
        }
        
        // Only an explicit false filters; true and null both return mounted and unmounted
        // packages.
        if (queryModel.IsMounted==false)
        {
            query = query.Where(x => x.IsMounted == false);
        }

        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            // Each term adds its own Where, so with terms "a" and "b" a package must match both,
            // each in any of the four fields.
            foreach (var ts in queryModel.ListTextSearch)
                query = query.Where(q => q.Code.Contains(ts) || q.Name.Contains(ts) || q.Type.Contains(ts) || q.RackAttributeName.Contains(ts));
        }
        
        return await query.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, queryModel.Sort);
    }

    public async Task<Package> SaveAsync(Guid userId, Guid applicationId, Package package)
    {
        // A non-empty id must already exist in this application; an empty id means create.
        if (package.PackageId != Guid.Empty &&
            !await _dataContext.Packages.AnyAsync(x => x.ApplicationId == applicationId && x.PackageId == package.PackageId))
            throw new ArgumentException("PackageNotFound");

        // Runs before the add or update so the record removals in other packages are saved by the
        // same SaveChangesAsync call.
        await UpdateItemObjectAsync(package,applicationId);
        if (package.PackageId == Guid.Empty)
        {
            package.PackageId = Guid.NewGuid();
           package.ApplicationId = applicationId;
           package.CreatedByUserId = userId;
           package.CreatedOnDate = DateTime.Now;
           package.LastModifiedOnDate = DateTime.Now;
            await _dataContext.Packages.AddAsync(package);
        }
        else
        {
           package.ApplicationId = applicationId;
           package.LastModifiedOnDate = DateTime.Now;
           package.LastModifiedByUserId = userId;
            _dataContext.Packages.Update(package);
        }

        await _dataContext.SaveChangesAsync();

        // Cleared after the save commits, so a reader cannot re-cache the old row from the
        // database.
        InvalidCache(applicationId, package.PackageId);
        return package;
    }

    public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
    {
        foreach (var id in deleteIds)
        {
            var entityToDelete = await _dataContext.Packages.FirstOrDefaultAsync(x =>x.ApplicationId == applicationId && x.PackageId == id);
            // A missing id throws before SaveChangesAsync, so no removal queued by this call is
            // saved, though cache keys for earlier ids are already cleared.
            if (entityToDelete == null)
                throw new ArgumentException("PackageNotFound");
            // Packages that still hold items are skipped silently, and the method returns true
            // anyway.
            if (entityToDelete.ItemObjects.Count == 0)
            {
                _dataContext.Packages.Remove(entityToDelete);
                InvalidCache(applicationId, id);
            }
        }
            
        await _dataContext.SaveChangesAsync();
        return true;
    }

    public bool CheckCodeExist(Guid applicationId,string packageCode)
    {
        // Exact code match within the application; runs synchronously.
        var package =_dataContext.Packages.Where(x => x.Code == packageCode && x.ApplicationId==applicationId).FirstOrDefault();
        if (package != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps a record in one package: for package A saved with record R, any other package B whose
    /// ItemList text contains R has R removed from its ItemObjects and is marked for update.
    /// </summary>
    private async Task UpdateItemObjectAsync(Package package,Guid applicationId)
    {
        if (package.ItemObjects != null)
        {
            var recordIds = package.ItemObjects.Select(x=>x.RecordId).ToList();
            var packages = _dataContext.Packages.Where(p => p.ApplicationId == applicationId && p.PackageId!=package.PackageId);

            var predicate = PredicateBuilder.New<Package>();
            foreach (Guid recordId in recordIds) 
            {
                predicate = predicate.Or(p => p.ItemList.ToLower().Contains(recordId.ToString().ToLower()));
            }

            var entitiesToDelete = await packages.Where(predicate).ToListAsync();
            foreach (var entityToDelete in entitiesToDelete)
            {
                // The text match can hit a package without a matching ItemObjects entry, so it is
                // only updated when one really exists.
                var item =entityToDelete.ItemObjects.FirstOrDefault(x => recordIds.Contains(x.RecordId));
                if (item!=null)
                {
                    entityToDelete.ItemObjects.RemoveAll(x => recordIds.Contains(x.RecordId)); 
                    _dataContext.Packages.Update(entityToDelete);
                }
                
                // Cleared for every matched package, even one not changed.
                InvalidCache(applicationId, entityToDelete.PackageId);
            }
        }
    }
        
    /// <summary>
    /// Clears the id-only key and the "package-*" master key.
    /// </summary>
    private void InvalidCache(Guid id)
    {
        var cacheKey = BuildCacheKey(id);
        var masterKey = BuildCacheMasterKey();
        _cacheService.Remove(cacheKey);
        _cacheService.Remove(masterKey);
    }

    /// <summary>
    /// Clears the application-scoped key read by GetAsync, then the two keys above.
    /// </summary>
    private void InvalidCache(Guid applicationId, Guid id)
    {
        _cacheService.Remove(BuildCacheKey(applicationId, id));
        InvalidCache(id);
    }

    private string BuildCacheKey(Guid id) => $"{CachePrefix}{id}";

    private string BuildCacheKey(Guid applicationId, Guid id) => $"{CachePrefix}{applicationId}-{id}";

    private string BuildCacheMasterKey() => $"{CachePrefix}*";

    private string FormatSortInput(string sort)
    {
        // Null, empty or one-character input is returned unchanged.
        if (string.IsNullOrEmpty(sort) || sort.Length < 2)
            return sort;
        // Only when the string starts with a space are all spaces replaced with "+"; the first
        // character is then kept and the second uppercased, so " name" becomes "+Name" and "-name"
        // becomes "-Name".
        sort = sort.IndexOf(" ") == 0 ? sort.Replace(" ", "+") : sort;
        var stringSort = sort[1].ToString().ToUpper();
        sort = sort.Remove(1, 1);
        sort = sort.Insert(1, stringSort);
        return sort;
    }
}
