/*
 * Declares the service contract for StockQuant. It offers the same listing, lookup, save, patch
 * and delete members as IStockQuantRepository, except FindAsyncByLotId. It adds
 * SaveQuantityStockQuant, which takes SaveQuantityStockQuantRequestModel, three statistics views
 * grouped by object or location, and SaveAsync overloads that take a package id. The message
 * constants stay on the repository.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.SWarehouse.Business.Models.StockQuant;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;

namespace GALREVAN.SWarehouse.Business.Stock.StockQuant
{
    public interface IStockQuantService
    {
        #region List
        Task<IEnumerable<Entities.StockQuant>> ListAllAsync(Guid applicationId, GALREVAN.SWarehouse.Models.Stock.StockQuantQueryModel model);
        Task<Pagination<Entities.StockQuant>> GetAllAsync(Guid applicationId, GALREVAN.SWarehouse.Models.Stock.StockQuantQueryModel model);
        Task<IEnumerable<StockQuantCountByObjectIdModel>> CountByObjectIdAsync(Guid applicationId, List<string> objectIds);
        #endregion List

        #region Find
        Task<Entities.StockQuant> FindAsync(Guid applicationId, Guid id);
        Task<Entities.StockQuant> FindAsync(Guid applicationId, string objectId, Guid? locationId, Guid? packageId, Guid? lotId, Guid? unitId);
        #endregion Find

        #region Create - Update
        Task<Entities.StockQuant> SaveAsync(Guid applicationId, Entities.StockQuant stockQuant, Guid actorId);
        Task<IEnumerable<Entities.StockQuant>> SaveAsync(Guid applicationId, IEnumerable<Entities.StockQuant> stockQuants, Guid actorId);
        Task<Entities.StockQuant> PatchUpdateAsync(Guid applicationId, GALREVAN.SWarehouse.Models.Stock.StockQuantPatchUpdateRequestModel model, Guid actorId);
        Task<IEnumerable<Entities.StockQuant>> PatchUpdateAsync(Guid applicationId, IEnumerable<GALREVAN.SWarehouse.Models.Stock.StockQuantPatchUpdateRequestModel> models, Guid actorId);
        Task<IEnumerable<Entities.StockQuant>> SaveQuantityStockQuant(Guid applicationId, SaveQuantityStockQuantRequestModel model, Guid actorId);
        Task<IEnumerable<Entities.StockQuant>> SaveQuantityStockQuant(Guid applicationId, IEnumerable<SaveQuantityStockQuantRequestModel> models, Guid actorId);
        /// <summary>
        /// The only overload that takes isCreateStockQuantInDestLocation; the two above take one
        /// model or a batch without it, the same pattern as the UpdateState overloads on the
        /// picking and move line services.
        /// </summary>
        Task<IEnumerable<Entities.StockQuant>> SaveQuantityStockQuant(Guid applicationId, IEnumerable<SaveQuantityStockQuantRequestModel> models, Guid actorId, bool isCreateStockQuantInDestLocation);
        #endregion Create - Update

        #region Delete
        Task<IEnumerable<Entities.StockQuant>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds);
        Task<IEnumerable<Entities.StockQuant>> DeleteManyByPackageAsync(Guid applicationId, Guid packageId);
        #endregion Delete

        #region Get Quant By Limit Model
        /// <summary>
        /// Returns unpaged detail rows for one string object id, while the two methods below return
        /// Pagination results across many objects or locations.
        /// </summary>
        Task<IEnumerable<StockQuantStatisticsDetailsModel>> GetStockQuantByObject(Guid applicationId, string objectId, GALREVAN.SWarehouse.Models.Stock.StockQuantQueryModel model);
        Task<Pagination<StockQuantStatisticsByObjectModel>> GetStockQuantOfListObject(Guid applicationId, GALREVAN.SWarehouse.Models.Stock.StockQuantQueryModel model);
        Task<Pagination<StockQuantStatisticsByLocationModel>> GetStockQuantOfListLocation(Guid applicationId, GALREVAN.SWarehouse.Models.Stock.StockQuantQueryModel model);
        #endregion Get Quant By Limit Model

        #region Save With Package
        /// <summary>
        /// Takes the package id as an extra Guid ahead of the quant, unlike the plain SaveAsync
        /// overloads; since the names are shared, that extra argument is what selects this
        /// overload.
        /// </summary>
        Task<Entities.StockQuant> SaveAsync(Guid applicationId, Guid stockQuantPackageId, Entities.StockQuant stockQuant, Guid actorId);
        Task<IEnumerable<Entities.StockQuant>> SaveAsync(Guid applicationId, Guid stockQuantPackageId, IEnumerable<Entities.StockQuant> stockQuants, Guid actorId);
        #endregion
    }
}
