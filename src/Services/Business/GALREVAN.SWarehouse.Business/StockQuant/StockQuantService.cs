/*
 * Applies stock-quantity rules on top of a quant repository, using the location and package
 * repositories for lookups. Reads and deletes pass straight through to the repository. Saves can
 * first copy package and location data from a package onto each quant, then reject any name
 * containing a slash, and only then persist. The quantity-posting path turns receipt, issue and
 * transfer requests into a list of patch models and a list of ids to delete, deletes first and
 * then patches. The statistics methods page quants once to get paging data and grouping keys, then
 * fetch every quant for those keys and group them.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Stock.StockLocation;
using GALREVAN.SWarehouse.Business.Stock.StockQuantPackage;
using GALREVAN.SWarehouse.Models.Stock;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;
using GALREVAN.SWarehouse.Models.Stock.StockQuantPackage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockQuant;

/// <summary>
/// Every public method is virtual, so a derived service can override single steps. Single-item
/// overloads wrap their argument in an array and forward to the batch form, so all rules live in
/// one place.
/// </summary>
public class StockQuantService : IStockQuantService
{
    /// <summary>
    /// Holds and persists quant records; every quant read, save, patch and delete here goes through
    /// it.
    /// </summary>
    private readonly IStockQuantRepository _stockQuantRepository;
    /// <summary>
    /// Used only to list locations when statistics are filtered by location type.
    /// </summary>
    private readonly IStockLocationRepository _stockLocationRepository;
    /// <summary>
    /// Used only to load the package whose data is copied onto quants during a save.
    /// </summary>
    private readonly IStockQuantPackageRepository _stockQuantPackageRepository;
    public StockQuantService(
        IStockQuantRepository stockQuantRepository,
        IStockLocationRepository stockLocationRepository,
        IStockQuantPackageRepository stockQuantPackageRepository)
    {
        _stockQuantRepository = stockQuantRepository;
        _stockLocationRepository = stockLocationRepository;
        _stockQuantPackageRepository = stockQuantPackageRepository;
    }

    public virtual Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant>> ListAllAsync(Guid applicationId, StockQuantQueryModel model)
    {
        return _stockQuantRepository.ListAllAsync(applicationId, model);
    }

    public virtual Task<Pagination<GALREVAN.SWarehouse.Entities.StockQuant>> GetAllAsync(Guid applicationId, StockQuantQueryModel model)
    {
        return _stockQuantRepository.GetAllAsync(applicationId, model);
    }

    public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Business.Models.StockQuant.StockQuantCountByObjectIdModel>> CountByObjectIdAsync(Guid applicationId, List<string> objectIds)
    {
        return await _stockQuantRepository.CountByObjectIdAsync(applicationId, objectIds);
    }

    public virtual async Task<GALREVAN.SWarehouse.Entities.StockQuant> FindAsync(Guid applicationId, Guid id)
    {
        return await _stockQuantRepository.FindAsync(applicationId, id);
    }

    /// <summary>
    /// Finds a quant by object, location, package, lot and unit. The posting logic uses this lookup
    /// to choose between changing an existing quant and creating a new one.
    /// </summary>
    public virtual async Task<GALREVAN.SWarehouse.Entities.StockQuant> FindAsync(Guid applicationId, string objectId, Guid? locationId, Guid? packageId, Guid? lotId, Guid? unitId)
    {
        return await _stockQuantRepository.FindAsync(applicationId, objectId, locationId, packageId, lotId, unitId);
    }

    public virtual async Task<GALREVAN.SWarehouse.Entities.StockQuant> SaveAsync(
        Guid applicationId,
        GALREVAN.SWarehouse.Entities.StockQuant stockQuant,
        Guid actorId)
    {
        // Guid.Empty means "no package", so the batch overload skips the package step.
        return await SaveAsync(applicationId, Guid.Empty, stockQuant, actorId);
    }

    public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant>> SaveAsync(
        Guid applicationId,
        IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant> stockQuants,
        Guid actorId)
    {
        return await SaveAsync(applicationId, Guid.Empty, stockQuants, actorId);
    }

    public virtual async Task<GALREVAN.SWarehouse.Entities.StockQuant> SaveAsync(
        Guid applicationId,
        Guid stockQuantPackageId,
        GALREVAN.SWarehouse.Entities.StockQuant stockQuant,
        Guid actorId)
    {
        // Returns the first saved entity, or null if the repository returns none.
        return (await SaveAsync(applicationId, stockQuantPackageId, new GALREVAN.SWarehouse.Entities.StockQuant[] { stockQuant }, actorId)).FirstOrDefault();
    }

    public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant>> SaveAsync(
        Guid applicationId,
        Guid stockQuantPackageId,
        IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant> stockQuants,
        Guid actorId)
    {
        // When a package id is given, the package is loaded once and its id, name, company and
        // location overwrite those fields on every quant, so all quants end up in the package's
        // location.
        if (stockQuantPackageId != Guid.Empty)
        {
            var stockQuantPackage = (await _stockQuantPackageRepository.FindAsync(applicationId, stockQuantPackageId)).AutoMap<GALREVAN.SWarehouse.Entities.StockQuantPackage, StockQuantPackageResponseModel>();
            // SetStockQuantFromPackage changes the passed entities in place. ToList runs that
            // change exactly once, before validation and saving enumerate the sequence.
            stockQuants = stockQuants.Select(x => SetStockQuantFromPackage(x, stockQuantPackage)).ToList();
        }
        // All names are checked before anything is saved, so one name containing '/' throws and
        // this call persists nothing.
        foreach (var stockQuant in stockQuants)
        {
            await this.IsValidCode(applicationId, new StockQuantPatchUpdateRequestModel
            {
                Id = stockQuant.Id,
                Name = stockQuant.Name,
            });
        }
        // Saves the possibly package-stamped quants in one repository call and returns what the
        // repository returns.
        return await this._stockQuantRepository.SaveAsync(applicationId, stockQuants, actorId);
    }

    public virtual async Task<GALREVAN.SWarehouse.Entities.StockQuant> PatchUpdateAsync(
        Guid applicationId,
        StockQuantPatchUpdateRequestModel model,
        Guid actorId)
    {
        return (await PatchUpdateAsync(applicationId, new StockQuantPatchUpdateRequestModel[] { model }, actorId)).FirstOrDefault();
    }

    public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant>> PatchUpdateAsync(
        Guid applicationId,
        IEnumerable<StockQuantPatchUpdateRequestModel> models,
        Guid actorId)
    {
        // Patches are applied by the repository as given; no validation happens at this level.
        return await _stockQuantRepository.PatchUpdateAsync(applicationId, models, actorId);
    }

    public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant>> SaveQuantityStockQuant(
        Guid applicationId,
        SaveQuantityStockQuantRequestModel model,
        Guid actorId)
    {
        return await SaveQuantityStockQuant(applicationId, new SaveQuantityStockQuantRequestModel[] { model }, actorId);
    }

    public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant>> SaveQuantityStockQuant(
        Guid applicationId,
        IEnumerable<SaveQuantityStockQuantRequestModel> models,
        Guid actorId)
    {
        // Passes false, so transfers only create or raise destination stock when the source has no
        // matching quant.
        return await SaveQuantityStockQuant(applicationId, models, actorId, false);
    }

    /// <summary>
    /// Builds quantity changes per request. Without PickingId, a request is a receipt or issue
    /// against one location. With PickingId, it is a transfer from LocationSrcId to LocationDestId.
    /// Quantity must have a value wherever .Value is read. Results with quantity 0 are deleted only
    /// in the non-transfer path.
    /// </summary>
    public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant>> SaveQuantityStockQuant(
    Guid applicationId,
    IEnumerable<SaveQuantityStockQuantRequestModel> models,
    Guid actorId,
    bool isCreateStockQuantInDestLocation)
    {
        // Patch models collected for one repository call at the end; a transfer may add two
        // entries, one for the source and one for the destination.
        var listUpdateStockQuant = new List<StockQuantPatchUpdateRequestModel>();
        // Ids of quants whose quantity reaches exactly 0 in the receipt/issue path; these are
        // deleted instead of patched.
        var listDeleteStockQuant = new List<Guid>();
        foreach (var model in models)
        {
            var stockQuantPatchUpdateModel = new StockQuantPatchUpdateRequestModel();
            if (!model.PickingId.HasValue)
            {
                var isVoucherImport = true;
                // The direction is an issue only when ReferenceType contains "export" in any
                // letter case, e.g. "StockExport". A null or blank ReferenceType counts as a
                // receipt.
                if (!string.IsNullOrWhiteSpace(model.ReferenceType) && !string.IsNullOrWhiteSpace(model.ReferenceType) && model.ReferenceType.ToLower().Contains("export"))
                {
                    isVoucherImport = false;
                }

                // Receipts post to the destination location and issues to the source location, so
                // only one side changes in this path.
                var locationIdByVoucherType = isVoucherImport ? model.LocationDestId : model.LocationSrcId;
                var locationNameByVoucherType = isVoucherImport ? model.LocationDestName : model.LocationSrcName;

                // The lookup uses the chosen location. A match therefore either has that location
                // or, if the repository matches that way, no location at all.
                var stockQuant = await FindAsync(applicationId, model.ObjectId, locationIdByVoucherType, model.PackageId, model.LotId, model.UnitId);
                if (stockQuant != null)
                {
                    stockQuantPatchUpdateModel.Id = stockQuant.Id;
                    stockQuantPatchUpdateModel.Quantity = stockQuant.Quantity;

                    stockQuantPatchUpdateModel.LocationId = stockQuant.LocationId;
                    // If the stored quant has no location, it is given the voucher location and
                    // its quantity is kept as stored. Quantity is adjusted only when the locations
                    // match.
                    if (!stockQuantPatchUpdateModel.LocationId.HasValue)
                    {
                        stockQuantPatchUpdateModel.LocationId = locationIdByVoucherType;
                    }
                    else if (stockQuantPatchUpdateModel.LocationId == locationIdByVoucherType)
                    {
                        if (isVoucherImport)
                        {
                            // Receipt example: stored 10, received 4, patched to 14.
                            stockQuantPatchUpdateModel.Quantity = stockQuantPatchUpdateModel.Quantity + model.Quantity.Value;
                        }
                        else
                        {
                            // An issue larger than stock is refused only while stock is positive.
                            // For example, stored 5 and issuing 8 throws, but stored 0 and issuing
                            // 3 gives -3.
                            if (model.Quantity.Value > stockQuantPatchUpdateModel.Quantity && stockQuantPatchUpdateModel.Quantity > 0)
                            {
                                throw new ArgumentException("StockQuantExportGreaterThanStockQuantInWarehouse");
                            }
                            
                            stockQuantPatchUpdateModel.Quantity = stockQuantPatchUpdateModel.Quantity - model.Quantity.Value;
                        }
                    }

                    // Zero stock is removed rather than kept. For example, stored 5 and issuing 5
                    // queues a delete, and continue skips the IsActive flag and the patch entry.
                    if (stockQuantPatchUpdateModel.Quantity == 0)
                    {
                        listDeleteStockQuant.Add(stockQuant.Id);
                        continue;
                    }
                }
                else
                {
                    // With no existing quant, a new record is built from the request. An issue
                    // stores a negative quantity, e.g. issuing 5 creates -5; a null Quantity stays
                    // null.
                    stockQuantPatchUpdateModel.LocationId = locationIdByVoucherType;
                    stockQuantPatchUpdateModel.LocationName = locationNameByVoucherType;
                    stockQuantPatchUpdateModel.ObjectId = model.ObjectId;
                    stockQuantPatchUpdateModel.ObjectName = model.ObjectName;
                    stockQuantPatchUpdateModel.ObjectType = model.ObjectType;
                    stockQuantPatchUpdateModel.ObjectCode = model.ObjectCode;
                    stockQuantPatchUpdateModel.PackageId = model.PackageId;
                    stockQuantPatchUpdateModel.PackageName = model.PackageName;
                    stockQuantPatchUpdateModel.Quantity = isVoucherImport == false ? -model.Quantity : model.Quantity;
                    stockQuantPatchUpdateModel.UnitId = model.UnitId;
                    stockQuantPatchUpdateModel.Unit = model.Unit;
                    stockQuantPatchUpdateModel.LotId = model.LotId;
                    stockQuantPatchUpdateModel.LotName = model.LotName;
                }
            }
            else
            {
                // with no stock at the source to move, the transfer books its destination as a receipt does
                if (isCreateStockQuantInDestLocation || await FindAsync(applicationId, model.ObjectId, model.LocationSrcId, model.PackageId, model.LotId, model.UnitId) == null)
                {
                    // Destination-only posting: the source is never touched. The destination quant
                    // is created if missing, otherwise increased.
                    var stockQuant = await FindAsync(applicationId, model.ObjectId, model.LocationDestId, model.PackageId, model.LotId, model.UnitId);
                    if (stockQuant == null)
                    {
                        stockQuantPatchUpdateModel.Name = model.ObjectName;
                        stockQuantPatchUpdateModel.ObjectId = model.ObjectId;
                        stockQuantPatchUpdateModel.ObjectCode = model.ObjectCode;
                        stockQuantPatchUpdateModel.ObjectType = model.ObjectType;
                        stockQuantPatchUpdateModel.UnitId = model.UnitId;
                        stockQuantPatchUpdateModel.Unit = model.Unit;
                        stockQuantPatchUpdateModel.PackageId = model.PackageId;
                        stockQuantPatchUpdateModel.PackageName = model.PackageName;
                        stockQuantPatchUpdateModel.LotId = model.LotId;
                        stockQuantPatchUpdateModel.LotName = model.LotName;
                        stockQuantPatchUpdateModel.LocationId = model.LocationDestId;
                        stockQuantPatchUpdateModel.LocationName = model.LocationDestName;
                        stockQuantPatchUpdateModel.Quantity = model.Quantity;
                    }
                    else
                    {
                        stockQuantPatchUpdateModel.Id = stockQuant.Id;
                        // Example: destination holds 7 and the transfer moves 3, so it is patched
                        // to 10.
                        stockQuantPatchUpdateModel.Quantity = stockQuant.Quantity + model.Quantity.Value;
                    }
                }
                else
                {
                    // The source has stock, so the amount is moved out of the source and into the
                    // destination.
                    var _stockQuant = await FindAsync(applicationId, model.ObjectId, model.LocationSrcId, model.PackageId, model.LotId, model.UnitId);
                    if (_stockQuant != null)
                    {
                        // Example: source 10 and moving 4 gives 6. A source reaching 0 is patched
                        // to 0 here, not deleted.
                        stockQuantPatchUpdateModel.Quantity = _stockQuant.Quantity - model.Quantity.Value;
                        stockQuantPatchUpdateModel.Id = _stockQuant.Id;

                        var stockQuantInDestLocation = await FindAsync(applicationId, model.ObjectId, model.LocationDestId, model.PackageId, model.LotId, model.UnitId);
                        if (stockQuantInDestLocation != null)
                        {
                            // The existing destination quant is increased in a separate entry. The
                            // source model is still added after the branch, so both records are
                            // patched.
                            listUpdateStockQuant.Add(new StockQuantPatchUpdateRequestModel
                            {
                                Id = stockQuantInDestLocation.Id,
                                Quantity = stockQuantInDestLocation.Quantity + model.Quantity.Value,
                                IsActive = true,
                            });
                        }
                        else
                        {
                            // The source patch is queued now, and the variable is reused for a new
                            // destination record that is added after the branch.
                            listUpdateStockQuant.Add(stockQuantPatchUpdateModel);
                            stockQuantPatchUpdateModel = new StockQuantPatchUpdateRequestModel();
                            stockQuantPatchUpdateModel.Name = model.ObjectName;
                            stockQuantPatchUpdateModel.ObjectId = model.ObjectId;
                            stockQuantPatchUpdateModel.ObjectCode = model.ObjectCode;
                            stockQuantPatchUpdateModel.ObjectType = model.ObjectType;
                            stockQuantPatchUpdateModel.UnitId = model.UnitId;
                            stockQuantPatchUpdateModel.Unit = model.Unit;
                            stockQuantPatchUpdateModel.PackageId = model.PackageId;
                            stockQuantPatchUpdateModel.PackageName = model.PackageName;
                            stockQuantPatchUpdateModel.LotId = model.LotId;
                            stockQuantPatchUpdateModel.LotName = model.LotName;
                            stockQuantPatchUpdateModel.LocationId = model.LocationDestId;
                            stockQuantPatchUpdateModel.LocationName = model.LocationDestName;
                            stockQuantPatchUpdateModel.Quantity = model.Quantity;
                        }
                    }
                }
            }
            // Every model that reaches this point, new or updated, is marked active before being
            // queued.
            stockQuantPatchUpdateModel.IsActive = true;
            listUpdateStockQuant.Add(stockQuantPatchUpdateModel);
        }

        // Deletes run before patches and in their own repository call. A failure in the patch step
        // does not undo them here.
        if (listDeleteStockQuant.Any())
        {
            await DeleteManyAsync(applicationId, listDeleteStockQuant);
        }
        if (listUpdateStockQuant.Any())
        {
            // The returned entities are only the patched ones; deleted quants are not part of the
            // result.
            return await PatchUpdateAsync(applicationId, listUpdateStockQuant, actorId);
        }

        // Nothing to patch (empty input, or only deletions) yields an empty list, not null.
        return new List<GALREVAN.SWarehouse.Entities.StockQuant>();
    }


    public virtual Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds)
    {
        return _stockQuantRepository.DeleteManyAsync(applicationId, deleteIds);
    }

    public virtual Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockQuant>> DeleteManyByPackageAsync(Guid applicationId, Guid packageId)
    {
        // Deletes by package id in one repository call, with no per-quant checks at this level.
        return _stockQuantRepository.DeleteManyByPackageAsync(applicationId, packageId);
    }

    public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Models.Stock.StockQuant.StockQuantStatisticsDetailsModel>> GetStockQuantByObject(
        Guid applicationId,
        string objectId,
        StockQuantQueryModel queryModel)
    {
        var result = new List<GALREVAN.SWarehouse.Models.Stock.StockQuant.StockQuantStatisticsDetailsModel>();
        // This overwrites ObjectId on the caller's query model, so the caller sees the change
        // after the call.
        queryModel.ObjectId = objectId;
        var listStockQuantByObject = await this._stockQuantRepository.ListAllAsync(applicationId, queryModel);

        if (!string.IsNullOrWhiteSpace(queryModel.LocationType))
        {
            // Loads every location and filters by type in memory. Quants with no LocationId are
            // dropped by the filter that follows.
            var listStockLocation = (await _stockLocationRepository.ListAllAsync(applicationId)).Where(x => x.Type == queryModel.LocationType).ToList();
            var listStockLocationIds = listStockLocation.Select(x => x.Id).ToList();
            listStockQuantByObject = listStockQuantByObject.Where(x => x.LocationId.HasValue && listStockLocationIds.Contains(x.LocationId.Value));
        }


        // Returns null only when the repository list is null; an empty list gives an empty result.
        if (listStockQuantByObject != null)
        {
            foreach (var i in listStockQuantByObject)
            {
                // Each entity is mapped to a statistics detail model one by one, keeping the
                // repository order.
                result.Add(i.AutoMap<GALREVAN.SWarehouse.Entities.StockQuant, StockQuantStatisticsDetailsModel>());
            }
            return result;
        }
        return null;
    }

    public virtual async Task<Pagination<StockQuantStatisticsByObjectModel>> GetStockQuantOfListObject(
        Guid applicationId,
        StockQuantQueryModel model)
    {
        var result = new Pagination<StockQuantStatisticsByObjectModel>();
        var stockQuants = await this._stockQuantRepository.GetAllAsync(applicationId, model);
        // With no records, the result keeps its default paging values and its Content is left
        // unset.
        if (stockQuants != null && stockQuants.TotalRecords > 0)
        {
            // Paging values describe the quant page from the first query, not the number of object
            // groups returned.
            result.TotalRecords = stockQuants.TotalRecords;
            result.NumberOfRecords = stockQuants.NumberOfRecords;
            result.TotalPages = stockQuants.TotalPages;
            result.CurrentPage = stockQuants.CurrentPage;
            result.PageSize = stockQuants.PageSize;
            // Second pass: page 1 with size 9999, limited to the object ids seen on the requested
            // page. Example: a page of 10 quants covering 3 objects fetches every quant of those 3
            // objects, up to 9999, and yields 3 groups. The caller's model is changed by these
            // assignments.
            model.CurrentPage = 1;
            model.PageSize = 9999;
            model.ObjectIds = stockQuants.Content.Select(s => s.ObjectId).ToList();
            var stockQuantPagination = await this._stockQuantRepository.GetAllAsync(applicationId, model);
            if (stockQuantPagination != null && stockQuantPagination.TotalRecords > 0)
            {
                // Each group takes its name and code from its first quant and lists all of its
                // quants as details.
                var listStockQuantModel = stockQuantPagination.Content.ToList().GroupBy(sq => sq.ObjectId).Select(g => new StockQuantStatisticsByObjectModel()
                {
                    ObjectId = g.Key,
                    ObjectName = g.FirstOrDefault() != null ? g.FirstOrDefault().ObjectName : "",
                    ObjectCode = g.FirstOrDefault() != null ? g.FirstOrDefault().ObjectCode : "",
                    StockQuantStatisticsDetails = g.ToList()
                }).ToList();
                result.Content = listStockQuantModel;
            }
        }
        return result;
    }

    public virtual async Task<Pagination<StockQuantStatisticsByLocationModel>> GetStockQuantOfListLocation(
        Guid applicationId,
        StockQuantQueryModel model)
    {
        var result = new Pagination<StockQuantStatisticsByLocationModel>();
        var stockQuants = await this._stockQuantRepository.GetAllAsync(applicationId, model);
        if (stockQuants != null && stockQuants.TotalRecords > 0)
        {
            result.TotalRecords = stockQuants.TotalRecords;
            result.NumberOfRecords = stockQuants.NumberOfRecords;
            result.TotalPages = stockQuants.TotalPages;
            result.CurrentPage = stockQuants.CurrentPage;
            result.PageSize = stockQuants.PageSize;
            model.CurrentPage = 1;
            model.PageSize = 9999;
            // Quants without a location add no id, so the second pass only covers locations seen
            // on the page. The caller's model is again changed.
            model.LocationIds = stockQuants.Content.Where(s => s.LocationId.HasValue).Select(s => s.LocationId.Value).ToList();
            var stockQuantPagination = await this._stockQuantRepository.GetAllAsync(applicationId, model);
            if (stockQuantPagination != null && stockQuantPagination.TotalRecords > 0)
            {
                // Grouping by the nullable LocationId makes a null key form its own group if the
                // second query returns such quants.
                var listStockQuantModel = stockQuantPagination.Content.ToList().GroupBy(sq => sq.LocationId).Select(g => new StockQuantStatisticsByLocationModel()
                {
                    LocationId = g.Key,
                    LocationName = g.FirstOrDefault() != null ? g.FirstOrDefault().LocationName : "",
                    StockQuantStatisticsDetails = g.ToList()
                }).ToList();
                result.Content = listStockQuantModel;
            }
        }
        return result;
    }

    #region private func
    /// <summary>
    /// Changes the passed entity in place and returns the same instance, so the caller's objects
    /// carry the package and location values.
    /// </summary>
    private GALREVAN.SWarehouse.Entities.StockQuant SetStockQuantFromPackage(
        GALREVAN.SWarehouse.Entities.StockQuant m,
        StockQuantPackageResponseModel stockQuantPackage)
    {
        m.PackageId = stockQuantPackage.Id;
        m.PackageName = stockQuantPackage.Name;
        m.CompanyId = stockQuantPackage.CompanyId;
        m.LocationId = stockQuantPackage.LocationId;
        m.LocationName = stockQuantPackage.LocationName;
        return m;
    }

    /// <summary>
    /// Requires a non-null Name. It throws an ArgumentException whose message is the key
    /// StockQuantNameContainSlashCharacter when the name has a '/'. Id is set by the caller but not
    /// read here.
    /// </summary>
    protected virtual async Task IsValidCode(Guid applicationId, StockQuantPatchUpdateRequestModel stockQuant)
    {
        if (stockQuant.Name.Contains('/'))
        {
            throw new ArgumentException("StockQuantNameContainSlashCharacter");
        }
    }
    #endregion
}
