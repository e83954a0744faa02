/*
 * Stores and reads mappings between a warehouse, branches and accounting warehouses in the
 * WarehouseMapBranches set of the database context. Reads filter by application id. Saving
 * replaces a warehouse's whole mapping set in one commit and then reads it back. The warehouse's
 * own id, code and name come from the warehouse repository, not from the input rows.
 * MapStoreWarehouse uses the stored rows to turn an accounting warehouse code seen at a branch
 * into the matching warehouse code.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.SWarehouse.Business.WarehouseMapBranch.Models;
using GALREVAN.SWarehouse.Business.Warehouses;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.WarehouseMapBranch
{
    public class WarehouseMapBranchService : IWarehouseMapBranchService
    {
        private const string CachePrefix = "WarehouseMapBranch-";
        private readonly WarehouseDbContext _dataContext;
        private readonly IWarehouseRepository _warehouseRepository;

        public WarehouseMapBranchService(
            WarehouseDbContext dataContext,
            IWarehouseRepository warehouseRepository)
        {
            this._dataContext = dataContext;
            this._warehouseRepository = warehouseRepository;
        }

        public async Task<Pagination<Entities.OldWarehouses.WarehouseMapBranch>> GetAllAsync(Guid applicationId,
          WarehouseMapBranchQueryModel queryModel)
        {
            // Defaults of 900 rows and page 1 are written back into the caller's query model, so
            // the Value reads at the end cannot fail.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize : 900;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
            var data = _dataContext.WarehouseMapBranches
                .Where(q => q.ApplicationId == applicationId);
            if (queryModel.WarehouseId.HasValue)
            {
                data = data.Where(q => q.WarehouseId == queryModel.WarehouseId);
            }
            var strSort = string.Empty;
            // A blank sort or "-LastModifiedOnDate" gets a fixed order, branch code descending
            // then accounting warehouse name, and an empty sort string is passed on. Any other
            // sort string goes to GetPagedAsync as is.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
               data = data.OrderByDescending(x => x.BranchCode).ThenBy(x => x.WarehouseAccountingName);
            }
            else
            {
                strSort = queryModel.Sort;
            }
            return await data.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, strSort);
        }

        public async Task<IEnumerable<Entities.OldWarehouses.WarehouseMapBranch>> GetListMappingByWarehouseAsync(Guid applicationId, Guid warehouseId)
        {
            return await _dataContext.WarehouseMapBranches
                .Where(q => q.ApplicationId == applicationId && q.WarehouseId == warehouseId)
                .ToListAsync();
        }

        public async Task<IEnumerable<Entities.OldWarehouses.WarehouseMapBranch>> SaveAsync(Guid applicationId, Guid warehouseId, IEnumerable<WarehouseMapBranchModel> warehouseMapBranches, Guid actorId)
        {
            var warehouse = await _warehouseRepository.FindAsync(applicationId, warehouseId);
            if (warehouse == null)
            {
                throw new NullReferenceException("WarehouseNotExist");
            }

            // Every existing mapping for this warehouse id is marked for removal, so the input
            // list becomes the complete new set. An empty list leaves the warehouse with no
            // mappings.
            _dataContext.WarehouseMapBranches.RemoveRange(_dataContext.WarehouseMapBranches.Where(x => x.WarehouseId == warehouseId));

            // The projection is lazy and is enumerated by AddRangeAsync. Input rows are not
            // deduplicated.
            var mappingDatas = warehouseMapBranches.Select(x => new Entities.OldWarehouses.WarehouseMapBranch()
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
                LastModifiedOnDate = DateTime.Now
            });

            await _dataContext.WarehouseMapBranches.AddRangeAsync(mappingDatas);
            // Removals and inserts are written together by this one call, then the stored rows are
            // read back.
            await _dataContext.SaveChangesAsync();
            return await this.GetListMappingByWarehouseAsync(applicationId, warehouseId);
        }

        public async Task<string> MapStoreWarehouse(Guid applicationId, string warehouseCode, string branchCode)
        {
            // Starting from the given code makes an unmapped pair return the input unchanged. With
            // a row for branch "B1", accounting code "A01" and warehouse code "W01", ("A01", "B1")
            // returns "W01" but ("A02", "B1") returns "A02". With several matching rows, whichever
            // the query returns first wins.
            string retVal = warehouseCode;
            var data = await _dataContext.WarehouseMapBranches
                .Where(q => q.ApplicationId == applicationId && q.BranchCode == branchCode && q.WarehouseAccountingCode == warehouseCode)
                .FirstOrDefaultAsync();
            if (data != null)
            {
                retVal = data.WarehouseCode;
            }
            return retVal;
        }
    }
}
