/*
 * Validates stock location writes and passes all other stock location operations to a repository,
 * scoped by an application id. Reads, listing, parent lookups and deletes go straight through.
 * Save and patch first run each item's non-null code through IsValidCode, which rejects any
 * non-alphanumeric character and any code already held by a different location. Only then is the
 * whole batch handed to the repository. Single-item overloads wrap their argument in a one-element
 * array and return the first result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using GALREVAN.SWarehouse.Business.Interfaces;

namespace GALREVAN.SWarehouse.Business.Implementations
{
    public class StockLocationService : IStockLocationService
    {
        private IStockLocationRepository _stockLocationRepository;
        public StockLocationService(IStockLocationRepository stockLocationRepository)
        {
            _stockLocationRepository = stockLocationRepository;
        }

        public virtual async Task<StockLocation> FindAsync(Guid applicationId, Guid Id)
        {
            return await _stockLocationRepository.FindAsync(applicationId, Id);
        }

        public virtual async Task<StockLocation> FindByCodeAsync(Guid applicationId, string code)
        {
            return await _stockLocationRepository.FindByCodeAsync(applicationId, code);
        }

        public virtual async Task<Pagination<StockLocation>> GetAllAsync(Guid applicationId, StockLocationQueryModel model)
        {
            return await _stockLocationRepository.GetAllAsync(applicationId, model);
        }

        public virtual async Task<StockLocation> SaveAsync(Guid applicationId, StockLocation stockLocation, Guid actorId)
        {
            // Returns null if the repository hands back an empty sequence, since only
            // FirstOrDefault of the result is taken.
            return (await SaveAsync(applicationId, new[] { stockLocation }, actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<StockLocation>> SaveAsync(Guid applicationId, IEnumerable<StockLocation> stockLocations, Guid actorId)
        {
            // Every item is checked before anything is saved, so one invalid code throws
            // ArgumentException and none of the batch reaches the repository; items with a null
            // Code skip validation.
            foreach (var item in stockLocations)
            {
                // The entity is mapped to a patch request carrying only Id and Code so saves and
                // patches share the same validation.
                if (item.Code != null) await IsValidCode(applicationId, new StockLocationPatchUpdateRequest { Id = item.Id, Code = item.Code });
            }
            return await _stockLocationRepository.SaveAsync(applicationId, stockLocations, actorId);
        }

        public virtual async Task<StockLocation> PatchUpdateAsync(Guid applicationId, StockLocationPatchUpdateRequest model, Guid actorId)
        {
            return (await PatchUpdateAsync(applicationId, new[] { model }, actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<StockLocation>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockLocationPatchUpdateRequest> models, Guid actorId)
        {
            foreach (var item in models)
            {
                if (item.Code != null) await IsValidCode(applicationId, item);
            }
            return await _stockLocationRepository.PatchUpdateAsync(applicationId, models, actorId);
        }

        /// <summary>
        /// A code is available when no location holds it, or when its holder is the location being
        /// edited. For example, if code A1 is held by location X, id X gives true, id Y gives
        /// false, and null or Guid.Empty gives false so a new location cannot reuse it.
        /// </summary>
        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? id)
        {
            var stockLocation = await _stockLocationRepository.FindByCodeAsync(applicationId, code);
            if (stockLocation == null) return true;

            if (id == null || id == Guid.Empty) return false;

            return stockLocation.Id == id;
        }

        /// <summary>
        /// Any existing match on type and code makes the code unavailable, with no exemption for
        /// the caller's own record.
        /// </summary>
        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string type, string code)
        {
            var stockLocation = await _stockLocationRepository.FindByCodeAsync(applicationId, type, code);
            if (stockLocation == null) return true;
            else return false;
        }

        public Task<IEnumerable<StockLocation>> FindByParentId(Guid applicationId, Guid parentId, string code)
        {
            return _stockLocationRepository.FindByParentId(applicationId, parentId, code);
        }

        public virtual async Task<IEnumerable<StockLocation>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            var result = await _stockLocationRepository.DeleteManyAsync(applicationId, deleteIds);
            return result;
        }

        protected virtual async Task IsValidCode(Guid applicationId, StockLocationPatchUpdateRequest stockLocation)
        {
            if (stockLocation.Code.Any(c => !char.IsLetterOrDigit(c)))
            {
                throw new ArgumentException("StockLocationCodeContainSpecialCharacter");
            }
            if (stockLocation.Code.Contains('/'))
            {
                throw new ArgumentException("StockLocationCodeContainSlashCharacter");
            }
            // Passing the request's Id lets a location keep its own code without being reported as
            // a duplicate.
            if (!(await IsCodeAvailable(applicationId, stockLocation.Code, stockLocation.Id)))
            {
                throw new ArgumentException("StockLocationCodeExist");
            }
        }
    }
}
