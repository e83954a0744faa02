/*
 * Wraps a stock-location repository: lookups, paging, parent lookups and deletes pass straight
 * through, while saves and patch updates first check each item's code. The single-item Save and
 * PatchUpdate overloads wrap their argument in a one-element collection and call the batch
 * overloads, so validation lives in one place. Validation throws ArgumentException carrying a
 * message key. All items are checked before the repository write starts, so one bad code stops the
 * whole batch.
 */
namespace GALREVAN.SWarehouse.Business.Stock.StockLocation
{
    #region using

    using global::GALREVAN.SWarehouse.Models.Stock.StockLocation;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using StockLocationEntity = global::GALREVAN.SWarehouse.Entities.StockLocation;

    #endregion using

    public class StockLocationService : IStockLocationService
    {
        #region constructors and destructor

        /// <summary>
        /// Assigned only in the constructor and used by every method to reach storage.
        /// </summary>
        private IStockLocationRepository _stockLocationRepository;

        public StockLocationService(IStockLocationRepository stockLocationRepository)
        {
            this._stockLocationRepository = stockLocationRepository;
        }

        #endregion constructors and destructor

        #region methods

        public virtual async Task<StockLocationEntity> FindAsync(Guid applicationId, Guid Id)
        {
            return await _stockLocationRepository.FindAsync(applicationId, Id);
        }

        public virtual async Task<StockLocationEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            return await _stockLocationRepository.FindByCodeAsync(applicationId, code);
        }

        public virtual async Task<Framework.Common.Pagination<StockLocationEntity>> GetAllAsync(Guid applicationId, StockLocationQueryModel model)
        {
            return await _stockLocationRepository.GetAllAsync(applicationId, model);
        }

        public virtual async Task<StockLocationEntity> SaveAsync(Guid applicationId, StockLocationEntity stockLocation, Guid actorId)
        {
            // The batch overload does the work. FirstOrDefault yields null if the repository
            // returns an empty sequence.
            return (await SaveAsync(applicationId, [stockLocation], actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<StockLocationEntity>> SaveAsync(Guid applicationId, IEnumerable<StockLocationEntity> stockLocations, Guid actorId)
        {
            foreach (StockLocationEntity entity in stockLocations)
            {
                // Only entities with a non-null Code are checked. The entity's Id and Code are
                // copied into a patch request so saves and patches share IsValidCode.
                if (entity.Code != null) await IsValidCode(applicationId, new StockLocationPatchUpdateRequest() { Id = entity.Id, Code = entity.Code });
            }
            return await _stockLocationRepository.SaveAsync(applicationId, stockLocations, actorId);
        }

        public virtual async Task<StockLocationEntity> PatchUpdateAsync(Guid applicationId, StockLocationPatchUpdateRequest model, Guid actorId)
        {
            return (await PatchUpdateAsync(applicationId, [model], actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<StockLocationEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockLocationPatchUpdateRequest> models, Guid actorId)
        {
            foreach (StockLocationPatchUpdateRequest request in models)
            {
                // Requests whose Code is null skip validation entirely and go to the repository
                // unchecked.
                if (request.Code != null) await IsValidCode(applicationId, request);
            }
            return await _stockLocationRepository.PatchUpdateAsync(applicationId, models, actorId);
        }

        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? id)
        {
            // Example: code "A1" belongs to record X. Checking with id X returns true, so a record
            // may keep its own code. Checking with id Y, null or Guid.Empty returns false.
            StockLocationEntity stockLocation = await _stockLocationRepository.FindByCodeAsync(applicationId, code);
            if (stockLocation == null) return true;
            if (id == null || id == Guid.Empty) return false;
            return stockLocation.Id == id;
        }

        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, string type, string code)
        {
            // This overload looks up by type and code and has no id exemption: any existing match
            // counts as taken, even the record being edited.
            StockLocationEntity stockLocation = await _stockLocationRepository.FindByCodeAsync(applicationId, type, code);
            if (stockLocation == null)
                return true;
            return false;
        }

        /// <summary>
        /// Unlike its neighbours this method is not virtual and returns the repository's task
        /// without awaiting it.
        /// </summary>
        public Task<IEnumerable<StockLocationEntity>> FindByParentId(Guid applicationId, Guid parentId, string code)
        {
            return _stockLocationRepository.FindByParentId(applicationId, parentId, code);
        }

        public virtual async Task<IEnumerable<StockLocationEntity>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _stockLocationRepository.DeleteManyAsync(applicationId, deleteIds);
        }

        protected virtual async Task IsValidCode(Guid applicationId, StockLocationPatchUpdateRequest stockLocation)
        {

            // Char.IsLetterOrDigit also accepts non-ASCII letters and digits. An empty code
            // contains no characters and passes this check.
            if (stockLocation.Code.Any(c => !char.IsLetterOrDigit(c)))
            {
                throw new ArgumentException("StockLocationCodeContainSpecialCharacter");
            }

            if (stockLocation.Code.Contains('/'))
            {
                throw new ArgumentException("StockLocationCodeContainSlashCharacter");
            }

            // The uniqueness check runs last, so the repository is queried only after the format
            // checks pass. It passes the request's Id so that an item keeping its own code is not
            // rejected.
            if (!(await IsCodeAvailable(applicationId, stockLocation.Code, stockLocation.Id)))
            {
                throw new ArgumentException("StockLocationCodeExist");
            }
        }

        #endregion methods
    }
}
