/*
 * Reads and writes StockQuant rows through an EF Core context, and each query filters on the given
 * application id. Reads go through BuildQuery, which combines the filters of a
 * StockQuantQueryModel with AND on a no-tracking set; ListAllAsync, GetAllAsync and both delete
 * methods build on it. Writes load each row untracked, copy selected fields onto it, save it on
 * its own and detach it, then remove the per-application cache entry through InvalidCache.
 * CountByObjectIdAsync skips LINQ and runs a parameterised grouped SQL sum on the context's own
 * connection.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using GALREVAN.SWarehouse.Business.Models.StockQuant;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using GALREVAN.SWarehouse.Models.Stock;

namespace GALREVAN.SWarehouse.Business
{
    public class StockQuantRepository : IStockQuantRepository
    {
        /// <summary>
        /// Joined with the application id by BuildCacheKey to form the one cache key this class
        /// removes.
        /// </summary>
        private const string CachePrefix = "StockQuant-";

        private readonly WarehouseDbContext _dbContext;
        private readonly ICacheService _cacheService;
        private readonly ILogger _logger;

        public StockQuantRepository(WarehouseDbContext dataContext, ICacheService cacheService, ILogger<StockQuantRepository> logger)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
            _logger = logger;
        }

        /// <summary>
        /// Returns every row that matches the filters. BuildQuery applies no Skip or Take, so the
        /// page values set here do not limit the result.
        /// </summary>
        public virtual async Task<IEnumerable<StockQuant>> ListAllAsync(Guid applicationId, StockQuantQueryModel queryModel)
        {
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 9999;
            var res = await BuildQuery(applicationId, queryModel).ToListAsync();
            return res;
        }

        /// <summary>
        /// Missing paging values default to page 1 and size 20, and they are written back onto the
        /// caller's model. When Sort is blank or exactly "-LastModifiedOnDate", the query is
        /// ordered newest first here and an empty sort string goes to GetPagedAsync. Any other
        /// value is passed through as the sort.
        /// </summary>
        public virtual async Task<Pagination<StockQuant>> GetAllAsync(Guid applicationId, StockQuantQueryModel queryModel)
        {
            queryModel.PageSize = (queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20);
            queryModel.CurrentPage = (queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1);
            var query = BuildQuery(applicationId, queryModel);
            var sort = string.Empty;
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                sort = queryModel.Sort;
            }
            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sort);
        }

        /// <summary>
        /// Sums Quantity per distinct (ObjectId, ObjectCode, ObjectType, ObjectName), so one object
        /// id yields more than one row if its rows differ in name, code or type. A null or empty id
        /// list returns an empty result without touching the database.
        /// </summary>
        public virtual async Task<IEnumerable<StockQuantCountByObjectIdModel>> CountByObjectIdAsync(Guid applicationId, List<string> objectIds)
        {
            var res = new List<StockQuantCountByObjectIdModel>();
            if (objectIds == null || !objectIds.Any())
            {
                return res;
            }

            // Builds a placeholder list that matches the parameters added below. For three ids it
            // produces "@objectId1, @objectId2, @objectId3", so each id value is bound as a
            // parameter and never spliced into the SQL.
            using (var command = _dbContext.Database.GetDbConnection().CreateCommand())
            {
                var objectIdParameters = string.Empty;
                for (var i = 1; i <= objectIds.Count; i++)
                {
                    objectIdParameters += "@objectId" + (i);
                    if (i < objectIds.Count)
                    {
                        objectIdParameters += ", ";
                    }
                }
                command.CommandText =@"SELECT ""ObjectId"", ""ObjectCode"", ""ObjectType"", ""ObjectName"", SUM(""Quantity"") AS ""Quantity"" FROM ""StockQuant"" WHERE ""ObjectId"" IN (" + objectIdParameters + @") AND ""ApplicationId"" = @applicationId GROUP BY ""ObjectId"", ""ObjectCode"", ""ObjectType"", ""ObjectName""";
                command.Parameters.Add(new Npgsql.NpgsqlParameter("@applicationId", applicationId));
                
                for (var i = 1; i <= objectIds.Count; i++)
                {
                    // The 1-based parameter index maps to the 0-based list position, so
                    // "@objectId1" takes the first id.
                    command.Parameters.Add(new Npgsql.NpgsqlParameter($"@objectId{i}", objectIds.ElementAt(i - 1)));
                }

                // The connection is opened explicitly because the command is built on the
                // context's raw connection. The finally block closes it even when reading throws.
                await _dbContext.Database.OpenConnectionAsync();
                try
                {
                    using (var result = command.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            // ObjectId and Quantity are cast directly, so a null in either column
                            // throws. The name, code and type columns become null through "as
                            // string" when the database returns DBNull.
                            var d = new StockQuantCountByObjectIdModel
                            {
                                ObjectId = (string)result["ObjectId"],
                                ObjectName = result["ObjectName"] as string,
                                ObjectCode = result["ObjectCode"] as string,
                                ObjectType = result["ObjectType"] as string,
                                Quantity = (decimal)result["Quantity"]
                            };
                            res.Add(d);
                        }

                    }
                }
                finally
                {
                    await _dbContext.Database.CloseConnectionAsync();
                }
            }

            

            return res;
        }

        public virtual async Task<StockQuant> FindAsync(Guid applicationId, Guid id)
        {
            // Untracked, so the returned entity can be modified and passed to Update without
            // clashing with an instance the context already tracks.
            return await _dbContext.StockQuants.AsNoTracking()
                      .FirstOrDefaultAsync(s => s.ApplicationId.Equals(applicationId) && s.Id.Equals(id));
        }

        /// <summary>
        /// Matches the full key of object, location, package, lot and unit. A null argument is
        /// compared by EF Core as IS NULL, so passing null finds rows whose column is null rather
        /// than ignoring that field.
        /// </summary>
        public virtual async Task<StockQuant> FindAsync(Guid applicationId, string objectId, Guid? locationId, Guid? packageId, Guid? lotId, Guid? unitId)
        {
            return await _dbContext.StockQuants.AsNoTracking()
                     .FirstOrDefaultAsync(s => s.ApplicationId.Equals(applicationId) && s.ObjectId == objectId && s.LocationId == locationId && s.PackageId == packageId && s.LotId == lotId && s.UnitId == unitId);
        }

        /// <summary>
        /// Several rows can share a lot. With no ordering, whichever matching row the database
        /// returns first is the one returned.
        /// </summary>
        public virtual async Task<StockQuant> FindAsyncByLotId(Guid applicationId, Guid id)
        {
            return await _dbContext.StockQuants.AsNoTracking()
                      .FirstOrDefaultAsync(s => s.ApplicationId.Equals(applicationId) && s.LotId.Equals(id));
        }

        /// <summary>
        /// Always refreshes the cache after saving.
        /// </summary>
        public virtual async Task<IEnumerable<StockQuant>> SaveAsync(Guid applicationId, IEnumerable<StockQuant> stockQuants, Guid actorId)
        {
            return await SaveAsync(applicationId, stockQuants, true, actorId);
        }

        /// <summary>
        /// Upserts each model by Id. For an existing row only Name, OwnerId and CompanyId are taken
        /// from the model, and a null in any of them leaves the stored value unchanged. For a new
        /// row the model itself is inserted, with the application id forced and an empty Id
        /// replaced by a new Guid.
        /// </summary>
        public virtual async Task<IEnumerable<StockQuant>> SaveAsync(Guid applicationId, IEnumerable<StockQuant> stockQuants, bool refreshCache, Guid actorId)
        {
            var updated = new List<StockQuant>();
            foreach (var model in stockQuants)
            {
                var exist = await FindAsync(applicationId, model.Id);
                var createNew = false;
                if (exist == null)
                {
                    exist = model;
                    createNew = true;
                    exist.ApplicationId = applicationId;
                    exist.Id = (model.Id == Guid.Empty) ? Guid.NewGuid() : model.Id;
                }
                if (model.Name != null)
                {
                    exist.Name = model.Name;
                }

                if (model.OwnerId != null)
                {
                    // Guid.Empty acts as a request to clear the value. For example, OwnerId =
                    // Guid.Empty stores null, while a real Guid is stored as given.
                    exist.OwnerId = (model.OwnerId == Guid.Empty) ? null : model.OwnerId;
                }

                if (model.CompanyId != null)
                {
                    exist.CompanyId = (model.CompanyId == Guid.Empty) ? null : model.CompanyId;
                }

                // Update tracking runs for both new and existing rows; new rows then also get
                // creation tracking.
                exist.UpdateTracking(actorId);

                if (createNew)
                {
                    exist.CreateTracking(actorId);
                    _dbContext.StockQuants.Add(exist);
                }
                else
                {
                    _dbContext.StockQuants.Update(exist);
                }
                // Each item is saved on its own, so a failure partway through leaves the earlier
                // items committed. Detaching afterwards lets a later item with the same Id be
                // attached again without a tracking conflict.
                await _dbContext.SaveChangesAsync();
                _dbContext.Entry<StockQuant>(exist).State = EntityState.Detached;
                updated.Add(exist);
            }

            // Callers that batch several saves can pass false and call InvalidCache once
            // themselves.
            if (refreshCache)
            {
                InvalidCache(applicationId);
            }

            return updated;
        }

        public virtual async Task<StockQuant> SaveAsync(Guid applicationId, StockQuant stockQuant, Guid actorId)
        {
            return (await SaveAsync(applicationId, new StockQuant[] { stockQuant }, actorId)).FirstOrDefault();
        }

        public virtual async Task<StockQuant> PatchUpdateAsync(Guid applicationId, StockQuantPatchUpdateRequestModel model, Guid actorId)
        {
            return (await PatchUpdateAsync(applicationId, new StockQuantPatchUpdateRequestModel[] { model }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Partial update by Id. A row that is not found is created from the model through AutoMap.
        /// Blank strings and null values are skipped, so a patch cannot clear a field to empty or
        /// null. Unlike SaveAsync, Guid.Empty here is stored as given rather than converted to
        /// null.
        /// </summary>
        public virtual async Task<IEnumerable<StockQuant>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockQuantPatchUpdateRequestModel> models, Guid actorId)
        {
            var updated = new List<StockQuant>();
            foreach (var model in models)
            {
                var createNew = false;
                var exist = await FindAsync(applicationId, model.Id);
                if (exist == null)
                {
                    createNew = true;
                    exist = model.AutoMap<StockQuantPatchUpdateRequestModel, StockQuant>();
                }

                // Set for both new and existing rows, so the stored row always belongs to the
                // calling application.
                exist.ApplicationId = applicationId;
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    exist.Name = model.Name;
                }

                if (!string.IsNullOrWhiteSpace(model.ObjectId))
                {
                    exist.ObjectId = model.ObjectId;
                }

                if (!string.IsNullOrWhiteSpace(model.ObjectType))
                {
                    exist.ObjectType = model.ObjectType;
                }

                if (!string.IsNullOrWhiteSpace(model.ObjectName))
                {
                    exist.ObjectName = model.ObjectName;
                }

                if (!string.IsNullOrWhiteSpace(model.ObjectCode))
                {
                    exist.ObjectCode = model.ObjectCode;
                }

                if (!string.IsNullOrWhiteSpace(model.LocationName))
                {
                    exist.LocationName = model.LocationName;
                }

                if (!string.IsNullOrWhiteSpace(model.LotName))
                {
                    exist.LotName = model.LotName;
                }

                if (!string.IsNullOrWhiteSpace(model.PackageName))
                {
                    exist.PackageName = model.PackageName;
                }

                if (!string.IsNullOrWhiteSpace(model.Owner))
                {
                    exist.Owner = model.Owner;
                }

                if (!string.IsNullOrWhiteSpace(model.Unit))
                {
                    exist.Unit = model.Unit;
                }

                if (model.CompanyId.HasValue)
                {
                    exist.CompanyId = model.CompanyId;
                }

                if (model.LocationId.HasValue)
                {
                    exist.LocationId = model.LocationId;
                }

                if (model.LotId.HasValue)
                {
                    exist.LotId = model.LotId;
                }

                if (model.PackageId.HasValue)
                {
                    exist.PackageId = model.PackageId;
                }

                if (model.OwnerId.HasValue)
                {
                    exist.OwnerId = model.OwnerId;
                }

                if (model.UnitId.HasValue)
                {
                    exist.UnitId = model.UnitId;
                }

                if (model.Quantity.HasValue)
                {
                    exist.Quantity = model.Quantity.Value;
                }

                if (model.ReservedQuantity.HasValue)
                {
                    exist.ReservedQuantity = model.ReservedQuantity.Value;
                }

                if (model.IsActive.HasValue)
                {
                    exist.IsActive = model.IsActive.Value;
                }

                if (model.Order.HasValue)
                {
                    exist.Order = model.Order;
                }

                if (model.MetadataContentObjs != null)
                {
                    exist.MetadataContentObjs = model.MetadataContentObjs;
                }

                if (model.LabelsObjs != null)
                {
                    exist.LabelsObjs = model.LabelsObjs;
                }

                exist.UpdateTracking(actorId);

                if (createNew)
                {
                    exist.CreateTracking(actorId);
                    _dbContext.StockQuants.Add(exist);
                }
                else
                {
                    _dbContext.StockQuants.Update(exist);
                }
                // Saved and detached per item, for the same reasons as in SaveAsync. The cache is
                // invalidated after the loop whether or not any item was processed.
                await _dbContext.SaveChangesAsync();
                _dbContext.Entry<StockQuant>(exist).State = EntityState.Detached;
                updated.Add(exist);
            }

            InvalidCache(applicationId);

            return updated;
        }

        public virtual async Task<IEnumerable<StockQuant>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds)
        {
            // Loads the rows through BuildQuery's ListId filter. The entities are untracked;
            // RemoveRange attaches them in the Deleted state, so one SaveChangesAsync removes them
            // all.
            var exists = await ListAllAsync(applicationId, new StockQuantQueryModel() { CurrentPage = 1, PageSize = 9999, ListId = deleteIds });
            if (exists != null && exists.Any())
            {
                _dbContext.StockQuants.RemoveRange(exists);
                await _dbContext.SaveChangesAsync();
                InvalidCache(applicationId);
            }

            // Returns the rows as they were before deletion, so the caller can see what was
            // removed.
            return exists;
        }

        public virtual async Task<IEnumerable<StockQuant>> DeleteManyByPackageAsync(Guid applicationId, Guid packageId)
        {
            // Selects every row of the application in the given package, then deletes them in one
            // save, like DeleteManyAsync.
            IEnumerable<StockQuant> exists = await ListAllAsync(applicationId, new StockQuantQueryModel()
            {
                CurrentPage = 1,
                PageSize = 9999,
                PackageId = packageId
            });

            if (exists != null && exists.Any())
            {
                _dbContext.StockQuants.RemoveRange(exists);
                await _dbContext.SaveChangesAsync();
                InvalidCache(applicationId);
            }

            return exists;
        }


        /// <summary>
        /// Public so that callers of SaveAsync with refreshCache set to false can clear the entry
        /// later.
        /// </summary>
        public void InvalidCache(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);
            _cacheService.Remove(cacheKey);
        }

        private string BuildCacheKey(Guid applicationId)
        {
            var res = $"{CachePrefix}all-{applicationId}";
            return res;
        }

        /// <summary>
        /// Starts from the untracked rows of the application and adds one Where per filter that is
        /// set, so all filters combine with AND. Unset or empty filters add nothing.
        /// </summary>
        private IQueryable<StockQuant> BuildQuery(Guid applicationId, StockQuantQueryModel queryModel)
        {
            var query = _dbContext.StockQuants.AsNoTracking().Where(x => x.ApplicationId == applicationId);

            if (queryModel.Id.HasValue)
            {
                query = query.Where(q => q.Id == queryModel.Id.Value);
            }

            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(q => queryModel.ListId.Contains(q.Id));
            }

            // Case behaviour of Contains follows the database collation, because the comparison is
            // translated to SQL. A row matches if the term appears in any of the five columns.
            if (queryModel.FullTextSearch != null && !string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                var search = queryModel.FullTextSearch;
                query = query.Where(q => q.ObjectId.Contains(search)
                || q.ObjectCode.Contains(search)
                || q.ObjectName.Contains(search)
                || q.Name.Contains(search)
                || q.MetadataContent.Contains(search)
               );
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // The predicate starts empty and each term is ORed in, so a row matches if any
                // term appears in any of the five columns. For terms "A1" and "B2", a row whose
                // ObjectCode contains "B2" is kept.
                var search = PredicateBuilder.New<StockQuant>();
                foreach (var item in queryModel.ListTextSearch)
                {
                    search = search.Or(q => q.ObjectId.Contains(item)
                    || q.ObjectCode.Contains(item)
                    || q.ObjectName.Contains(item)
                    || q.Name.Contains(item)
                    || q.MetadataContent.Contains(item)
                   );
                }
                query = query.Where(search);
            }

            if (queryModel.PackageId.HasValue)
            {
                query = query.Where(x => x.PackageId == queryModel.PackageId);
            }

            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(x => queryModel.ListId.Contains(x.Id));
            }

            // Merges the single ObjectId into ObjectIds on the caller's model, so one IN filter
            // covers both. The list stays changed on that model afterwards.
            if (!string.IsNullOrEmpty(queryModel.ObjectId))
            {
                if (queryModel.ObjectIds == null)
                {
                    queryModel.ObjectIds = new List<string>();
                }
                queryModel.ObjectIds.Add(queryModel.ObjectId);
            }

            if (queryModel.ObjectIds != null && queryModel.ObjectIds.Any())
            {
                query = query.Where(x => x.ObjectId != null && queryModel.ObjectIds.Contains(x.ObjectId));
            }

            // Same merge as for ObjectId. Rows with no location never match once any location
            // filter is given.
            if (queryModel.LocationId.HasValue)
            {
                if (queryModel.LocationIds == null)
                {
                    queryModel.LocationIds = new List<Guid>();
                }
                queryModel.LocationIds.Add(queryModel.LocationId.Value);
            }

            if (queryModel.LocationIds != null && queryModel.LocationIds.Any())
            {
                query = query.Where(x => x.LocationId.HasValue && queryModel.LocationIds.Contains(x.LocationId.Value));
            }

            // LotId and UnitId are exact matches, and only rows with a value in that column can
            // satisfy them.
            if (queryModel.LotId.HasValue)
            {
                query = query.Where(x => x.LotId == queryModel.LotId.Value);
            }

            if (queryModel.UnitId.HasValue)
            {
                query = query.Where(x => x.UnitId == queryModel.UnitId.Value);
            }

            return query;
        }

    }
}
