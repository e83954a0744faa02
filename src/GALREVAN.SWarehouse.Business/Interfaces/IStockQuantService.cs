/*
 * Declares the stock quant service contract, working directly on StockQuant entities rather than
 * view models. It covers listing and paging, counts per object id, and lookups by id or by object,
 * location, package, lot and unit together. It also covers saves and patches, quantity updates
 * through SaveQuantityStockQuant, deletes by id or by package, and statistics grouped by object or
 * location. The save methods come in single and batch forms, each with and without a
 * stockQuantPackageId.
 */
namespace GALREVAN.SWarehouse.Business.Interfaces
{
    using GALREVAN.Framework.Common;
    using GALREVAN.SWarehouse.Business.Models.StockQuant;
    using GALREVAN.SWarehouse.Entities;
    using GALREVAN.SWarehouse.Models;
    using GALREVAN.SWarehouse.Models.Stock;

    public interface IStockQuantService
    {
        Task<IEnumerable<StockQuant>> ListAllAsync(Guid applicationId, StockQuantQueryModel model);
        Task<Pagination<StockQuant>> GetAllAsync(Guid applicationId, StockQuantQueryModel model);
        Task<IEnumerable<StockQuantCountByObjectIdModel>> CountByObjectIdAsync(Guid applicationId, List<string> objectIds);
        Task<StockQuant> FindAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Every key part except objectId is nullable, so callers may pass null for location,
        /// package, lot or unit. The objectId is a string, unlike the Guid ids elsewhere.
        /// </summary>
        Task<StockQuant> FindAsync(Guid applicationId, string objectId, Guid? locationId, Guid? packageId, Guid? lotId, Guid? unitId);
        Task<StockQuant> SaveAsync(Guid applicationId, StockQuant stockQuant, Guid actorId);
        Task<IEnumerable<StockQuant>> SaveAsync(Guid applicationId, IEnumerable<StockQuant> stockQuants, Guid actorId);
        Task<StockQuant> PatchUpdateAsync(Guid applicationId, StockQuantPatchUpdateRequestModel model, Guid actorId);
        Task<IEnumerable<StockQuant>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockQuantPatchUpdateRequestModel> models, Guid actorId);
        Task<IEnumerable<StockQuant>> SaveQuantityStockQuant(Guid applicationId, SaveQuantityStockQuantRequestModel model, Guid actorId);
        Task<IEnumerable<StockQuant>> SaveQuantityStockQuant(Guid applicationId, IEnumerable<SaveQuantityStockQuantRequestModel> models, Guid actorId);
        /// <summary>
        /// Only this overload exposes isCreateStockQuantInDestLocation; the shorter two leave it
        /// out.
        /// </summary>
        Task<IEnumerable<StockQuant>> SaveQuantityStockQuant(Guid applicationId, IEnumerable<SaveQuantityStockQuantRequestModel> models, Guid actorId, bool isCreateStockQuantInDestLocation);
        Task<IEnumerable<StockQuant>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds);
        Task<IEnumerable<StockQuant>> DeleteManyByPackageAsync(Guid applicationId, Guid packageId);
        /// <summary>
        /// This method takes the object id separately from the query model and returns an unpaged
        /// collection. The by-object and by-location list variants below return Pagination pages
        /// instead.
        /// </summary>
        Task<IEnumerable<StockQuantStatisticsDetailsModel>> GetStockQuantByObject(Guid applicationId, string objectId, StockQuantQueryModel model);
        Task<Pagination<StockQuantStatisticsByObjectModel>> GetStockQuantOfListObject(Guid applicationId, StockQuantQueryModel model);
        Task<Pagination<StockQuantStatisticsByLocationModel>> GetStockQuantOfListLocation(Guid applicationId, StockQuantQueryModel model);
        Task<StockQuant> SaveAsync(Guid applicationId, Guid stockQuantPackageId, StockQuant stockQuant, Guid actorId);
        Task<IEnumerable<StockQuant>> SaveAsync(Guid applicationId, Guid stockQuantPackageId, IEnumerable<StockQuant> stockQuants, Guid actorId);
    }
}
