/*
 * Coordinates warehouse operations on top of the warehouse and stock location repositories. Reads,
 * deletes and code lookups pass straight to the warehouse repository. Creating a warehouse also
 * builds a view location and an internal location for it, stores their Ids on the warehouse, saves
 * the warehouse and then both locations. Updating saves the warehouse and, when it has a view
 * location, queues a background job that refreshes location paths.
 */
using Hangfire;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Stock.StockLocation;
using GALREVAN.SWarehouse.Business.Stock.StockWarehouse.Models;
using GALREVAN.SWarehouse.Business.Utils;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockWarehouse
{
    public class StockWarehouseService : IStockWarehouseService
    {
        public IStockWarehouseRepository _stockWarehouseRepository;
        public IStockLocationRepository _stockLocationRepository;

        public StockWarehouseService(IStockWarehouseRepository stockWarehouseRepository, IStockLocationRepository stockLocationRepository)
        {
            this._stockWarehouseRepository = stockWarehouseRepository;
            this._stockLocationRepository = stockLocationRepository;
        }

        public virtual async Task<Pagination<Entities.StockWarehouse>> GetFilterAsync(Guid applicationId, StockWarehouseQueryModel model)
        {
            return await _stockWarehouseRepository.GetAllAsync(applicationId, model);
        }
        public virtual async Task<Entities.StockWarehouse> FindAsync(Guid applicationId, Guid id)
        {
            return await _stockWarehouseRepository.FindAsync(applicationId, id);
        }

        public virtual async Task<Entities.StockWarehouse> FindByCodeAsync(Guid applicationId, string code)
        {
            return await _stockWarehouseRepository.FindByCodeAsync(applicationId, code);
        }

        public virtual async Task<Entities.StockWarehouse> CreateAsync(Guid applicationId, Entities.StockWarehouse stockWarehouse, Guid actorId)
        {
            // The Id is set before the default locations are built, since they are created from
            // this warehouse object.
            if (stockWarehouse.Id == Guid.Empty) stockWarehouse.Id = Guid.NewGuid();

            //Create default StockLocation
            var viewLocation = StockLocationUtils.CreateDefaultStockLocation(applicationId, stockWarehouse, StockLocationUsage.View);
            // The internal location receives the view location's Id, placing it under the view
            // location.
            var internalLocation = StockLocationUtils.CreateDefaultStockLocation(applicationId, stockWarehouse, StockLocationUsage.Internal, viewLocation.Id);

            //=> Update Id to use when updating
            stockWarehouse.ViewLocationId = viewLocation.Id;
            stockWarehouse.LotStockId = internalLocation.Id;

            var saveData = await _stockWarehouseRepository.SaveAsync(applicationId, stockWarehouse, actorId);

            //Auto create default StockLocation
            await _stockLocationRepository.SaveAsync(applicationId, new List<Entities.StockLocation> { viewLocation, internalLocation }, actorId);

            return saveData;
        }

        public virtual async Task<Entities.StockWarehouse> UpdateAsync(Guid applicationId, Entities.StockWarehouse stockWarehouse, Guid actorId)
        {
            //update main data
            var saveData = await _stockWarehouseRepository.SaveAsync(applicationId, stockWarehouse, actorId);

            if (saveData.ViewLocationId.HasValue)
            {
                //Scheduled background job: Entire child locations path should be updated also
                var viewLocation = StockLocationUtils.CreateDefaultStockLocation(applicationId, saveData, StockLocationUsage.View);
                if (viewLocation != null)
                {
                    // Hangfire records this call with its arguments and runs it later on a
                    // background worker, so UpdateAsync returns before the paths are updated.
                    BackgroundJob.Enqueue(() => _stockLocationRepository.UpdateParentPathJob(applicationId, viewLocation, actorId));
                }
            }

            return saveData;
        }

        public virtual async Task<Entities.StockWarehouse> DeleteAsync(Guid applicationId, Guid id)
        {
            return await _stockWarehouseRepository.DeleteAsync(applicationId, id);
        }

        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _stockWarehouseRepository.DeleteManyAsync(applicationId, deleteIds);
        }

        /// <summary>
        /// True when no record uses the code. An empty Guid means a new record, so a used code
        /// gives false. Otherwise the code counts as free only if its owner has the given id.
        /// Example: "WH01" owned by X gives true for X, and false for Y, Guid.Empty or null.
        /// </summary>
        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? id)
        {
            var result = await _stockWarehouseRepository.FindByCodeAsync(applicationId, code);
            if (result == null) return true;
            if (id != null && id == Guid.Empty) return false;
            return result.Id == id;
        }
    }
}
