using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockLocation;

namespace GALREVAN.SWarehouse.Business.Stock.StockLocation
{
    /// <summary>
    /// FindAsync and FindByCodeAsync return nullable entities. IsCodeAvailable(applicationId, code,
    /// id) and IsCodeAvailable(applicationId, type, code) both take strings in second place. A
    /// three-argument call with a string last binds to the type-and-code overload, and a null last
    /// argument does not compile because it fits both. PatchUpdateAsync exposes only the two
    /// overloads without the children-path and cache flags. Descendant lookup and path-update jobs
    /// are declared only on IStockLocationRepository.
    /// </summary>
    public interface IStockLocationService
    {
        /// <summary>
        /// Find stock location by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<Entities.StockLocation?> FindAsync(Guid applicationId, Guid Id);
        
        /// <summary>
        /// Find by code
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<Entities.StockLocation?> FindByCodeAsync(Guid applicationId, string code);

        /// <summary>
        /// Get all StockLocation có phân trang
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Pagination<Entities.StockLocation>> GetAllAsync(Guid applicationId, StockLocationQueryModel model);

        /// <summary>
        /// Check code existed or not
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="code"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? id);
        
        /// <summary>
        /// Check code availables
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="type"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<bool> IsCodeAvailable(Guid applicationId, string type, string code);

        /// <summary>
        /// Find by parent id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="parentId"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> FindByParentId(Guid applicationId, Guid parentId, string code);

        /// <summary>
        /// Save StockLocation
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockLocation> SaveAsync(Guid applicationId, Entities.StockLocation model, Guid actorId);
        /// <summary>
        /// Save list 
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="models"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> SaveAsync(Guid applicationId, IEnumerable<Entities.StockLocation> models, Guid actorId);

        /// <summary>
        /// Update thông tin StockLocation
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="patchRequestModel"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<Entities.StockLocation> PatchUpdateAsync(Guid applicationId, StockLocationPatchUpdateRequest patchRequestModel, 
            Guid actorId);
        
        /// <summary>
        /// Update thông tin StockLocation
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="patchRequestModels"></param>
        /// <param name="actorId"></param>
        /// <returns>List after update</returns>
        Task<IEnumerable<Entities.StockLocation>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockLocationPatchUpdateRequest> patchRequestModels, 
            Guid actorId);

        /// <summary>
        /// Delete by id list
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.StockLocation>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
