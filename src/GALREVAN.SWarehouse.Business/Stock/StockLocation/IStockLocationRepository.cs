using GALREVAN.Framework.Common;
using GALREVAN.Framework.Hangfire;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockLocation;

namespace GALREVAN.SWarehouse.Business.Stock.StockLocation
{
    /// <summary>
    /// FindAsync and both FindByCodeAsync overloads return nullable entities, so callers must
    /// null-check. FindByCodeAsync(applicationId, code) and FindByCodeAsync(applicationId, type,
    /// code) take only strings, so a code passed where the type belongs still compiles. Of the
    /// three PatchUpdateAsync overloads, only the last takes loopUpdateChildrenPath and
    /// refreshCache, placed before actorId. UpdateParentPathJob carries
    /// DisableMultipleQueuedItemsFilter from the framework's Hangfire namespace on the interface
    /// method. A job enqueued through this interface records this method, so the attribute has to
    /// stay here.
    /// </summary>
    public interface IStockLocationRepository
    {
        /// <summary>
        /// Interface constants are compiled into callers as literals, so a changed value only
        /// reaches other assemblies once they are rebuilt.
        /// </summary>
        public const string Message_NotFound = "StockLocationNotFound";
        public const string Message_CodeExist = "StockLocationCodeExist";
        public const string Message_CodeContainSpecialCharacter = "StockLocationCodeContainSpecialCharacter";
        public const string Message_CodeContainSlashCharacter = "StockLocationCodeContainSlashCharacter";
        public const string Message_ContainsChildren = "StockLocationContainsChildren";

        /// <summary>
        /// List All
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> ListAllAsync(Guid applicationId);

        /// <summary>
        /// Lấy danh sách stock location
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Pagination<Entities.StockLocation>> GetAllAsync(
            Guid applicationId,
            StockLocationQueryModel model);

        /// <summary>
        /// Find stock location by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Entities.StockLocation?> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Find by code
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<Entities.StockLocation?> FindByCodeAsync(Guid applicationId, string code);

        /// <summary>
        /// Find by Code and type
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="type"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<Entities.StockLocation?> FindByCodeAsync(Guid applicationId, string type, string code);

        /// <summary>
        /// Find by parent id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="parentId"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> FindByParentId(Guid applicationId, Guid parentId, string code);

        /// <summary>
        /// Get all descendents
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="parentId"></param>
        /// <param name="includeCurrent"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> GetDescendents(Guid applicationId, Guid parentId, bool includeCurrent);


        /// <summary>
        /// List by parent
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> ListByParentAsync(Guid applicationId, Guid parentId);


        /// <summary>
        /// Save
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockLocation> SaveAsync(Guid applicationId, Entities.StockLocation model, Guid actorId);
        /// <summary>
        /// Save 
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="stockLocations"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> SaveAsync(Guid applicationId, IEnumerable<Entities.StockLocation> stockLocations, Guid actorId);

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="patchRequestModel"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockLocation> PatchUpdateAsync(Guid applicationId, StockLocationPatchUpdateRequest patchRequestModel,
            Guid actorId);
        
        /// <summary>
        /// Update
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="patchRequestModels"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockLocationPatchUpdateRequest> patchRequestModels,
            Guid actorId);
        
        /// <summary>
        /// Update
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="patchRequestModels"></param>
        /// <param name="actorId"></param>
        /// <param name="loopUpdateChildrenPath"></param>
        /// <param name="refreshCache"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockLocationPatchUpdateRequest> patchRequestModels,
            bool loopUpdateChildrenPath, bool refreshCache,
            Guid actorId);

        /// <summary>
        /// Update parent path job
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="current"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        [DisableMultipleQueuedItemsFilter]
        Task UpdateParentPathJob(Guid applicationId, Entities.StockLocation current, Guid actorId);

        /// <summary>
        /// Update children complete path
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="current"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task UpdateChildrenCompletePath(Guid applicationId, Entities.StockLocation current, Guid actorId);

        /// <summary>
        /// Delete by id list
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
