/*
 * Declares storage for stock locations that form a parent-child tree with stored paths. Besides
 * lookups by id, by code, by type plus code and by parent, it returns descendants, saves locations
 * singly or in bulk, and patches them with optional control over recomputing child paths and
 * refreshing a cache. Separate methods update the parent path and the children's complete paths,
 * and delete takes a batch of ids. The message constants are keys for a missing location, a
 * duplicate code, disallowed characters in a code, and a location that still has children.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    public interface IStockLocationRepository
    {
        public const string Message_NotFound = "StockLocationNotFound";
        public const string Message_CodeExist = "StockLocationCodeExist";
        public const string Message_CodeContainSpecialCharacter = "StockLocationCodeContainSpecialCharacter";
        public const string Message_CodeContainSlashCharacter = "StockLocationCodeContainSlashCharacter";
        public const string Message_ContainsChildren = "StockLocationContainsChildren";

        Task<IEnumerable<StockLocation>> ListAllAsync(Guid applicationId);
        Task<Pagination<StockLocation>> GetAllAsync(Guid applicationId, StockLocationQueryModel model);
        Task<StockLocation> FindAsync(Guid applicationId, Guid id);
        Task<StockLocation> FindByCodeAsync(Guid applicationId, string code);
        /// <summary>
        /// Takes a type before the code, mirroring IsCodeAvailable(applicationId, type, code) on
        /// the service.
        /// </summary>
        Task<StockLocation> FindByCodeAsync(Guid applicationId, string type, string code);
        Task<IEnumerable<StockLocation>> FindByParentId(Guid applicationId, Guid parentId, string code);
        /// <summary>
        /// includeCurrent decides whether the location named by parentId is itself part of the
        /// returned set.
        /// </summary>
        Task<IEnumerable<StockLocation>> GetDescendents(Guid applicationId, Guid parentId, bool includeCurrent);
        Task<IEnumerable<StockLocation>> ListByParentAsync(Guid applicationId, Guid parentId);
        Task<StockLocation> SaveAsync(Guid applicationId, StockLocation model, Guid actorId);
        Task<IEnumerable<StockLocation>> SaveAsync(Guid applicationId, IEnumerable<StockLocation> stockLocations, Guid actorId);
        Task<StockLocation> PatchUpdateAsync(Guid applicationId, StockLocationPatchUpdateRequest patchRequestModel, Guid actorId);
        Task<IEnumerable<StockLocation>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockLocationPatchUpdateRequest> patchRequestModels, Guid actorId);
        /// <summary>
        /// Widest patch overload: loopUpdateChildrenPath and refreshCache let a caller choose
        /// whether descendant paths are recomputed and the cache refreshed, while the shorter
        /// overloads leave that choice to the implementation.
        /// </summary>
        Task<IEnumerable<StockLocation>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockLocationPatchUpdateRequest> patchRequestModels, bool loopUpdateChildrenPath, bool refreshCache, Guid actorId);
        /// <summary>
        /// Carries the framework's Hangfire job filter attribute, which only matters when this
        /// method runs as a Hangfire job rather than through a direct call.
        /// </summary>
        [GALREVAN.Framework.Hangfire.DisableMultipleQueuedItemsFilter]
        Task UpdateParentPathJob(Guid applicationId, StockLocation current, Guid actorId);
        /// <summary>
        /// Acts on the complete paths of current's children; it takes the same arguments as
        /// UpdateParentPathJob but carries no job filter attribute.
        /// </summary>
        Task UpdateChildrenCompletePath(Guid applicationId, StockLocation current, Guid actorId);
        Task<IEnumerable<StockLocation>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
