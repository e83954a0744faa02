/*
 * Keeps a per-application list of warehouse stock locations in the cache and serves reads,
 * filtering and paging from that list, while single-record and stock-on-hand checks query the
 * database context directly. Saving and patching match each input to a stored record, by id first
 * and then by code, and fill in the record's full path, code and name from its parent. Each batch
 * is written with one SaveChangesAsync call, after which the cached list is dropped. When a name
 * or parent changes, a Hangfire job is queued that rewrites the path fields of every descendant,
 * one level at a time, until no children remain.
 */
using GALREVAN.SWarehouse.Models.Stock.StockLocation;
using Hangfire;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities.Extensions;
using GALREVAN.Framework.Hangfire;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockLocation;

public class StockLocationRepository : IStockLocationRepository
{
    #region Ctor

    /// <summary>
    /// Combined in BuildCacheKey into keys shaped like "StockLocation-all-" followed by the
    /// application id, so each application has its own cached list.
    /// </summary>
    private const string CachePrefix = "StockLocation-";

    /// <summary>
    /// Used for all direct reads and writes; cached reads go through _cacheService instead.
    /// </summary>
    private readonly WarehouseDbContext _dbContext;
    private readonly ICacheService _cacheService;
    private readonly ILogger _logger;

    public StockLocationRepository(WarehouseDbContext dataContext, ICacheService cacheService,
        ILogger<StockLocationRepository> logger)
    {
        _dbContext = dataContext;
        _cacheService = cacheService;
        _logger = logger;
    }

    #endregion

    #region Get

    /// <summary>
    /// Lấy thông tin có phân trang
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="query"></param>
    /// <returns></returns>
    public virtual async Task<Pagination<Entities.StockLocation>> GetAllAsync(Guid applicationId,
        StockLocationQueryModel query)
    {
        // Paging and filtering run in memory over the cached list for the application, not as a
        // database query.
        var stockLocations = await ListAllAsync(applicationId);

        // Writes the defaults back into the caller's query object, so a missing page size becomes
        // 20 and a missing page becomes 1 for anyone reading the query afterwards.
        query.PageSize = query.PageSize.HasValue ? query.PageSize.Value : 20;
        query.CurrentPage = query.CurrentPage.HasValue ? query.CurrentPage.Value : 1;

        var sort = string.Empty;
        // Both an empty sort and "-LastModifiedOnDate" become "+CompleteCode", so the default
        // order follows the full code path.
        if (string.IsNullOrWhiteSpace(query.Sort) || query.Sort.Equals("-LastModifiedOnDate"))
        {
            sort = "+CompleteCode";
        }
        else
        {
            sort = query.Sort.FormatSortInput();
        }

        // BuildQuery returns a compiled delegate, so the Where here is the LINQ-to-objects one
        // that runs over the cached records.
        var query_ = stockLocations.Where(BuildQuery(applicationId, query));

        return query_.GetPaged(query.CurrentPage.GetValueOrDefault(1),
            query.PageSize.GetValueOrDefault(20),
            sort);
    }

    /// <summary>
    /// Lấy danh sách
    /// </summary>
    /// <param name="applicationId"></param>
    /// <returns></returns>
    public virtual async Task<IEnumerable<Entities.StockLocation>> ListAllAsync(Guid applicationId)
    {
        var key = BuildCacheKey(applicationId);

        // The factory loads every location for the application without change tracking;
        // InvalidCache removes this key after writes, so the next call loads fresh rows.
        return await _cacheService.GetOrCreate(key, async () => await
            _dbContext.StockLocations
                .Where(s => s.ApplicationId.Equals(applicationId))
                .AsNoTracking()
                .ToListAsync()
        );
    }

    /// <summary>
    /// Lấy theo id
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public virtual async Task<Entities.StockLocation?> FindAsync(Guid applicationId, Guid id)
    {
        // Reads from the database rather than the cached list, so it sees rows saved after the
        // cache was filled.
        var stockLocation = await _dbContext.StockLocations
            .FirstOrDefaultAsync(s => s.ApplicationId == applicationId && s.Id.Equals(id));
        return stockLocation;
    }

