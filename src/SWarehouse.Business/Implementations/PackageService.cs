/*
 * Stores and looks up packages for one application at a time, using the EF Core DataContext plus a
 * cache service for single-package reads. Single-package reads go through a cache key built from
 * the application id and the package id. Saves and deletes remove that key and a shared master
 * key. Which packages hold a record is found by a case-insensitive text search of each package's
 * ItemList, with the search clauses ORed together through LinqKit's PredicateBuilder. Before a
 * package is saved, SaveAsync uses the same search to strip its records from every other package
 * in the application. A package's rack location comes from PackageRacks rows that share its
 * PackageId.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LinqKit;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Framework.DB;
using GALREVAN.Framework.Services;
using SWarehouse.Business.Interfaces;
using SWarehouse.Business.ViewModels;
using SWarehouse.DB;
using SWarehouse.Entities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using SWarehouse.Entities.Models;

namespace SWarehouse.Business.Implementations
{
    public class PackageService : IPackageService
    {
        /// <summary>
        /// Prefix shared by per-package keys and the master key, giving keys such as
        /// "package-{applicationId}-{packageId}" and "package-*".
        /// </summary>
        private const string CachePrefix = "package-";
        private readonly DataContext _dataContext;
        private readonly ICacheService _cacheService;

        public PackageService(DataContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Package> GetAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(applicationId, id);
            // The factory looks the package up by both ids, so a package id is only found inside
            // its own application.
            return await _cacheService.GetOrCreate(cacheKey, async () =>
             {
                 return await _dataContext.Packages.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PackageId == id);
             });
        }

        /// <summary>
        /// Returns the first package in the application whose ItemList text contains the record id,
        /// ignoring case, or null if none does. The match is textual, so ItemList must hold the id
        /// in the hyphenated form that Guid.ToString produces.
        /// </summary>
        public async Task<Package> CheckItemExistAsync(Guid applicationId, Guid recordId)
        {
            var query = _dataContext.Packages.Where(x => x.ApplicationId == applicationId);
            var predicate = PredicateBuilder.New<Package>();
            predicate.Or(p => p.ItemList.ToLower().Contains(recordId.ToString().ToLower()));
            return await query.Where(predicate).FirstOrDefaultAsync();
        }

        public async Task<List<RecordLocationViewModel>> GetRecordLocationAsync(Guid applicationId, Guid[] recordIds)
        {
            var result = new List<RecordLocationViewModel>();
            var query = _dataContext.Packages.Where(x => x.ApplicationId == applicationId);
            var packageRacks = _dataContext.PackageRacks.Where(x => x.ApplicationId == applicationId);

            var predicate = PredicateBuilder.New<Package>();

            // Each id adds one OR clause. With an empty array, PredicateBuilder.New keeps its
            // default false expression, so no package matches.
            foreach (Guid recordId in recordIds)
            {
                predicate = predicate.Or(p => p.ItemList.ToLower().Contains(recordId.ToString().ToLower()));
            }
            var queryResult = query.Where(predicate);
            // RecordId is left as an empty Guid here and set per record below. The rack code comes
            // from the first PackageRacks row for the package, or null when there is none.
            var selected = await queryResult.Select(p =>
                new RecordLocationViewModel
                {
                    RecordId = new Guid(),
                    PackageCode = p.Code,
                    PackageName = p.Name,
                    RackAttributeName = packageRacks.Where(x => x.PackageId == p.PackageId).Select(x => x.WarehouseRackAttribute.Code).FirstOrDefault(),
                    ItemObjects = p.ItemObjects
                }).ToListAsync();
            // Produces one entry per requested id, in input order. For each id, the first package
            // whose ItemObjects holds it is copied via AutoMap, so two ids in the same package get
            // separate objects with their own RecordId. ItemObjects is checked in memory because
            // the database match was only on text.
            foreach (var item in recordIds)
            {
                var recordFind = AutoMapperUtils.AutoMap<RecordLocationViewModel, RecordLocationViewModel>(selected.Where(x => x.ItemObjects.Any(y => y.RecordId == item)).FirstOrDefault());
                // A record found in no package skips the RecordId assignment, and whatever AutoMap
                // returned is still added, keeping the list length equal to recordIds.
                if (recordFind != null)
                {
                    recordFind.RecordId = item;
                }
                result.Add(recordFind);
            }
            return result;
        }

        public async Task<PackageViewModel> GetLocationAsync(Guid applicationId, Guid id)
        {
            // GroupJoin plus SelectMany over DefaultIfEmpty forms a left join, so an unmounted
            // package is still returned and its rack fields come back null. When several rack rows
            // exist, only the first joined row is kept.
            var result = await _dataContext.Packages.Where(p => p.ApplicationId == applicationId && p.PackageId == id)
                    .GroupJoin(_dataContext.PackageRacks, p => p.PackageId, q => q.PackageId, (p, gr) => new { p = p, gr = gr })
                    .SelectMany(h => h.gr.DefaultIfEmpty(), (p, item) => new PackageViewModel
                    {
                        PackageId = p.p.PackageId,
                        Description = p.p.Description,
                        Type = p.p.PackageType.Name,
                        Name = p.p.Name,
                        Code = p.p.Code,
                        WarehouseCode = item.WarehouseRackAttribute.WarehouseRack.WarehouseTbl.Code,
                        RackAttributeId = item.WarehouseRackAttribute.RackAttributeId,
                        RackAttributeName = item.WarehouseRackAttribute.Code,
                        RackName = item.WarehouseRackAttribute.WarehouseRack.Name,
                        Number = item.WarehouseRackAttribute.Number,
                        Level = item.WarehouseRackAttribute.Level,
                    }).FirstOrDefaultAsync();

            return result;
        }

        public async Task<Pagination<PackageViewModel>> GetFilterAsync(Guid applicationId, PackageQueryModel queryModel)
        {
            // Defaults are applied to the query model itself: 20 rows per page, page 1.
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
            queryModel.Sort = FormatSortInput(queryModel.Sort);
            var p = _dataContext.Packages.Where(x => x.ApplicationId == applicationId);
            var packageRacks = _dataContext.PackageRacks.Where(q => q.ApplicationId == applicationId);

            // Each rack field is a separate correlated subquery on PackageRacks taking the first
            // matching row. IsMounted is true when any rack row exists for the package.
            var result = p.Select(x =>
                new PackageViewModel
                {
                    Code = x.Code,
                    Name = x.Name,
                    Type = x.PackageType.Name,
                    PackageId = x.PackageId,
                    Status = x.Status,
                    IsMounted = packageRacks.Where(q => q.PackageId == x.PackageId).FirstOrDefault() != null ? true : false,
                    RackAttributeName = packageRacks
                                                .Where(q => q.PackageId == x.PackageId)
                                                .Select(q => q.WarehouseRackAttribute.Code)
                                                .FirstOrDefault(),
                    RackId = packageRacks
                                .Where(q => q.PackageId == x.PackageId)
                                .Select(q => q.RackId)
                                .FirstOrDefault(),
                    RackAttributeId = packageRacks
                                      .Where(q => q.PackageId == x.PackageId)
                                      .Select(q => q.WarehouseRackAttribute.RackAttributeId)
                                      .FirstOrDefault(),
                    LastModifiedOnDate = x.LastModifiedOnDate,
                    ItemObjects = x.ItemObjects
                });

            if (queryModel.Status != null)
            {
                result = result.Where(x => x.Status == queryModel.Status.Value);
            }

            if (queryModel.RackAttributeId != null)
            {
                // Filtering on the projected RackAttributeId means only the first rack row of each
                // package is compared.
                result = result.Where(x => x.RackAttributeId != null && x.RackAttributeId == queryModel.RackAttributeId);
            }

            if (queryModel.RackId != null)
            {
                result = result.Where(x => x.RackId != null && x.RackId == queryModel.RackId);
            }

            // Only an explicit false filters here. Null or true leaves mounted and unmounted
            // packages alike.
            if (queryModel.IsMounted == false)
            {
                result = result.Where(x => x.IsMounted == false);
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Count > 0)
            {
                // Each term adds its own Where, so every term must match, while one term may match
                // any of the four fields. For example, ["A1", "box"] needs "A1" somewhere and
                // "box" somewhere.
                foreach (var ts in queryModel.ListTextSearch)
                {
                    result = result.Where(q => q.Code.Contains(ts) ||
                            q.Name.Contains(ts) ||
                            q.Type.Contains(ts) ||
                            q.RackAttributeName.Contains(ts));
                }
            }

            return await result.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, queryModel.Sort);
        }

        public async Task<Package> SaveAsync(Guid userId, Guid applicationId, Package package)
        {
            // A non-empty PackageId means an update, and the package must already exist in this
            // application, otherwise ArgumentException "PackageNotFound" is thrown.
            if (package.PackageId != Guid.Empty)
            {
                var packageId = package.PackageId;
                var exists = await _dataContext.Packages.AnyAsync(x => x.ApplicationId == applicationId && x.PackageId == packageId);
                if (!exists)
                {
                    throw new ArgumentException("PackageNotFound");
                }
            }

            // Runs before a new id is assigned, so for a new package the exclusion PackageId !=
            // Guid.Empty covers every existing package. Its removals are committed by the same
            // SaveChangesAsync below.
            await UpdateItemObjectAsync(package, applicationId);
            // ApplicationId is always taken from the argument on both branches, not from the
            // incoming entity.
            if (package.PackageId == Guid.Empty)
            {
                package.PackageId = Guid.NewGuid();
                package.ApplicationId = applicationId;
                package.CreatedByUserId = userId;
                package.CreatedOnDate = DateTime.Now;
                package.LastModifiedOnDate = DateTime.Now;
                await this._dataContext.Packages.AddAsync(package);
            }
            else
            {
                package.ApplicationId = applicationId;
                package.LastModifiedOnDate = DateTime.Now;
                package.LastModifiedByUserId = userId;
                this._dataContext.Packages.Update(package);
            }

            // The cache is cleared only after the commit succeeds.
            await this._dataContext.SaveChangesAsync();
            this.InvalidCache(applicationId, package.PackageId);
            return package;
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // A missing id throws before SaveChangesAsync, so removals already made in this loop
            // are not committed by this call.
            foreach (var id in deleteIds)
            {
                var container = await _dataContext.Packages.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PackageId == id);
                if (container is null)
                {
                    throw new ArgumentException("PackageNotFound");
                }

                // Packages that still hold items are skipped silently, and the method returns true
                // either way.
                if (container.ItemObjects.Count == 0)
                {
                    _dataContext.Packages.Remove(container);
                    // Cache entries are removed before the commit below.
                    this.InvalidCache(applicationId, id);
                }
            }
            await this._dataContext.SaveChangesAsync();
            return true;
        }

        public bool CheckCodeExist(Guid applicationId, string packageCode)
        {
            // Exact code match, limited to the given application, run synchronously.
            if (_dataContext.Packages.Where(x => x.Code == packageCode && x.ApplicationId == applicationId).FirstOrDefault() != null)
                return true;
            return false;
        }

        private async Task UpdateItemObjectAsync(Package package, Guid applicationId)
        {
            // A null ItemObjects list skips the cleanup, while an empty list produces a predicate
            // that matches nothing.
            if (package.ItemObjects != null)
            {
                var recordIds = package.ItemObjects.Select(x => { return x.RecordId; }).ToList();

                var query = _dataContext.Packages.Where(p => p.ApplicationId == applicationId && p.PackageId != package.PackageId);
                var predicate = PredicateBuilder.New<Package>();

                foreach (Guid recordId in recordIds)
                {
                    predicate = predicate.Or(p => p.ItemList.ToLower().Contains(recordId.ToString().ToLower()));
                }
                var queryResult = query.Where(predicate);

                var listPackage = await queryResult.ToListAsync();

                // The text match can return packages whose ItemObjects lack the ids, so the
                // in-memory check decides whether to update. The cache is cleared for every
                // matched package either way.
                foreach (var item in listPackage)
                {
                    var itemObject = item.ItemObjects.FirstOrDefault(x => recordIds.Contains(x.RecordId));
                    if (itemObject != null)
                    {
                        item.ItemObjects.RemoveAll(x => recordIds.Contains(x.RecordId));
                        _dataContext.Packages.Update(item);
                    }
                    this.InvalidCache(applicationId, item.PackageId);
                }
            }
        }

        /// <summary>
        /// Removes the package's own key and the master key together, so a single change clears
        /// both.
        /// </summary>
        private void InvalidCache(Guid applicationId, Guid id)
        {
            var key = BuildCacheKey(applicationId, id);
            var keyMaster = this.BuildCacheMasterKey();
            _cacheService.Remove(key);
            _cacheService.Remove(keyMaster);
        }

        private string BuildCacheKey(Guid applicationId, Guid id) => $"{CachePrefix}{applicationId}-{id}";
        private string BuildCacheMasterKey() => $"{CachePrefix}*";

        /// <summary>
        /// Requires a non-null sort of at least two characters. A leading space becomes "+" and the
        /// second character is uppercased. For example, " name" becomes "+name" and then "+Name",
        /// and "-code" becomes "-Code".
        /// </summary>
        private string FormatSortInput(string sort)
        {
            sort = sort.IndexOf(" ") == 0 ? sort.Replace(" ", "+") : sort;
            var firstChr = sort[1].ToString().ToUpper();
            sort = sort.Remove(1, 1);
            sort = sort.Insert(1, firstChr);
            return sort;
        }
    }
}
