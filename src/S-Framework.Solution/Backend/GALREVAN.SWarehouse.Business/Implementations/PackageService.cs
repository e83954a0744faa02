/*
 * Stores and looks up warehouse packages for one application, keeping track of which records each
 * package holds and which rack slot it sits on. Each query is limited to the given applicationId.
 * Package reads go through a cache keyed by application and package. Each save or delete clears
 * the matching cache entries. Saving first takes the incoming records out of any other package, so
 * a record ends up in only the package just saved, and one SaveChangesAsync call commits both
 * changes together.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using LinqKit;
using GALREVAN.SWarehouse.Entities.Models;

namespace GALREVAN.SWarehouse.Business.Implementations;

public class PackageService : IPackageService
{
    /// <summary>
    /// Starts every cache key, for example "package-{applicationId}-{packageId}", and also the
    /// "package-*" key that InvalidCache removes.
    /// </summary>
    private const string CachePrefix = "package-";
    private readonly WarehouseDbContext _dataContext;
    private readonly ICacheService _cacheService;
    
    public PackageService(WarehouseDbContext dataContext, ICacheService cacheService)
    {
        _dataContext = dataContext;
        _cacheService = cacheService;
    }

    /// <summary>
    /// Lấy dữ liệu
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<Package> GetAsync(Guid applicationId, Guid id)
    {
        var cacheKey = BuildCacheKey(applicationId, id);
        // On a cache miss the factory runs the database query, so a cached package can be out of
        // date until SaveAsync or DeleteManyAsync calls InvalidCache for it.
        return await _cacheService.GetOrCreate(cacheKey, async () =>
            await _dataContext.Packages.FirstOrDefaultAsync(
                x=> x.ApplicationId == applicationId && x.PackageId == id));
    }
    
    /// <summary>
    /// Kiểm tra kiện
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="recordId"></param>
    /// <returns></returns>
    public async Task<Package> CheckItemExistAsync(Guid applicationId, Guid recordId)
    {
        // Searches the ItemList text as a case-insensitive substring, not the parsed ItemObjects,
        // so any package whose stored list contains the record id string counts as a match; the
        // first such package is returned, or null.
        var query = _dataContext.Packages.Where(x => x.ApplicationId == applicationId);
        var predicateAndOr = PredicateBuilder.New<Package>();
        predicateAndOr.Or(p => p.ItemList.ToLower().Contains(recordId.ToString().ToLower()));
        return await query.Where(predicateAndOr).FirstOrDefaultAsync();
    }
    
    /// <summary>
    /// Tìm kiếm
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="recordIds"></param>
    /// <returns></returns>
    public async Task<List<RecordLocationViewModel>> GetRecordLocationAsync(Guid applicationId, Guid[] recordIds)
    {
        // Kept as an unexecuted query so it can be used as a correlated subquery inside the
        // projection below.
        var packageRacks = _dataContext.PackageRacks.Where(p => p.ApplicationId == applicationId);
        var predicateAndOr = PredicateBuilder.New<Package>();
        // The predicates are ORed, so a package matches if its ItemList contains any of the
        // requested ids.
        foreach (var recordId in recordIds)
        {
            predicateAndOr.Or(p => p.ItemList.ToLower().Contains(recordId.ToString().ToLower()));
        }
        // RecordId is only a placeholder here; the real id is set per requested record in the loop
        // below.
        var result = await _dataContext.Packages.Where(p => p.ApplicationId == applicationId).Where(predicateAndOr)
            .Select(x => new RecordLocationViewModel
            {
                RecordId = new Guid(),
                PackageCode = x.Code,
                PackageName = x.Name,
                RackAttributeName = packageRacks.Where(q => q.PackageId == x.PackageId).Select(q=> q.WarehouseRackAttribute.Code).FirstOrDefault(),
                ItemObjects = x.ItemObjects
            }).ToListAsync();
        var model = new List<RecordLocationViewModel>();
        // Builds one output entry per requested id, in request order. For each id it takes the
        // first package whose ItemObjects hold that exact RecordId. The text search above is only
        // a coarse prefilter.
        foreach (var item in recordIds)
        {
            // Maps into a copy so that two requested ids found in the same package each get their
            // own RecordId.
            var row = AutoMapperUtils.AutoMap<RecordLocationViewModel, RecordLocationViewModel>(result.Where(x => x.ItemObjects.Any(y => y.RecordId == item)).FirstOrDefault());
            if (row != null)
            {
                row.RecordId = item;
            }
            // A row is added even when no package was found for the id, so the list length always
            // equals recordIds.Length.
            model.Add(row);
        }
        
        return model; 
    }

    /// <summary>
    /// Tìm kiếm
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<PackageViewModel> GetLocationAsync(Guid applicationId, Guid id)
    {
        // Left join between the package and its PackageRacks rows. A package with no rack row
        // still yields a view model, with the warehouse and rack fields left empty. If several
        // rack rows exist, only the first is returned.
        return await _dataContext.Packages.Where(p => p.ApplicationId == applicationId && p.PackageId == id)
            .GroupJoin(_dataContext.PackageRacks, p => p.PackageId, q => q.PackageId, (p,gr) => new{p,gr})
            .SelectMany(h => h.gr.DefaultIfEmpty(), 
                (h, item) => new PackageViewModel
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
                    Number = item.WarehouseRackAttribute.Number,
                    Level = item.WarehouseRackAttribute.Level
                })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Phân trang
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="queryModel"></param>
    /// <returns></returns>
    public async Task<Pagination<PackageViewModel>> GetFilterAsync(Guid applicationId, PackageQueryModel queryModel)
    {
        // A missing PageSize defaults to 20 and a missing CurrentPage to 1, and the defaults are
        // written back into queryModel.
        queryModel.PageSize = queryModel.PageSize ?? 20;
        queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
        queryModel.Sort = FormatSortInput(queryModel.Sort); 
        var query =  _dataContext.Packages.Where(q => q.ApplicationId == applicationId);
        // Each package's rack fields are filled from the first PackageRacks row with its
        // PackageId, using separate correlated subqueries.
        var packageRacks = _dataContext.PackageRacks.Where(q => q.ApplicationId == applicationId);
        var model = query.Select(x => new PackageViewModel
        {   
            Code = x.Code,
            Name = x.Name,
            Type = x.PackageType.Name,
            PackageId = x.PackageId,
            Status = x.Status,
            IsMounted = packageRacks.FirstOrDefault(q=> q.PackageId == x.PackageId) != null ? true : false,
            RackAttributeName = packageRacks.Where(q=> q.PackageId == x.PackageId).Select(q=> q.WarehouseRackAttribute.Code).FirstOrDefault(),
            RackId = packageRacks.Where(q=> q.PackageId == x.PackageId).Select(q=> q.RackId).FirstOrDefault(),
            RackAttributeId = packageRacks.Where(q=> q.PackageId == x.PackageId).Select(q=> q.WarehouseRackAttribute.RackAttributeId).FirstOrDefault(),
            LastModifiedOnDate = x.LastModifiedOnDate,
            ItemObjects = x.ItemObjects
        });
        
        // The filters below are applied to the projected view model, so they can test derived
        // fields such as IsMounted and RackAttributeName.
        if (queryModel.Status != null)
            model = model.Where(x => x.Status == queryModel.Status.Value);
        
        if (queryModel.RackAttributeId != null)
            model = model.Where(x => x.RackAttributeId != null && x.RackAttributeId == queryModel.RackAttributeId);
        
        if (queryModel.RackId != null)
            model = model.Where(x => x.RackId != null && x.RackId == queryModel.RackId);
        
        // Only false narrows the results; null or true leaves mounted and unmounted packages both
        // included.
        if (queryModel.IsMounted == false)
            model = model.Where(x => x.IsMounted == false);
  
        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            // Each search term adds its own Where, so every term must match. Within one term, a
            // match in Code, Name, Type or RackAttributeName is enough.
            foreach (var ts in queryModel.ListTextSearch)
            {
                model = model.Where(q => q.Code.Contains(ts) || q.Name.Contains(ts) || q.Type.Contains(ts) || q.RackAttributeName.Contains(ts));
            }
        }
        return await model.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, queryModel.Sort);
    }

    /// <summary>
    /// Lưu dữ liệu
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="applicationId"></param>
    /// <param name="package"></param>
    /// <returns></returns>
    public async Task<Package> SaveAsync(Guid userId, Guid applicationId, Package package)
    {
        // A non-empty PackageId means update, and it must already exist in this application,
        // otherwise ArgumentException("PackageNotFound"). An empty Guid means create.
        if (package.PackageId != Guid.Empty)
        {
            var exists = await _dataContext.Packages.AnyAsync(x => x.ApplicationId == applicationId && x.PackageId == package.PackageId);
            if (!exists)
                throw new ArgumentException("PackageNotFound");
        }
        // Must run before the insert or update so that stripping these records from other packages
        // goes into the same SaveChangesAsync. For a new package, PackageId is still empty at this
        // point, so no existing package is excluded from the search.
        await UpdateItemObjectAsync(package, applicationId);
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
            // Marks the whole entity as modified. The CreatedBy and CreatedOn values come from the
            // incoming object and are not reloaded.
            _dataContext.Packages.Update(package);
        }
      
        await _dataContext.SaveChangesAsync();
        // Cache entries are cleared only after the save succeeds, so a failed save leaves the
        // cache as it was.
        InvalidCache(applicationId, package.PackageId);
        return package;
    }

    /// <summary>
    /// Xóa danh sách
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="deleteIds"></param>
    /// <returns></returns>
    public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
    {
        // Each id is checked in turn. An unknown id throws before SaveChangesAsync, so nothing
        // from this call has been saved at that point.
        foreach (var id in deleteIds)
        {
            var entity = await _dataContext.Packages.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PackageId == id);
            if (entity == null)
                throw new ArgumentException("PackageNotFound");
            // Packages that still hold records are skipped without an error, and the method still
            // returns true.
            if (entity.ItemObjects.Count == 0)
            {
                _dataContext.Packages.Remove(entity);
                InvalidCache(applicationId, id);
            }
        }

        await _dataContext.SaveChangesAsync();
        return true;
    }
    
    /// <summary>
    /// Check mã
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="packageCode"></param>
    /// <returns></returns>
    public bool CheckCodeExist(Guid applicationId, string packageCode)
    {
        // Exact, case-as-stored match on Code within the application. The query runs
        // synchronously.
        if (_dataContext.Packages.Where(x => x.Code == packageCode && x.ApplicationId == applicationId).FirstOrDefault() != null)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Cập nhật
    /// </summary>
    /// <param name="package"></param>
    /// <param name="applicationId"></param>
    private async Task UpdateItemObjectAsync(Package package, Guid applicationId)
    {
        // A null ItemObjects skips the step completely, so saving a package without an item list
        // leaves other packages unchanged.
        if (package.ItemObjects != null)
        {
            var recordIds = package.ItemObjects.Select(x=> x.RecordId).ToList();
            var query = _dataContext.Packages.Where(p => p.ApplicationId == applicationId && p.PackageId != package.PackageId);
            var predicateAndOr = PredicateBuilder.New<Package>();
            foreach (var recordId in recordIds)
            {
                // The text match on ItemList only preselects candidates. The exact RecordId check
                // on ItemObjects below decides what gets removed.
                predicateAndOr.Or(p => p.ItemList.ToLower().Contains(recordId.ToString().ToLower()));
            }
            var model = await query.Where(predicateAndOr).ToListAsync();
            foreach (var item in model)
            {
                // For example, if package A holds records r1 and r2 and the saved package now
                // contains r2, then A keeps only r1 and is marked for update.
                var check = item.ItemObjects.FirstOrDefault(x=> recordIds.Contains(x.RecordId));
                if (check != null)
                {
                    item.ItemObjects.RemoveAll(x=> recordIds.Contains(x.RecordId));
                    _dataContext.Packages.Update(item);
                }
                // The cache is cleared for every candidate package, including ones the substring
                // search matched but that were left unchanged.
                InvalidCache(applicationId, item.PackageId);
            }

        }
    }

    private void InvalidCache(Guid applicationId, Guid id)
    {
        var cacheKey = BuildCacheKey(applicationId, id);
        var masterCacheKey = BuildCacheMasterKey();
        _cacheService.Remove(cacheKey);
        // Also removes the shared "package-*" key on every invalidation.
        _cacheService.Remove(masterCacheKey); 
    }
    
    #region Private methods

    private string BuildCacheKey(Guid applicationId, Guid id)
    {
        return $"{CachePrefix}{applicationId}-{id}";
    }

    private string BuildCacheMasterKey()
    {
        return $"{CachePrefix}*";
    }
    
    /// <summary>
    /// Normalises a sort string by turning its second character to upper case, for example "+code"
    /// becomes "+Code". Strings that are null, empty or shorter than two characters are returned
    /// unchanged.
    /// </summary>
    private string FormatSortInput(string sort){
        if (string.IsNullOrEmpty(sort) || sort.Length < 2)
            return sort;
        // If the string starts with a space, every space is replaced by "+", so " name" becomes
        // "+name" and then "+Name".
        sort = sort.IndexOf(" ") == 0 ? sort.Replace(" ", "+") : sort;
        var sortText = sort[1].ToString().ToUpper();
        sort = sort.Remove(1, 1);
        sort = sort.Insert(1, sortText);
        return sort;
    }

    #endregion
}
