/*
 * Declares the service contract for stock quant packages. Lookups and the paged listing return
 * StockQuantPackageResponseModel, while saves and deletes work on entities directly.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Models.Stock.StockQuantPackage;

namespace GALREVAN.SWarehouse.Business.Stock.StockQuantPackage
{
    public interface IStockQuantPackageService
    {
        // message
        public const string Message_StockQuantPackageNotFound = "StockQuantPackageNotFound";

        #region Find
        /// <summary>
        /// The nullable return type means a missing package can come back as null, so callers must
        /// check the result before using it.
        /// </summary>
        Task<StockQuantPackageResponseModel?> FindAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Adds includeDetails to the lookup above; its result is nullable in the same way.
        /// </summary>
        Task<StockQuantPackageResponseModel?> FindAsync(Guid applicationId, Guid id, bool includeDetails);
        #endregion Find

        #region List
        Task<Pagination<StockQuantPackageResponseModel>> GetAllAsync(Guid applicationId, StockQuantPackageQueryModel model);
        #endregion List

        #region Save
        Task<Entities.StockQuantPackage> SaveAsync(Guid applicationId, Entities.StockQuantPackage stockQuantPackage, Guid actorId);
        Task<IEnumerable<Entities.StockQuantPackage>> SaveAsync(Guid applicationId, IEnumerable<Entities.StockQuantPackage> stockQuantPackages, Guid actorId);
        #endregion

        #region Delete
        Task<IEnumerable<Entities.StockQuantPackage>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        #endregion Delete
    }
}
