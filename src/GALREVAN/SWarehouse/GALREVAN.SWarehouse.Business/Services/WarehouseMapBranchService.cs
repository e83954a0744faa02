/*
 * Stores and queries the links between a warehouse and pairs of a branch and an accounting
 * warehouse, working directly on the EF Core context. The warehouse repository is used only to
 * confirm the warehouse exists and to read its code and name. Saving replaces a warehouse's whole
 * mapping set in one SaveChangesAsync call and returns the rows read back from the database.
 * MapStoreWarehouse reads the same table the other way, turning an accounting warehouse code plus
 * a branch code into the internal warehouse code.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.SWarehouse.Business.Models;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Models;
using GALREVAN.SWarehouse.Business.Interfaces;

namespace GALREVAN.SWarehouse.Business.Services
{
    public class WarehouseMapBranchService : IWarehouseMapBranchService
    {
        private const string CachePrefix = "WarehouseMapBranch-";

        private readonly WarehouseDbContext _dataContext;
        private readonly IWarehouseRepository _warehouseRepository;

        public WarehouseMapBranchService(WarehouseDbContext dataContext, IWarehouseRepository warehouseRepository)
        {
            _dataContext = dataContext;
            _warehouseRepository = warehouseRepository;
        }

        public async Task<Pagination<WarehouseMapBranch>> GetAllAsync(Guid applicationId, WarehouseMapBranchQueryModel queryModel)
        {
            // Defaults are 900 rows on page 1, written back into the caller's query model.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 900;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;

            var tempQuery = _dataContext.WarehouseMapBranches.Where(q => q.ApplicationId == applicationId);
            if (queryModel.WarehouseId.HasValue)
            {
                tempQuery = tempQuery.Where(q => q.WarehouseId == queryModel.WarehouseId);
            }
            string sortModel = string.Empty;
            // An empty sort or exactly '-LastModifiedOnDate' gets a fixed order, branch code
            // descending then accounting warehouse name ascending, and an empty sort string goes
            // to GetPagedAsync. Any other sort string is passed on, with no order applied here.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                tempQuery = tempQuery.OrderByDescending(x => x.BranchCode).ThenBy(x => x.WarehouseAccountingName);
            }
            else
            {
                sortModel = queryModel.Sort;
            }
            return await tempQuery.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortModel);
        }

        public async Task<IEnumerable<WarehouseMapBranch>> GetListMappingByWarehouseAsync(Guid applicationId, Guid warehouseId)
        {
            return await _dataContext.WarehouseMapBranches.Where(q => q.ApplicationId == applicationId && q.WarehouseId == warehouseId).ToListAsync();
        }

        public async Task<IEnumerable<WarehouseMapBranch>> SaveAsync(Guid applicationId, Guid warehouseId, IEnumerable<WarehouseMapBranchModel> warehouseMapBranches, Guid actorId)
        {
            var warehouse = await _warehouseRepository.FindAsync(applicationId, warehouseId);
            if (warehouse == null)
            {
                // A missing warehouse stops the save before any existing mapping is touched.
                throw new NullReferenceException("WarehouseNotExist");
            }
            // Old rows are only marked for deletion here, with a filter on WarehouseId alone. The
            // removal and the inserts below are committed together by the single SaveChangesAsync,
            // so a failure there leaves the previous mapping set in place.
            _dataContext.WarehouseMapBranches.RemoveRange(_dataContext.WarehouseMapBranches.Where(x => x.WarehouseId == warehouseId));
            // Warehouse code and name are copied from the stored warehouse at save time. The
            // Select is lazy and is enumerated by AddRangeAsync. Input entries are not
            // de-duplicated, so a repeated branch and accounting pair becomes repeated rows.
            var items = warehouseMapBranches.Select(x => new WarehouseMapBranch()
            {
                WarehouseId = warehouse.WarehouseId,
                WarehouseCode = warehouse.Code,
                WarehouseName = warehouse.Name,
                WarehouseAccountingId = x.WarehouseAccountingId,
                WarehouseAccountingCode = x.WarehouseAccountingCode,
                WarehouseAccountingName = x.WarehouseAccountingName,
                BranchId = x.BranchId,
                BranchCode = x.BranchCode,
                BranchName = x.BranchName,
                ApplicationId = applicationId,
                CreatedByUserId = actorId,
                CreatedOnDate = DateTime.Now,
                LastModifiedByUserId = actorId,
                LastModifiedOnDate = DateTime.Now,
            });

            await _dataContext.WarehouseMapBranches.AddRangeAsync(items);
            await _dataContext.SaveChangesAsync();
            // Reads back from the database instead of returning the built items, so the caller
            // gets the rows as stored.
            return await GetListMappingByWarehouseAsync(applicationId, warehouseId);
        }

        /// <summary>
        /// Example: with a row whose BranchCode is 'B1', WarehouseAccountingCode is 'K01' and
        /// WarehouseCode is 'WH1', the call ('K01', 'B1') returns 'WH1'. With no match, the input
        /// code 'K01' comes back unchanged. If several rows match, FirstOrDefaultAsync has no
        /// ordering and returns any one of them.
        /// </summary>
        public async Task<string> MapStoreWarehouse(Guid applicationId, string warehouseCode, string branchCode)
        {
            var result = warehouseCode;
            var warehouse = await _dataContext.WarehouseMapBranches.Where(q => q.ApplicationId == applicationId
                                                                                            && q.BranchCode == branchCode
                                                                                            && q.WarehouseAccountingCode == warehouseCode).FirstOrDefaultAsync();
            if (warehouse != null)
            {
                result = warehouse.WarehouseCode;
            }
            return result;
        }

    }
}