    /// <summary>
    /// Tìm danh sách trong nhóm cha
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="parentId"></param>
    /// <param name="code"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public async Task<IEnumerable<Entities.StockLocation>> FindByParentId(Guid applicationId,
        Guid parentId, string code)
    {
        // A missing parent ends the call with an exception, so the null return further down is
        // never reached.
        var parentRecord = await FindAsync(applicationId, parentId);
        if (parentRecord == null)
        {
            throw new Exception("ParentLocationNotFound");
        }

        if (parentRecord != null)
        {
            var q = await ListAllAsync(applicationId);

            // Lọc ghi chép thuộc khu vực
            int? c_right = parentRecord.c_right;
            int? c_left = parentRecord.c_left;
            // The trailing "/" restricts matches to records below the parent: with parent path
            // "X/Y", the path "X/Y/Z" matches but "X/YZ" does not; the code is then matched as a
            // substring of the raw labels JSON text.
            var list = q.Where(x => x.CompletePath.StartsWith(parentRecord.CompletePath + "/") && x.LabelsJson != null && x.LabelsJson.Contains(code)).ToList();
            return list;
        }

        return null;
    }
    
    public async Task<Entities.StockLocation?> FindByCodeAsync(Guid applicationId, string code)
    {
        // Looks up the cached list with an exact, case-sensitive match on Code and returns the
        // first hit, or null.
        return (await ListAllAsync(applicationId)).FirstOrDefault(x=>x.Code == code);
    }

    public async Task<Entities.StockLocation?> FindByCodeAsync(Guid applicationId, string type, string code)
    {
        // Same lookup as the overload above, limited to locations whose Type equals the given
        // type.
        return (await ListAllAsync(applicationId, type)).FirstOrDefault(x=>x.Code == code);
    }
    /// <summary>
    /// Lấy danh sách
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public virtual async Task<IEnumerable<Entities.StockLocation>>
        ListAllAsync(Guid applicationId, string type)
        => (await ListAllAsync(applicationId)).Where(x => x.Type.Equals(type));

    /// <summary>
    /// Lấy danh sách theo cha
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="parentId"></param>
    /// <returns></returns>
    public virtual async Task<IEnumerable<Entities.StockLocation>> ListByParentAsync(Guid applicationId,
        Guid parentId) =>
        (await ListAllAsync(applicationId)).Where(x => x.ParentId.Equals(parentId));

    #endregion

    #region Save

    /// <summary>
    /// Insert mới
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="stockLocations"></param>
    /// <param name="actorId"></param>
    /// <returns></returns>
    public virtual async Task<IEnumerable<Entities.StockLocation>> SaveAsync(Guid applicationId,
        IEnumerable<Entities.StockLocation> stockLocations, Guid actorId)
    {
        // This overload always refreshes the cache and queues child-path jobs whenever a name or
        // parent is among the changes.
        return await SaveAsync(applicationId, stockLocations, true, true, actorId);
    }

    /// <summary>
    /// Insert mới
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="stockLocations"></param>
    /// <param name="loopUpdateChildrenPath"></param>
    /// <param name="actorId"></param>
    /// <returns></returns>
    public virtual async Task<IEnumerable<Entities.StockLocation>> SaveAsync(Guid applicationId,
        IEnumerable<Entities.StockLocation> stockLocations, bool loopUpdateChildrenPath,
        bool refreshCache, Guid actorId)
    {
        // Shared by the whole batch: once any model carries a Name or a ParentId, every saved
        // record gets a child-path job after the save.
        bool reorder = false;

        var updated = new List<Entities.StockLocation>();
        foreach (var model in stockLocations)
        {
            // A record found by id comes from the context, while one found by code comes from the
            // untracked cached list; Update further down attaches either kind.
            var exist = await FindAsync(applicationId, model.Id);

            var createNew = false;
            if (exist == null && model.Code != null)
            {
                exist = await FindByCodeAsync(applicationId, model.Code);
            }
            // With no match by id or code, a new record is created, keeping the caller's id unless
            // it is Guid.Empty, in which case a new Guid is generated.
            if (exist == null)
            {
                exist = new Entities.StockLocation();
                createNew = true;
                exist.ApplicationId = applicationId;
                exist.CreatedByUserId = actorId;
                exist.CreatedOnDate = DateTime.Now;
                exist.Id = model.Id == Guid.Empty ? Guid.NewGuid() : model.Id;
            }

            // Unlike PatchUpdateAsync, most fields are copied as given, so a null in the model
            // clears the stored value; only Name, ParentId, OwnerId, CompanyId and the three path
            // fields keep their old value on null.
            exist.IsActive = model.IsActive;
            exist.Code = model.Code;
            if (model.Name != null)
            {
                reorder = true;
                exist.Name = model.Name;
            }

            if (model.ParentId != null)
            {
                reorder = true;
                // A ParentId of Guid.Empty is stored as null, which makes the record a root;
                // OwnerId and CompanyId below follow the same rule.
                exist.ParentId = model.ParentId.Value != Guid.Empty ? model.ParentId.Value : null;
            }

            exist.Type = model.Type;
            exist.ParentName = model.ParentName;
            exist.PartnerId = model.PartnerId;
            exist.PartnerName = model.PartnerName;
            exist.PosX = model.PosX;
            exist.PosY = model.PosY;
            exist.PosZ = model.PosZ;
            exist.BarCode = model.BarCode;
            exist.UsageObj = model.UsageObj;

            exist.Comment = model.Comment;
            exist.MetadataContent = model.MetadataContent;
            exist.Order = model.Order;
            exist.LabelsObjs = model.LabelsObjs;

            #region ACL & Companyzz
            exist.ACLObject = model.ACLObject;
            if (model.OwnerId != null)
            {
                exist.OwnerId = model.OwnerId.Value != Guid.Empty ? model.OwnerId.Value : null;
            }
            if (model.CompanyId != null)
            {
                exist.CompanyId = model.CompanyId.Value != Guid.Empty ? model.CompanyId.Value : null;
            }
            #endregion ACL & Companyzz

            exist.ScrapLocation = model.ScrapLocation;
            exist.ReturnLocation = model.ReturnLocation;
            // Path fields sent by the caller are copied first; if any one of the three is blank,
            // all three are then rebuilt from the parent by SetCompletePath.
            if (model.CompletePath != null) exist.CompletePath = model.CompletePath;
            if (model.CompleteCode != null) exist.CompleteCode = model.CompleteCode;
            if (model.CompleteName != null) exist.CompleteName = model.CompleteName;
            // The whole input batch is passed so that a parent saved in the same call can supply
            // the path before it reaches the database.
            if (string.IsNullOrWhiteSpace(model.CompletePath) ||
                string.IsNullOrWhiteSpace(model.CompleteCode) ||
                string.IsNullOrWhiteSpace(model.CompleteName)
               )
            {
                // Lấy dường dẫn full
                await SetCompletePath(applicationId, exist, stockLocations);
            }

            // Both creation and modification times use local DateTime.Now.
            exist.LastModifiedOnDate = DateTime.Now;
            exist.LastModifiedByUserId = actorId;

            if (createNew)
            {
                _dbContext.StockLocations.Add(exist);
            }
            else
            {
                _dbContext.StockLocations.Update(exist);
            }

            updated.Add(exist);
        }

        // All inserts and updates of the batch are written together only after the loop, so a
        // failure here saves none of them.
        await _dbContext.SaveChangesAsync();

        // Skipped when this runs from the background job, which clears the cache once at its end
        // instead.
        if(refreshCache)
            InvalidCache(applicationId);

        // Each job receives the saved entity as a job argument and rewrites the paths of that
        // record's descendants.
        foreach (var exist in updated)
            if (reorder && loopUpdateChildrenPath)
            {
                // Cập nhật lại quan hệ cha -> con theo dường dẫn và theo thuật toán nhánh
                BackgroundJob.Enqueue(() => UpdateParentPathJob(applicationId, exist, actorId));
            }

        return updated;
    }

    public virtual async Task<Entities.StockLocation> PatchUpdateAsync(Guid applicationId,
        StockLocationPatchUpdateRequest model, Guid actorId)
    {
        // Wraps the single request in a one-element array and returns the first result, or null if
        // nothing was saved.
        return (await PatchUpdateAsync(applicationId, new StockLocationPatchUpdateRequest[] { model }, actorId))
            .FirstOrDefault();
    }

    public virtual async Task<IEnumerable<Entities.StockLocation>> PatchUpdateAsync(Guid applicationId,
        IEnumerable<StockLocationPatchUpdateRequest> models, Guid actorId)
    {
        return await PatchUpdateAsync(applicationId, models, true, true, actorId);
    }

    public virtual async Task<IEnumerable<Entities.StockLocation>> PatchUpdateAsync(Guid applicationId,
        IEnumerable<StockLocationPatchUpdateRequest> patchRequestModels, bool loopUpdateChildrenPath,
        bool refreshCache, Guid actorId)
    {
        // Shared by the whole batch in the same way as in SaveAsync: one Name or ParentId in any
        // request queues jobs for every updated record.
        var reorder = false;

        var updated = new List<Entities.StockLocation>();
        foreach (var model in patchRequestModels)
        {
            // A new record created here gets the application id, creation date and id, but no
            // creator.
            var exist = await FindAsync(applicationId, model.Id);
            var createNew = false;
            if (exist == null && model.Code != null)
            {
                exist = await FindByCodeAsync(applicationId, model.Code);
            }
            if (exist == null)
            {
                exist = new Entities.StockLocation();
                createNew = true;
                exist.ApplicationId = applicationId;
                exist.CreatedOnDate = DateTime.Now;
                exist.Id = model.Id == Guid.Empty ? Guid.NewGuid() : model.Id;
            }

            // Only fields the request sets are applied, so a null means keep the stored value;
            // Comment is applied only when it is not blank, so a patch cannot clear it.
            if (model.IsActive.HasValue) exist.IsActive = model.IsActive.Value;
            if (model.Code != null) exist.Code = model.Code;
            if (model.Name != null)
            {
                reorder = true;
                exist.Name = model.Name;
            }

            if (model.ParentId != null)
            {
                reorder = true;
                exist.ParentId = model.ParentId.Value != Guid.Empty ? model.ParentId.Value : null;
            }

            if (model.Type != null) exist.Type = model.Type;
            if (model.PartnerId != null)
                exist.PartnerId = model.PartnerId;

            if (model.PartnerName != null) exist.PartnerName = model.PartnerName;
            if (model.PosX != null) exist.PosX = model.PosX;
            if (model.PosY != null) exist.PosY = model.PosY;
            if (model.PosZ != null) exist.PosZ = model.PosZ;
            if (model.BarCode != null) exist.BarCode = model.BarCode;
            if (model.UsageObj != null) exist.UsageObj = model.UsageObj.Value;
            if (!string.IsNullOrWhiteSpace(model.Comment))
                exist.Comment = model.Comment;

            #region ACL & Company
            if (model.ACLObject != null) exist.ACLObject = model.ACLObject;
            if (model.OwnerId != null)
            {
                exist.OwnerId = model.OwnerId.Value != Guid.Empty ? model.OwnerId.Value : null;
            }
            if (model.CompanyId != null)
            {
                exist.CompanyId = model.CompanyId.Value != Guid.Empty ? model.CompanyId.Value : null;
            }
            #endregion ACL & Company

            if (model.ScrapLocation != null) exist.ScrapLocation = model.ScrapLocation.Value;
            if (model.ReturnLocation != null) exist.ReturnLocation = model.ReturnLocation.Value;
            if (model.CompletePath != null) exist.CompletePath = model.CompletePath;
            if (model.CompleteCode != null) exist.CompleteCode = model.CompleteCode;
            if (model.CompleteName != null) exist.CompleteName = model.CompleteName;
            // Paths are rebuilt only when the request sets none of the three path fields, so the
            // path-only requests sent by the background job keep their values.
            if (model.CompletePath == null &&
                model.CompleteCode == null &&
                model.CompleteName == null
               )
            {
                // Lấy dường dẫn full
                await SetCompletePath(
                    applicationId,
                    exist,
                    patchRequestModels.Select(x =>
                                   new Entities.StockLocation()
                                   {
                                       Id = x.Id,
                                       CompletePath = x.CompletePath,
                                       CompleteCode = x.CompleteCode,
                                       CompleteName = x.CompleteName,
                                   }
                               )
                );
            }

            exist.LastModifiedOnDate = DateTime.Now;
            exist.LastModifiedByUserId = actorId;

            if (createNew)
            {
                _dbContext.StockLocations.Add(exist);
            }
            else
            {
                _dbContext.StockLocations.Update(exist);
            }

            updated.Add(exist);
        }

        // As in SaveAsync, the whole batch is written in one call after the loop.
        await _dbContext.SaveChangesAsync();

        if(refreshCache)
            InvalidCache(applicationId);

        // Skipped when loopUpdateChildrenPath is false, which is how the background job stops
        // these calls from queuing more jobs.
        foreach (var exist in updated)
            if (reorder && loopUpdateChildrenPath)
            {
                // Cập nhật lại quan hệ cha -> con theo dường dẫn và theo thuật toán nhánh
                BackgroundJob.Enqueue(() => UpdateParentPathJob(applicationId, exist, actorId));
            }

        return updated;
    }

    /// <summary>
    /// Lưu dữ liệu
    /// </summary>
    /// <param name="stockLocation"></param>
    /// <param name="actorId"></param>
    /// <returns></returns>
    public virtual async Task<Entities.StockLocation?> SaveAsync(Guid applicationId,
        Entities.StockLocation stockLocation, Guid actorId)
        => (await SaveAsync(applicationId, new Entities.StockLocation[] { stockLocation }, actorId))
            .FirstOrDefault();

    /// <summary>
    /// Xóa danh sách
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="deleteIds"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="Exception"></exception>
    public virtual async Task<IEnumerable<Entities.StockLocation>> DeleteManyAsync(Guid applicationId,
        Guid[] deleteIds)
    {
        // Checks children against the cached list: if any record has its parent among the ids, the
        // whole call fails before anything is deleted.
        var collectionChildren = await ListAllAsync(applicationId);

        var containChild = collectionChildren
            .Where(x => x.ApplicationId == applicationId &&
                        x.ParentId != null &&
                        deleteIds.Contains(x.ParentId.Value)
            )
            .Any();
        if (containChild)
        {
            throw new ArgumentException("StockLocationContainsChildren");
        }

        var listStockLocationAvailabelDelete = new List<Guid>();
        // An id with at least one stock-on-hand row is skipped without an error, so for ids A and
        // B where only B holds stock, only A is deleted and returned.
        foreach (var id in deleteIds)
        {
            // Runs one database query per id.
            var stockonhandexist = await _dbContext.StockOnHands.Where(x => x.ApplicationId == applicationId && x.LocationId == id).FirstOrDefaultAsync();
            if (stockonhandexist is null)
            {
                listStockLocationAvailabelDelete.Add(id);
            }
        }
        // Ids that do not exist for this application simply match no row, so the returned list may
        // be shorter than the input.
        var locations = await _dbContext.StockLocations
            .Where(x => x.ApplicationId == applicationId &&
                        listStockLocationAvailabelDelete.Contains(x.Id))
            .ToListAsync();
        _dbContext.StockLocations.RemoveRange(locations);
        await _dbContext.SaveChangesAsync();

        // Clears the cached list so later reads no longer return the deleted records.
        InvalidCache(applicationId);
        
        return locations;
    }

    #endregion

    #region Manager Cache

    /// <summary>
    /// Xóa bộ nhớ đệm cache
    /// </summary>
    /// <param name="applicationId"></param>
    public void InvalidCache(Guid applicationId)
    {
        // Removes the whole list for the application; the next ListAllAsync call reloads it
        // through the factory.
        var key = BuildCacheKey(applicationId);
        _cacheService.Remove(key);
    }

    #endregion

    #region Function

    /// <summary>
    /// Sắp xếp thứ tự lại dựa theo cột c_left, c_right
    /// </summary>
    /// <param name="applicationId"></param>
    /// <returns></returns>
    [Obsolete]
    public virtual async Task ReorderStockLocations(Guid applicationId)
    {
        // Runs the database command "StockLocationReorder" through the context's ExecuteCommand
        // extension, passing only the application id.
        var parameters = new List<SqlParameter>()
        {
            new SqlParameter("@ApplicationId", applicationId),
        };
        await _dbContext.ExecuteCommand("StockLocationReorder", parameters);
    }

    /// <summary>
    /// Cập nhật lại quan hệ cha<->con theo dường dẫn và tính theo thuật toán nhánh.
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="current"></param>
    /// <param name="actorId"></param>
    [DisableMultipleQueuedItemsFilter]
    public virtual async Task UpdateParentPathJob(Guid applicationId,
        Entities.StockLocation?
            current, Guid actorId)
    {
        // Runs as a Hangfire job; current is the entity that was passed when SaveAsync or
        // PatchUpdateAsync queued the job.
        if (current == null)
            return;

        // When the record has no path yet, it is built from the parent and stored before any
        // children are handled, because the children build their paths from this record.
        if (string.IsNullOrWhiteSpace(current.CompletePath))
        {
            await SetCompletePath(applicationId, current, inputStockLocations: null);
            // The patch carries only the path fields, and both flags are false, so it neither
            // queues another job nor clears the cache in the middle of the walk.
            await PatchUpdateAsync(
                applicationId,
                new StockLocationPatchUpdateRequest[]
                {
                    new StockLocationPatchUpdateRequest()
                    {
                        Id = current.Id,
                        CompletePath = current.CompletePath,
                        CompleteCode = current.CompleteCode,
                        CompleteName = current.CompleteName,
                    }
                },
                loopUpdateChildrenPath: false,
                refreshCache: false,
                actorId);
        }

        // Rewrites the whole subtree below current before the cache is cleared once at the end.
        await UpdateChildrenCompletePath(applicationId, current, actorId);

        InvalidCache(applicationId);
    }

    /// <summary>
    /// Cập nhật đường dẫn cho các nhóm con
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="current"></param>
    /// <param name="actorId"></param>
    public virtual async Task UpdateChildrenCompletePath(Guid applicationId,
        Entities.StockLocation? current, Guid actorId)
    {
        if (current == null)
            return;

        // Children are taken from the cached list by ParentId; a record with no children ends this
        // branch of the recursion.
        var children = await ListByParentAsync(applicationId, current.Id);
        if (children is null || !children.Any())
            return;

        // Fills the children's path fields from current, so the recursive call below can build the
        // grandchildren's paths from these updated values.
        children.FillCompletePathInfo(current);
        var updatePatchRequestModels = children
            .Select(x =>
                new StockLocationPatchUpdateRequest()
                {
                    Id = x.Id,
                    CompletePath = x.CompletePath,
                    CompleteCode = x.CompleteCode,
                    CompleteName = x.CompleteName,
                }
            );
        // Writes only the path fields for this level, with no new jobs and no cache refresh.
        await PatchUpdateAsync(
            applicationId,
            patchRequestModels: updatePatchRequestModels,
            loopUpdateChildrenPath: false,
            refreshCache: false,
            actorId);

        // Depth-first: each child's subtree is finished before the next child is handled.
        foreach (var child in children)
        {
            await UpdateChildrenCompletePath(applicationId, child, actorId);
        }
    }

    /// <summary>
    /// Lấy mảng nhóm mặc hàng thuộc về vị trí hiện tại
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="parentId"></param>
    /// <param name="includeCurrent"></param>
    /// <returns></returns>
    public virtual async Task<IEnumerable<Entities.StockLocation>> GetDescendents(Guid applicationId,
        Guid parentId, bool includeCurrent)
    {
        var q = await ListAllAsync(applicationId);

        // Lọc ghi chép thuộc khu vực
        var queryString = parentId.ToString() + "/";
        // With "id/" only paths where the id is followed by another segment match; with the bare
        // id, a path that ends at the id also matches, which is how includeCurrent can return the
        // record itself.
        if (includeCurrent) queryString = parentId.ToString();
        // Case-insensitive substring match over the cached list; sorting by path puts a path
        // before any longer path that starts with it, so parents come before their descendants.
        var list = q
            .Where(x => x.CompletePath.Contains(queryString, StringComparison.OrdinalIgnoreCase))
            .OrderBy(x => x.CompletePath);

        return list;
    }

    private string BuildCacheKey(Guid applicationId) => $"{CachePrefix}all-{applicationId}";

    /// <summary>
    /// With a ParentId, the parent's path is taken first from the batch and then from the database;
    /// a record without a parent gets FillCompletePathInfo(null).
    /// </summary>
    private async Task SetCompletePath(Guid applicationId, Entities.StockLocation stockLocation,
        IEnumerable<Entities.StockLocation>? inputStockLocations)
    {
        // Kiểm tra xem có phải phần tử đầu tiên
        if (inputStockLocations != null && inputStockLocations.Any())
        {
            if (stockLocation.ParentId != null)
            {
                // Looks in the records being saved in the same call, so a parent created in this
                // batch can supply the path before SaveChangesAsync has run.
                var stockLocationFirst = inputStockLocations
                                             .FirstOrDefault(x => x.Id == stockLocation.ParentId.Value)
                                         ?? null
                    ;
                if (stockLocationFirst != null)
                {
                    stockLocation.FillCompletePathInfo(stockLocationFirst);
                }
            }
        }

        // Kiểm tra tiếp trong records cũ
        // Các phần tử liên đới được tạo mới/cập nhật cùng lần.
        // & Cập nhập dường dẫn đầy đủ từ parentId
        if (stockLocation.ParentId != null)
        {
            // Runs after the batch lookup, so when the parent exists in both places, the stored
            // parent's values are applied last; a parent that is not yet in the database gives
            // null here.
            var stockLocationParent = await FindAsync(applicationId, stockLocation.ParentId.Value);
            stockLocation.FillCompletePathInfo(stockLocationParent);
        }
        else
        {
            stockLocation.FillCompletePathInfo(null);
        }
    }

    /// <summary>
    /// Starts from a predicate that is always true and adds one And per filter the query sets, then
    /// compiles it into a delegate for the in-memory Where in GetAllAsync.
    /// </summary>
    private Func<Entities.StockLocation, bool> BuildQuery(Guid applicationId,
        StockLocationQueryModel query)
    {
        // Filter by condition
        var condition = PredicateBuilder.True<Entities.StockLocation>();
        condition = condition.And(s => s.ApplicationId == applicationId);
        if (query.Id != null && query.Id.HasValue)
        {
            condition = condition.And(s => s.Id == query.Id);
        }

        if (query.ListId != null)
        {
            condition = condition.And(s => query.ListId.Contains(s.Id));
        }

        // The terms are joined with Or, so a record passes if any one term occurs in Code, Name,
        // CompleteName or Usage; that group as a whole is then joined with And to the other
        // filters.
        if (query.ListTextSearch != null && query.ListTextSearch.Any())
        {
            var filterSearch = PredicateBuilder.False<Entities.StockLocation>();
            foreach (string ts in query.ListTextSearch)
            {
                filterSearch = filterSearch.Or(x => x.Code != null &&
                                                    x.Code.Contains(ts, StringComparison.OrdinalIgnoreCase) ||
                                                    x.Name != null &&
                                                    x.Name.Contains(ts, StringComparison.OrdinalIgnoreCase) ||
                                                    x.CompleteName != null &&
                                                    x.CompleteName.Contains(ts, StringComparison.OrdinalIgnoreCase) ||
                                                    x.Usage != null &&
                                                    x.Usage.Contains(ts, StringComparison.OrdinalIgnoreCase)
                );
            }

            condition = condition.And(filterSearch);
        }

        // Unlike the term list above, the full-text search does not look at Usage.
        if (!string.IsNullOrEmpty(query.FullTextSearch))
        {
            var ts = query.FullTextSearch;
            condition = condition.And(x => x.Code != null && x.Code.Contains(ts, StringComparison.OrdinalIgnoreCase) ||
                                           x.Name != null && x.Name.Contains(ts, StringComparison.OrdinalIgnoreCase) ||
                                           x.CompleteName != null &&
                                           x.CompleteName.Contains(ts, StringComparison.OrdinalIgnoreCase)
            );
        }

        if (!string.IsNullOrEmpty(query.Usage))
        {
            condition = condition.And(s => s.Usage != null && s.Usage == query.Usage);
        }

        if (!string.IsNullOrWhiteSpace(query.Type))
        {
            condition = condition.And(s => s.Type != null && s.Type == query.Type);
        }

        if (query.Types != null && query.Types.Any())
        {
            condition = condition.And(s => s.Type != null && query.Types.Contains(s.Type));
        }

        if (query.UsageObjs != null && query.UsageObjs.Any())
        {
            condition = condition.And(s => query.UsageObjs.Contains(s.UsageObj));
        }

        // ManagementId and StatusId are both matched as lower-cased substrings of the raw
        // MetadataContent text.
        if (!string.IsNullOrEmpty(query.ManagementId))
        {
            condition = condition.And(p => p.MetadataContent.ToLower().Contains(query.ManagementId.ToLower()));
        }

        if (!string.IsNullOrEmpty(query.StatusId))
        {
            condition = condition.And(p => p.MetadataContent.ToLower().Contains(query.StatusId.ToLower()));
        }

        // A record passes if its labels JSON text contains any one of the given labels as a
        // substring.
        if (query.Labels != null && query.Labels.Any())
        {
            var filterLabel = PredicateBuilder.False<Entities.StockLocation>();
            foreach (var label in query.Labels)
            {
                filterLabel = filterLabel.Or(x => x.LabelsJson != null && x.LabelsJson.Contains(label));
            }

            condition = condition.And(filterLabel);
        }

        if (query.IsActive != null && query.IsActive.HasValue)
        {
            condition = condition.And(s => s.IsActive == query.IsActive);
        }

        if (query.ParentId != null && query.ParentId.HasValue)
        {
            // A Guid.Empty ParentId asks for root records, meaning those whose parent is null or
            // empty.
            if (query.ParentId.Value != Guid.Empty)
            {
                condition = condition.And(s => s.ParentId.Equals(query.ParentId));
            }
            else
            {
                condition = condition.And(s => s.ParentId == null || s.ParentId == Guid.Empty);
            }
        }

        // ParentPath, ParentCode and ParentName are lower-cased substring matches on the full
        // path, code and name, so any ancestor segment can match.
        if (query.ParentPath != null)
        {
            condition = condition.And(s => s.CompletePath.ToLower().Contains(query.ParentPath.ToLower()));
        }

        if (query.ParentCode != null)
        {
            condition = condition.And(s => s.CompleteCode.ToLower().Contains(query.ParentCode.ToLower()));
        }

        if (query.ParentName != null)
        {
            condition = condition.And(s => s.CompleteName.ToLower().Contains(query.ParentName.ToLower()));
        }

        // The lambdas capture the query object itself, so the compiled delegate reads its values
        // each time it is called.
        var func = condition.Compile();
        return func;
    }

    #endregion
}
